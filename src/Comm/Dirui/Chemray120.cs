/*
 * Receives HL7 results from the analyzer over a serial link and sends no orders. Each incoming
 * chunk is appended to receiveBuffer, and the buffer is cut into messages that each start with a
 * VT byte and end with an FS byte. Each message is parsed and at once answered with an ACK in the
 * same framing, then dispatched on its MSH message type. ORU^R01 results that are not quality
 * control become one Trabajo per mapped OBX segment, all handed to the work-list service in a
 * single transfer. builtInCodes seeds the default mapping from instrument test codes to SelriVan
 * codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using SelriVan.Comm.Astm;
using SelriVan.Comm.Hl7;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Dirui {
    [ModelId( 65 )]
    [ModelNameAttributte( "Chemray120" )]
    public class Chemray120 : InstrumentBase, IInstrument {

        #region Fields
        /// <summary>
        /// Instrument put on each default test-table entry; it is null when the parameterless
        /// constructor is used.
        /// </summary>
        private readonly Instrumento instrumento;
        /// <summary>
        /// Holds received text not yet split into whole messages. It is null until the first chunk
        /// arrives, and a partial message stays here until its closing FS byte shows up.
        /// </summary>
        protected string receiveBuffer;

        public event EventHandler<EventArgs> MessageSendError;
        
        /// <summary>
        /// Flat list of pairs: each even index is the instrument's test code and the next odd index
        /// is the SelriVan code it maps to, so the length must stay even.
        /// </summary>
        private readonly string[] builtInCodes = { "CK", "CK",
                                                   "CLOR", "CLOR",
                                                   "COL", "COLE",
                                                   "CREOR", "CREO",
                                                   "FE", "FE",
                                                   "FOSF", "P",
                                                   "K", "K",
                                                   "LIP", "LIP",
                                                   "MG", "MG",
                                                   "Na", "NA",
                                                   "TRIG", "TRIG",
                                                   "GLU", "GLUC",
                                                   "PROT", "PROT",
                                                   "ALB", "ALBU",
                                                   "CREZ", "CREZ",
                                                   "UREA", "UREA",
                                                   "GOT", "GOT",
                                                   "GPT", "GPT",
                                                   "AMI", "AMIL",
                                                   "PROOR", "PROR",
                                                   "GLOB", "GLOB",
                                                   "RATIO", "RAG"
                                                 };
        #endregion

        public Chemray120() {
        }
        
        public Chemray120( Instrumento instrument ) {
            instrumento = instrument;
        }

        public override bool SupportsSendingData { get { return false; } }

        public override bool SupportsReceivingData { get { return true; } }

        public override bool AllowEditNumeroMuestra { get { return false; } }
        
        #region Reception Handlers
        /// <summary>
        /// A serial chunk can hold part of a message or several messages, so each chunk is appended
        /// first and extraction then works on the whole buffer.
        /// </summary>
        protected override void sm_MessageReceived( object sender, SerialManagerMessageReceivedEventArgs e ) {
            if( receiveBuffer == null ) {
                receiveBuffer = e.Message;
            } else {
                receiveBuffer += e.Message;
            }
            ExtractMessagesInBuffer();
        }

        /// <summary>
        /// Takes the first VT in the buffer and the first FS after it, and the text between them is
        /// one message. Everything up to and including that FS, with any bytes before the VT, is
        /// dropped from the buffer before the message is processed. The method then calls itself to
        /// handle further whole messages. With no VT, or a VT with no later FS, the buffer is left
        /// as it is.
        /// </summary>
        private void ExtractMessagesInBuffer() {
            string message = string.Empty;
            string hl7messages = receiveBuffer.ToString();
            int orgIndex = hl7messages.IndexOf( (char)ControlCodes.VT );
            if( orgIndex >= 0 ) {
                orgIndex = orgIndex + 1; // +1 to remove charater '\x0B'
                int endIndex = hl7messages.IndexOf( (char)ControlCodes.FS, orgIndex );
                // IndexOf returns -1 when no FS follows yet, which is below orgIndex, so the
                // partial message waits for more data.
                if( endIndex < orgIndex ) {
                    return;
                }
                message = hl7messages.Substring( orgIndex, endIndex - orgIndex );
                // The buffer is trimmed before processing, so a message is not handled twice even
                // if ProcessHl7Message throws.
                receiveBuffer = receiveBuffer.Substring( endIndex + 1 ); // +1 to remove character '\x1C'
                ProcessHl7Message( message );
                orgIndex = orgIndex - 1;
                                                                         // Puede ser que el buffer tenga más de un mensaje completo.
                ExtractMessagesInBuffer();

            }
        }

        protected virtual void ProcessHl7Message( string message ) {
            Hl7Message hl7message = Hl7.Hl7.CreateMessageFrom( message );

            // Every framed message is acknowledged before its type is examined, including
            // quality-control, ORM and unknown messages.
            Hl7Message ackMessage = hl7message.GetAckMessage( null );
            string ack = ackMessage.GetMessageString();
            sm.SendMessage( (char)ControlCodes.VT + ack + (char)ControlCodes.FS + "\r", 1000 );

            // This is null when the MSH has no message type, and that case falls through to the
            // unknown-type log below.
            string messageTypeValue = hl7message.msh.GetField( Hl7_MSH_Segment.Fields.MessageType );

            if( messageTypeValue != null ) {
                switch( messageTypeValue ) {
                    case "ORU^R01":
                        OnLogMessage( String.Format( "Message {0} received", messageTypeValue ) );
                        ExtractFromOruR01( hl7message );
                        return;
                    case "ORM^O01":
                        OnLogMessage( String.Format( "Message {0} received", messageTypeValue ) );
                        // El Chemray 120 no pregunta, por ahora no se hace ninguna accion.
                        return;
                }
            }
            // Reached for a null or unmatched type; the raw message is logged right after the
            // type.
            OnLogMessage( String.Format( "Unknown message type {0} received", messageTypeValue ) );
            OnLogMessage( message );
        }

        private void ExtractFromOruR01( Hl7Message oruMessage ) {
            // A ProcessingId of Q marks quality-control results, which are dropped after their ACK
            // has already been sent.
            if( oruMessage.msh.GetField( Hl7_MSH_Segment.Fields.ProcessingId ) == "Q" ) {
                OnLogMessage( "Quality control message received. Ignoring message" );
                return;
            }
            List<Trabajo> trabajosList = new List<Trabajo>();
            // Only the first OBR is read, and its FillerOrderNumber becomes the sample number of
            // every result in the message.
            Hl7_OBR_Segment obrSegment = oruMessage.GetSegments( "OBR" )[0] as Hl7_OBR_Segment;
            string numeroMuestra = obrSegment.GetField( Hl7_OBR_Segment.Fields.FillerOrderNumber );

            foreach( ISegment segment in oruMessage.GetSegments( "OBX" ) ) {
                Hl7_OBX_Segment obxSegment = segment as Hl7_OBX_Segment;
                // The instrument's test code is read from ObservationSubId, not
                // ObservationIdentifier, and that code is what the instrument table is searched
                // with.
                string instrumentTestCode = obxSegment.GetField( Hl7_OBX_Segment.Fields.ObservationSubId );
                string selriVanTestId = instrumentInstance.GetPruebaSelriVan( instrumentTestCode );
                string value = obxSegment.GetField( Hl7_OBX_Segment.Fields.ObservationValue );
                // A result whose code has no SelriVan match is logged and skipped, so the list can
                // be shorter than the OBX count, or empty.
                if( string.IsNullOrEmpty( selriVanTestId ) ) {
                    OnLogMessage( string.Format( "Received result for {0}, but is ignored because there's no match in the instrument table", instrumentTestCode ) );
                    continue;
                }
                Trabajo trabajo = new Trabajo();
                trabajo.InstrumentoId = instrumentoId;
                trabajo.ModeloId = ModelId;
                trabajo.Muestra = BuildNumeroMuestra( numeroMuestra );
                trabajo.TecnicaId = selriVanTestId;
                trabajo.Resultado = value;
                trabajosList.Add( trabajo );
            }
            // All results of the message go out in one call, and an empty list is passed too when
            // every OBX was skipped.
            ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir( trabajosList );
        }
        #endregion

        protected override IList<InstrumentoTecnica> BuildInitialTestTable() {
            IList<InstrumentoTecnica> tmpList = new List<InstrumentoTecnica>();
            // Steps two entries at a time; for example, i = 4 yields instrument code COL mapped to
            // SelriVan code COLE.
            for( int i = 0; i < builtInCodes.Length; i += 2 ) {
                tmpList.Add( new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = builtInCodes[i], CodigoTecnicaSelriVan = builtInCodes[i + 1] } );
            }
            return tmpList;
        }

        #region IInstrument Members

        public override Stream GetImageStream() {
            // Loads the embedded image by its manifest name; GetManifestResourceStream returns
            // null if no resource has that name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream( "SelriVan.Comm.Chemray120.chemray120.png" );
        }

        #endregion
    }
}
