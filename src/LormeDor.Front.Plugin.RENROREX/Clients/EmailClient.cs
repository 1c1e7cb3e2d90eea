/*
 * Sends report files as attachments in one email, using the sender, recipient, SMTP server, port
 * and credentials from the plugin settings. Any failure is logged and rethrown to the caller.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Collections.Generic;
using System.Threading.Tasks;
using Resto.Front.Api;
using LormeDor.Front.Plugin.RENROREX.Properties;

namespace LormeDor.Front.Plugin.RENROREX.Clients
{
    public class EmailClient
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to this setting are not picked
        /// up by this field.
        /// </summary>
        static string targetEmailAdress = Settings.Default.TargetEmailAdress;

        public static async Task Sent(List<string> filesList)
        {
            try
            {
                PluginContext.Log.Info("Sending on target email " + targetEmailAdress);

                MailAddress from = new MailAddress(Settings.Default.EmailClientLogin, "Ежедневные отчеты");
                MailAddress to = new MailAddress(targetEmailAdress);
                using (MailMessage mail = new MailMessage(from, to))
                {
                    if (filesList.Count > 0)
                    {
                        foreach (string file in filesList)
                        {
                            PluginContext.Log.Info("Add report file " + file + " to attachments");
                            // Each attachment opens its file and holds it until the message is
                            // disposed at the end of the using block. A missing file throws here.
                            mail.Attachments.Add(new Attachment(file));
                        }
                    }

                    mail.Subject = $"{DateTime.Now:dd-MM-yyyy} выгрузка из iiko";
                    mail.IsBodyHtml = true;

                    using (SmtpClient smtp = new SmtpClient(Settings.Default.EmailSmtpServer, Settings.Default.EmailSmtpPort))
                    {
                        smtp.Credentials = new NetworkCredential(Settings.Default.EmailClientLogin, Settings.Default.EmailClientPass);
                        // SSL is always on, so the configured server and port must accept an
                        // encrypted connection.
                        smtp.EnableSsl = true;
                        await smtp.SendMailAsync(mail);
                    }
                }

                PluginContext.Log.Info("Reports was sending!");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got {ex.GetType().Name} in Sent", ex);
                // Rethrown so the caller knows the send failed.
                throw;
            }
        }
    }
}
