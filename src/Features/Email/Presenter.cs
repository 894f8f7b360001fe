/*
 * Sends one sample's report by email. InitializeMuestra must run first: it remembers the sample
 * and fills the Model with the client's address and the stored default subject and body. OnSend
 * exports the sample through the default report to a PDF in the temp folder, mails it as an
 * attachment through SmtpService, and then navigates back. PDF and mail failures are reported in a
 * message box instead of being thrown.
 */
using System.Windows;
using System.Collections.Generic;
using System.IO;
using System;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Services;
using System.Windows.Input;
namespace SelriVan.Features.Email
{
	public class Presenter : AbstractPresenter<Model, View>
	{

		#region Attributes

        /// <summary>
        /// Set by InitializeMuestra and read by SendMail.
        /// </summary>
        Muestra muestra;
        SmtpService mailer = new SmtpService();
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public Presenter() : base()
		{
		}
		#endregion Constructors

		#region Events
		#endregion Events

		#region Methods

		public void InitializeMuestra(Muestra muestra)
		{
            this.muestra = muestra;
            // A sample with no client gives an empty To address.
            string to = muestra.Cliente != null ? muestra.Cliente.EMail : "";
            string subject = PropertyService.Get("DefaultSubject", "");
            string body = PropertyService.Get("DefaultBody", "");
            Model = new Model
            {
                To = to,
                CC = "",
                Subject = subject,
                Body = body,
                Sample = muestra,
                SendEnable = true
            };
		}

        public delegate void OnTaskCompleteDelegate(object result);


        

        /// <summary>
        /// Sends synchronously and then always goes back, even when SendMail stopped on a handled
        /// error; OnBack clears the override cursor set here.
        /// </summary>
        public void OnSend()
        {
            Model.SendEnable = false;
            Mouse.OverrideCursor = Cursors.Wait;
            SendMail(null);
            Model.SendEnable = true;
            
            OnBack();
            
        }

        private void SendMail(object state)
        {
            this.View.Cursor = Cursors.Wait;
            List<Muestra> muestras = new List<Muestra>();
            muestras.Add(muestra);
            int reportId = ResolveType.Of<IReportsService>().GetDefaultReport();
            // Named after the sample number in the temp folder, so sample "1234" gives "1234.pdf"
            // there.
            String filePath = Path.Combine(Path.GetTempPath(), muestra.NumeroMuestra + ".pdf");
            String filePathZip = Path.Combine(Path.GetTempPath(), muestra.NumeroMuestra + ".zip");
            try
            {
                // A false result stops silently without mailing; an exception is shown and also
                // stops.
                if (!PrintHelperClass.ExportRSSPrint(reportId,
                    filePath,
                    "Muestra",
                    muestras))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message,
                    "Error generating PDF",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            finally
            {
                // Runs on every path, including both early returns, so the wait cursor never stays
                // on the view.
                this.View.Cursor = null;
            }
            
            try
            {
                this.View.Cursor = Cursors.Wait;
                // Sends with the PDF created above as the attachment.
                mailer.Send(this.Model.To, this.Model.CC, this.Model.Subject, this.Model.Body, filePath);

            }
            catch (System.Net.Mail.SmtpException smtpEx)
            {
                String msg = smtpEx.Message;
                if (smtpEx.InnerException != null)
                {
                    msg += Environment.NewLine + smtpEx.InnerException.Message;
                }
                MessageBox.Show(msg,
                    "Error sending message",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            catch (ApplicationException appEx)
            {
                String msg = appEx.Message;
                if (appEx.InnerException != null)
                {
                    msg += Environment.NewLine + appEx.InnerException.Message;
                }
                MessageBox.Show(msg,
                    "Error sending message",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            finally
            {
                this.View.Cursor = null;
            }
        }

        public void OnBack()
        {
            // Also resets the wait cursor that OnSend set.
            NavigationService.GoBack();
            Mouse.OverrideCursor = null;
        }
		
		#endregion
	}
}
