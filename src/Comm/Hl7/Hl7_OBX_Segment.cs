/*
 * Defines the HL7 OBX observation segment, one of which carries each result, with typed field
 * access through the Fields enum.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_OBX_Segment : SegmentBase {

        /// <summary>
        /// Eighteen slots and no Extra member; an OBX with more parts has the rest dropped by
        /// SetSegment.
        /// </summary>
        public enum Fields {
            SegmentId,
            SetId,
            ValueType,
            ObservationIdentifier,
            /// <summary>
            /// Slot 4, which Chemray120 reads as the instrument test code; ObservationValue in slot
            /// 5 carries the result itself.
            /// </summary>
            ObservationSubId,
            ObservationValue,
            Units,
            ReferenceRange,
            AbnormalFlags,
            Probability,
            NatureOfAbnormalTest,
            ObservationResultStatus,
            DateLastObserveNormalValues,
            UserDefinedAccessChecks,
            DateTimeObservation,
            ProducersId,
            ResponsibleObserver,
            ObservationMethod
        }

        public Hl7_OBX_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "OBX" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
