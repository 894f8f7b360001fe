/*
 * Defines the HL7 QRF query filter segment; Fields sets the array size and each field's index.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_QRF_Segment : SegmentBase {

        /// <summary>
        /// Eleven slots; for example, WhenDataStartDateTime is slot 2 and WhenDataEndDateTime is
        /// slot 3, and Extra holds one spare field.
        /// </summary>
        public enum Fields {
            SegmentId,
            WhereSubjectFilter,
            WhenDataStartDateTime,
            WhenDataEndDateTime,
            WhatUserQualifier,
            OtherQRYSubjectFilter,
            WhichDateTimeQualifier,
            WhichDateTimeStatusQualifier,
            DateTimeSelectionQualifier,
            WhenQuantityTimingQualifier,
            Extra
        }

        public Hl7_QRF_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "QRF" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
