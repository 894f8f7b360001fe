/*
 * Status values for a result; NotSet is the first member, so it is the default value.
 */
namespace SelriVan.Model
{
    public enum ResultadoStatus
    {
        NotSet,
        Normal,
        Warning,
        Error,
        NormalPercent,
        WarningPercent,
        Excluded
    }
}
