/*
 * Result record type that adds nothing to the base ASTM result record.
 */
namespace SelriVan.Comm.Dirui
{
    using SelriVan.Comm.Astm;

    public class Dirui_ResultRecord : ASTM_ResultRecord
    {
        public Dirui_ResultRecord(string delimiterDefinition)
            : base(delimiterDefinition)
        {
        }
    }
}
