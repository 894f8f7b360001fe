/*
 * Seeds the database with the defaults the rest of the model expects: a not-specified species, an
 * unknown patient of that species and, when the report table is empty, three report templates read
 * from files under the application folder. ImportData first ensures those defaults and then saves
 * the species, tests and profiles extracted from a culture-specific spreadsheet. All of this work
 * goes through one session opened in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NHibernate;
using NHibernate.Criterion;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Infrastructure;
using SelriVan.Properties;
using System.Threading;

namespace SelriVan.Model.Services
{
    public class PopulateInitialDataService : IPopulateInitialDataService
    {
        private readonly ISession _session;

        public PopulateInitialDataService(IRALVetSessionFactory sessionFactory)
        {
            _session = sessionFactory.Create();
        }

        public void BuildDefaultEntitiesIfNecessary()
        {
            // The species and the patient are checked and created in one transaction. The species
            // comes first because the patient query and the new patient both refer to it.
            using (ITransaction t = _session.BeginTransaction())
            {
                // Second, See if the NotSpecified species already exist, if not add it
                Especie sinEspecieDefinida = _session.CreateCriteria<Especie>()
                    .Add(Restrictions.Eq("Nombre", Resources.Global_NotSpecified))
                    .UniqueResult<Especie>();
                if (sinEspecieDefinida == null)
                {
                    sinEspecieDefinida = new Especie { Nombre = Resources.Global_NotSpecified };
                    _session.Save(sinEspecieDefinida);
                }
                //Se busca nameless Paciente,que se dará por defecto, sino existe se creará y guardará
                Paciente pacientePorDefecto = _session.CreateCriteria<Paciente>()
                    .Add(Restrictions.Eq("Nombre", Resources.Global_Unknown))
                    .Add(Restrictions.Eq("Especie", sinEspecieDefinida))
                    .SetFirstResult(0)
                    .UniqueResult<Paciente>();

                if (pacientePorDefecto == null)
                {
                    pacientePorDefecto = new Paciente() { Nombre = Resources.Global_Unknown, Especie = sinEspecieDefinida };
                    _session.Save(pacientePorDefecto);
                }
                t.Commit();

            }

            // Reports are seeded only into an empty table, so one existing report of any kind
            // prevents all three defaults.
            if (_session.CreateCriteria<Report>().List().Count < 1)
            {

                AddDefaultReports();
            }

        }
    
        public void ImportData()
        {
            //  construyo entidades por defecto si es necesario
           BuildDefaultEntitiesIfNecessary();
            // Extract the species and tests from Excel file

           var extractor = new ExcelDataExtractor("lista_pruebas-" + Thread.CurrentThread.CurrentCulture.ToString() + ".xlsx");
          
            // The file name follows the current culture, so under es-ES the extractor reads
            // lista_pruebas-es-ES.xlsx.
            extractor.Extract();

            //  Save them in the database
            using (ITransaction t = _session.BeginTransaction())
            {
                // All extracted species, tests and profiles are saved in a single transaction.
                foreach (var especie in extractor.Species)
                {
                    _session.Save(especie);
                }

                foreach (var prueba in extractor.Tests)
                {
                    _session.Save(prueba);
                }
                foreach (var perfil in extractor.Profiles)
                {
                    _session.Save(perfil);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// The three templates are read from the Resources folder under the application's base
        /// directory. The group report and the header become defaults; the plain report does not.
        /// </summary>
        private void AddDefaultReports()
        {
            string cabeceraFichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "cabecera 01.prt");
            string informesFichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Informes 01.prt");
            string gruposFichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Informes Grupos_v2.prt");

            Report cabeceraReport = ReportsService.GetReportFromFile(cabeceraFichero);
            Report informeReport = ReportsService.GetReportFromFile(informesFichero);
            Report informeGrupoReport = ReportsService.GetReportFromFile(gruposFichero);

              informeReport.IsDefault = false;
              informeGrupoReport.IsDefault = true;
              cabeceraReport.IsDefault = true;

              SaveReport(informeGrupoReport);
              SaveReport(informeReport);
              SaveReport(cabeceraReport);
        }

        /// <summary>
        /// Each report gets its own transaction. A failed save is rolled back and logged but not
        /// rethrown, so the remaining reports are still attempted.
        /// </summary>
        private void SaveReport(Report newReport)
        {
            using (ITransaction t = _session.BeginTransaction())
            {
                try{
                    
                    _session.Save(newReport);
                    t.Commit();

                }catch(Exception ex)
                {
                    t.Rollback();
                    LoggingService.Error("PopulateService.SaveReport Exception" + ex.Message + Environment.NewLine + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                }
            }
        }
    }
}
