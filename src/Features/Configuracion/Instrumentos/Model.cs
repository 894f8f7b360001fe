/*
 * Holds the bindable list of Instrumento entries.
 */
using System.Collections.ObjectModel;
using SelriVan.Model;

namespace SelriVan.Features.Configuracion.Instrumentos
{
    public class Model
    {
        public ObservableCollection<Instrumento> Instrumentos { get; set; }
    }
}
