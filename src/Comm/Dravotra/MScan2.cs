/*
 * Turns a text result report from this analyser into lab work items and passes them on; the model
 * only receives data and never sends any. Each incoming message goes from MensajeRecibido to
 * ProcessMessage, which parses it and hands the list to the IListaTrabajoAMuestrasService resolved
 * through ResolveType. The report is split into carriage-return lines. The sample id comes from
 * the fifth line and is applied to every result. Result lines are those containing ';' after a row
 * of equals signs. BuildInitialTestTable supplies the pairs that relate analyser test codes to the
 * lab's codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Dravotra
{
    [ModelId(33)]
    [ModelNameAttributte("MScanII")]
    public class MScan2 : InstrumentBase
    {
        /// <summary>
        /// Copied into every test-table entry; it stays null when the parameterless constructor is
        /// used, so the entries built then have a null Instrumento.
        /// </summary>
        private readonly Instrumento instrumento;

        public MScan2(Instrumento instrumento)
        {
            this.instrumento = instrumento;
            // EOT becomes this model's end-of-frame marker, and both constructors set it, so
            // framing is the same whichever constructor is called.
            FIN_DE_TRAMA = EOT.ToString();
        }

        public MScan2()
        {
            FIN_DE_TRAMA = EOT.ToString();
        }

        /// <summary>
        /// Receive-only model: it never sends worklists, and the sample number on its results is
        /// not editable.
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

        protected override void MensajeRecibido(string message)
        {
            ProcessMessage(message);
        }

        /// <summary>
        /// Virtual so a derived model can change how results are delivered; the parsed list is
        /// transferred even when parsing returned it empty.
        /// </summary>
        protected virtual void ProcessMessage(string message)
        {
            var trabajos = ParseMessageInTrabajos(message);
            ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
        }

        /// <summary>
        /// Builds one Trabajo per result line, all sharing the sample id, this instrument's id, the
        /// model id and the current local time.
        /// </summary>
        protected List<Trabajo> ParseMessageInTrabajos(string message)
        {
            var trabajos = new List<Trabajo>();
            char[] separadorLinea = {';'};
            // Empty entries are removed, so indexes count only non-empty lines; a report with
            // fewer than five of them throws IndexOutOfRangeException at lines[4], as does a fifth
            // line without any ';'.
            var lines = message.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            var campos = lines[4].Split(separadorLinea);
            string numeroMuestraString = campos[1]; //sample id

            //Buscar la fila que separa la información genera del paciente de los resultados
            var posicion = CalcFirstLineResults(lines);
            // With no separator row there are no results: the empty list is returned, and
            // ProcessMessage still transfers it.
            if (posicion < 0)
                return trabajos;

            for (int i = posicion; i < lines.Length; i++)
            {
                // Only lines containing ';' count as results, and other lines after the separator
                // are skipped; a result line with fewer than four fields throws at campos[3].
                if (lines[i].IndexOf(separadorLinea[0]) >= 0)
                {
                    campos = lines[i].Split(separadorLinea);
                    var trabajo = new Trabajo();

                    trabajo.Muestra = BuildNumeroMuestra(numeroMuestraString);
                    // Example: for the line "ALT ; a ; b ; 45 ", field 0 trims to "ALT", which the
                    // table pairs with GPT, and field 3 trims to the result "45".
                    trabajo.TecnicaId = instrumentInstance.GetPruebaSelriVan(campos[0].Trim());
                    trabajo.Resultado = campos[3].Trim();
                    trabajo.InstrumentoId = instrumentoId;
                    trabajo.FechaActualizacion = DateTime.Now;
                    trabajo.ModeloId = ModelId;

                    trabajos.Add(trabajo);
                }
            }

            return trabajos;
        }

        /// <summary>
        /// Returns the index of the line just after the separator, or logs and returns -1 when
        /// there is none. The search starts at index 7, so a separator earlier than that is never
        /// found. The match is exact: the line must be exactly thirty '=' characters with nothing
        /// else.
        /// </summary>
        private int CalcFirstLineResults(string[] lines)
        {
            const int lineaInicio = 7;
            var endLineSeparator = new string('=', 30);

            for (int i = lineaInicio; i < lines.Length; i++)
            {
                if (lines[i] == endLineSeparator)
                {
                    return i + 1;
                }
            }

            OnLogMessage("No se ha encontrado la linea de separación de resultados");
            return -1; // Error
        }

        /// <summary>
        /// Maps each MScan test code (left) to the lab's own code (right). Lookups through
        /// GetPruebaSelriVan compare against the trimmed code from field 0.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            var testMaps = new List<InstrumentoTecnica>();
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALP", CodigoTecnicaSelriVan = "ALP" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GGT", CodigoTecnicaSelriVan = "GGT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "AST", CodigoTecnicaSelriVan = "GOT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALT", CodigoTecnicaSelriVan = "GPT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "AMY", CodigoTecnicaSelriVan = "AMIL" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UREA", CodigoTecnicaSelriVan = "UREA" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GLU", CodigoTecnicaSelriVan = "GLUC" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PHOS", CodigoTecnicaSelriVan = "P" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CA++", CodigoTecnicaSelriVan = "CA" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CHOL", CodigoTecnicaSelriVan = "COLE" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UA", CodigoTecnicaSelriVan = "URIC" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CK", CodigoTecnicaSelriVan = "CK" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CRE", CodigoTecnicaSelriVan = "CREZ" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "TBIL", CodigoTecnicaSelriVan = "BILT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "TP", CodigoTecnicaSelriVan = "PROT" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GLOB", CodigoTecnicaSelriVan = "GLOB" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "A/G", CodigoTecnicaSelriVan = "RAG" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UR/C", CodigoTecnicaSelriVan = "UR/C" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "T4", CodigoTecnicaSelriVan = "T4" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CO2", CodigoTecnicaSelriVan = "CO2" });
            testMaps.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALB", CodigoTecnicaSelriVan = "ALBU" });
            return testMaps;
        }

        public override Stream GetImageStream()
        {
            // The image is looked up by its manifest resource name; GetManifestResourceStream
            // returns null when the assembly has no resource of that name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Dravotra.mscan.png");
        }
    }
}
