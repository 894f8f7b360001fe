/*
 * Defines the HL7 MSH header segment as an array of fields addressed through the Fields enum;
 * Chemray120 reads MessageType and ProcessingId from it.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_MSH_Segment : SegmentBase {

        /// <summary>
        /// A member's position in the enum is its index in fields, so GetField(MessageType) reads
        /// slot 8 and ProcessingId reads slot 10. There are twenty-one slots in all.
        /// </summary>
        public enum Fields {
            SegmentId,
            FieldSeparator,
            SendingApplication,
            SendingFacility,
            ReceivingApplication,
            ReceivingFacility,
            MessageDateTime,
            Security,			// Seguridad: SEG
            MessageType,
            MessageControlId,
            ProcessingId,
            VersionId,
            SecuenceNumber,
            ContinuationPointer,
            AcceptAckType,
            ApplicationAckType,
            CountryCode,
            Charset,
            PrincipalLanguage,
            AlternateCharset,
            Extra				// Cualquier campo más de los anteriores: CUALQUIERA
        }

        /// <summary>
        /// Only SegmentId is filled; the other slots stay null until they are set or parsed.
        /// </summary>
        public Hl7_MSH_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "MSH" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
