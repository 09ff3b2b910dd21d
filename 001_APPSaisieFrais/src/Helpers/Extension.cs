using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace APPSaisieFrais.Helpers
{
    public static class Extension
    {
        /// <summary>
        /// Folder of the downloaded reports (SAISIEFRAIS_PDF_PATH setting), ending with a separator.
        /// </summary>
        public static string pdfPath => Path.GetFullPath((Environment.GetEnvironmentVariable("SAISIEFRAIS_PDF_PATH") ?? Path.Combine(Path.GetTempPath(), "SaisieFrais", "pdf")) + Path.DirectorySeparatorChar);

        /// <summary>
        /// Sends a mail through the SMTP server of the SAISIEFRAIS_SMTP_HOST and SAISIEFRAIS_SMTP_PORT
        /// settings; result is "Succeed" or the error's text.
        /// </summary>
        public static void SendMail(string subject, string body, string to, IEnumerable<string> attachments, out string result)
        {
            try
            {
                string host = Environment.GetEnvironmentVariable("SAISIEFRAIS_SMTP_HOST") ?? "127.0.0.1";
                int port = int.Parse(Environment.GetEnvironmentVariable("SAISIEFRAIS_SMTP_PORT") ?? "2525");
                using (MailMessage message = new MailMessage("saisie-frais@example.com", to, subject, body))
                using (SmtpClient smtp = new SmtpClient(host, port))
                {
                    foreach (string attachment in attachments ?? new string[0])
                        message.Attachments.Add(new Attachment(attachment));
                    smtp.Send(message);
                }
                result = "Succeed";
            }
            catch (Exception exception)
            {
                result = exception.Message;
            }
        }
    }
}
