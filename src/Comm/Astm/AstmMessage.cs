/*
 * Parses a received ASTM message into a header, patients with their nested orders, results and
 * comments, and a flat list of query records. Records are read in order and linked by remembering
 * the index of the last patient, order, result and comment added.
 */
namespace SelriVan.Comm.Astm
{
    using System;
    using System.Collections.Generic;

    public class AstmMessage
    {
        public ASTM_Header Header = new ASTM_Header();
        public List<ASTM_PatientRecord> Patients = new List<ASTM_PatientRecord>();
        public List<ASTM_RequestRecord> Requests = new List<ASTM_RequestRecord>();

        /// <summary>
        /// Splits on CR and attaches each record to the latest parent above it: O to the last P, R
        /// to the last O, C to the O or R record before it, past any comments in between. Orphaned
        /// O, R or C records are dropped.
        /// </summary>
        public AstmMessage(String message)
        {
            var records = message.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // Each index is the position of the last item added at its level within its current
            // parent's list, and stays -1 while none exists.
            var patientIndex = -1;
            var requestIndex = -1;
            var orderIndex = -1;
            var resultIndex = -1;
            var commentIndex = -1;

            for (int recordIndex = 0; recordIndex < records.Length; recordIndex++)
            {
                if (records[recordIndex].Length > 0)
                {
                    char c = records[recordIndex][0];
                    switch (c)
                    {
                        // These record types are skipped.
                        case 'I':
                        case 'J':
                        case 'K':
                        case 'L':
                        case 'M':
                        case 'N':
                            break;
                        case 'H':
                            // A new H record replaces the header, and every later record is built
                            // with its delimiters. Records before any H use the default header's
                            // delimiters.
                            this.Header = new ASTM_Header();
                            Header.SetHeader(records[recordIndex]);
                            break;
                        case 'P':
                            patientIndex++;
                            // Resetting orderIndex makes the following orders start the new
                            // patient's list.
                            orderIndex = -1;
                            Patients.Add(new ASTM_PatientRecord(Header.DelimiterChars));
                            Patients[patientIndex].SetRecord(records[recordIndex]);
                            break;
                        case 'O':
                            if (patientIndex < 0)
                            {
                                break;
                            }
                            orderIndex++;
                            // A new order starts with empty result and comment lists, so both
                            // indices restart.
                            resultIndex = -1;
                            commentIndex = -1;
                            this.Patients[patientIndex].orderRecords.Add(new ASTM_OrderRecord(Header.DelimiterChars));
                            this.Patients[patientIndex].orderRecords[orderIndex].SetRecord(records[recordIndex]);
                            break;
                        case 'R':
                            if (patientIndex < 0 || orderIndex < 0)
                            {
                                break;
                            }
                            // Each result has its own comment list, so commentIndex restarts.
                            commentIndex = -1;
                            resultIndex++;
                            this.Patients[patientIndex].orderRecords[orderIndex].resultRecords.Add(new ASTM_ResultRecord(Header.DelimiterChars));
                            this.Patients[patientIndex].orderRecords[orderIndex].resultRecords[resultIndex].SetRecord(records[recordIndex]);
                            break;
                        case 'C':
                            if (recordIndex == 0 || patientIndex < 0 || orderIndex < 0)
                            {
                                break;
                            }
                            // Comments in a row all belong to the record before the first of them.
                            var previous = recordIndex - 1;
                            // For O, R, C, C the second C walks back past the first C to the R and
                            // joins that result's comments. The walk stops at position 0, so for a
                            // run of comments reaching the first record that record itself is
                            // checked.
                            while (previous > 0 && records[previous][0] == 'C')
                            {
                                previous--;
                            }
                            // Comments whose run follows a P, H, Q or any other type match neither
                            // case and are dropped.
                            switch (records[previous][0])
                            {
                                case 'O':
                                    commentIndex++;
                                    Patients[patientIndex].orderRecords[orderIndex].commentRecords.Add(new ASTM_CommentRecord(Header.DelimiterChars));
                                    Patients[patientIndex].orderRecords[orderIndex].commentRecords[commentIndex].SetRecord(records[recordIndex]);
                                    break;
                                case 'R':
                                    if (resultIndex < 0)
                                    {
                                        break;
                                    }
                                    commentIndex++;
                                    Patients[patientIndex].orderRecords[orderIndex].resultRecords[resultIndex].commentRecords.Add(new ASTM_CommentRecord(Header.DelimiterChars));
                                    Patients[patientIndex].orderRecords[orderIndex].resultRecords[resultIndex].commentRecords[commentIndex].SetRecord(records[recordIndex]);
                                    break;
                            }
                            break;
                        case 'Q':
                            // Queries are kept apart from patients and need no parent record.
                            requestIndex++;
                            Requests.Add(new ASTM_RequestRecord(Header.DelimiterChars));
                            Requests[requestIndex].SetRecord(records[recordIndex]);
                            break;
                    }
                }
            }
        }
    }
}
