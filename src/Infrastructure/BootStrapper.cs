/*
 * Starts the data layer. It loads user settings and the UI culture, then configures NHibernate
 * over a SQLite file with auditing and Lucene full-text listeners. A new database gets its schema
 * created, is seeded and is indexed; an existing one has its schema updated. The Configuration
 * captured during setup is reused by the schema tools after the factory is built. Initialize must
 * run before SessionFactory, Create or CreateStatelessSession are used, since all of them draw on
 * that one static factory.
 */
namespace SelriVan.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Core.Services.LoggingService;
    using FluentNHibernate.Cfg;
    using FluentNHibernate.Cfg.Db;
    using Model;
    using Model.Mappings;
    using Model.Services;
    using NHibernate;
    using NHibernate.Cfg;
    using NHibernate.Event;
    using NHibernate.Search;
    using NHibernate.Search.Cfg;
    using NHibernate.Search.Event;
    using NHibernate.Search.Store;
    using NHibernate.Tool.hbm2ddl;

    public class BootStrapper : IRALVetSessionFactory
    {
        /// <summary>
        /// Filled by the ExposeConfiguration callback while the factory is built and read
        /// afterwards by SchemaExport or SchemaUpdate, so it is null until Initialize reaches
        /// BuildSessionFactory.
        /// </summary>
        private static Configuration SavedConfig;
        private const string SerializedConfiguration = "configurtion.serialized";
        private const string ConfigFile = "hibernate.cfg.xml";
        /// <summary>
        /// Set only by InitializeLanguage, and only when the stored language is non-empty;
        /// otherwise it stays null.
        /// </summary>
        public static System.Globalization.CultureInfo defaultCulture;


        public static ISessionFactory SessionFactory { get; private set; }

        private static Configuration Configuration { get; set; }
        
        public static void Initialize()
        {
            // The analyzer links read and write code page 1252.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            LoggingService.Info(string.Format("Initializing SelriVan v.{0} ...", Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion));
            // Settings must be loaded first, because the language, database path and index folder
            // below are all read from PropertyService.
            InitializePropertyService();
            ResolveType.Initialize();
            
            InitializeLanguage();
            string databaseFileName = PropertyService.Get<string>(PropertyService.DatabaseFilename, GetDefaultDatabaseFileName());
            // Checked before any connection is opened, because SQLite creates a missing file on
            // connect and the file would then always seem to exist.
            bool databaseFileNotExists = !File.Exists(databaseFileName);

            SessionFactory = Fluently.Configure()
                //Database file
                .Database(
                SQLiteConfiguration.Standard
                .AdoNetBatchSize(500)
                .UsingFile(databaseFileName))

               //Mappings
               .Mappings(m => m.FluentMappings.AddFromAssemblyOf<TecnicaMap>())

               //Expose configuration
               .ExposeConfiguration(x => BootStrapper.SavedConfig = x)

               //Auditing
               .ExposeConfiguration(x => x.SetListener(ListenerType.PreInsert, new AuditEventListener()))
               .ExposeConfiguration(x => x.SetListener(ListenerType.PreUpdate, new AuditEventListener()))

               //Lucene indexing
               .ExposeConfiguration(x => x.SetListener(ListenerType.PostInsert, new FullTextIndexEventListener()))
               .ExposeConfiguration(x => x.SetListener(ListenerType.PostUpdate, new FullTextIndexEventListener()))
               .ExposeConfiguration(x => x.SetListener(ListenerType.PostDelete, new FullTextIndexEventListener()))
               .ExposeConfiguration(x => x.SetProperty("hibernate.search.default.directory_provider", typeof(FSDirectoryProvider).AssemblyQualifiedName))
               .ExposeConfiguration(x => x.SetProperty("hibernate.search.default.indexBase", PropertyService.Get<string>(PropertyService.IndexFolderName, GetDefaultIndexFolder())))
               .ExposeConfiguration(x => x.SetProperty("hibernate.search.default.indexBase.create", "true"))
               .BuildSessionFactory();


            if (databaseFileNotExists)
            {
                SchemaExport schemaExport = new SchemaExport(BootStrapper.SavedConfig);
                using (var session = BootStrapper.SessionFactory.OpenSession())
                {
                    // Arguments: print the DDL, run it, and do not merely drop. Running it on this
                    // session's connection creates the tables in the new file.
                    schemaExport.Execute(true, true, false, session.Connection, null);
                }
                // Seeding needs the tables to exist, and it comes before InitIndex so that the
                // bulk index sees the imported rows.
                ResolveType.Of<IPopulateInitialDataService>().ImportData();
                InitIndex();
            }
            else
            {
                SchemaUpdate schemaUpdate = new SchemaUpdate(BootStrapper.SavedConfig);
                // Alters an existing file to match the current mappings; the search index is not
                // rebuilt on this path.
                schemaUpdate.Execute(true, true);
            }
            ResolveType.Of<IPopulateInitialDataService>().BuildDefaultEntitiesIfNecessary();
            LoggingService.Info("Getting activation code");
            Licenser.GetActivationCode();
            Licenser.LicenseData = GetLicenseData();
            Licenser.IsLicensed();
        }

        public static string InitializeLanguage()
        {
            // Defaults to es-ES when nothing is stored. An empty stored value skips the culture
            // change, though it is still returned.
            string language = PropertyService.Get<string>(PropertyService.Language, "es-ES");
            LoggingService.Info("Setting language to " + language);
            if (language.Length > 0)
            {
                defaultCulture = new CultureInfo(language);
                Thread.CurrentThread.CurrentCulture = defaultCulture;
                Thread.CurrentThread.CurrentUICulture = defaultCulture;
            }
            return language;
        }

        /// <summary>
        /// Only the parent SelriVan folder is created here, not the Index subfolder itself.
        /// </summary>
        public static string GetDefaultIndexFolder()
        {
            string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SelriVan");
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return System.IO.Path.Combine(folder, "Index");
        }

        private static string GetDefaultDatabaseFileName()
        {
            string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SelriVan");
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }

            return System.IO.Path.Combine(folder, "selrivan.db");
        }

        public static void InitIndex()
        {
            // Paciente is the sole type bulk-indexed here.
            CreateIndex<Paciente>();
        }


        /// <summary>
        /// Reindexes every row of T in pages of 500, each page in its own transaction. It stops at
        /// the first page shorter than 500. With 1,200 rows the pages hold 500, 500 and 200. With
        /// exactly 1,000 rows, a third, empty page ends the loop.
        /// </summary>
        private static void CreateIndex<T>()
        {
            bool done = false;
            int offset = 0;
            using (var session = BootStrapper.SessionFactory.OpenSession())
            {
                var fullTextSession = Search.CreateFullTextSession(session);
                do
                {
                    using (var tx = fullTextSession.BeginTransaction())
                    {
                        //fetch all objects
                        var items = fullTextSession.CreateCriteria(typeof(T))
                            .SetFirstResult(offset)
                            .SetMaxResults(500)
                            .List<T>();
                        foreach (T item in items)
                        {
                            fullTextSession.Index(item);
                        }

                        tx.Commit();
                        offset += 500;
                        if (items.Count < 500)
                            done = true;
                    }
                } while (!done);
            }
        }

        /// <summary>
        /// Looks up the Settings row with id 1. If none exists, a new Settings with null
        /// LicenseData is saved in the same transaction, so Licenser receives null.
        /// </summary>
        private static byte[] GetLicenseData()
        {
            byte[] licenseData = null;

            using (var session = BootStrapper.SessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    Model.Settings settings = session.Get<Model.Settings>(1);
                    if (settings == null)
                    {
                        settings = new Model.Settings()
                        {
                            Id = 0,
                            DbVersion = 0,
                            LicenseData = null
                        };
                        session.Save(settings);
                    }

                    transaction.Commit();
                    return settings.LicenseData;
                }
            }
        }

        #region IRALVetSessionFactory Members

        /// <summary>
        /// The caller owns the returned session and must dispose it.
        /// </summary>
        public ISession Create()
        {
            return SessionFactory.OpenSession();
        }

        public IStatelessSession CreateStatelessSession()
        {
            return SessionFactory.OpenStatelessSession();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns false when the serialized configuration is older than the calling assembly or
        /// than hibernate.cfg.xml. A missing file reports a 1601 timestamp, so an absent serialized
        /// file counts as out of date.
        /// </summary>
        private static bool IsConfigurationFileValid
        {
            get
            {
                // check that the file has a later timestamp than the assemblies
                Assembly exe = Assembly.GetCallingAssembly();
                if (exe.Location == null)
                    return false;
                var confInfo = new FileInfo(SerializedConfiguration);
                var exeInfo = new FileInfo(exe.Location);

                var hibernateFile = new FileInfo(ConfigFile);

                if (confInfo.LastWriteTime < exeInfo.LastWriteTime)
                    return false; // out of date!

                if (confInfo.LastWriteTime < hibernateFile.LastWriteTime)
                    return false; // out of date!
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Called on startup. Load the user-settings XML file.
        /// </summary>
        static void InitializePropertyService()
        {
            string configDirectory = GetConfigFolder();
            PropertyService.InitializeService(configDirectory, "SelriVan");
            PropertyService.Load();

            PropertyService.Save();

        }

        /// <summary>
        /// Settings live under ApplicationData, whereas the database and index default to the
        /// Personal folder.
        /// </summary>
        public static string GetConfigFolder()
        {
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SelriVan");
        }


    }
}
