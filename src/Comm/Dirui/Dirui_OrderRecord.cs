/*
 * Builds an ASTM order record for one sample and one test, setting the specimen id, universal test
 * id, priority, specimen descriptor and report type.
 */
namespace SelriVan.Comm.Dirui
{
    using SelriVan.Comm.Astm;

    using System;
    using System.Collections.Generic;

    public class Dirui_OrderRecord : ASTM_OrderRecord
    {
        public Dirui_OrderRecord(String delimiterDefinition, 
            String muestraId, String tecnicaId, 
            Dictionary<String, String> specimenDescriptors)
            : base(delimiterDefinition)
        {
            // Only the first component of muestraId selects the descriptor, while the full value
            // becomes the specimen id.
            String[] buffer = muestraId.Split(this.componentDelimiter);
            String specimenDescriptor = this.GetSpecimenDescriptorFromNumeroMuestra(buffer[0], specimenDescriptors);

            this.SetField(Fields.SpecimenId, muestraId);

            // Three empty leading components and then the test, e.g. "^^^GLU" when '^' is the
            // component delimiter.
            String universalTestId = this.componentDelimiter 
                + "" + this.componentDelimiter 
                + "" + this.componentDelimiter 
                + "" + tecnicaId;

            this.SetField(Fields.UniversalTestId, universalTestId);
            this.SetField(Fields.Priority, "R");
            this.SetField(Fields.SpecimenDescriptor, specimenDescriptor);
            this.SetField(Fields.ReportTypes, "O");
        }

        public Dirui_OrderRecord(String delimiterDefinition,
           String muestraId, String tecnicaId, String specimenDescriptor)
            : this(delimiterDefinition, muestraId, tecnicaId, new Dictionary<string, string>())
        {
            this.SetField(Fields.SpecimenDescriptor, specimenDescriptor);
        }

        /// <summary>
        /// The two characters after the first dot form the key, so "1234.SU" gives key SU. No dot,
        /// a dot at the start or an unknown key gives "0", and fewer than two characters after the
        /// dot makes Substring throw.
        /// </summary>
        private String GetSpecimenDescriptorFromNumeroMuestra(String s, Dictionary<String, String> specimenDescriptors)
        {
            var emptySpecimenDescriptor = "0";

            int startIndex = s.IndexOf('.');
            if (startIndex > 0)
            {
                String key = s.Substring(startIndex + 1, 2);
                if (!specimenDescriptors.ContainsKey(key))
                {
                    return emptySpecimenDescriptor;
                }

                return specimenDescriptors[key];
            }

            return emptySpecimenDescriptor;
        }
    }
}
