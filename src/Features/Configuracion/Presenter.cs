/*
 * Each handler opens another screen through Presenters.Show, passing the current NavigationService
 * and a key string that names the target. Most keys sit under Configuracion, while Pruebas and
 * Perfiles are top-level keys. The presenter keeps no state, so the handlers can run in any order.
 */
using SelriVan.Infrastructure;

namespace SelriVan.Features.Configuracion
{
    public class Presenter : AbstractPresenter<Model, View>
    {

        #region Constructors

        public Presenter()
        {
        }

        #endregion

        #region Events Triggered

        public void OnInstrumentos()
        {
            Presenters.Show(NavigationService, "Configuracion.Instrumentos");
        }

        public void OnInformes()
        {
            Presenters.Show(NavigationService, "Configuracion.Informes");
        }

        public void OnEspecies()
        {
            Presenters.Show(NavigationService, "Configuracion.Especies");
        }

        public void OnPruebas()
        {
            Presenters.Show(NavigationService, "Pruebas");
        }

        public void OnPerfiles()
        {
            Presenters.Show(NavigationService, "Perfiles");
        }

        public void OnLicencia()
        {
            Presenters.Show(NavigationService, "Configuracion.Licencia");
        }

        public void OnSettings()
        {
            Presenters.Show(NavigationService, "Configuracion.Settings");
        }

        #endregion

    }
}
