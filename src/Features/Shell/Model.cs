using System.Collections.ObjectModel;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Shell
{
    /// <summary>
    /// State of the main window: the screen shown, the analyzers' messages and the licence state.
    /// </summary>
    public class Model
    {
        public NavigationService Navigation { get; set; }

        public ObservableCollection<string> LogMessages { get; set; }

        /// <summary>
        /// Empty when licensed.
        /// </summary>
        public Observable<string> Licencia { get; set; }
    }
}
