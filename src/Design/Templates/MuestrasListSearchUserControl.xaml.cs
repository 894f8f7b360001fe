/*
 * A sample list with a detail slider whose level is remembered for each control. On load, the
 * slider is restored from a stored property whose key ends in the control's Name. Each later
 * slider change passes the level, as an int, to the list's MuestrasDataTemplateSelector, refreshes
 * the items and stores the value under the same key.
 */
using System.Windows.Controls;
using SelriVan.Infrastructure;
using System.Windows;

namespace SelriVan.Design.Templates
{
    public partial class MuestrasListSearchUserControl : UserControl
    {
        public ListBox Muestras
        {
            get { return MuestrasSearchListBox; }
        }

        public MuestrasListSearchUserControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(MuestrasListSearchUserControl_Loaded);
        }

        void MuestrasListSearchUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DetailLevelSlider.Value = PropertyService.Get<double>("ListMuestrasDetailLevel_" + this.Name, 0);
            }
            catch (System.NullReferenceException) { }
        }

        /// <summary>
        /// The cast to int truncates, so a slider value of 2.7 selects template 2.
        /// </summary>
        void Slider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            (Muestras.ItemTemplateSelector as MuestrasDataTemplateSelector).DataTemplateToUse = (int)e.NewValue;

            // The selector only runs when item containers are rebuilt, so without this refresh,
            // items already shown would keep their old template.
            Muestras.Items.Refresh();
            PropertyService.Set<double>("ListMuestrasDetailLevel_" + this.Name, DetailLevelSlider.Value);
        }
    }
}
