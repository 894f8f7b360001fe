/*
 * Holds the home screen's bindable state: observable sample counters and averages, the
 * recent-samples list, a separate search-results list and the search text.
 */
using SelriVan.Infrastructure;
using System.Collections.ObjectModel;
using SelriVan.Model;

namespace SelriVan.Features.Home
{
    public class Model
    {
        public Observable<int> Hoy { get; set; }
        public Observable<int> Ayer { get; set; }

        public Observable<int> EstaSemana { get; set; }
        public Observable<int> EsteMes { get; set; }

        public Observable<int> MediaDiaria { get; set; }
        public Observable<int> MediaSemanal { get; set; }

        public ObservableCollection<Muestra> Muestras { get; set; }
        /// <summary>
        /// Filled by the presenter's search, apart from Muestras, which holds the recent list.
        /// </summary>
        public ObservableCollection<Muestra> MuestrasSearch { get; set; }

        public string SearchString { get; set; }
    }
}
