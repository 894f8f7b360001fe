/*
 * Defines the HL7 OBR observation request segment. Its Fields enum sets the array size and gives
 * each field's index for the typed GetField and SetField wrappers.
 */
namespace SelriVan.Comm.Hl7 {
    public class Hl7_OBR_Segment : SegmentBase {

        /// <summary>
        /// Forty-eight slots and no Extra member, so SetSegment logs an error for an OBR with more
        /// parts and keeps only the first 48.
        /// </summary>
        public enum Fields {
            SegmentId,
            SetId,
            PlaceOrderNumber,
            /// <summary>
            /// Slot 3; Chemray120 takes the sample number for every result in a message from this
            /// field.
            /// </summary>
            FillerOrderNumber,
            UniversalServiceId,
            PriorityObr,
            ResquestedDateTime,
            ObservationDateTime,
            ObservationEndDateTime,
            CollectionVolume,
            CollectorIdentifier,
            SpecimenActionCode,
            DangerCode,
            RelevantClinicalInfo,
            SpecimenReceivedDateTime,
            SpecimenSource,
            OrderingProvider,
            OrderCallbackPhoneNumber,
            PlacerField1,
            PlacerField2,
            FillerField1,
            FillerField2,
            ResultsRptStatusChangedDateTime,
            ChargeToPractice,
            DiagnosticServSectId,
            ResultStarus,
            ParentResult,
            QuantityTiming,
            ResultCopiesTo,
            Parent,
            TransportationMode,
            ReasonForStudy,
            PrincipalResultInterpreter,
            AssistantInterpreter,
            Technician,
            Transcriptionist,
            ScheduledDateTime,
            NumberOfSampleContainers,
            TransportLogisticsCollectedSample,
            CollectorsComment,
            TransportArrangementResponsability,
            TransportArranged,
            EscortRequired,
            PlannedPatientTransportComment,
            OrderingFacilityName,
            OrderingFacilityAddress,
            OrderingFacilityPhone,
            OrderingProviderAddress
        }

        /// <summary>
        /// Only SegmentId is filled; the other 47 slots stay null until they are set or parsed.
        /// </summary>
        public Hl7_OBR_Segment( string delimiterDefinition ) : base( delimiterDefinition ) {
            int numberOfFields = System.Enum.GetNames( typeof( Fields ) ).Length;

            fields = new string[numberOfFields];

            SetField( Fields.SegmentId, "OBR" );
        }

        public string GetField( Fields fieldId ) {
            return base.GetField( (int)fieldId );
        }

        public void SetField( Fields fieldId, string value ) {
            base.SetField( (int)fieldId, value );
        }
    }
}
