/*
 * Models a request line ("Q"), using the Fields enum as the index map over the RecordBase field
 * array. Writing and parsing come from RecordBase unchanged.
 */
namespace SelriVan.Comm.Astm
{
    public class ASTM_RequestRecord : RecordBase
    {
        public enum Fields
        {
            RecordTypeId, SecuenceNumber,
            StartRangeId, EndRangeId,
            UniversalTestId, NatureRequestTimeLimit,
            BeginRequestResultsDateTime, EndRequestResultsDateTime,
            RequestDoctorName, RequestDoctorPhone,
            UserField1, UserField2,
            RequestInfoStatusCodes
        }

       

        public ASTM_RequestRecord(string delimiterDefinition)
            : base(delimiterDefinition)
        {
            int fieldCount = System.Enum.GetNames(typeof(Fields)).Length;
            // Thirteen enum members give thirteen slots. Only RecordTypeId is set; the rest stay
            // null and are written as empty fields.
            fields = new string[fieldCount];
            SetField(Fields.RecordTypeId, "Q");
        }

        public string GetField(Fields fieldId)
        {
            return base.GetField((int)fieldId);
        }

        public void SetField(Fields fieldId, string value)
        {
            base.SetField((int)fieldId, value);
        }
    }
}
