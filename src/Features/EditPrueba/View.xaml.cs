/*
 * Loads the screen from its XAML and gives the header the EditTest_Title resource as the Title
 * NavigationService shows.
 */
using SelriVan.Infrastructure;

namespace SelriVan.Features.EditPrueba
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
            get { return Properties.Resources.EditTest_Title; }
        }
    }
}
