using System.Windows;
using SelriVan.Comm;
using SelriVan.Infrastructure;

namespace SelriVan
{
    /// <summary>
    /// Starts the database and the analyzers, then shows the main window on the Home screen.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            BootStrapper.Initialize();
            CommService.GetInstance().RegisterInstruments();

            // The main window's presenter opens Home in its BasicInitialization.
            var shell = Presenters.Create(new NavigationService(), "Shell");
            ((Window) shell.View).Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            PropertyService.Save();
            base.OnExit(e);
        }
    }
}
