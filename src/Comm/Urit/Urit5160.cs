/*
 * Receives hematology results as HL7 messages framed by the VT and FS control characters, and does
 * not send orders. Incoming chunks are added to a buffer, whole frames are cut out and parsed, and
 * an acknowledgement goes back for each one. Only ORU^R01 messages that are not quality control
 * become work results. Each OBX observation is mapped to a SelriVan test, all results of one
 * message are transferred together, and the test table is built from a flat array of code pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelriVan.Comm.Hl7;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Urit
{
    [ModelId(74)]
    [ModelNameAttributte("Urit5160")]
    public class Urit5160 : InstrumentBase
    {
        public event EventHandler<System.EventArgs> MessageSendError;
        /// <summary>
        /// The entries are read in pairs: the even entry is the instrument's code and the following
        /// odd entry is the SelriVan code. The 48 entries therefore give 24 table rows, and the
        /// count must stay even. Most pairs repeat the same code, but BASO# maps to BAS#.
        /// </summary>
        private readonly string[] builtInCodes = new[] { "WBC", "WBC", "LYM", "LYM", "MON", "MON", "NEU", "NEU", "EOS", "EOS", "BAS", "BAS", "LYM#", "LYM#", "MON#", "MON#", "NEU#", "NEU#", "EOS#", "EOS#", "BASO#", "BAS#", "RBC", "RBC", "HGB", "HGB", "HCT", "HCT", "MCV", "MCV", "MCH", "MCH", "MCHC", "MCHC", "RDW_CV", "RDW_CV", "RDW_SV", "RDW_SV", "PLT", "PLT", "MPV", "MPV", "PDW", "PDW", "PCT", "PCT", "P_LCR", "P_LCR" };
        readonly Model.Instrumento instrumento;
        /// <summary>
        /// Holds received text that does not yet form a complete VT…FS frame, and it persists
        /// between calls so that a frame split across chunks is joined.
        /// </summary>
        protected string receiveBuffer;

        public Urit5160()
        {
        }

        public Urit5160(Model.Instrumento instrument)
        {
            this.instrumento = instrument;
        }

        public override bool SupportsSendingData
        {
            get { return false; }
        }

        public override bool SupportsReceivingData
        {
            get { return true; }
        }

        public override bool AllowEditNumeroMuestra
        {
            get { return false; }
        }
        
        protected override void sm_MessageReceived(object sender, SerialManagerMessageReceivedEventArgs e)
        {
            if (receiveBuffer == null) receiveBuffer = e.Message;
            else receiveBuffer += e.Message;

            ExtractMessagesInBuffer();
        }

        private void ExtractMessagesInBuffer()
        {
            var messageReceived = string.Empty;
            var bufferReceive = receiveBuffer.ToString();
            // When the buffer holds no VT, nothing is removed and the text stays buffered until a
            // VT arrives.
            var indexStart = bufferReceive.IndexOf((char)ControlCodes.VT);
            if (indexStart >= 0)
            {
                indexStart++;
                var indexEnd = bufferReceive.IndexOf((char)ControlCodes.FS, indexStart);
                // When no FS follows the VT, IndexOf returns -1 and the frame is incomplete, so
                // the buffer is left untouched and is retried when more data arrives.
                if (indexEnd < indexStart)
                    return;
                messageReceived = bufferReceive.Substring(indexStart, indexEnd - indexStart);
                ProcessHl7Message(messageReceived);
                indexStart--;
                // Everything up to and including FS is dropped, including any bytes before the VT,
                // and the method then repeats for further frames. For "\r<VT>A<FS>\r<VT>B", frame
                // "A" is processed and "\r<VT>B" is kept waiting for its FS.
                receiveBuffer = receiveBuffer.Substring(indexEnd + 1);
                ExtractMessagesInBuffer();
            }
           
        }

        protected virtual void ProcessHl7Message(string message)
        {
            var messageReceived = Hl7.Hl7.CreateMessageFrom(message);
            // The acknowledgement is built and sent in the same VT…FS framing plus a trailing CR
            // before the message type is examined, so every parsed message is acknowledged
            // whatever its type.
            var msgOut = messageReceived.GetAckMessage(null).GetMessageString();
            sm.SendMessage((char)ControlCodes.VT + msgOut + (char)ControlCodes.FS + "\r", 1000);
            var msgTypeId = messageReceived.msh.GetField(Hl7_MSH_Segment.Fields.MessageType);

            // Only ORU^R01 produces results. ORM^O01 is only logged, and any other type is logged
            // together with its raw text.
            switch (msgTypeId)
            {
                case "ORU^R01":
                    OnLogMessage(string.Format("Message {0} received", msgTypeId));

                    ExtractFromOruR01(messageReceived);
                    break;
                case "ORM^O01":
                    OnLogMessage(string.Format("Message {0} received", msgTypeId));
                    break;
                default:
                    OnLogMessage(string.Format("Unknown message type {0} received", msgTypeId));
                    OnLogMessage(message);
                    break;
            }
        }

        private void ExtractFromOruR01(Hl7Message oruMessage)
        {
            // A processing id of Q marks quality control, so such messages are acknowledged but
            // produce no results.
            if (oruMessage.msh.GetField(Hl7_MSH_Segment.Fields.ProcessingId) == "Q")
            {
                OnLogMessage("Quality control message received. Ignoring message");
                return;
            }

            var trabajos = new List<Trabajo>();

            // The sample id comes from the first OBR segment's filler order number, so the message
            // must hold at least one OBR, and every OBX result in it gets this sample.
            var obrSegment = oruMessage.GetSegments("OBR")[0] as Hl7_OBR_Segment;
            var muestraId = obrSegment.GetField(Hl7_OBR_Segment.Fields.FillerOrderNumber);

            var obxSegments = oruMessage.GetSegments("OBX");

            foreach (Hl7_OBX_Segment segment in obxSegments) {
               
                var pruebaInstrumento = segment.GetField(Hl7_OBX_Segment.Fields.ObservationIdentifier); 
                // A null or empty lookup means the code has no match in the instrument table, and
                // that result is logged and skipped rather than transferred.
                var pruebaSelrivan = instrumentInstance.GetPruebaSelriVan(pruebaInstrumento);
                var resultado = segment.GetField(Hl7_OBX_Segment.Fields.ObservationValue);
                if (string.IsNullOrEmpty(pruebaSelrivan))
                    OnLogMessage(string.Format("Received result for {0}, but is ignored because there's no match in the instrument table", pruebaInstrumento));
                else
                {
                    Trabajo trabajo = new Trabajo()
                    {
                        InstrumentoId = this.instrumentoId,
                        ModeloId = this.ModelId,
                        Muestra = BuildNumeroMuestra(muestraId),
                        TecnicaId = pruebaSelrivan,
                        Resultado = resultado,
                    };

                               
                    trabajos.Add(trabajo);
                }
            }
            // All mapped results go out in one transfer, and the transfer is called even when no
            // OBX matched and the list is empty.
            ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
        }

        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            IList<InstrumentoTecnica> table = new List<InstrumentoTecnica>();

            // The loop steps by two so that each pass uses one code pair, and an odd array length
            // would make index + 1 run past the end.
            for (int index = 0; index < builtInCodes.Length; index += 2)
            {
                table.Add(new InstrumentoTecnica()
                              {
                                  Instrumento = instrumento,
                                  CodigoTecnicaInstrumento = builtInCodes[index],
                                  CodigoTecnicaSelriVan = builtInCodes[index + 1],
                              });
            }

            return table;
        }
        public override Stream GetImageStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Urit.5160.png");
        }
    }
}
