/*
 * Code-behind for the sample editing page: besides its localized title, it maps two keys onto the
 * view's test commands.
 */
using System.Windows;
using System.Windows.Input;
using SelriVan.Infrastructure;

namespace SelriVan.Features.EditMuestra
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
            get { return Properties.Resources.EditSample_Title; }
        }


        private void AddPruebaPerfilTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return in the profile text box runs AddPrueba's command, with the text box as
            // parameter.
            if (e.Key == Key.Return)
            {
                AddPrueba.Command.Execute(sender);
            }
        }

        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete in the list runs DelPrueba's command, with the list box as parameter.
            if (e.Key == Key.Delete)
            {
                DelPrueba.Command.Execute(sender);
            }
        }
    }
}
