/*
 * Sends an HTML email over authenticated SMTP with optional CC recipients and file attachments. It
 * returns true once the message has been handed to the server and false otherwise. Address lists
 * arrive as pipe-separated strings, and the subject gets the current US Eastern date appended.
 * Every failure is written to the console and turned into false instead of being thrown.
 */
using System;
using System.Net.Mail;


namespace ReportExporter.Services
{
    public class GEmailUtil
    {
        public Boolean SendEmail(string EmailTo, string Subject, string Body, string cc, string[] FileNames = null)
        {
            try
            {
                // The same app-setting account is both the SMTP login and the From address.
                var smtpUsername = System.Configuration.ConfigurationManager.AppSettings["EmailUser"];
                var smtpPassword = System.Configuration.ConfigurationManager.AppSettings["EmailPass"];
                MailMessage mail = new MailMessage();
                var smtpClient = new SmtpClient("smtp.office365.com");
                mail.From = new MailAddress(smtpUsername);

                if (string.IsNullOrEmpty(EmailTo))
                {
                    return false;
                }

                // Recipients are pipe-separated, so two addresses joined by one pipe add two
                // recipients. An empty segment, such as from a trailing pipe, makes Add throw, and
                // the method then returns false without sending.
                foreach (var email in EmailTo.Split('|'))
                {
                    mail.To.Add(email);
                }

                if (!string.IsNullOrEmpty(cc))
                {
                    foreach (var email in cc.Split('|'))
                    {
                        mail.CC.Add(email);
                    }
                }

                // The lookup needs this time zone ID to exist on the host. If it throws, the catch
                // returns false and nothing is sent.
                TimeZoneInfo estZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
                DateTime dtEst = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, estZone);

                if (!string.IsNullOrEmpty(Subject))
                {
                    // With an empty subject the message gets no subject at all, so no date is
                    // added either.
                    mail.Subject = Subject + " " + dtEst.ToLongDateString();
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    // The body is inserted raw into the HTML wrapper, so callers pass markup. With
                    // no body the message is left plain and empty.
                    mail.Body = " <html><head>\n                            <meta name = \"viewport\" content = \"width = device - width, initial - scale = 1\">\n                            </head><body> " + Body + " <br>  <p> </p> <br> </body></html>";
                    mail.IsBodyHtml = true;
                }

                if (FileNames != null)
                {
                    foreach (string file in FileNames)
                    {
                        // Each entry is a file path that is opened when the attachment is built. A
                        // missing or locked file throws and stops the whole send.
                        Attachment attachment = new Attachment(file);
                        mail.Attachments.Add(attachment);
                    }
                }

                // Port 587 with EnableSsl upgrades the connection to TLS before the credentials
                // are sent.
                smtpClient.Port = 587;
                smtpClient.Credentials = new System.Net.NetworkCredential(smtpUsername, smtpPassword);
                smtpClient.EnableSsl = true;
                Console.WriteLine("Sending email");
                smtpClient.Send(mail);
                Console.WriteLine("mail sent");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Email error : " + ex.ToString());
                return false;
            }
           
        }
    }
}
