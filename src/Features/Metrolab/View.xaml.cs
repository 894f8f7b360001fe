/*
 * Code-behind for the Metrolab page: a BaseView that builds its XAML content and takes its Title
 * from the localized resources.
 */
using System.Windows;
using System.Windows.Controls;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Metrolab
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : BaseView
    {
        private Point startPoint;

        public View()
        {
            InitializeComponent();
        }

        public override string Title
        {
            get { return Properties.Resources.Metrolab_Title; }
        }
    }
}
