/*
 * Chooses a sample detail template from DataTemplateToUse rather than from the item: 0, 1 and 2
 * map to the matching template, and any other number falls back to template 0. Value 3 uses
 * template 3, except for a Muestra whose Telefonos is null or empty, which gets template 2. Items
 * that are not a Muestra get template 3.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SelriVan.Model;

namespace SelriVan.Design.Templates
{
    public class MuestrasDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MuestrasDetails0 { get; set; }
        public DataTemplate MuestrasDetails1 { get; set; }
        public DataTemplate MuestrasDetails2 { get; set; }
        public DataTemplate MuestrasDetails3 { get; set; }

        public int DataTemplateToUse { get; set; }

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            switch (DataTemplateToUse)
            {
                case 0:
                    return this.MuestrasDetails0;
                case 1:
                    return this.MuestrasDetails1;
                case 2:
                    return this.MuestrasDetails2;
                case 3:
                    if (item is Muestra && string.IsNullOrEmpty((item as Muestra).Telefonos))
                    {
                        return this.MuestrasDetails2;
                    }
                    else
                    {
                        return this.MuestrasDetails3;
                    }
                default: return this.MuestrasDetails0;
            }
        }
    }
}
