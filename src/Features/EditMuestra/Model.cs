/*
 * Holds the state the sample editor binds to: the sample, its results in display order, the tests
 * that can still be added, the profiles, and the captions for the tests/profiles toggle.
 */
using System.Collections.ObjectModel;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.EditMuestra
{
    public class Model
    {
        public Muestra Muestra { get; set; }

        /// <summary>
        /// Kept separate from Muestra.Resultados; the presenter changes both together.
        /// </summary>
        public ObservableCollection<Resultado> Resultados { get; set; }

        public ObservableCollection<Tecnica> PruebasDisponibles { get; set; }

        public ObservableCollection<Perfil> ListaPerfiles { get; set; }

        public Observable<bool> BuscarPruebasEnable { get; set; }

        public Observable<string> BuscarPruebasTexto { get; set; }

        public Observable<string> ListaPruebasPerfilesTexto { get; set; }
    }
}
