/*
 * Code-behind for the customer editing page: a BaseView that builds its XAML content and takes its
 * Title from the localized resources.
 */
using SelriVan.Infrastructure;

namespace SelriVan.Features.EditCliente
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
            get { return Properties.Resources.EditCustomer_Title; }
        }
    }
}
