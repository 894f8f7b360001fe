/*
 * A ListBox subclass that overrides container creation, so each item it shows is wrapped in a
 * MyListBoxItem instead of a plain ListBoxItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelriVan.Design
{
    public class SpecialListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MyListBoxItem();
        }
    }

    /// <summary>
    /// The item container SpecialListBox makes.
    /// </summary>
    public class MyListBoxItem : ListBoxItem
    {
    }
}
