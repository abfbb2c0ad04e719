using System.Net.Mail;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// One e-mail, sent through the SMTP server that the caller names.
    /// </summary>
    public class SendEmail
    {
        public SmtpClient AppSmtpClient { get; } = new SmtpClient();
        public string SmtpServerName { get; set; }
        public int SmtpServerPort { get; set; }
        public MailAddress FromEmailAddress { get; set; }
        public MailAddress ToEmailAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Send()
        {
            using (MailMessage message = new MailMessage(FromEmailAddress, ToEmailAddress))
            {
                message.Subject = Subject;
                message.Body = Body;
                message.IsBodyHtml = true;
                AppSmtpClient.Host = SmtpServerName;
                AppSmtpClient.Port = SmtpServerPort;
                AppSmtpClient.Send(message);
            }
        }
    }
}
