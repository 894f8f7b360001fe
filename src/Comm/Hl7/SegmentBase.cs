/*
 * Base for HL7 segments: it holds the delimiters read from a delimiter definition and a string
 * array of fields, which each subclass sizes and addresses through its own enum. Values set
 * through SetField are stored with DEL characters removed and with null turned into an empty
 * string. SetSegment fills the array by splitting raw text on the field delimiter, and GetSegment
 * joins the array back with a trailing CR.
 */
using System;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.Hl7 {
    public class SegmentBase : ISegment {

        public const char CR = '\r';

        /// <summary>
        /// Only the component and subcomponent delimiters are public and read-only; the other three
        /// are protected and set here by the constructor.
        /// </summary>
        protected char fieldDelimiter;
        protected char repeatDelimiter;
        public readonly char componentDelimiter;
        public readonly char subcomponentDelimiter;
        protected char escapeDelimiter;

        /// <summary>
        /// Null until a subclass allocates it; every method below indexes it directly.
        /// </summary>
        protected string[] fields;

        public SegmentBase() {
        }

        /// <summary>
        /// Reads the definition by position as field, component, repeat, escape and subcomponent
        /// delimiters, so |^~\&amp; gives | for fields and &amp; for subcomponents. A definition
        /// with fewer than five characters throws an ApplicationException.
        /// </summary>
        public SegmentBase( string delimiterDefinition ) : this() {
            if( delimiterDefinition.Length < 5 ) {
                throw new ApplicationException( "Invalid delimiter definition" );
            }
            fieldDelimiter = delimiterDefinition[0];
            componentDelimiter = delimiterDefinition[1];
            repeatDelimiter = delimiterDefinition[2];
            escapeDelimiter = delimiterDefinition[3];
            subcomponentDelimiter = delimiterDefinition[4];
        }

        /// <summary>
        /// Turns every slot into an empty string; without this call, unset slots stay null.
        /// </summary>
        protected void InitFields() {
            for( int i = 0; i < fields.Length; i++ ) {
                fields[i] = string.Empty;
            }
        }

        /// <summary>
        /// An index at or beyond fields.Length throws IndexOutOfRangeException.
        /// </summary>
        protected string GetField( int fieldId ) {
            return fields[fieldId];
        }

        protected void SetField( int fieldId, string value ) {
            fields[fieldId] = ( value != null ? CleanString( value ) : String.Empty );
        }

        /// <summary>
        /// Elimina los caracteres 'DEL' de la cadena.
        /// </summary>
        /// <param name="texto">Texto a limpiar.</param>
        /// <returns>Texto sin caracteres 'DEL'</returns>
        private string CleanString( string texto ) {
            return System.Text.RegularExpressions.Regex.Replace( texto, "\u007f", "" );
        }

        // Only works for segments without repeated fields.
        public virtual string GetSegment() {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            result.Append( fields[0] );
            // For example, the fields MSA, AA and 123 followed by five null slots give
            // MSA|AA|123||||| and then a CR, since a null slot appends nothing.
            for( int i = 1; i < fields.Length; i++ ) {
                result.Append( fieldDelimiter );
                result.Append( fields[i] );
            }
            result.Append( CR );
            return result.ToString();
        }

        public virtual void SetSegment( string message ) {
            // Parts are stored as split, without the DEL removal that SetField applies; slots
            // beyond the parsed count keep their earlier value.
            string[] parsedFields = message.Split( new char[] { fieldDelimiter } );

            // Extra parts are logged and then dropped; for example, 25 parts parsed into the
            // 21-slot MSH keep only the first 21.
            if( parsedFields.Length > fields.Length ) {
                LoggingService.Error( "RecordBase.SetSegment: Error al intentar asignar record porque el mensaje tiene más campos de los esperados" + Environment.NewLine + String.Format("El mensaje recibido tiene {0} campos y se esperaban {1} como maximo\r\nMENSAJE A PROCESAR: {2}", parsedFields.Length, fields.Length, message ) );
            }
            int minNumberOfFieldToCopy = Math.Min( parsedFields.Length, fields.Length );
            for( int i = 0; i < minNumberOfFieldToCopy; i++ ) {
                fields[i] = parsedFields[i];
            }
        }

        /// <summary>
        /// Unlike GetSegment, this puts the delimiter after each field and adds no CR, so a
        /// three-slot DSC holding only its id gives DSC|||.
        /// </summary>
        public override string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for( int i = 0; i < fields.Length; i++ ) {
                sb.Append( fields[i] );
                sb.Append( fieldDelimiter );
            }
            return sb.ToString();
        }
    }
}
