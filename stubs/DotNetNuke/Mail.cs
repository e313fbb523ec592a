// Stand-in for DotNetNuke's mail service (DotNetNuke.Services.Mail.Mail.SendMail with its MailPriority
// and MailFormat enums), which the DotNetNuke CMS host provides. Only what SatisfyWeb calls. The mail
// is sent with System.Net.Mail; where it goes is set by Web.config's system.net/mailSettings (a
// pickup folder here), the SMTP server argument is used only for network delivery.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;
using System.Text;

namespace DotNetNuke.Services.Mail
{
    public enum MailPriority
    {
        Normal,
        Low,
        High
    }

    public enum MailFormat
    {
        Text,
        Html
    }

    public class Mail
    {
        /// <summary>发送一封邮件；成功返回 ""，失败返回错误信息（同 DotNetNuke）</summary>
        public static string SendMail(string MailFrom, string MailTo, string Cc, string Bcc, MailPriority Priority, string Subject, MailFormat BodyFormat, Encoding BodyEncoding, string Body, string Attachment, string SMTPServer, string SMTPAuthentication, string SMTPUsername, string SMTPPassword, bool SMTPEnableSSL)
        {
            try
            {
                using (MailMessage message = new MailMessage())
                {
                    SmtpSection smtp = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
                    string from = !string.IsNullOrEmpty(MailFrom) ? MailFrom : Entities.Host.HostSettings.GetHostSetting("HostEmail");
                    if (from == "" && smtp != null && !string.IsNullOrEmpty(smtp.From)) from = smtp.From;
                    if (from != "") message.From = new MailAddress(from);
                    AddAddresses(message.To, MailTo);
                    AddAddresses(message.CC, Cc);
                    AddAddresses(message.Bcc, Bcc);
                    message.Priority = Priority == MailPriority.High ? System.Net.Mail.MailPriority.High
                        : Priority == MailPriority.Low ? System.Net.Mail.MailPriority.Low : System.Net.Mail.MailPriority.Normal;
                    message.Subject = Subject ?? "";
                    message.SubjectEncoding = BodyEncoding ?? Encoding.UTF8;
                    message.Body = Body ?? "";
                    message.BodyEncoding = BodyEncoding ?? Encoding.UTF8;
                    message.IsBodyHtml = BodyFormat == MailFormat.Html;
                    foreach (string file in (Attachment ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        message.Attachments.Add(new Attachment(file.Trim()));

                    using (SmtpClient client = new SmtpClient())
                    {
                        // Mono's SmtpClient does not read system.net/mailSettings itself
                        if (smtp != null)
                        {
                            client.DeliveryMethod = smtp.DeliveryMethod;
                            if (smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                                client.PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation;
                            else if (!string.IsNullOrEmpty(smtp.Network.Host))
                            {
                                client.Host = smtp.Network.Host;
                                client.Port = smtp.Network.Port;
                            }
                        }
                        if (client.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                        {
                            Directory.CreateDirectory(client.PickupDirectoryLocation);
                        }
                        else if (!string.IsNullOrEmpty(SMTPServer))
                        {
                            string[] hostPort = SMTPServer.Split(':');
                            client.Host = hostPort[0];
                            if (hostPort.Length > 1) client.Port = int.Parse(hostPort[1]);
                            client.EnableSsl = SMTPEnableSSL;
                            if (SMTPAuthentication == "1")
                                client.Credentials = new NetworkCredential(SMTPUsername, SMTPPassword);
                        }
                        client.Send(message);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        static void AddAddresses(MailAddressCollection list, string addresses)
        {
            foreach (string a in (addresses ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                if (a.Trim() != "") list.Add(new MailAddress(a.Trim()));
        }
    }
}
