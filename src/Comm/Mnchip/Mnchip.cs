using SelriVan.Comm.Hl7;
using SelriVan.Model;
using SelriVan.Model.Services;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace SelriVan.Comm.Mnchip
{
    /// <summary>
    /// Receives HL7 messages framed as VT + message + FS + CR. It acknowledges ORU^R01 result
    /// messages and turns their OBX segments into worklist results.
    /// </summary>
    [ModelId(70), ModelNameAttributte("Mnchip")]
    public class Mnchip : InstrumentBase, IInstrument, IDisposable
	{
		/// <summary>
		/// Protocolos pueden existir varios componentes (clases) 
		/// asociaddas a un protocolo, dando igual estre caso las comm serie el protocolo es encapuslado
		/// </summary>
		private readonly Instrumento instrumento;

        /// <summary>
        /// Es el contenedor de los datos que estan a la espera de que se
        /// procssen, en esta implementacion simple se comunica por el metodo
        /// ready ready y no hay un protocolo complejo
        /// </summary>
		protected string receiveBuffer;

		#region IComm implementation

		/// <summary>
		/// BUgfix : Dispara umn evento para el caso que la operacion de envio
		/// resulta fallida 
		/// </summary>
		public event EventHandler<EventArgs> MessageSendError;

        /// <summary>
        /// Flat list of pairs: instrument code, then SelriVan code. The length must stay even
        /// because BuildInitialTestTable reads entries i and i+1. Codes with an empty SelriVan code
        /// are not mapped to any SelriVan test.
        /// </summary>
        private readonly string[] builtInCodes = new string[] {
                "ALB",  "ALBU",     // Albúmina – DF-ALB (Albumin)
                "A/G",  "RAG",      // Ratio Albumina - Globulina (Ratio of Albumin to Globulin)  (A/G)
			    "ALP",  "ALP",      // Alkaline Phosphatase
                "ALT",  "GPT",      // Alanino Amino Transferasa (ALT/GPT)
			    "AMY",  "AMIL",     // Amilasa (AMY)
			    "AST",  "GOT",      // Aspartato Amino Transferasa (AST/GOT)
			    "BUN",  "UREA",     // Urea / Nitrógeno (BUN/UREA)
			    "BUN/CRE", "UR/C",   // Ratio Urea / Creatinina (Ratio of BUN to CRE)
			    "Ca2+", "CA",       // Calcio Total (Total Calcium)
			    "CHOL", "COLE",     // Colesterol (Colestherol)
			    "CK",   "CK",       // Croatina-Quinasa (CK)
			    "CRE",  "CREZ",     // Creatinina (CRE)
			    "DBIL", "",         // Bilirrubina Directa (Direct Bilirubin)
			    "GGT",  "GGT",      // Gamma-Glutamil Transpeptidasa (GGT)
			    "GLO",  "GLOB",     // Globulinas (GLOB)
			    "GLU",  "GLUC",      // Glucosa (GLU)
			    "IBIL", "",         // Bilirrubina Indirecta (Indirect Bilirubin)
			    "K",    "K",        // Potasio (K)
			    "LDH",  "LDH",      // Lactato Deshidrogenada (LDH)
			    "MG",   "MG",       // Magnesio (MG)
			    "NA",   "NA",       // Sodio (NA)
			    "P",    "P",        // Fosfato Inorgánico (IP)
			    "TBIL", "BILT",     // Bilirrubina Total (Total Bilirubin)
			    "TCO2", "",         // Dióxido de Carbono Total (Total Carbon Dioxide)
			    "TP",   "PROT"      // Proteínas Totales (Total Protein)
            };

		public Mnchip()
		{
		}

        public Mnchip(Instrumento instrument)
		{
			instrumento = instrument;
		}

		public override bool SupportsSendingData
		{
			get
			{
				return false;
			}
		}

		public override bool SupportsReceivingData
		{
			get
			{
				return true;
			}
		}

		public override bool AllowEditNumeroMuestra
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Ultra Simple Protocol
		/// UART es divindido por SerialManager en mensjaes completos y eso
		/// los envia a este metodo como message
		/// Luego simplemente acumula en un buffer por simpleza, pero deberiaa se
		/// comprobado el checksum
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void sm_MessageReceived(object sender, SerialManagerMessageReceivedEventArgs e)
		{
			// Data is appended until a full frame arrives. Chunks may split a frame anywhere.
			if (receiveBuffer == null)
				receiveBuffer = e.Message;
			else
				receiveBuffer += e.Message;
			ExtractMessagesInBuffer();
		}

        // iterative version
        private void ExtractMessagesInBuffer()
        {
            string message = string.Empty;
            string buffer = receiveBuffer.ToString();
            const Char SB = '\u000B';
            const Char EB = '\u001C';
            // Text before the first VT is skipped. If no FS follows yet, the method returns and
            // waits for more data.
            int iSB = buffer.IndexOf(SB);
            if (iSB >= 0)
            {
                iSB++;
                int iEB = buffer.IndexOf(EB, iSB);
                // An FS before the first VT is skipped; the search starts after the VT.
                if (iEB < iSB)
                    return;
                message = buffer.Substring(iSB, iEB - iSB);
                // remove the message before processing it, so one that throws is not kept
                receiveBuffer = receiveBuffer.Substring(iEB + 1);
                ProcessHl7Message(message);
                // Recurses once per complete frame, so several frames in one chunk are all
                // processed.
                ExtractMessagesInBuffer();
            }
        }

        /// <summary>
        /// Process the Hl7 message
        /// </summary>
        /// <param name="message"></param>
        protected virtual void ProcessHl7Message(string message)
        {
            Hl7Message hl7Message = Hl7.Hl7.CreateMessageFrom(message);
            string ackMessage = hl7Message.GetAckMessage(null).GetMessageString();
            string messageType = hl7Message.msh.GetField(Hl7_MSH_Segment.Fields.MessageType);
            switch (messageType)
            {
                case "ORU^R01":
                    // The ACK is sent before the results are extracted, so the analyzer is
                    // acknowledged even if extraction fails. ORM^O01 and other message types get
                    // no ACK.
                    sm.SendMessage(WrapMessage(ackMessage), 1000);
                    OnLogMessage(string.Format("Message {0} received", messageType));
                    ExtractFromOruR01(hl7Message);
                    break;

                case "ORM^O01":
                    OnLogMessage(string.Format("Message {0} received", messageType));
                    break;
                default:
                    OnLogMessage(string.Format("Unknown message type {0} received", messageType));
                    OnLogMessage(message);
                    break;
            }
        }

        private void ExtractFromOruR01(Hl7Message oruMessage)
        {
            // A processing id of Q marks a quality control run. Its results are never transferred.
            if (oruMessage.msh.GetField(Hl7_MSH_Segment.Fields.ProcessingId) == "Q")
            {
                OnLogMessage("Quality control message received. Ignoring message");
                return;
            }

            List<Trabajo> trabajos = new List<Trabajo>();
            List<ISegment> pids = oruMessage.GetSegments("PID");
            List<ISegment> obrs = oruMessage.GetSegments("OBR");
            // Only the first PID and OBR are used. The sample number comes from the PID patient
            // identifier list.
            Hl7_PID_Segment pidSegment = pids[0] as Hl7_PID_Segment;
            ISegment obrSegment = obrs[0];
            string sampleNo = pidSegment.GetField(Hl7_PID_Segment.Fields.PatientIdentifierList);

            foreach (ISegment segment in oruMessage.GetSegments("OBX"))
            {
                Hl7_OBX_Segment obx = segment as Hl7_OBX_Segment;
                // The test code is read from ObservationSubId, not from the observation
                // identifier.
                string codigoTecnicaInstrumento = obx.GetField(Hl7_OBX_Segment.Fields.ObservationSubId);
                string codigoTecnicaSelriVan = instrumentInstance.GetPruebaSelriVan(codigoTecnicaInstrumento);
                string resultado = obx.GetField(Hl7_OBX_Segment.Fields.ObservationValue);
                // Results whose code has no SelriVan code in the instrument's test table are logged
                // and skipped.
                if (string.IsNullOrEmpty(codigoTecnicaSelriVan))
                {
                    OnLogMessage(string.Format("Received result for {0}, but is ignored because there's no match in the instrument table", codigoTecnicaInstrumento));
                    continue;
                }
                Trabajo trabajo = new Trabajo();
                trabajo.InstrumentoId = instrumentoId;
                trabajo.ModeloId = ModelId;
                trabajo.Muestra = BuildNumeroMuestra(sampleNo);
                trabajo.TecnicaId = codigoTecnicaSelriVan;
                trabajo.Resultado = resultado;
                trabajos.Add(trabajo);
            }
            ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
        }

        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            IList<InstrumentoTecnica> pruebas = new List<InstrumentoTecnica>();
            // Steps two entries at a time, turning each pair into one test row.
            for (int i = 0; i < builtInCodes.Length; i += 2)
            {
                pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = builtInCodes[i], CodigoTecnicaSelriVan = builtInCodes[i + 1] });
            }
            return pruebas;
        }

        /// <summary>
        /// Wrap a message into SB/EB/CR
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string WrapMessage(string message)
        {
            const string SB = "\x0B";
            const string EB = "\x1C";
            const string CR = "\x0D";
            // The same VT/FS framing that ExtractMessagesInBuffer expects, with the closing CR
            // added.
            return string.Format("{0}{1}{2}{3}", SB, message, EB, CR);
        }

		#region IInstrument implementation


		public override System.IO.Stream GetImageStream()
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Mnchip.mnchip.png");
		}
		#endregion

        #endregion

	}
}
