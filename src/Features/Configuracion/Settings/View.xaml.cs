/*
 * Loads the screen from its XAML and gives the header the AdditionalSettings_Title resource as the
 * Title that NavigationService shows.
 */
using SelriVan.Infrastructure;

namespace SelriVan.Features.Configuracion.Settings
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : BaseView
    {
        public View()
        {
            InitializeComponent();
        }

        public override string Title
        {
            get { return Properties.Resources.AdditionalSettings_Title; }
        }
    }
}
