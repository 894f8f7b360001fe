/*
 * Builds the ASTM patient record sent to the analyzer from a patient and a sample number, with a
 * placeholder name when there is no patient.
 */
using SelriVan.Comm.Astm;
using SelriVan.Model;

namespace SelriVan.Comm.Dirui {
    public class Dirui_PatientRecord : ASTM_PatientRecord {

        public Dirui_PatientRecord( string delimiterDefinition, Paciente paciente, string numeroMuesta ) : base( delimiterDefinition ) {
            string dateOfBirth = string.Empty;

            string patientName = string.Empty;
            string patientSecondSurname = string.Empty;
            string sex = "M";
            if( paciente == null ) {
                patientName = "Name not assigned";
            } else {
                // Names shorter than 30 characters pass unchanged; longer ones are cut to their
                // first 29 characters.
                patientName = paciente.Nombre.Length<30 ? paciente.Nombre : paciente.Nombre.Substring( 0, 29 );
                dateOfBirth = string.Empty;
                sex = "F";
            }

            // The sample number fills both the practice patient id and the lab patient id.
            SetField( Fields.PracticePatientId, numeroMuesta );
            SetField( Fields.LabPatientId, numeroMuesta );
            SetField( Fields.PatientName, patientName);
            SetField( Fields.Sex, sex );

            // SpecialField1 carries the date of birth, which is always empty here.
            SetField( Fields.SpecialField1, dateOfBirth);
        }
    }
}
