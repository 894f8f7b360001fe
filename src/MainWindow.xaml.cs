using System.Windows;

namespace SelriVan
{
    /// <summary>
    /// The main window; its presenter is SelriVan.Features.Shell.Presenter.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
