/*
 * Defines the HL7 DSP segment; Fields sets the array size and the index of each field in
 * SegmentBase.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_DSP_Segment : SegmentBase {

        /// <summary>
        /// Seven slots; Extra leaves one position after ResultID for any further field.
        /// </summary>
        public enum Fields {
            SegmentId,
            SetId,
            DisplayLevel,
            DataLine,
            LogicalBreakPoint,
            ResultID,
            Extra
        }

        /// <summary>
        /// Only SegmentId is filled; the other slots stay null until they are set or parsed.
        /// </summary>
        public Hl7_DSP_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "DSP" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
