/*
 * Loads the screen from its XAML and gives the header the Home_Title resource as the Title
 * NavigationService shows.
 */
using SelriVan.Infrastructure;

namespace SelriVan.Features.Home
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
            get { return Properties.Resources.Home_Title; }
        }
    }
}
