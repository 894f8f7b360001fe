/*
 * Adapts one analyzer model to the shared ASTM layer: the Metrolab class plugs model-specific
 * header, patient, order and request records into the inherited Astm3 message building, and
 * supplies its test-code translation table and picture. Outgoing work goes through
 * GetAstmMessageFromTrabajos, while result requests are assembled by GetAstmMessageFromRecord as
 * header line, one request record, then terminator. The header object is created lazily and cached
 * in the inherited header field, and both request builders read that field, so
 * GetCustomInstrumentHeader must have run before them. The patient, order and request record
 * classes fill all their fields inside their constructors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelriVan.Comm.Astm;
using SelriVan.Model;
using NHibernate;
using System.IO;
using System.Reflection;

namespace SelriVan.Comm.Metrolab
{
    #region Actual Equipment Classes

    /// <summary>
    /// Model id 1 and the model name identify this analyzer type; the Dravotra models use ids 31 and
    /// 32, so each model class carries its own id.
    /// </summary>
    [ModelId(1)]
    [ModelNameAttributte("Metrolab")]
    public class Metrolab : Astm3, IInstrument
    {
        /// <summary>
        /// Instrument attached to every entry of the test table; only the instrument-taking
        /// constructor sets it, so with the parameterless constructor the table entries carry a
        /// null Instrumento.
        /// </summary>
        private readonly Instrumento instrumento;

        public event EventHandler<EventArgs> MessageSendError;

        public Metrolab()
            : base()
        {
        }

        /// <summary>
        /// Stores the instrument; the base parameterless constructor still runs implicitly before
        /// this body.
        /// </summary>
        public Metrolab(Instrumento instrumet)
        {
            instrumento = instrumet;
        }

        public Boolean SupportsSendingData
        {
            get { return true; }
        }

        public Boolean SupportsReceivingData
        {
            get { return true; }
        }

        public bool AllowEditNumeroMuestra
        {
            get { return false; }
        }

        /// <summary>
        /// Accepts every sample number, null and empty included, because the value is never
        /// inspected.
        /// </summary>
        public Boolean CheckNumeroMuestra(String numeroMuestra)
        {
            //No necesita chequear el maximo de caracteres.
            return true;
        }

        /// <summary>
        /// Creates the header on the first call and returns the cached instance afterwards; because
        /// the header fixes its message date in its constructor, the same date string is reused for
        /// as long as this instance is kept.
        /// </summary>
        protected override IHeader GetCustomInstrumentHeader()
        {
            if (header == null)
            {
                header = new Metrolab2300_Header();
            }

            return header;
        }

        /// <summary>
        /// Builds the model-specific patient record from the delimiter set, the patient and the
        /// sample number.
        /// </summary>
        protected override ASTM_PatientRecord CreatePatientRecord(string delimiterDefinition, Paciente paciente, String numeroMuesta, string doctorName)
        {
            return new Metrolab2300_PatientRecord(delimiterDefinition, paciente, numeroMuesta);
        }

        /// <summary>
        /// List form: all test codes go into the universal test id field of a single order record.
        /// </summary>
        protected override ASTM_OrderRecord CreateOrderRecord(String modelName, String delimiterDefinition, String muestraId, List<String> tecnicasId)
        {
            return new Metrolab2300_OrderRecord(modelName, delimiterDefinition, muestraId, tecnicasId);
        }

        /// <summary>
        /// Single-test form, giving the same field layout with one code.
        /// </summary>
        protected override ASTM_OrderRecord CreateOrderRecord(String modelName, String delimiterDefinition, String muestraId, String tecnicaId)
        {
            return new Metrolab2300_OrderRecord(modelName, delimiterDefinition, muestraId, tecnicaId);
        }

        /// <summary>
        /// Delegates entirely to an inherited helper; the message layout comes from that helper
        /// together with the Create factories above.
        /// </summary>
        protected override String GetAstmMessageFromTrabajos(List<Trabajo> listaTrabajos)
        {
            return GetAstmMessageFromTrabajo_MultipleTestsInOneOrderRecord(listaTrabajos);
        }

        /// <summary>
        /// Requests results between two times: the start is cut to midnight by .Date while the end
        /// keeps its time of day, so a start at 09:15 becomes 00:00 of that day. It reads
        /// header.DelimiterChars, so the header must already exist.
        /// </summary>
        protected override String GetAstmRequestMessageFromTrabajos(DateTime desde, DateTime hasta)
        {
            var requestRecord = new Metrolab2300_RequestRecord(header.DelimiterChars, desde.Date, hasta);
            return GetAstmMessageFromRecord(requestRecord.GetRecord());
        }

        /// <summary>
        /// Derives the request window from the FechaActualizacion values of the inherited trabajos
        /// field; the minimum starts at DateTime.MaxValue and the maximum at DateTime.MinValue, so
        /// the first item sets both.
        /// </summary>
        protected override String GetAstmRequestMessageFromTrabajos(List<Trabajo> listaTrabajos)
        {
            if (trabajos == null)
            {
                // A null trabajos logs a message and yields null instead of a request, so callers
                // must handle a null message.
                OnLogMessage("No hay trabajos que solicitar");
                return null;
            }
            else
            {
                var maxDate = DateTime.MinValue;
                var minDate = DateTime.MaxValue;
                trabajos.ForEach(t => { if (t.FechaActualizacion < minDate)minDate = t.FechaActualizacion; if (t.FechaActualizacion > maxDate)maxDate = t.FechaActualizacion; });

                // The start is midnight of the earliest update and AddDays(1) moves the end to the
                // midnight after the latest update, so updates at 08:00 and 17:30 on one day give
                // a window covering that whole day.
                var requestRecord = new Metrolab2300_RequestRecord(header.DelimiterChars, minDate.Date, maxDate.Date.AddDays(1));
                return GetAstmMessageFromRecord(requestRecord.GetRecord());
            }
        }

        /// <summary>
        /// Concatenates the header line, the given record and the terminator, in that order; both
        /// request builders share it, and it needs the cached header to be present.
        /// </summary>
        private string GetAstmMessageFromRecord(string record)
        {
            var sb = new StringBuilder();
            sb.Append(header.GetHeader());
            sb.Append(record);      //Usados por todos los instrumentos.
            sb.Append(header.GetTerminator());
            return sb.ToString();
        }

        /// <summary>
        /// Returns 42 pairs, instrument code first and system code second; most are identical, but
        /// some are renamed, for example COLEST to COLE, TRANS to TRF, FR to RF, ATINM to AT3 and
        /// PRORIN to OPRT.
        /// </summary>
        protected override IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            //Definir las tablas de traslado entre Tecnicas del Instrumento y CodigoInterno del Sistema.
            List<InstrumentoTecnica> retorno = new List<InstrumentoTecnica>();
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALP", CodigoTecnicaSelriVan = "ALP" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "AMIL", CodigoTecnicaSelriVan = "AMIL" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ASO", CodigoTecnicaSelriVan = "ASO" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BID", CodigoTecnicaSelriVan = "BID" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "BILT", CodigoTecnicaSelriVan = "BILT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CA", CodigoTecnicaSelriVan = "CA" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "COLEST", CodigoTecnicaSelriVan = "COLE" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CREZ", CodigoTecnicaSelriVan = "CREZ" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "FE", CodigoTecnicaSelriVan = "FE" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "FERR", CodigoTecnicaSelriVan = "FERR" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GGT", CodigoTecnicaSelriVan = "GGT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GLUC", CodigoTecnicaSelriVan = "GLUC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GOT", CodigoTecnicaSelriVan = "GOT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "GPT", CodigoTecnicaSelriVan = "GPT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "HDL", CodigoTecnicaSelriVan = "HDL" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LDH", CodigoTecnicaSelriVan = "LDH" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "P", CodigoTecnicaSelriVan = "P" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "TRANS", CodigoTecnicaSelriVan = "TRF" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "TRIG", CodigoTecnicaSelriVan = "TRIG" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "UREA", CodigoTecnicaSelriVan = "UREA" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "URIC", CodigoTecnicaSelriVan = "URIC" });
            // The instrument code contains a space while the system code ABIL does not, so
            // matching must use the exact text including the space.
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "A BIL", CodigoTecnicaSelriVan = "ABIL" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ALBU", CodigoTecnicaSelriVan = "ALBU" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "AMON", CodigoTecnicaSelriVan = "AMON" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "ATINM", CodigoTecnicaSelriVan = "AT3" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CK", CodigoTecnicaSelriVan = "CK" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CLIN", CodigoTecnicaSelriVan = "CLIN" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "CLOR", CodigoTecnicaSelriVan = "CLOR" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "FR", CodigoTecnicaSelriVan = "RF" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "FRUC", CodigoTecnicaSelriVan = "FRUC" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "IGA", CodigoTecnicaSelriVan = "IGA" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "IGE", CodigoTecnicaSelriVan = "IGE" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "IGG", CodigoTecnicaSelriVan = "IGG" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "IGM", CodigoTecnicaSelriVan = "IGM" });
            // The -GN suffix of LACT-GN and LDL-GN is dropped on the system side.
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LACT-GN", CodigoTecnicaSelriVan = "LACT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LDL-GN", CodigoTecnicaSelriVan = "LDL" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "LIP", CodigoTecnicaSelriVan = "LIP" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MALBUN", CodigoTecnicaSelriVan = "MALB" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "MG", CodigoTecnicaSelriVan = "MG" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PCR", CodigoTecnicaSelriVan = "PCR" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PRORIN", CodigoTecnicaSelriVan = "OPRT" });
            retorno.Add(new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = "PROT", CodigoTecnicaSelriVan = "PROT" });
            return retorno;
        }

        /// <summary>
        /// Not marked override, unlike the Dravotra models; the resource name must match the
        /// embedded picture exactly, or the call returns null.
        /// </summary>
        public Stream GetImageStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("SelriVan.Comm.Metrolab.Metrolab2300.png");
        }
    }

    #endregion
    #region Specialized ASTM Record

    /// <summary>
    /// Header record whose delimiter set is fixed to |\^&amp;; under ASTM these are the field,
    /// repeat, component and escape delimiters, which the order records use when joining test
    /// codes.
    /// </summary>
    public class Metrolab2300_Header : ASTM_Header
    {
        public Metrolab2300_Header()
            : base()
        {
            SetField(Fields.DelimiterDefinition, @"|\^&");
            SetField(Fields.SenderNameId, @"Software version 1.0");
            // Only the date is written, and it is taken once, when the header object is built.
            SetField(Fields.MessageDateTime, DateTime.Now.ToString("yyyyMMdd"));
            SetField(Fields.ProcessingId, "P");             //P - Production (bidirectional)
        }

        /// <summary>
        /// Returns the terminator code, the field delimiter, 1, the field delimiter again, c and a
        /// carriage return; with the | delimiter that is the code followed by |1|c and \r.
        /// </summary>
        public override String GetTerminator()
        {
            //Como no se que es el OE, pongo un 1 o pongo todo lo que este. (separated with "\");
            return headerTerminatorCode + FieldDelimiter + "1" + FieldDelimiter + "c" + '\r';
        }
    }

    public class Metrolab2300_PatientRecord : ASTM_PatientRecord
    {
        /// <summary>
        /// Uses the sample number as the practice patient id and the patient's ToString text as the
        /// name.
        /// </summary>
        public Metrolab2300_PatientRecord(String delimiterDefinition, Paciente paciente, String numeroMuesta)
            :base(delimiterDefinition)
        {
            SetField(Fields.PracticePatientId, numeroMuesta);
            
            //No mandamos sexo, especie ni raza.
            
            SetField(Fields.PatientName, paciente != null ? paciente.ToString() : "Patient name not assigned");
            // Names over 30 characters are cut to their first 30; the 25-character placeholder
            // used when no patient is given passes unchanged.
            if (GetField(Fields.PatientName).Length > 30)   //Maximo largo del campo.
            {
                SetField(Fields.PatientName, GetField(Fields.PatientName).Substring(0, 30));     //Se truncar el nombre del usuario.
            }

            // These four fields are set to empty explicitly rather than left to whatever the base
            // record holds.
            SetField(Fields.BirthDate, String.Empty);   //No viene en Rec. de cab. del paciente
            SetField(Fields.DoctorId, String.Empty);    //No viene en Rec. de cab. del paciente
            SetField(Fields.Diagnosys, String.Empty);   //No viene en Rec. de cab. del paciente
            SetField(Fields.Location, String.Empty);    //No viene en Rec. de cab. del paciente
        }
    }

    public class Metrolab2300_OrderRecord : ASTM_OrderRecord
    {
        public Metrolab2300_OrderRecord(String modelName, String delimiterDefinition, String muestraId, List<String> tecnicasId)
            : base(delimiterDefinition)
        {
            // The sample id is right-padded with spaces to 12 characters, so A123 gains 8 spaces;
            // longer ids are kept whole, and a null id throws.
            SetField(Fields.SpecimenId, muestraId.PadRight(12, ' '));
            SetField(Fields.ActionCode, "A");

            // Each code is written as three component delimiters, the code and a repeat delimiter;
            // with ^ and \ the list GLUC, UREA becomes ^^^GLUC\^^^UREA\ and the Substring below
            // drops the trailing \. An empty list leaves an empty string, which Substring rejects,
            // so at least one code is required.
            String universalTestId = String.Empty;
            foreach (var tecnicaId in tecnicasId)
            {
                universalTestId += "" + componentDelimiter + componentDelimiter + componentDelimiter + tecnicaId + repeatDelimiter;
            }
            universalTestId = universalTestId.Substring(0, universalTestId.Length - 1);
            SetField(Fields.UniversalTestId, universalTestId);

            SetField(Fields.ReportTypes, "Q");
        }

        public Metrolab2300_OrderRecord(String modelName, String delimiterDefinition, String muestraId, String tecnicaId)
            : base(delimiterDefinition)
        {
            SetField(Fields.SpecimenId, muestraId.PadRight(12, ' '));
            SetField(Fields.ActionCode, "A");

            // Same layout as the list constructor for one code: ^^^GLUC\ is trimmed back to
            // ^^^GLUC, so the record never ends with a separator.
            String universalTestId = "" + componentDelimiter + componentDelimiter + componentDelimiter + tecnicaId + repeatDelimiter;
            universalTestId = universalTestId.Substring(0, universalTestId.Length - 1);
            SetField(Fields.UniversalTestId, universalTestId);

            SetField(Fields.ReportTypes, "Q");
        }
    }

    public class Metrolab2300_RequestRecord : ASTM_RequestRecord
    {
        public Metrolab2300_RequestRecord(String delimiterDefinition, DateTime fechaInicial, DateTime fechaFinal)
            : base(delimiterDefinition)
        {
            // Sequence 1, with ALL as both the range id and the test id, so the time window is the
            // only filter set here.
            SetField(Fields.SecuenceNumber, "1");
            SetField(Fields.StartRangeId, "ALL");
            SetField(Fields.UniversalTestId, "ALL");
            // Both ends use yyyyMMddHHmmss, so a midnight value ends in 000000 and the end keeps
            // any time of day it was given.
            SetField(Fields.BeginRequestResultsDateTime, fechaInicial.ToString("yyyyMMddHHmmss"));
            SetField(Fields.EndRequestResultsDateTime, fechaFinal.ToString("yyyyMMddHHmmss"));
        }
    }

    /// <summary>
    /// Adds nothing beyond passing the delimiter definition to the base result record.
    /// </summary>
    public class Metrolab2300_ResultRecord : ASTM_ResultRecord
    {
        public Metrolab2300_ResultRecord(String delimiterDefinition)
            : base(delimiterDefinition)
        {
        }
    }

    #endregion
}
