/*
 * Builds and parses the ASTM header line, and produces the matching terminator line. Fields live
 * in the inherited string array, indexed by the Fields enum. The delimiters come from the
 * DelimiterDefinition field, not from RecordBase's delimiter members. SetHeader or SetField must
 * fill that field before GetHeader, FieldDelimiter or either GetTerminator is used. The terminator
 * reuses the same field delimiter.
 */
using System;
using System.Linq;
using System.Text;

namespace SelriVan.Comm.Astm
{
    public class ASTM_Header : RecordBase, IHeader
    {
        /// <summary>
        /// Member order is the wire order. The constructor sizes the field array from the member
        /// count, and GetHeader and SetHeader use each member's value as the array index.
        /// </summary>
        public enum Fields { RecordTypeId=0, DelimiterDefinition, 
            MessageControlId, AccessPassword, 
            SenderNameId, SenderStreetAddress, 
            ReservedField, SenderTelephoneNumber, 
            CharacteristicsSender, ReceiverId, 
            Commnents, ProcessingId, 
            VersionNumber, MessageDateTime
        }


        /// <summary>
        /// This constructor does not call the RecordBase delimiter constructor, so the base
        /// delimiter members stay unset. InitFields runs before the two SetField calls, which
        /// leaves every other field empty rather than null.
        /// </summary>
        public ASTM_Header()
        {
            int fieldCount = Enum.GetNames(typeof(Fields)).Length;
            fields = new string[fieldCount];
            InitFields();
            SetField(Fields.RecordTypeId, "H");
            SetField(Fields.VersionNumber, "E 1394-97");
        }


        public char FieldDelimiter
        {
            // This reads the first character of DelimiterDefinition. Right after construction that
            // field is empty, so this property throws IndexOutOfRangeException until the field is
            // set, and so do GetHeader and both GetTerminator overloads.
            get { return this.fields[(int)Fields.DelimiterDefinition][0]; }
        }
        public string DelimiterChars
        {
            get { return this.fields[(int)Fields.DelimiterDefinition]; }
        }

        public string GetHeader()
        {
            StringBuilder newString = new StringBuilder();
            // No delimiter goes between the record type and the definition, because the definition
            // starts with the field delimiter itself. "H" followed by "|\^&", with "|" before each
            // later field, gives "H|\^&|...\r".
            newString.Append(fields[0]);
            newString.Append(fields[(int)Fields.DelimiterDefinition]);
            char fieldDelimiter = this.FieldDelimiter;
            for (int i = (int)Fields.MessageControlId; i < fields.Length; i++)
            {
                newString.Append(fieldDelimiter);
                newString.Append(fields[i]);
            }
            newString.Append('\r');

            return newString.ToString();
        }

        public string GetField(Fields fieldId)
        {
            return base.GetField((int)fieldId);
        }

        public void SetField(Fields fieldId, string value)
        {
            base.SetField((int)fieldId, value);
        }

        public void SetHeader(string message)
        {
            // A message shorter than 5 characters is ignored. Characters 1 to 4 are the delimiter
            // definition, so "H|\^&|||Host" gives "|\^&".
            if (message == null || message.Length < 5) return;
            SetField(Fields.DelimiterDefinition, message.Substring(1, 4));
            if (message.Length < 6) return;
            // The text from index 6 starts at MessageControlId. For "H|\^&|||Host", "||Host"
            // splits into "", "" and "Host", stored at indexes 2, 3 and 4 (SenderNameId). Parts
            // beyond the array are dropped, and fields with no matching part keep their old
            // values. Values are stored directly, without SetField.
            string[] subFields = message.Substring(6).Split(FieldDelimiter);

            for (int i = 0, count = Math.Min(subFields.Length, fields.Length - 2); i < count; i++)
            {
                fields[i + 2] = subFields[i];
            }
        }

        protected readonly string headerTerminatorCode = "L";

        public virtual string GetTerminator()
        {
            // With '|' as the field delimiter this yields "L|1\r".
            return headerTerminatorCode + FieldDelimiter + "1" + '\r';
        }

        public enum TerminatorCodes
        {
            Normal, SenderAborted, ReceiverRequestAbort,
            UnknownSystemError, ErrorInLastRequestForInformation,
            NoInformationAvailableForLastQuery, LastRequestForInformationProcessed
        }

        /// <summary>
        /// This adds the termination code as a third field, so Normal with '|' gives "L|1|N\r". A
        /// value cast from outside the enum throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetTerminator(TerminatorCodes code)
        {
            string codeAsString=string.Empty;
            switch (code)
            {
                case TerminatorCodes.Normal:
                     codeAsString="N";
                    break;
                case TerminatorCodes.SenderAborted:
                     codeAsString="T";
                    break;
                case TerminatorCodes.ReceiverRequestAbort:
                     codeAsString="R";
                    break;

                case TerminatorCodes.UnknownSystemError:
                     codeAsString="E";
                    break;
                 case TerminatorCodes.ErrorInLastRequestForInformation:
                     codeAsString="Q";
                    break;
                case TerminatorCodes.NoInformationAvailableForLastQuery:
                     codeAsString="I";
                    break;
                case TerminatorCodes.LastRequestForInformationProcessed:
                     codeAsString="F";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("code");
            }

            return headerTerminatorCode + FieldDelimiter + "1" + FieldDelimiter + codeAsString + '\r';
        }
    }
}
