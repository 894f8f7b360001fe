/*
 * Defines the HL7 ERR segment, with an error code and location field that defaults to 0 and typed
 * access through the Fields enum.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_ERR_Segment : SegmentBase {

        public enum Fields {
            SegmentId,
            ErrorCodeAndLocation,
            Extra
        }

        /// <summary>
        /// Delegates to the other constructor with 0 as the error code and location.
        /// </summary>
        public Hl7_ERR_Segment( string delimiterDefinition ) : this( delimiterDefinition, "0" ) {
        }

        /// <summary>
        /// Fills SegmentId and the given error code; the Extra slot stays null until it is set.
        /// </summary>
        public Hl7_ERR_Segment( string delimiterDefinition,string errorCodeAndLocation ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "ERR" );
            SetField( Fields.ErrorCodeAndLocation, errorCodeAndLocation );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
