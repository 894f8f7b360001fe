/*
 * Loads report templates. The instance methods read the default master report, the id of the
 * default non-master report, or a report by id, each inside a short-lived stateless session and
 * transaction. The static GetReportFromFile unpacks a zipped .prt file into the temp folder, takes
 * the name and master flag from its XML part and the report body from its .rst part, and returns a
 * new Report marked as default that has not been saved yet.
 */
using System;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using System.IO;
using System.Xml;
using Xceed.Zip;
using System.Xml.XPath;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Model.Services
{
    public sealed class ReportsService : IReportsService
    {

        #region Fields
        private readonly IRALVetSessionFactory sessionFactory;
        #endregion

        #region Ctor
        /// <summary>
        /// Runs once before the class is first used, so the zip library is licensed before any
        /// unzip happens.
        /// </summary>
        static ReportsService()
        {            //Se pone la licencia de uso de la DLL zip
            Licenser.LicenseKey = "XCEED-ZIP-LICENSE-KEY-PLACEHOLDER";
        }
        public ReportsService(IRALVetSessionFactory sessionFactory)
        {
            this.sessionFactory = sessionFactory;
        }
        #endregion
        #region IReportService interface implementation
        public Report GetDefaultMasterReport()
        {
            Report report = null;
            // A stateless session keeps no cache, so each call reads the current rows.
            // UniqueResult throws when more than one default master report exists.
            using (IStatelessSession _session = sessionFactory.CreateStatelessSession())
            {
                using (ITransaction t = _session.BeginTransaction())
                {
                    //Se busca informe maestro por defecto 
                    report = _session.CreateCriteria<Report>()
                        .Add(Restrictions.Eq("IsMaster", true))
                        .Add(Restrictions.Eq("IsDefault", true))
                        .UniqueResult<Report>();
                    t.Commit();
                }
            }
            return report;
        }
        public int GetDefaultReport()
        {
            Report report = null;
            using (IStatelessSession _session = sessionFactory.CreateStatelessSession())
            {
                using (ITransaction t = _session.BeginTransaction())
                {
                    //Se busca informe plantilla por defecto
                    report = _session.CreateCriteria<Report>()
                        .Add(Restrictions.Eq("IsMaster", false))
                        .Add(Restrictions.Eq("IsDefault", true))
                        .UniqueResult<Report>();
                    t.Commit();
                }
            }

            // -1 means that no default non-master report exists.
            if (report == null)
                return -1;

            return report.ReportId;
        }

        public Report GetReportFromId(int id)
        {
            Report report = null;
            using (IStatelessSession _session = sessionFactory.CreateStatelessSession())
            {
                using (ITransaction t = _session.BeginTransaction())
                {
                    // Returns null when no report has this id.
                    report = _session.Get<Report>(id);
                    t.Commit();
                }
            }            
            return report;
        }

        public static Report GetReportFromFile(string fileName)
        {


            // The archive must contain files named after the .prt file. For "cabecera 01.prt" they
            // are "cabecera 01.rst" and "cabecera 01.xml" in the temp folder.
            var tempPath = Path.GetTempPath();

            //Se extraen los dos ficheros (prt(xml) y rst) del zip
            QuickZip.Unzip(fileName, tempPath, true, true, false, "*");

            var rstFile = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(fileName) + ".rst");

            var prtFile = Path.Combine(tempPath, Path.GetFileNameWithoutExtension(fileName) + ".xml");

            XPathDocument doc;
            // DTDs are ignored and no resolver is set, so external references in the XML are not
            // fetched.
            using (var reader = XmlReader.Create(prtFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                doc = new XPathDocument(reader);
            }
            XPathNavigator nav = doc.CreateNavigator();

            string reportName = string.Empty;
            string reportDescription = string.Empty;
            string reportGroup = string.Empty;
            bool isMaster = false;
            bool useMaster = false;
            string reportData;

            // A missing node or a flag that is not boolean throws inside this block, and the
            // method logs it and returns null.
            try
            {
                //Leo informes maestro
                reportName = nav.SelectSingleNode("//PanelReport/ReportName").Value;
                reportDescription = nav.SelectSingleNode("//PanelReport/ReportDescription").Value;
                reportGroup = nav.SelectSingleNode("//PanelReport/ReportGroup").Value;
                isMaster = nav.SelectSingleNode("//PanelReport/IsMaster").ValueAsBoolean;
                useMaster = nav.SelectSingleNode("//PanelReport/UseMaster").ValueAsBoolean;
            }
            catch (Exception ex)
            {
                LoggingService.Error(string.Format("Error leyendo fichero report xml {0}", prtFile), ex);
                return null;
            }

            
            reportData = File.ReadAllText(rstFile);            
            Report newReport = new Report();
            newReport.Nombre = reportName;
            newReport.IsMaster = isMaster;
            // Every report read here starts as a default; callers change the flag as needed.
            newReport.IsDefault = true;
            newReport.ReportData = reportData;
            
            LoggingService.Info(string.Format("Leidos datos del fichero {0}", fileName));

            return newReport;
        }

        #endregion
    }
}
