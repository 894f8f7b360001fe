using System.Globalization;
using System.Windows;
using System.Windows.Markup;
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
            // Bindings read and show numbers and dates in the culture InitializeLanguage set, not
            // WPF's default en-US; this must run before any window is created.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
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
