/*
 * Provides inline renaming in the report lists. Each row's Grid holds a TextBlock at index 0 and a
 * TextBox at index 1. Clicking the block hides it and shows the box. Losing focus or pressing
 * Enter copies the box text into the block and swaps them back. Escape restores the text that was
 * there when editing began.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelriVan.Infrastructure;
using SelriVan.Properties;

namespace SelriVan.Features.Configuracion.Informes
{
    public partial class View : BaseView
    {
        /// <summary>
        /// Captured when editing starts and cleared when it ends; only Escape reads it.
        /// </summary>
        private string originalValue = string.Empty;

        public View()
        {
            InitializeComponent();
        }

        public override string Title
        {
            get { return Properties.Resources.Reports_Title; }
        }

        private void txtbox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Depends on the Grid child order: block at index 0, box at index 1.
            var textBlock = (TextBlock)((Grid)textBox.Parent).Children[0];
            textBlock.Text = textBox.Text;
            textBlock.Visibility = Visibility.Visible;
            textBox.Visibility = Visibility.Collapsed;
            originalValue = string.Empty;
        }

        private void txtblk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var textBlock = (TextBlock)sender;
            var textBox = (TextBox)((Grid)textBlock.Parent).Children[1];
            textBlock.Visibility = Visibility.Collapsed;
            originalValue = textBox.Text;
            textBox.Visibility = Visibility.Visible;
        }

        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtbox_LostFocus(sender, e);
                return;
            }

            if (e.Key == Key.Escape)
            {
                var textBox = (TextBox)sender;
                // If the original text was blank, Escape keeps whatever was typed.
                textBox.Text = !string.IsNullOrWhiteSpace(originalValue) ? originalValue : textBox.Text;
                txtbox_LostFocus(sender, e);
            }
        }
    }
}
