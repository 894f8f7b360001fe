/*
 * Models an order line ("O") whose fields are positioned by the Fields enum and serialized by
 * RecordBase with the delimiters given to the constructor. It also carries result and comment
 * lists, which this class only creates. Its GetRecord is the inherited one, which writes only the
 * order's own fields.
 */
using System.Collections.Generic;



namespace SelriVan.Comm.Astm
{
    public class ASTM_OrderRecord : RecordBase
    {
        /// <summary>
        /// There are thirty-one members, and the constructor sizes the field array from that count.
        /// Member order is therefore the field order on the wire, and adding or moving a member
        /// shifts every later field.
        /// </summary>
        public enum Fields
        {
            RecordTypeId, SecuenceNumber,
            SpecimenId, InstrumentSpecimenId,
            UniversalTestId, Priority,
            RequestDateTime, SpecimenCollectionDateTime,
            SpecimentCollectionEndDateTime, CollectionVolume,
            CollectorId, ActionCode,
            DangerCode, RelevantClinicalInformation,
            SpecimenReceivedDateTime, SpecimenDescriptor,
            OrderingDoctor, DoctorPhone,
            UserField1, UserField2,
            LabField1, LabField2,
            ResultsReportedDateTime, InstrumentChargeToComputerSystem,
            InstrumentSectionId, ReportTypes,
            ReservedField, LocationSpecimenCollection,
            NosocomialInfectionFlag, SpecimenService, SpecimenInstitution
        }


      

        public List<ASTM_ResultRecord> resultRecords;
        public List<ASTM_CommentRecord> commentRecords;


        public ASTM_OrderRecord(string delimiterDefinition)
            : base(delimiterDefinition)
        {
            int fieldCount = System.Enum.GetNames(typeof(Fields)).Length;
            // Only the record type is set here. Every other field stays null until it is set, and
            // GetRecord writes a null field as empty because StringBuilder.Append skips null.
            fields = new string[fieldCount];
            SetField(Fields.RecordTypeId, "O");
            // Both lists are created empty so callers can add to them without a null check.
            resultRecords = new List<ASTM_ResultRecord>();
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
