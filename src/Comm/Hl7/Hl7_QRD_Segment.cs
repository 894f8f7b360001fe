/*
 * Defines the HL7 QRD query definition segment; Fields sets the array size and each field's index.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_QRD_Segment : SegmentBase {

        /// <summary>
        /// Fourteen slots; a member's position is its index, so QueryId is slot 4, and Extra holds
        /// one spare field after QueryResultsLevel.
        /// </summary>
        public enum Fields {
            SegmentId,
            QueryDateTime,
            QueryFormatCode,
            QueryPriority,
            QueryId,
            DeferredResponseType,
            DeferredResponseDateTime,
            QuantityLimitedRequest,
            WhoSubjectFilter,
            WhatSubjectFilter,
            WhatDepartmentDataCode,
            WhatDataCodeValueQual,
            QueryResultsLevel,
            Extra
        }

        public Hl7_QRD_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "QRD" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
