/*
 * Holds the samples of the loaded day, the selected sample and the flag that enables deleting and
 * printing, all observable for binding.
 */
using System.Collections.ObjectModel;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.Resultados
{
    public class Model
    {
        public ObservableCollection<Muestra> Muestras { get; set; }
        public Observable<Muestra> SelectedMuestra { get; set; }
        public Observable<bool> AllowDeleting { get; set; }
    }
}
