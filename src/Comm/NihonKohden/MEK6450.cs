using System;
using System.Collections.Generic;
using System.IO.Ports;
using LoggingService = SelriVan.Core.Services.LoggingService;
using SelriVan.Model;
using SelriVan.Model.Services;
using System.Text;
using System.Threading;

namespace SelriVan.Comm.NihonKohden
{
	/// <summary>
	/// Same framing and line-by-position parsing as MEK6318. Only the default test table differs:
	/// 20 tests, so a message needs at least 22 lines.
	/// </summary>
	[ModelId(10), ModelNameAttributte("MEK6450")]
	public class MEK6450 : InstrumentBase
    {
        private readonly string internalModelName;
        private const Parity DEFAULT_PARITY = Parity.Even;
        private System.Threading.Timer tmrSaveTrabajos;
        private const long SAVE_DELAY = 2500;
        private readonly Instrumento instrumento;

        private StringBuilder receiveBuffer;
        internal int lineaPrimerResultado = 2;

        public MEK6450(Instrumento instrumento)
		{
			this.instrumento = instrumento;
		}

        public MEK6450()
        {
            defaultParity = DEFAULT_PARITY;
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
        /// Extracts message. Invoca a ProcessMessage() y a metodos virtuales
        /// que pueden implementar otras clases derivadas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void sm_MessageReceived(object sender, SerialManagerMessageReceivedEventArgs e)
        {
            string message = e.Message;
            // A fresh buffer is started when the previous message was completed (buffer set to
            // null) or nothing has been accumulated yet.
            if (receiveBuffer == null || receiveBuffer.Length == 0)
            {
                receiveBuffer = new StringBuilder();
            }
            // Noise is removed per chunk before appending, so the buffer only ever holds framed
            // data and the gaps between frames are dropped.
            message = CleanMessageReceived(message);
            receiveBuffer.Append(message);
            // Only a chunk ending in ETX triggers processing. Any other chunk stays buffered until
            // a later chunk closes the message.
            if (message.EndsWith(ETX.ToString(), StringComparison.Ordinal))
                try
                {
                    ExtractAndProcessMessages(receiveBuffer.ToString());
                }
                finally
                {
                    // Reset only after processing, so a partial message is never discarded between
                    // chunks, and also when processing throws, so a bad message is not kept.
                    receiveBuffer = null;
                }
            else
                return;
        }


        /// <summary>
        /// El buffer de recepcion puede contener varios mensajes
        /// si se produce alguna anomalÃ­a en el programa o el analizador
        /// aqui se separa cada mensaje como prueba unitaria y se procesa
        /// cada uno por separado.
        /// </summary>
        /// <param name="fullMessage"></param>
        protected void ExtractAndProcessMessages(string fullMessage)
        {
            // RemoveEmptyEntries drops the empty piece after a trailing ETX. For example, STX A
            // ETX STX B ETX gives two pieces: STX A and STX B.
            var Mensajes = fullMessage.Split(new char[] { ETX }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Mensajes.Length; i++)
            {
                // A piece with leading junk is cut back to its first STX. A piece with no STX at
                // all stays as it is, and CheckMessage then rejects it.
                if (Mensajes[i][0] != STX)
                    Mensajes[i] = CleanStartMessage(Mensajes[i]);

                // Restauramos el ETX quitado por el split
                string message = CheckMessage(Mensajes[i] + ETX);
                // The first piece that is not framed stops the loop. Pieces already handled have
                // been transferred; the later ones are dropped.
                if (message == null)
                {
                    if (receiveBuffer != null)
                        OnLogMessage("Message received not recongnized se descarta:\n " + fullMessage);
                    return;
                }
                ProcessMessage(message);
            }
        }

        private string CleanStartMessage(string message)
        {
            // Keeps text from the first STX on. If STX is already at index 0 or is absent, the
            // message is returned unchanged.
            var STXposition = message.IndexOf(STX);
            if (STXposition > 0)
                message = message.Substring(STXposition);
            return message;
        }

        // Tries to remove noise data when receiving a multipart message (the PCLink produces noise)
        private string CleanMessageReceived(string message)
        {
            string ret = message;
            int startSearchAt = 0;
            // Removes every character between an ETX and the next STX, including anything after
            // the last ETX. For example, STX A ETX xx STX B ETX becomes STX A ETX STX B ETX. An
            // ETX at index 0 is not treated as a separator.
            int nextETXposition = ret.IndexOf(ETX, startSearchAt);
            while ((startSearchAt >= 0) && (nextETXposition > 0))
            {
                nextETXposition = ret.IndexOf(ETX, startSearchAt);
                if (nextETXposition > 0 && nextETXposition < ret.Length)
                {
                    // Look for next STX
                    int numCharsToDelete = 0;
                    for (int i = nextETXposition + 1; i < ret.Length; i++)
                    {
                        if (ret[i] == STX)
                            break;
                        numCharsToDelete++;
                    }
                    if (numCharsToDelete > 0)
                    {
                        ret = ret.Remove(nextETXposition + 1, numCharsToDelete);
                    }
                    // Jump to next ETX
                    startSearchAt = nextETXposition + 1;
                }
            }
            return ret;
        }

        /// <summary>
        /// En el caso de mensajes complejos se implementa un metodo virtual
        /// que gestiona un buffer, este metodo en el es el procesador basico
        /// y el de recepcion de mas bajo nivel.
        /// </summary>
        /// <param name="message"></param>
        protected virtual void ProcessMessage(string message)
        {
            // Null means the message had too few lines, so nothing is sent to the worklist.
            List<Trabajo> trabajos = ParseMessageInTrabajos(message);
            if (trabajos != null)
                ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
        }


        /// <summary>
        /// Operacion PreProcesaje del mensaje virtual para la
        /// implemenacion de clases hijas
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A newly created <see cref="T:System.String"/>.</returns>
        protected virtual string PreProcessMessage(string message)
        {
            return message;
        }

        /// <summary>
        /// Translates the result message from the instrument
        /// to a List<Trabajo> (Receive Transform Process)
        /// <para>Ejemplo descripción del mensaje (MEK6450)</para>
        /// <para>Message Received:[0x02] + Text + [0x03]</para>
        /// <para>Text : ack(0x06) + "10000180120-0000" + CR + CR LF + CR + CR </para>
        /// <para>    WBC	    6.98	10^3/μl</para>
        /// <para>    LY%	25.4	%</para>
        /// <para>    MO%	5.2		%</para>
        /// <para>    EO%	2.8		%</para>
        /// <para>    GR%	66.6	%</para>
        /// <para>    LY	1.77	10^3/μl</para>
        /// <para>    MO	0.36	10^3/μl</para>
        /// <para>    EO	0.20	10^3/μl</para>
        /// <para>    GR	4.65	10^3/μl</para>
        /// <para>    RBC	3.73	10^6/μl</para>
        /// <para>    HGB	12.2	g/d</para>
        /// <para>    HCT	33.5	%</para>
        /// <para>    MCV 90	fl</para>
        /// <para>    MCH 32.6	pg</para>
        /// <para>    MCHC	36.5	g/dl</para>
        /// <para>    RDW	15.5	%</para>
        /// <para>    PLT	82	10^3/μl</para>
        /// <para>    PCT	0.631	%</para>
        /// <para>    MPV	7.8	    fl</para>
        /// <para>    PDW	21.2	fl</para>
        /// <para>    "10000160120-0000 " = WorkInstrument:sampleNumber:time</para>
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected List<Trabajo> ParseMessageInTrabajos(string message)
        {
            List<Trabajo> trabajos = new List<Trabajo>();
            string msg = PreProcessMessage(message);
            if (string.IsNullOrEmpty(msg))
                return trabajos;

            // Lines are split on CR alone, so the LF of a CR LF pair stays at the start of the
            // next line. Trim removes it.
            string[] lineas = msg.Split('\r');
            int muestraId = 0; //--> 0 muestra no existe en SelriVan
            // One line per configured test plus the header lines. For example, the default table
            // of 20 tests with lineaPrimerResultado 2 needs at least 22 lines.
            var totalLineasEsperadas = instrumentInstance.Pruebas.Count + lineaPrimerResultado;
            if (lineas.Length < totalLineasEsperadas)
            {
                LogErrorLineasRecibidasIncorrectas(lineas, totalLineasEsperadas);
                return null;
	            
            }
            string sampleNo = lineas[1].Trim();

            int iLinea = 0;
            foreach (var prueba in instrumentInstance.Pruebas)
            {
                var trabajo = new Trabajo();
                // muestraId is fixed at 0 here, so every result is given the "sample does not
                // exist" state below, never "Resultado recibido".
                trabajo.MuestraId = muestraId; //--> 0 muestra no existe en SelriVan
                trabajo.TecnicaId = prueba.CodigoTecnicaSelriVan;
                trabajo.InstrumentoId = instrumentoId;
                trabajo.Muestra = BuildNumeroMuestra(sampleNo);
                trabajo.Estado = "Resultado recibido";
                if (muestraId <= 0)
                    trabajo.Estado = "La muestra no existe en SelriVan. Debe darla de alta";
                trabajo.FechaActualizacion = DateTime.Now;

                // Results are matched to tests by position only; the test code in the line is not
                // checked. The order of Pruebas must follow the order of lines the analyzer sends.
                string linea = lineas[iLinea + lineaPrimerResultado];
                SetResultadoYEstadoFromLinea(trabajo, linea);

                trabajos.Add(trabajo);
                iLinea++;
            }
            OnLogMessage("Recibida muestra: " + sampleNo);
            return trabajos;
        }

        protected void SetResultadoYEstadoFromLinea(Trabajo t, string linea)
        {
            // The result is the line with every L, C, !, H, * and F removed, then trimmed. For
            // example, " 6.98 H" gives "6.98", and the state gets " (H)".
            t.Resultado = linea.Replace("L", string.Empty).Replace("C", string.Empty).Replace("!", string.Empty).Replace("H", string.Empty).Replace("*", string.Empty).Replace("F", string.Empty).Trim();

            // Only the first flag found, checked in the order L, C, H, !, F, *, is added to the
            // state, even when a line carries several.
            if (linea.Contains("L"))
                t.Estado = t.Estado + " (L)";
            else if (linea.Contains("C"))
                t.Estado = t.Estado + " (C)";
            else if (linea.Contains("H"))
                t.Estado = t.Estado + " (H)";
            else if (linea.Contains("!"))
                t.Estado = t.Estado + " (!)";
            else if (linea.Contains("F"))
                t.Estado = t.Estado + " (F)";
            else if (linea.Contains("*"))
                t.Estado = t.Estado + " (*)";
        }

        private void LogErrorLineasRecibidasIncorrectas(string[] lineas, int totalLineasEsperadas)
        {
            OnLogMessage(string.Format("ERROR: Se han recibido menos lineas de datos de las esperadas; {0} cuando se esperaban {1}", lineas.Length, totalLineasEsperadas));
            OnLogMessage("ERROR: Compruebe que el instrumento instalado corresponde con el instrumento que hay conectado");
            LoggingService.LoggingService.Error(string.Format("ERROR: Se han recibido menos lineas de datos de las esperadas; {0} cuando se esperaban {1}", lineas.Length, totalLineasEsperadas));
            LoggingService.LoggingService.Error("ERROR: Compruebe que el instrumento instalado corresponde con el instrumento que hay conectado");
            for (var i = 0; i < lineas.Length; i++)
                LoggingService.LoggingService.Error(string.Format("{0}: {1}", ModelName, lineas[i]));
        }

        private void DisposeTimer()
        {
            // The timer is stopped before it is disposed so no callback fires in between. The
            // field is then set to null, so a second call would fail.
            tmrSaveTrabajos.Change(Timeout.Infinite, Timeout.Infinite);
            tmrSaveTrabajos.Dispose();
            tmrSaveTrabajos = null;
        }

        protected virtual string CheckMessage(string message)
        {
            // A message must start with STX and end with ETX. The returned text has both removed.
            if (message[0] != STX || message[message.Length - 1] != ETX)
            {
                return null;
            }
            return message.Substring(1, message.Length - 2);
        }

        /// <summary>
        /// Default mapping whose order is the order of the result lines. Some SelriVan codes differ
        /// from the instrument codes, for example MO% to MON%, PCT to PTC and MPV to VPM.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            IList<InstrumentoTecnica> pruebas = new List<InstrumentoTecnica>();
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "WBC", CodigoTecnicaSelriVan = "WBC" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "LY%", CodigoTecnicaSelriVan = "LY%" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MO%", CodigoTecnicaSelriVan = "MON%" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "EO%", CodigoTecnicaSelriVan = "EOS%" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "GR%", CodigoTecnicaSelriVan = "GR%" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "LY", CodigoTecnicaSelriVan = "LY" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MO", CodigoTecnicaSelriVan = "MO" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "EO", CodigoTecnicaSelriVan = "EO" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "GR", CodigoTecnicaSelriVan = "GR" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "RBC", CodigoTecnicaSelriVan = "RBC" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "HGB", CodigoTecnicaSelriVan = "HGB" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "HCT", CodigoTecnicaSelriVan = "HCT" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCV", CodigoTecnicaSelriVan = "MCV" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCH", CodigoTecnicaSelriVan = "MCH" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MCHC", CodigoTecnicaSelriVan = "MCHC" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "RDW", CodigoTecnicaSelriVan = "RDW" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "PLT", CodigoTecnicaSelriVan = "PLT" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "PCT", CodigoTecnicaSelriVan = "PTC" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "MPV", CodigoTecnicaSelriVan = "VPM" });
            pruebas.Add(new InstrumentoTecnica() { Instrumento = instrumento, CodigoTecnicaInstrumento = "PDW", CodigoTecnicaSelriVan = "PDW" });

            return pruebas;
        }

        #region IInstrument implementation


		public override System.IO.Stream GetImageStream()
		{
			// The name must match the embedded resource path, including case, or null is returned.
			return System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.NihonKohden.mek6450.png");
		}
		#endregion


	}
}
