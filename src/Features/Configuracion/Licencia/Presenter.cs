/*
 * Shows the activation code and installs a license file chosen by the user. The file's bytes are
 * stored on the Settings record with id 1, passed to Licenser, and announced with a
 * LicenseStatusChanged event.
 */
using System;
using System.IO;
using SelriVan.Events;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Configuracion.Licencia
{
    public class Model
    {
        public string CodigoActivacion { get; set; }
    }

    public class Presenter : AbstractPresenter<Model, View>
    {
        public Presenter()
            : base()
        {
            this.Model = new Model
                             {
                                 CodigoActivacion = Licenser.GetActivationCode()
                             };
        }

        public void OnAddLicense()
        {
            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.DefaultExt = "*.license";
            ofd.Filter = "Licencias SelriVan|*.license";

            ofd.ShowDialog();
            // A cancelled dialog leaves FileName empty, so nothing is saved.
            if (!String.IsNullOrEmpty(ofd.FileName))
                SaveNewLicense(ofd.FileName);

        }

        private void SaveNewLicense(String fileName)
        {
            SelriVan.Model.Settings licensedSetting = null;
            // The record is read in its own transaction, then changed and saved in a second one.
            using (var t = Session.BeginTransaction())
            {
                licensedSetting = Session.Get<SelriVan.Model.Settings>(1);
                t.Commit();
            }
            
            licensedSetting.LicenseData = File.ReadAllBytes(fileName);

            using (var t = Session.BeginTransaction())
            {
                this.Session.Save(licensedSetting);
                t.Commit();
            }

            // Licenser receives the bytes only after they are committed, so the stored license and
            // the active one match.
            Licenser.SetNewLicense(licensedSetting.LicenseData);
            EventPublisher.Publish<LicenseStatusChanged>(new LicenseStatusChanged(), this);
            
        }
    }
}
