/*
 * A list of samples that has a slider for how much detail each item shows. Loading restores the
 * slider from the "ListMuestrasDetailLevel_" property for this control's Name, with 0 as the
 * default. Moving the slider updates the template selector, rebuilds the items and writes the
 * value back, so two instances with different Names keep separate levels.
 */
using System.Windows;
using System.Windows.Controls;
using SelriVan.Infrastructure;

namespace SelriVan.Design.Templates
{
    public partial class MuestrasListUserControl: UserControl
    {
        public ListBox Muestras
        {
            get { return MuestrasListBox; }
        }

        public MuestrasListUserControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(MuestrasListUserControl_Loaded);
        }

        void MuestrasListUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DetailLevelSlider.Value = PropertyService.Get<double>("ListMuestrasDetailLevel_" + this.Name, 0);
            }
            catch (System.NullReferenceException) { }
        }

        /// <summary>
        /// The level reaches the selector as a truncated int, and the same raw double is what gets
        /// stored.
        /// </summary>
        void Slider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            (Muestras.ItemTemplateSelector as MuestrasDataTemplateSelector).DataTemplateToUse = (int)e.NewValue;

            Muestras.Items.Refresh();
            PropertyService.Set<double>("ListMuestrasDetailLevel_" + this.Name, DetailLevelSlider.Value);
        }
    }
}
