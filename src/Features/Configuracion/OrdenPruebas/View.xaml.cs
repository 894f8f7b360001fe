/*
 * The view for reordering tests. It fills the combo with six fixed group names, and their
 * positions give the index that the presenter uses for Orden offsets. Moving the track bar moves
 * the selected test to the matching position and marks the list dirty, so the presenter saves it.
 */
using System.Windows.Controls;
using SelriVan.Infrastructure;
using System.Windows;

namespace SelriVan.Features.Configuracion.OrdenPruebas
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View : BaseView
    {
        public bool isListDirty;

        public View()
        {
            InitializeComponent();

            // Order matters here, because SaveOrden multiplies each name's index by 1000.
            // Inserting or reordering names shifts the stored Orden ranges.
            GruposCombo.Items.Add("Hematología");
            GruposCombo.Items.Add("Bioquímica");
            GruposCombo.Items.Add("Orinas");
            GruposCombo.Items.Add("Microbiología");
            GruposCombo.Items.Add("Serología / Inmunología");
            GruposCombo.Items.Add("Varios");
        }

        public override string Title
        {
            get { return "Orden de impresión"; }
        }

        private void track_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int i = Tecnicas.SelectedIndex;
            // With no selection there is nothing to move.
            if (i < 0)
                return;
            object selectedItem = Tecnicas.Items[i];

                // The track is inverted. With 5 items, Maximum is 4, so a value of 4 gives index 0
                // and moves the item to the top. Selecting it again keeps the selection on the
                // moved item.
                Tecnicas.Items.RemoveAt(i);
                Tecnicas.Items.Insert(ConvertTrackValue(), selectedItem);
                Tecnicas.SelectedIndex = ConvertTrackValue();
            
            isListDirty = true;
        }

        private int ConvertTrackValue()
        {
            return System.Convert.ToInt32(track.Maximum - track.Value);
        }
    }
}
