using SelriVan.Events;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Shell
{
    /// <summary>
    /// The main window's presenter: its buttons open the top screens, each on a new navigation stack.
    /// </summary>
    public class Presenter : AbstractPresenter<Model, MainWindow>
    {
        public Presenter()
        {
            EventPublisher.Register<LogMessageGenerated>(AddLogMessage);
            EventPublisher.Register<LicenseStatusChanged>(ShowLicenseStatus);

            // Closing leaves the current screen first; a screen that refuses keeps the window open.
            View.Closing += (sender, e) => e.Cancel = !NavigationService.Clear();
        }

        public void BasicInitialization()
        {
            Model = new Model
                        {
                            Navigation = NavigationService,
                            LogMessages = new System.Collections.ObjectModel.ObservableCollection<string>(),
                            Licencia = new Observable<string>()
                        };
            ShowLicenseStatus(null);
            OnHome();
        }

        private void AddLogMessage(LogMessageGenerated message)
        {
            Model.LogMessages.Add(message.Message);
        }

        private void ShowLicenseStatus(LicenseStatusChanged status)
        {
            Model.Licencia.Value = Licenser.IsLicensed() ? string.Empty : "Versión de evaluación";
        }

        public void OnHome()
        {
            ShowFirst("Home");
        }

        public void OnResultados()
        {
            ShowFirst("Resultados");
        }

        public void OnConfiguracion()
        {
            ShowFirst("Configuracion");
        }

        public void OnMetrolab()
        {
            ShowFirst("Metrolab");
        }

        public void OnQVet()
        {
            ShowFirst("QVet");
        }

        /// <summary>
        /// Home is always at the bottom of the stack, so Back on the other top screens returns to it.
        /// </summary>
        private void ShowFirst(string name)
        {
            if (!NavigationService.Clear())
                return;
            Presenters.Show(NavigationService, "Home");
            if (name != "Home")
                Presenters.Show(NavigationService, name);
        }
    }
}
