/*
 * Drives the analyzer through the ASTM layer of its base class and supplies the parts specific to
 * this model. The overrides produce a Dirui header, patient records and order records that carry
 * one test each. They also build a request message for a date range and answer an unavailable test
 * with an empty ENQ/EOT transmission. Each received result record becomes a Trabajo whose test
 * code comes straight from the result's UniversalTestId and whose status gathers any attached
 * comments. These results are collected in ResultadosRecibidos. Dirui_Header fixes the delimiter
 * definition and the terminator record text.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using SelriVan.Comm.Astm;
using SelriVan.Comm.Hl7;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Model;
using SelriVan.Model.Services;

namespace SelriVan.Comm.Dirui {
    [ModelId( 37 )]
    [ModelNameAttributte( "Dirui_CS240" )]
    public class Cs240 : Astm3, IInstrument {

        /// <summary>
        /// Instrument put on each default test-table entry; it is null when the object is built
        /// through the parameterless constructor.
        /// </summary>
        private readonly Instrumento instrumento;

        public event EventHandler<EventArgs> MessageSendError;

        /// <summary>
        /// Pairs of an instrument test code followed by its SelriVan code. BuildInitialTestTable
        /// reads them two at a time, so the length must stay even; for example, ALT maps to GPT.
        /// </summary>
        private readonly string[] builtInCodes = {"ACBI", "ABIL",
                                                    "ALB", "ALBU",
                                                    "ALP", "ALP",
                                                    "ALT", "GPT",
                                                    "AMY", "AMIL",
                                                    "ASO", "ASO",
                                                    "AST", "GOT",
                                                    "AT III cro", "",
                                                    "AT III t", "AT3",
                                                    "CA", "CA",
                                                    "CHE", "CLIN",
                                                    "CK", "CK",
                                                    "CK-MB", "CK-MB",
                                                    "CL", "CLOR",
                                                    "CRE", "CREZ",
                                                    "CREO", "CREO",
                                                    "CRP", "PCR",
                                                    "DBIL", "BID",
                                                    "FE", "FE",
                                                    "FERR", "FERR",
                                                    "FRU", "FRUC",
                                                    "GGT", "GGT",
                                                    "GLU", "GLUC",
                                                    "HDL-C", "HDL",
                                                    "IgA", "IGA",
                                                    "IgG", "IGG",
                                                    "IgM", "IGM",
                                                    "Lact", "LACT",
                                                    "LDH", "LDH",
                                                    "LDL-C", "LDL",
                                                    "Lip", "LIP",
                                                    "MALB", "MALB",
                                                    "Mg", "MG",
                                                    "NH3", "AMON",
                                                    "P", "P",
                                                    "PROR", "OPRT",
                                                    "RF", "RF",
                                                    "TBIL", "BILT",
                                                    "TC", "COLE",
                                                    "TG", "TRIG",
                                                    "TP", "PROT",
                                                    "TRF", "TRF",
                                                    "UA", "URIC",
                                                    "UREA", "UREA"
                                                };

        /// <summary>
        /// Static, so all Cs240 instances, and every order record they create, share this one
        /// dictionary.
        /// </summary>
        private static Dictionary<string, string> specimenDescriptors = new Dictionary<string, string>();

        public Cs240() {
        }

        public Cs240( Instrumento instrument ) {
            instrumento = instrument;
        }

        public bool SupportsSendingData { get { return false; } }

        public bool SupportsReceivingData { get { return true; } }

        public bool AllowEditNumeroMuestra { get { return false; } }

        #region IInstrument Members

        /// <summary>
        /// Creates the Dirui header once and caches it in the inherited header field; later calls
        /// return the same object.
        /// </summary>
        protected override IHeader GetCustomInstrumentHeader() {
            if( header == null ) {
                header = new Dirui_Header();
            }
            return header;
        }

        /// <summary>
        /// doctorName is not passed on; the patient record gets only the delimiters, the patient
        /// and the sample number.
        /// </summary>
        protected override ASTM_PatientRecord CreatePatientRecord( string delimiterDefinition, Paciente paciente, string numeroMuesta, string doctorName ) {
            return new Dirui_PatientRecord(delimiterDefinition, paciente, numeroMuesta);
        }

        /// <summary>
        /// This model accepts only one test per order record, so the list overload always throws
        /// and callers must use the single-test overload.
        /// </summary>
        protected override ASTM_OrderRecord CreateOrderRecord( string modelName, string delimiterDefinition, string muestraId, List<string> tecnicasId ) {
            throw new ApplicationException( "CS240 only supports one Test in One Record format" );
        }

        protected override ASTM_OrderRecord CreateOrderRecord( string modelName, string delimiterDefinition, string muestraId, string tecnicaId ) {
            return new Dirui_OrderRecord( delimiterDefinition, muestraId, tecnicaId, specimenDescriptors );
        }

        /// <summary>
        /// Replies with ENQ followed at once by EOT, a transmission that carries no records; the
        /// request record itself is not read.
        /// </summary>
        protected override void SendTestUnavailable( ASTM_RequestRecord requestRecord ) {
            astm.SendMessage( Convert.ToString( (char)ControlCodes.ENQ ) );
            astm.SendMessage( Convert.ToString( (char)ControlCodes.EOT ) );
        }

        protected override String GetAstmRequestMessageFromTrabajos( DateTime desde, DateTime hasta ) {
            // Joins the header, one request record for the desde-to-hasta range and the
            // terminator. It reads the header field directly, so GetCustomInstrumentHeader must
            // have run first to set it.
            return header.GetHeader() + new Dirui_RequestRecord( header.DelimiterChars, desde, hasta ).GetRecord() + header.GetTerminator();
        }

        protected override String GetAstmRequestMessageFromTrabajos( List<Trabajo> listaTrabajos ) {
            // Returns an empty string for any work list; this model builds no query message from
            // work items.
            return string.Empty;
        }

        protected override String GetAstmMessageFromTrabajos( List<Trabajo> listaTrabajos ) {
            // Returns an empty string for any work list; no order message is built from work
            // items.
            return string.Empty;
        }
        #endregion

        // Este metodo se llama para cada resultado recibido en el mensaje.
        protected override void ResultReceived( ASTM_OrderRecord orderRecord, ASTM_ResultRecord resultRecord ) {
            Trabajo trabajo = new Trabajo();
            trabajo.FechaActualizacion = DateTime.Now;
            // The sample number is the first component of the order's SpecimenId; for example,
            // 1234^1 gives 1234.
            string instrumentNumeroMuestra = orderRecord.GetField(ASTM_OrderRecord.Fields.SpecimenId).Split( orderRecord.componentDelimiter )[0];
            trabajo.Muestra = BuildNumeroMuestra( instrumentNumeroMuestra );
            // The test code is the fourth component of UniversalTestId and is used directly as the
            // SelriVan test id, with no table lookup. For example, ^^^GLU splits into four parts
            // and gives GLU.
            string[] instrumentTestData = resultRecord.GetField( ASTM_ResultRecord.Fields.UniversalTestId ).Split( resultRecord.componentDelimiter );
            // With fewer than four components there is no test code, so the record is written to
            // both the logging service and the instrument log, and no Trabajo is added.
            if( instrumentTestData.Length < 4 ) {
                LoggingService.Error( "ResultReceived: unexpected UniversalTestId format." );
                LoggingService.Error( resultRecord.GetRecord() );
                OnLogMessage( "ResultReceived: unexpected UniversalTestId format." );
                OnLogMessage( resultRecord.GetRecord() );
                return;
            }
            string selriVanTestId = instrumentTestData[3];
            trabajo.TecnicaId = selriVanTestId;

            trabajo.Resultado = resultRecord.GetField( ASTM_ResultRecord.Fields.DataValue );
            // A value of *** is skipped, so no Trabajo is recorded for that test.
            if( trabajo.Resultado == "***" ) {
                OnLogMessage( string.Format( "Resultado de la técnica {0} se ignora por ser ***", trabajo.TecnicaId ) );
                return;
            }

            // Estado stays empty when there are no comments. Otherwise it is (!) followed by the
            // translated text of every comment, joined with no separator, so two comments give (!)
            // and both translations back to back.
            trabajo.Estado = string.Empty;
            if( resultRecord.commentRecords.Count > 0 ) {
                StringBuilder comment = new StringBuilder("(!) ");
                for( int i = 0; i < resultRecord.commentRecords.Count; i++ ) {
                    comment.Append( TranslateCommentCode( resultRecord.commentRecords[i].GetField( ASTM_CommentRecord.Fields.CommentText ) ) );
                }
                trabajo.Estado = comment.ToString();
            }
            // Results gather in the inherited ResultadosRecibidos list rather than being
            // transferred here.
            ResultadosRecibidos.Add( trabajo );
        }

        protected override IList<InstrumentoTecnica> BuildInitialTestTable() {
            IList<InstrumentoTecnica> tmpList = new List<InstrumentoTecnica>();
            // Two entries per step; for example, i = 6 yields ALT mapped to GPT.
            for( int i = 0; i < builtInCodes.Length; i+=2 ) {
                tmpList.Add( new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = builtInCodes[i] , CodigoTecnicaSelriVan = builtInCodes[i+1]} );
            }
            return tmpList;
        }

        #region IInstrument Members

        public System.IO.Stream GetImageStream() {
            // Returns the embedded image by its manifest name, or null if no resource has that
            // name.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream( "SelriVan.Comm.Dirui.cs240.png" );
        }
        #endregion
    }
}

namespace SelriVan.Comm.Dirui {
    /// <summary>
    /// ASTM header with this model's delimiter set and an empty version number.
    /// </summary>
    public class Dirui_Header : ASTM_Header {

        public Dirui_Header() {
            // This is a verbatim string, so the backslash is a literal delimiter character and the
            // definition is four characters long.
            SetField( Fields.DelimiterDefinition, @"|\^&" ); // "|\^&
            SetField( Fields.VersionNumber, "" );
        }
        
        /// <summary>
        /// Builds the terminator from headerTerminatorCode, the sequence number 1 and the code c,
        /// separated by the field delimiter and ending in CR. With | as the delimiter, the part
        /// after the code reads |1|c.
        /// </summary>
        public override string GetTerminator() {
            return headerTerminatorCode + FieldDelimiter + "1" + FieldDelimiter + "c" + ASTM_Header.CR;
        }
    }
}
