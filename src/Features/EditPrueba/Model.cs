/*
 * Holds the state an edit screen binds to: one Tecnica, its reference values and species, and an
 * observable editing flag.
 */
using SelriVan.Model;
using SelriVan.Infrastructure;
using System.Collections.ObjectModel;

namespace SelriVan.Features.EditPrueba
{
    public class Model
    {
        public Tecnica Tecnica { get; set; }
        public ObservableCollection<ValorReferencia> ValoresReferencia { get; set; }
        public ObservableCollection<Especie> Especies { get; set; }

        public Observable<bool> AllowEditing { get; set; }
    }
}
