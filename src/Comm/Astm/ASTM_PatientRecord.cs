/*
 * Models a patient line ("P") together with the orders under it. GetRecord writes the patient's
 * own delimited line, then appends each order's line in list order, so one call yields the whole
 * block as CR-terminated records.
 */
using System.Collections.Generic;
using System.Text;



namespace SelriVan.Comm.Astm
{
    public class ASTM_PatientRecord : RecordBase
    {
        /// <summary>
        /// There are thirty-five members, and the constructor sizes the field array from that
        /// count, so member order is the field position in the written line.
        /// </summary>
        public enum Fields {RecordTypeId, SecuenceNumber,
            PracticePatientId, LabPatientId,
            PatientId3, PatientName,
            MotherMaidenName, BirthDate,
            Sex, Race,
            Address, ReseverdField,
            PhoneNumber, DoctorId,
            SpecialField1, SpecialField2,
            Height, Weight,
            Diagnosys, ActiveMedications,
            Diet, PracticeField1,
            PracticeField2, AdmissionDischageDate,
            AdmissionStatus, Location,
            NatureAlternativeDiagnosticCode, AlternativeDiagnosticCode,
            Religion, MaritalStatus,
            IsolationStatus, Language,
            HospitalService, HospitalInstitution,
            DosageCategory}

        public List<ASTM_OrderRecord> orderRecords;


        public ASTM_PatientRecord(string delimiterDefinition)
            : base(delimiterDefinition)
        {
            int fieldCount = System.Enum.GetNames(typeof(Fields)).Length;
            // Only RecordTypeId is filled; every other slot stays null and is written as an empty
            // field.
            fields = new string[fieldCount];
            SetField(Fields.RecordTypeId, "P");
            orderRecords = new List<ASTM_OrderRecord>();
        }

        /// <summary>
        /// A patient with two orders gives "P|...\r" followed by "O|...\r" twice. Each order
        /// contributes only its own line, because ASTM_OrderRecord keeps RecordBase.GetRecord.
        /// </summary>
        public override string GetRecord()
        {
            StringBuilder resultString = new StringBuilder(base.GetRecord());

            foreach (ASTM_OrderRecord rec in orderRecords)
            {
                resultString.Append(rec.GetRecord());
            }

            return resultString.ToString();
        }

        public string GetField(Fields fieldId)
        {
            return base.GetField((int)fieldId);
        }

        public void SetField(Fields fieldId, string value)
        {
            base.SetField((int)fieldId, value);
        }
    }
}
