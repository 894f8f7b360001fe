/*
 * Exports the samples dated within a chosen range to XML for QVet. OnExport checks the license,
 * queries Muestra rows through the NHibernate session and wraps each one in a MuestraDto. It
 * passes the list to SerializeObjectToXML, which writes one file per sample into the export
 * folder, and then puts the count in the status text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using NHibernate;
using NHibernate.Criterion;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Dto;

namespace SelriVan.Features.QVet
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        public Presenter()
        {
            // Both dates start at today's midnight, so exporting at once covers only today; Estado
            // stays empty until an export reports a count.
            Model = new Model
            {
                FechaDesde = new Observable<DateTime>(DateTime.Now.Date),
                FechaHasta = new Observable<DateTime>(DateTime.Now.Date),
                Estado = new Observable<string>(string.Empty)
            };
        }

        public void BasicInitialization()
        {
        }

        public void OnExport()
        {
            // Without a license, a warning is shown and nothing is queried or written.
            if (!Licenser.IsLicensed())
            {
                MessageBox.Show("Para activar esta funcionalidad debe adquirir una licencia. Contacte con su distribuidor", 
                    "Versión de evaluación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            View.Cursor = System.Windows.Input.Cursors.Wait;

            IList<Muestra> muestras;
            List<MuestraDto> lista;
            int nMuestra;
            using (ITransaction transaction = Session.BeginTransaction())
            {
                // The upper bound adds 23:59:59 to FechaHasta's midnight, so the whole last day is
                // included: with both dates on the same day, the range runs from 00:00:00 to
                // 23:59:59.
                muestras =
                Session.CreateCriteria<Muestra>()
                    .Add(Restrictions.Between("Fecha", Model.FechaDesde.Value, Model.FechaHasta.Value.Add(new TimeSpan(0, 23, 59, 59))))
                    .List<Muestra>();

                transaction.Commit();
            }
            lista = new List<MuestraDto>();
            nMuestra = 1;
            // Only the DTOs built here are serialized, never the entities.
            foreach (var muestra in muestras)
            {
                lista.Add(new MuestraDto(muestra));
                nMuestra++;
            }
            SerializeObjectToXML(lista);
            Model.Estado.Value = string.Format("{0} muestras exportadas", muestras.Count);
            View.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void SerializeObjectToXML(List<MuestraDto> lista)
        {
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "SelriVan", "QVet");
            // The QVetExportFolder setting overrides Documents\SelriVan\QVet. Either folder is
            // created if missing.
            string qvetFolder = PropertyService.Get<string>("QVetExportFolder", folder);
            if (!Directory.Exists(qvetFolder))
            {
                Directory.CreateDirectory(qvetFolder);
            }
            // One serializer for the type is reused for every file.
            XmlSerializer xml = new XmlSerializer(typeof(MuestraDto));
            foreach (var muestraDto in lista)
            {
                // Each sample gets its own file named from its sanitized NumeroMuestra; an
                // existing file of that name is replaced, so samples whose numbers sanitize alike
                // leave only the last one written.
                using (TextWriter textWriter = new StreamWriter(Path.Combine(qvetFolder, 
                    string.Format("QVet_{0}.xml", MakeValidFileName(muestraDto.NumeroMuestra)))))
                {
                    xml.Serialize(textWriter, muestraDto);
                    textWriter.Close();
                }
            }
        }

        /// <summary>
        /// Each run of characters not allowed in file names becomes one underscore, and so does a
        /// trailing run of dots: "A/B:1" gives "A_B_1", "12//3" gives "12_3", "abc..." gives
        /// "abc_".
        /// </summary>
        static string MakeValidFileName(string name)
        {
            string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidRegStr = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidChars);
            return Regex.Replace(name, invalidRegStr, "_");
        }

        public void OnBack()
        {
            // Returns to the previous page without exporting.
            NavigationService.GoBack();
        }
    }
}
