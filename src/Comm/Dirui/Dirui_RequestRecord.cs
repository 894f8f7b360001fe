/*
 * Builds a query record that asks for every sample and every test with results in a time range.
 */
namespace SelriVan.Comm.Dirui
{
    using System;
    using SelriVan.Comm.Astm;

    public class Dirui_RequestRecord : ASTM_RequestRecord
    {
        public Dirui_RequestRecord(String delimiterDefinition, DateTime fechaInicial, DateTime fechaFinal)
            : base(delimiterDefinition)
        {
            this.SetField(Fields.SecuenceNumber, "1");
            this.SetField(Fields.StartRangeId, "ALL");
            this.SetField(Fields.UniversalTestId, "ALL");
            // The timestamps use a 24-hour clock, so 9:05:07 pm ends in 210507.
            this.SetField(Fields.BeginRequestResultsDateTime, fechaInicial.ToString("yyyyMMddHHmmss"));
            this.SetField(Fields.EndRequestResultsDateTime, fechaFinal.ToString("yyyyMMddHHmmss"));
        }
    }
}
