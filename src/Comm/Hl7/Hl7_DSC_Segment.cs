/*
 * Defines the HL7 DSC segment as a fixed array of fields indexed by its Fields enum, with typed
 * wrappers over SegmentBase.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_DSC_Segment : SegmentBase {

        /// <summary>
        /// The array gets one slot per member, three here, so adding or reordering members shifts
        /// field positions.
        /// </summary>
        public enum Fields {
            SegmentId,
            ContinuationPointer,
            Extra
        }

        public Hl7_DSC_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "DSC" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
