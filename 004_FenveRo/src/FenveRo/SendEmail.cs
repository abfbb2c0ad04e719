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
        public MailAddressCollection BccEmailAddresses { get; set; }
        public Attachment Attachment { get; set; }

        public void Send()
        {
            using (MailMessage message = new MailMessage(FromEmailAddress, ToEmailAddress))
            {
                message.Subject = Subject;
                message.Body = Body;
                message.IsBodyHtml = true;
                foreach (MailAddress bcc in BccEmailAddresses ?? new MailAddressCollection())
                    message.Bcc.Add(bcc);
                if (Attachment != null)
                    message.Attachments.Add(Attachment);
                AppSmtpClient.Host = SmtpServerName;
                AppSmtpClient.Port = SmtpServerPort;
                AppSmtpClient.Send(message);
                message.Attachments.Clear();
            }
        }

        /// <summary>
        /// Sends the e-mail on a worker thread; a failure is logged, not thrown.
        /// </summary>
        public void AsyncSend(SendEmail email)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    email.Send();
                }
                catch (Exception ex)
                {
                    TracerHelper.Error("Sending e-mail failed: " + ex);
                }
            });
        }
    }
}
