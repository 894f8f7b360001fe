/*
 * Edits program settings kept in PropertyService: language, sample number length, QVet export,
 * SMTP and the default email text. The constructor fills placeholder defaults. BasicInitialization
 * replaces the whole Model with the stored values, and Save writes them all back, persists them
 * and publishes SettingsUpdated. Saving happens when navigating out and after a folder is picked;
 * after the folder pick, the model is also reloaded from storage.
 */
using System;
using SelriVan.Events;
using System.IO;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Configuracion.Settings
{
    public class Presenter : AbstractPresenter<Model, View>
    {        
        public Presenter()
            : base()
        {
            // These placeholders last until BasicInitialization replaces the Model.
            // DefaultSubject, DefaultBody and QVetExportFolder stay null here, and English and
            // Catalonian stay false.
            this.Model = new Model 
                                { 
                                    Spanish = true, 
                                    NumeroMuestraLength = 6, 
                                    QVetExportActivated = false,
                                    QVetExportEnabled = Licenser.IsLicensed(),
                                    SmtpServer = string.Empty,
                                    SmtpUser = string.Empty,
                                    SmtpPassword = string.Empty,
                                    SmtpPort = 0,
                                    EmailFrom = string.Empty
                                };
        }

        public void BasicInitialization()
        {
            // Example default: "<My Documents>\SelriVan\QVet".
            var defaultPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "SelriVan", "QVet");
            // The language code is stored under the key "es-ES" itself, with es-ES as the default,
            // and Save writes to that same key.
            var lang = PropertyService.Get("es-ES", "es-ES");

            // At most one language flag is true, and a stored code other than the three known ones
            // leaves all of them false. QVetExportEnabled is never read from storage; it follows
            // the license state each time.
            this.Model = new Model { 
                                Spanish = lang == "es-ES", 
                                English = lang =="en-US", 
                                Catalonian = lang =="ca-ES",
                                NumeroMuestraLength = PropertyService.Get<int>("NumeroMuestraLength", 6),
                                QVetExportActivated = PropertyService.Get<bool>("QVetExportActivated", false),
                                QVetExportFolder = PropertyService.Get<string>("QVetExportFolder", defaultPath),
                                QVetExportEnabled = Licenser.IsLicensed(),
                                SmtpServer = PropertyService.Get<string>("SmtpServer", ""),
                                SmtpUser = PropertyService.Get<string>("SmtpUser", ""),
                                SmtpPassword = PropertyService.Get<string>("SmtpPassword", ""),
                                SmtpPort = PropertyService.Get<int>("SmtpPort", 0),
                                EmailFrom = PropertyService.Get<string>("EmailFrom", ""),
                                DefaultSubject = PropertyService.Get<string>("DefaultSubject", "SELRIVAN"),
                                DefaultBody =  PropertyService.Get<string>("DefaultBody", "")
                                        };
        }

        public void OnBrowseFolder()
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Save writes every current field before the reload, so the reload keeps the
                // user's other unsaved edits along with the new folder.
                Model.QVetExportFolder = dialog.SelectedPath;
                Save();
                BasicInitialization();
            }
        }

        public void OnReindex()
        {
            BootStrapper.InitIndex();
        }

        #region Navigations
        public override bool PreNavigateOut()
        {
            Save();

            // Returns true without calling the base class, so this screen does not block leaving
            // once Save has finished.
            return true;
        }

        private void Save()
        {
            // Spanish is the fallback. If English and Catalonian were both set, Catalonian would
            // win because it is checked last.
            string lang = "es-ES";
            if (Model.English) lang = "en-US";
            if (Model.Catalonian) lang = "ca-ES";

            PropertyService.Set<string>("es-ES", lang);

            PropertyService.Set<int>("NumeroMuestraLength", Model.NumeroMuestraLength);
            PropertyService.Set<bool>("QVetExportActivated", Model.QVetExportActivated);
            PropertyService.Set<string>("QVetExportFolder", Model.QVetExportFolder);
            PropertyService.Set<string>("SmtpServer", Model.SmtpServer);
            PropertyService.Set<string>("SmtpUser", Model.SmtpUser);
            PropertyService.Set<string>("SmtpPassword", Model.SmtpPassword);
            PropertyService.Set<int>("SmtpPort", Model.SmtpPort);
            PropertyService.Set<string>("EmailFrom", Model.EmailFrom);
            PropertyService.Set<string>("DefaultSubject", Model.DefaultSubject);
            PropertyService.Set<string>("DefaultBody", Model.DefaultBody);

            PropertyService.Save();

            // No single property is named, since every setting was just written together.
            EventPublisher.Publish(new SettingsUpdated { PropertyUpdated = "" }, this);
        }
        #endregion
    }
}
