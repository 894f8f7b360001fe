using System.Windows;
using System.Windows.Controls;
using SelriVan.Model;
using SelriVan.Model.Repositories;

namespace SelriVan.Design.Templates
{
    /// <summary>
    /// Interaction logic for TecnicasForm.xaml
    /// </summary>
    public partial class TecnicasForm : UserControl
    {
        /// <summary>
        /// The groups combo is filled once at construction from the repository, so groups added
        /// later are not shown until a new form is created.
        /// </summary>
        public TecnicasForm()
        {
            
            this.InitializeComponent();
            foreach (string grupo in ResolveType.Of<ITecnicasRepository>().Groups())
            {
                GruposCombo.Items.Add(grupo);
            }
            
            // Insert code required on object creation below this point.
            this.Loaded += new RoutedEventHandler(TecnicasForm_Loaded);
        }

        void TecnicasForm_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
