/*
 * Defines the HL7 MSA acknowledgement segment; Fields gives both the array size and each field's
 * index.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_MSA_Segment : SegmentBase {

        public enum Fields {
            SegmentId,
            AckCode,
            MessageControlId,
            TextMessage,
            ExpectedSequenceNumber,
            DelayedAckType,
            ErrorCondition,
            Extra
        }

        /// <summary>
        /// Always starts as an accept acknowledgement, with AckCode AA, tied to the given control
        /// id. SetField can change AckCode afterwards, and the other fields stay null until set.
        /// </summary>
        public Hl7_MSA_Segment( string delimiterDefinition,string messageControlId ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "MSA" );
            SetField(Fields.AckCode, "AA" );
            SetField( Fields.MessageControlId, messageControlId );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
