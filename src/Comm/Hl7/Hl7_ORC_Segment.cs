/*
 * Defines the HL7 ORC order segment with six fields, addressed by position through the Fields
 * enum.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_ORC_Segment : SegmentBase {

        /// <summary>
        /// The array gets one slot per member, six here; there is no Extra slot, so further parsed
        /// parts are dropped.
        /// </summary>
        public enum Fields {
            SegmentId,
            OrderControl,
            PlaceOrderNumber,
            FillerOrderNumber,
            PlacerGroupNumber,
            OrderStatus,
        }

        public Hl7_ORC_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "ORC" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
