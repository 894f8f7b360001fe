/*
 * Kinds of change to an item: added, updated or deleted.
 */
namespace SelriVan.Events
{
    public enum UpdateAction
    {
        Added,
        Updated,
        Deleted
    }
}
