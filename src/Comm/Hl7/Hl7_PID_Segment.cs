/*
 * Defines the HL7 PID patient segment as a fixed array of fields with typed access through the
 * Fields enum.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_PID_Segment : SegmentBase {

        /// <summary>
        /// Thirty slots and no Extra member, so a PID with more parts is logged and cut to 30. Each
        /// member's position is its index in the array; for example, PatientName is slot 5 and Sex
        /// is slot 8.
        /// </summary>
        public enum Fields {
            SegmentId,
            SetId,
            PatientId,
            PatientIdentifierList,
            AlternatePatientId,
            PatientName,
            MothersMaidenName,
            DateTimeOfBirth,
            Sex,
            PatientAlias,
            Race,
            PatientAddress,
            CountyCode,
            PhoneNumberHome,
            PhoneNumberBusiness,
            PrimaryLanguage,
            MaritalStatus,
            Religion,
            PatientAccountNumber,
            SSN_NumberPatient,
            DriversLicense_NumberPatient,
            MothersIdentifier,
            BirthPlace,
            MultiplePlaceIndicator,
            BirthOrder,
            Citizenship,
            VeteransMilitatyStatus,
            Nationality,
            PatientDeathDateTime,
            PatientDeathIndicator
        }

        /// <summary>
        /// Only SegmentId is filled; the remaining slots stay null until they are set or parsed.
        /// </summary>
        public Hl7_PID_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "PID" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
