/*
 * Holds one delimited record as an array of string fields that subclasses size and index, plus
 * four delimiter characters read from a definition string. GetRecord joins the fields with the
 * field delimiter and ends the line with CR. SetRecord splits an incoming line back into the same
 * array. Neither step uses the repeat, component or escape delimiters.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.Astm
{
    public class RecordBase : IRecord
    {
        public RecordBase()
        {
            
        }
        public const char CR = '\r';
        
        protected char fieldDelimiter;
        protected char repeatDelimiter;
        public readonly char componentDelimiter;
        protected char escapeDelimiter;

        protected string[] fields;


        /// <summary>
        /// Definition characters map by position: "|\^&amp;" gives field '|', repeat '\', component
        /// '^' and escape '&amp;'. Fewer than four characters throws ApplicationException. The
        /// parameterless constructor leaves all four delimiters as '\0'.
        /// </summary>
        public RecordBase(string delimiterDefinition)
            : this()
        {
            if (delimiterDefinition.Length < 4)
                throw new ApplicationException("Invalid delimiter definition");

            fieldDelimiter = delimiterDefinition[0];
            repeatDelimiter = delimiterDefinition[1];
            componentDelimiter = delimiterDefinition[2];
            escapeDelimiter = delimiterDefinition[3];
        }

        /// <summary>
        /// Subclasses must assign the fields array before calling this.
        /// </summary>
        protected void InitFields()
        {
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = string.Empty;
            }
        }

        protected String GetField(int fieldId)
        {
            return fields[fieldId];
        }

        /// <summary>
        /// Every value goes through CleanString, so a null value throws ArgumentNullException from
        /// Regex.Replace instead of being stored.
        /// </summary>
        protected void SetField(int fieldId, string value)
        {
            fields[fieldId] = CleanString(value);
        }

        private string CleanString(string texto)
        {
            return Regex.Replace(texto, "", "");
        } 

        /// <summary>
        /// With '|', fields "Q", "1" and null give "Q|1|\r". The first field has no leading
        /// delimiter, and a null field adds nothing between its delimiters.
        /// </summary>
        public virtual string GetRecord()
        {
            StringBuilder resultMessageBuilder = new StringBuilder();

            resultMessageBuilder.Append(fields[0]);
            for (int i = 1; i < fields.Length; i++)
            {
                resultMessageBuilder.Append(fieldDelimiter);
                resultMessageBuilder.Append(fields[i]);
            }
            resultMessageBuilder.Append('\r');

            return resultMessageBuilder.ToString();
        }


        public virtual void SetRecord(string message)
        {
            // There is no escape handling, so a field delimiter inside a value splits that value.
            // Parts are stored as received, without CleanString.
            string[] messageFields = message.Split(fieldDelimiter);
            
            // Extra parts are logged, then dropped by the copy below, so 16 parts into 14 slots
            // keeps the first 14. With fewer parts, the trailing fields keep their previous
            // values.
            if(messageFields.Length > fields.Length)
            {
                LoggingService.Error("RecordBase.SetRecord: Error al intentar asignar record porque el mensaje tiene más campos de los esperados" + Environment.NewLine +
                                     string.Format("El mensaje recibido tiene {0} campos y se esperaban {1} como maximo\r\nMENSAJE A PROCESAR: {2}", messageFields.Length, fields.Length, message));
            }
            
            for (int i = 0, count = Math.Min(messageFields.Length, fields.Length); i < count; i++)
            {
                fields[i] = messageFields[i];
            }
        }

        /// <summary>
        /// Unlike GetRecord, every field is followed by the delimiter and no CR is added, so "R"
        /// and "1" give "R|1|".
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < fields.Length; i++)
            {
                result.Append(fields[i]);
                result.Append(fieldDelimiter);
            }

            return result.ToString();
        }
    }
}
