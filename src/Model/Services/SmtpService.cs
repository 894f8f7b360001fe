using System;
using System.Net;
using System.Net.Mail;
using SelriVan.Infrastructure;

namespace SelriVan.Model.Services
{
    /// <summary>
    /// Sends mail through the SMTP server in the settings (SmtpServer, SmtpPort, SmtpUser,
    /// SmtpPassword, EmailFrom). Failures come out as SmtpException or ApplicationException.
    /// </summary>
    public class SmtpService
    {
        /// <summary>
        /// An empty cc means no copy; an empty SmtpUser means no authentication.
        /// </summary>
        public void Send(string to, string cc, string subject, string body, string attachmentPath)
        {
            try
            {
                using (var message = new MailMessage(PropertyService.Get(PropertyService.EmailFrom, ""), to, subject, body))
                using (var client = new SmtpClient(PropertyService.Get(PropertyService.SmtpServer, ""), PropertyService.Get(PropertyService.SmtpPort, 25)))
                {
                    if (!string.IsNullOrEmpty(cc))
                        message.CC.Add(cc);
                    message.Attachments.Add(new Attachment(attachmentPath));
                    string user = PropertyService.Get(PropertyService.SmtpUser, "");
                    if (!string.IsNullOrEmpty(user))
                        client.Credentials = new NetworkCredential(user, PropertyService.Get(PropertyService.SmtpPassword, ""));
                    client.Send(message);
                }
            }
            catch (Exception ex) when (!(ex is SmtpException))
            {
                throw new ApplicationException(ex.Message, ex);
            }
        }
    }
}
