/*
 * Receives pipe-delimited result records from this analyser over serial and turns each record into
 * one lab work item; the model does not send data. Serial chunks pile up in receiveBuffer until a
 * chunk ends with CR. The whole buffer is then split into CR-terminated lines. Each line with a
 * pipe goes through ProcessMessage, which parses it and transfers a list of at most one Trabajo.
 * ParseMessageInTrabajos reads the sample id, test code and result from fixed pipe positions.
 * Unlike the Dravotra models, the constructors set no FIN_DE_TRAMA, because this class does its
 * framing itself in sm_MessageReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Humastar
{
    [ModelId(99)]
    [ModelNameAttributte("HumastarH150")]
    public class HumastarH150 : InstrumentBase
    {
        private System.Threading.Timer tmrSaveTrabajos;
        /// <summary>
        /// Copied into each test-table entry; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly Instrumento instrumento;

        public HumastarH150(Instrumento instrumento)
        {
            this.instrumento = instrumento;
        }

        public HumastarH150()
        {
        }

        /// <summary>
        /// Receive-only model: no worklists are sent, and the sample number cannot be edited.
        /// </summary>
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

        /// <summary>
        /// Holds serial chunks between events; null or empty means no record is waiting, and a new
        /// builder is then started.
        /// </summary>
        private StringBuilder receiveBuffer;

        internal int lineaPrimerResultado = 2;

        /// <summary>
        /// Example: chunks "A1234|…" and "…|98" plus CR arrive in two events. The first is only
        /// buffered, and the second completes the buffer, which is processed as one text and then
        /// discarded.
        /// </summary>
        protected override void sm_MessageReceived(object sender, SerialManagerMessageReceivedEventArgs e)
        {
            string message = e.Message;

            if (receiveBuffer == null || receiveBuffer.Length == 0)
            {
                receiveBuffer = new StringBuilder();
            }

            receiveBuffer.Append(message);

            // Only the last character of the newest chunk is checked, so a CR in the middle of a
            // chunk does not trigger processing until a chunk ends with CR.
            if (!message.EndsWith("" + CR))
            {
                return;
            }
            ExtractAndProcessMessages(receiveBuffer.ToString());
            // Cleared after processing so the next chunk starts a new buffer, even if parsing
            // produced nothing.
            receiveBuffer = null;
        }

        protected void ExtractAndProcessMessages(string fullMessage)
        {
            // Removing empty entries skips the blank pieces left by consecutive CRs.
            string[] multipleMessages = fullMessage.Split(new[] { CR }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < multipleMessages.Length; i++)
            {
                // IndexOf > 0 requires a '|' after at least one character, so a line with no pipe,
                // or one starting with '|', is ignored. Each kept line is transferred on its own.
                if(multipleMessages[i].IndexOf("|")>0)
                ProcessMessage(multipleMessages[i]);
            }            
        }

        protected virtual void ProcessMessage(string message)
        {
            var trabajos = ParseMessageInTrabajos(message);
            ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
        }

        /// <summary>
        /// Example: "xx1234|a|b|c|d|e|f|g|GLU|h|98" gives sample "1234" (field 0 from character 2),
        /// test "GLU" (field 8), which the table pairs with GLUC, and result "98" (field 10).
        /// </summary>
        protected List<Trabajo> ParseMessageInTrabajos(string message)
        {
            var trabajos = new List<Trabajo>();
            // StringSplitOptions.None keeps empty fields, so positions stay fixed. A record with
            // fewer than eleven fields, or a field 0 shorter than two characters, throws.
            string[] fields = message.Split(new[] { '|' }, StringSplitOptions.None);
            string numeroMuestraString = fields[0].Substring(2); //sample id
            string codigoTecnicaInstrumento = fields[8];
            string resultado = fields[10];
            string codigoTecnicaSelriVan = instrumentInstance.GetPruebaSelriVan(codigoTecnicaInstrumento);
            var trabajo = new Trabajo();
            trabajo.TecnicaId = codigoTecnicaSelriVan;
            trabajo.InstrumentoId = instrumentoId;       
            trabajo.Muestra = BuildNumeroMuestra(numeroMuestraString.Trim());
            trabajo.Resultado = resultado;
            trabajo.Estado = "Resultado recibido";
            trabajo.FechaActualizacion = DateTime.Now;
            // The Trabajo is built before this check but is added only for a non-blank sample id;
            // a blank id is logged and an empty list is returned, which ProcessMessage still
            // transfers.
            if (string.IsNullOrWhiteSpace(numeroMuestraString))
            {
                OnLogMessage("Recibida mensaje sin número de muestra");
                return trabajos;
            }
            // The log shows the untrimmed sample id, while the Trabajo receives the trimmed one.
            OnLogMessage(string.Format("Recibida muestra <{0}> Técnica <{1}> Resultado <{2}>",numeroMuestraString,codigoTecnicaInstrumento,resultado));
            trabajos.Add(trabajo);          

            return trabajos;
        }

        protected virtual string CheckMessage(string message)
        {
            if (message[0] != STX || message[message.Length - 1] != ETX)
            {
                return null;
            }
            return message.Substring(1, message.Length - 2);
        }

        /// <summary>
        /// Pairs analyser test codes with lab codes; several analyser codes here are paired with an
        /// empty lab code.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            var testMaps = new List<InstrumentoTecnica>();
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ACPT", CodigoTecnicaSelriVan = "" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALB", CodigoTecnicaSelriVan = "ALBU" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALBH", CodigoTecnicaSelriVan = "" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "AMY", CodigoTecnicaSelriVan = "AMIL" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "APDEA", CodigoTecnicaSelriVan = "ALP" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BILDA", CodigoTecnicaSelriVan = "BID" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BILTA", CodigoTecnicaSelriVan = "BILT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CA", CodigoTecnicaSelriVan = "CA" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CHOL", CodigoTecnicaSelriVan = "COLE" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CK", CodigoTecnicaSelriVan = "CK" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CKMB", CodigoTecnicaSelriVan = "" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CREAA", CodigoTecnicaSelriVan = "" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CREAEZ", CodigoTecnicaSelriVan = "CREZ" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CRP", CodigoTecnicaSelriVan = "PCR" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CYSTC", CodigoTecnicaSelriVan = "" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "FET", CodigoTecnicaSelriVan = "FE" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GGT", CodigoTecnicaSelriVan = "GGT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GLU", CodigoTecnicaSelriVan = "GLUC" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GOT", CodigoTecnicaSelriVan = "GOT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GPT", CodigoTecnicaSelriVan = "GPT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HDL", CodigoTecnicaSelriVan = "HDL" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LDH", CodigoTecnicaSelriVan = "LDH" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LDL", CodigoTecnicaSelriVan = "LDL" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MG", CodigoTecnicaSelriVan = "MG" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "P", CodigoTecnicaSelriVan = "P" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "POTEZ", CodigoTecnicaSelriVan = "K" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PROT", CodigoTecnicaSelriVan = "PROT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "SODEZ", CodigoTecnicaSelriVan = "NA" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "TRIG", CodigoTecnicaSelriVan = "TRIG" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UAP", CodigoTecnicaSelriVan = "URIC" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UREAUV", CodigoTecnicaSelriVan = "UREA" });
            return testMaps;
        }

        public override Stream GetImageStream()
        {
            // The embedded picture is looked up by manifest name; GetManifestResourceStream
            // returns null if no resource has that name.
            return
                Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "SelriVan.Comm.Humastar.humastar150.png");
        }
    }

	
}
