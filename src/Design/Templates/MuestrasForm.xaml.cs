/*
 * WPF user control code-behind; the constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SelriVan.Design.Templates
{
    public partial class MuestrasForm : UserControl
    {
        public MuestrasForm()
        {
            InitializeComponent();
        }
    }
}
