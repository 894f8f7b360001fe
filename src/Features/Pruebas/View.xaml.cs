/*
 * Code-behind for a tests view that loads its XAML, takes its title from the resources, and runs
 * the Edit and Delete commands from mouse and keyboard input on the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelriVan.Infrastructure;
using SelriVan.Properties;

namespace SelriVan.Features.Pruebas
{
    /// <summary>
    ///     Interaction logic for View.xaml
    /// </summary>
    public partial class View
    {
        #region Constructors

        public View()
        {
            InitializeComponent();
        } // View() 

        #endregion

        #region Properties

        public override string Title
        {
            get { return Properties.Resources.Tests_Title; }
        } // Title

        #endregion

        #region Event handling

        /// <summary>
        /// Handled on the tunneling preview, so Edit.Command runs with a null parameter before the
        /// grid sees the double-click; the event is not marked handled and still reaches the grid.
        /// </summary>
        private void GridTecnicas_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Edit.Command.Execute(null);
        } // GridTecnicas_OnPreviewMouseDoubleClick() 

        private void GridTecnicas_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Delete key runs the command; every other key passes through untouched.
            if(e.Key == Key.Delete)
            {
                Delete.Command.Execute(null);
            } // if
        } // GridTecnicas_OnPreviewKeyDown() 

        #endregion
    } // class View 
} // namespace SelriVan.Features.Pruebas 
