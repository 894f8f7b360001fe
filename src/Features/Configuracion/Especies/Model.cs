/*
 * Holds a bindable list of Especie items together with the one currently selected.
 */
using System.Collections.ObjectModel;
using SelriVan.Model;

namespace SelriVan.Features.Configuracion.Especies
{
    public class Model
    {
        public Especie SelectedEspecie { get; set; }
        public ObservableCollection<Especie> Especies { get; set; }
    }
}
