/*
 * Keeps one process-wide set of application properties in memory and stores it as an XML file in a
 * config directory. InitializeService must run once before anything else: it records the directory
 * and names, creates the directory if needed, and forwards the set's change notifications through
 * the static PropertyChanged event. Load then reads the file if it exists. Get and Set work only
 * on the in-memory set, and Save writes the whole set back, overwriting the file.
 */
using SelriVan.Core.Services.LoggingService;
using System;
using System.Xml;

namespace SelriVan.Infrastructure
{
    /// <summary>
    /// Service for loading/saving application properties.
    /// </summary>
    public static class PropertyService
    {
        public const string ReportsDefaultMasterTemplate = "Reports.DefaultMasterTemplate";
        public const string DatabaseFilename = "DatabaseFileName";
        public const string IndexFolderName = "IndexFolderName";
        public const string NumeroMuestraLength = "NumeroMuestraLength";
        public const string QVetExportActivated = "QVetExportActivated";
        public const string QVetExportFolder = "QVetExportFolder";
        public const string SmtpServer = "SmtpServer";
        public const string SmtpUser = "SmtpUser";
        public const string SmtpPassword = "SmtpPassword";
        public const string SmtpPort = "SmtpPort";
        public const string EmailFrom = "EmailFrom";
        public const string DefaultSubject = "DefaultSubject";
        public const string DefaultBody = "DefaultBody";

        public const string Language = "es-ES";


        static string propertyFileName;
        static string propertyXmlRootNodeName;
        static string configDirectory;

        static Properties properties;

        /// <summary>
        /// Becomes true once InitializeService has run; nothing resets it, so a second
        /// initialization throws.
        /// </summary>
        public static bool IsInitialized
        {
            get { return properties != null; }
        }

        /// <summary>
        /// Both arguments are required. propertiesName serves as the XML root element name and,
        /// with ".xml" appended, as the file name, so "Settings" gives Settings.xml with root
        /// element Settings. Load is not called here, so the set stays empty until it is.
        /// </summary>
        public static void InitializeService(string configDirectory, string propertiesName)
        {

            if (properties != null)
            {
                throw new System.InvalidOperationException("Service is already initialized.");
            }
            if (configDirectory == null || propertiesName == null)
            {
                throw new System.ArgumentNullException();
            }
            properties = new Properties();
            PropertyService.configDirectory = configDirectory;
            PropertyService.propertyXmlRootNodeName = propertiesName;
            PropertyService.propertyFileName = propertiesName + ".xml";

            if (!System.IO.Directory.Exists(configDirectory))
            {
                System.IO.Directory.CreateDirectory(configDirectory);
            }
            properties.PropertyChanged += PropertiesPropertyChanged;
            LoggingService.Info("Properties servicie initialized");
        }

        /// <summary>
        /// Gets the application config directory (usually <c>%AppData%\\%ApplicationName%</c>)
        /// </summary>
        public static string ConfigDirectory
        {
            get
            {
                return configDirectory;
            }
        }

        /// <summary>
        /// Before InitializeService, properties is null and Get and Set fail with a
        /// NullReferenceException.
        /// </summary>
        public static string Get(string property)
        {
            return properties[property];
        }

        public static T Get<T>(string property, T defaultValue)
        {
            return properties.Get<T>(property, defaultValue);
        }
        public static void Set<T>(string property, T value)
        {
            properties.Set<T>(property, value);
        }

        /// <summary>
        /// A missing file, malformed XML or a file without the root element is only logged as a
        /// warning, and the in-memory properties stay as they were.
        /// </summary>
        public static void Load()
        {

            if (properties == null)
            {
                throw new System.InvalidOperationException("Service is not initialized.");
            }

            if (!System.IO.Directory.Exists(configDirectory))
            {
                System.IO.Directory.CreateDirectory(configDirectory);
            }
            if (!LoadPropertiesFromStream(System.IO.Path.Combine(configDirectory, propertyFileName)))
            {
                LoggingService.Warn("Config file not found");
            }

        }

        /// <summary>
        /// Opens the named file and scans for the first start element whose name matches the root
        /// name, then hands the reader to the properties at that point. A missing file, no matching
        /// element or malformed XML all give false.
        /// </summary>
        public static bool LoadPropertiesFromStream(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }
            try
            {
                using (XmlTextReader reader = new XmlTextReader(fileName))
                {
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.IsStartElement() && reader.LocalName == propertyXmlRootNodeName)
                        {
                            properties.ReadProperties(reader, propertyXmlRootNodeName);
                            return true;
                        }
                    }
                }
            }
            catch (XmlException)
            {
                // error parsing XML, return to default properties
            }
            return false;
        }

        /// <summary>
        /// Overwrites the file with indented UTF-8 XML: a root element that wraps whatever
        /// WriteProperties emits. The directory and names come from InitializeService.
        /// </summary>
        public static void Save()
        {
            using (XmlTextWriter writer = new XmlTextWriter(System.IO.Path.Combine(configDirectory, propertyFileName), System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartElement(propertyXmlRootNodeName);
                properties.WriteProperties(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Re-raises each change from the property set with a null sender, because the service
        /// itself is static.
        /// </summary>
        static void PropertiesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(null, e);
        }

        public static event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
