/*
 * Models a result line ("R"), with the Fields enum giving each field's position in the RecordBase
 * array. It holds a list of comment records, created empty. Writing and parsing are inherited from
 * RecordBase.
 */
using System.Collections.Generic;



namespace SelriVan.Comm.Astm
{
    public class ASTM_ResultRecord : RecordBase
    {
        public enum Fields
        {
            RecordTypeId, SecuenceNumber,
            UniversalTestId, DataValue,
            Units, ReferenceRanges,
            ResultAbnormalFlags, NatureAbnormalityTesting,
            ResultStatus, DateOfChangeInstrumentNormativeValues,
            OperatorIdentification, TestStartedDateTime,
            TestCompletedDateTime, InsturmentIdentification
        }

        /// <summary>
        /// The list is created empty in the constructor. The inherited GetRecord does not write
        /// these comments.
        /// </summary>
        public List<ASTM_CommentRecord> commentRecords;


        public ASTM_ResultRecord(string delimiterDefinition)
            : base(delimiterDefinition)
        {
            int fieldCount = System.Enum.GetNames(typeof(Fields)).Length;
            // Fourteen enum members give fourteen slots, and only the record type is filled.
            fields = new string[fieldCount];
            SetField(Fields.RecordTypeId, "R");
            commentRecords = new List<ASTM_CommentRecord>();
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
