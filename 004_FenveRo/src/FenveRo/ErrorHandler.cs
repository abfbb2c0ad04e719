/*
 * Collects exceptions reported by the application into a shared static queue and emails them in
 * batches as one HTML report. AppHandleError and UIHandleError log the error through TracerHelper,
 * add user and context entries to the exception's Data, and enqueue it unless
 * Data["suppressEmail"] is true. Initialize starts a background thread that wakes every ten
 * minutes to drain the queue, and FlushQueue drains it once on the caller's thread. Draining
 * happens only while the ApplicationStatus setting is "live", so errors stay queued until a pass
 * finds it live. SendCriticalEmail builds and sends one message straight away without using the
 * queue, and reports its own failure back through AppHandleError.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ValtaTo.CommonPlatform;

namespace ValtaTo.Utilities
{
    public sealed class ErrorHandler
    {

        /// <summary>
        /// Static and concurrent so that any request thread can enqueue while the mailer thread or
        /// a FlushQueue caller dequeues.
        /// </summary>
        private static ConcurrentQueue<Exception> errorlist = new ConcurrentQueue<Exception>();
        /// <summary>
        /// Holds the single mailer thread. Null means Initialize has not started it yet.
        /// </summary>
        private static Thread erroremail_thread = null;

        /// <summary>
        /// Starts the mailer thread on the first call. Later calls find the field set and only
        /// return true. moreinfo is not read. A failure is logged through AppHandleError, which
        /// also queues it, and is then rethrown.
        /// </summary>
        public static bool Initialize(string moreinfo)
        {
            try
            {
                if (erroremail_thread == null)
                {
                    erroremail_thread = new Thread(new ThreadStart(SendErrorEmail_Thread));
                    erroremail_thread.Start();
                }

            }
            catch (Exception exp)
            {
                AppHandleError(exp, "exception in ErrorHandler Initialize: ", "", "");
                throw exp;
            }
            return true;
        }

        /// <summary>
        /// errorType is not read. With username "B" and proxyMasterUserName "A", the logged and
        /// stored user becomes "A is proxying B".
        /// </summary>
        public static void AppHandleError(Exception exp, string username = "", string errorType = "", string proxyMasterUserName = "")
        {
            if (!string.IsNullOrEmpty(proxyMasterUserName))
            {
                username = proxyMasterUserName + " is proxying " + username;
            }
            string text = "UserName:" + username;
            // A "hints" entry replaces the full exception text in the trace log only. The email
            // still gets the stack trace and message through the Data entries set below.
            if (exp.Data.Contains("hints"))
                text += "|" + exp.Data["hints"].ToString();
            else
                text += "|" + exp.ToString();

            TracerHelper.Error(text, "Platform", "AppHandleError");
            // The mailer renders only exp.Data and not the exception text, so these entries are
            // what the email shows. Message prefers the inner exception's message when there is
            // one, so a wrapping exception reports its cause.
            exp.Data["RemoteIpAddress"] = Helper.SafeToString(GlobalThreadStaticHandler.RemoteClientIpAddress);
            exp.Data["username"] = username;
            exp.Data["StackTrace"] = exp.StackTrace;
            exp.Data["Message"] = exp.InnerException != null ? exp.InnerException.Message : exp.Message;
            AddToList(exp);
        }

        /// <summary>
        /// Enqueues unless Data["suppressEmail"] holds true. A non-bool value there throws
        /// InvalidCastException, which is caught and traced at Info level, so that exception is
        /// never emailed.
        /// </summary>
        private static void AddToList(Exception exp)
        {
            try
            {
                if (errorlist != null)
                {
                    if (exp.Data["suppressEmail"] == null || (bool)exp.Data["suppressEmail"] == false)
                    {
                        errorlist.Enqueue(exp);
                    }
                }
            }
            catch (Exception exp2)
            {
                TracerHelper.Info("broke something: error handler is erroring out:" + exp2.ToString(), "Platform", "AddToList");
            }
        }
        /// <summary>
        /// Logs the full exception text and adds only the username entry to Data. The mailer
        /// requires that entry, so every queued exception must pass through one of the two
        /// handlers.
        /// </summary>
        public static void UIHandleError(Exception exp, string username)
        {
            string text = "UserName:" + username + "|" + exp.ToString();

            TracerHelper.Error(text, "Platform", "UIHandleError");
            exp.Data["username"] = username;
            AddToList(exp);
        }

        /// <summary>
        /// Runs one mailer pass on the calling thread with no sleep. It may overlap the background
        /// thread, and TryDequeue hands each exception to only one of them.
        /// </summary>
        public static void FlushQueue()
        {
            SendErrorEmail(false);
        }
        private static void SendErrorEmail_Thread()
        {
            SendErrorEmail(true);
        }
        /// <summary>
        /// When gotosleep is true, the method loops forever and sleeps ten minutes before each
        /// pass. When it is false, it runs one pass and returns.
        /// </summary>
        private static void SendErrorEmail(bool gotosleep = false)
        {
            StringBuilder emailbuilder = new StringBuilder();
            StringBuilder emailbuilder_message = new StringBuilder();

                // The header is built once per call, outside the loop, and copied into
                // emailbuilder_message for each batch. The customer setting and host name are
                // therefore read only once for the thread's lifetime.
                emailbuilder.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
                emailbuilder.Append("<html>");
                emailbuilder.Append("<head>");
                emailbuilder.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
                emailbuilder.Append("<title>Foundations - Errors</title>");
                emailbuilder.Append("</head>");
                emailbuilder.Append("<body>");
                emailbuilder.Append("<div style=\"border: solid 1px #C0E0F9; width: 600px; font-size: 14px; font-family: Helvetica, Arial, 'Lucida Sans'\">");
                emailbuilder.Append("<div style=\"padding: 10px;\">");
                emailbuilder.Append("<div style=\"font-size: 14px; color: #1F75CC; font-weight: bold; border-bottom: dotted 1px #BBC0F0; padding-bottom: 8px;\">");
                emailbuilder.Append("Error &ndash; User Experience ");
                emailbuilder.Append("</div>");
                emailbuilder.Append("<p style=\"line-height: 18px; padding: 8px 0 8px 0; margin: 0;\">");
              
                emailbuilder.AppendFormat("Customer : {0} : {1}<br />", Helper.GetNodeConfigurationAppSetting("AppCustomerGuid"), System.Net.Dns.GetHostName());

                while (true)
                {
                    try
                    {
                        // 600000 ms is ten minutes. The sleep comes before the first pass too, so
                        // the first batch goes out no sooner than ten minutes after Initialize.
                        if (gotosleep)
                            Thread.Sleep(600000);


                        // When the status is not live, nothing is dequeued and the queue keeps
                        // everything for a later pass.
                        if (Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ApplicationStatus) == "live")
                        {
                            int count = 0;

                            int index = 0;

                            // count is a snapshot, but the loop below dequeues until the queue is
                            // empty. With count 3 and two more enqueued during the drain, the last
                            // entry reads "Error 5 of 3".
                            count = errorlist.Count;
                            if (count > 0)
                            {
                                TracerHelper.Info("Emailing errors:" + count.ToString(), "Platform", "SendErrorEmail");
                                emailbuilder_message.Clear();
                                emailbuilder_message.Append(emailbuilder);
                                Exception ex = new Exception();
                                string data = string.Empty;

                                // Errors whose rendered text contains this phrase, in any letter
                                // case, are still dequeued but are left out of the email and the
                                // index.
                                Regex re = new Regex("Cannot Retrieve User Context", RegexOptions.IgnoreCase);

                                while (errorlist.TryDequeue(out ex))
                                {
                                    var tempEx = ex;
                                    // Walks the inner-exception chain from the outside in, copying
                                    // each inner exception's Data onto the outer one. Deeper
                                    // entries win: if the outer username is "x" and an inner one
                                    // is "y", the row shows "y".
                                    while (tempEx != null)
                                    {
                                        if (tempEx.InnerException != null)
                                        {
                                            foreach (System.Collections.DictionaryEntry d in tempEx.InnerException.Data)
                                            {
                                                ex.Data[d.Key] = d.Value;
                                            }
                                        }
                                        tempEx = tempEx.InnerException;
                                    }


                                    // Throws if the "username" entry is missing. The catch below
                                    // then ends the pass, leaves the rest of the queue for the
                                    // next pass, and does not send the errors already dequeued.
                                    string dUserName = ex.Data["username"].ToString();
                                    var excludeDataKeys = new List<string>()
                                    {
                                        "suppressEmail"
                                    };
                                    // Every Data entry except the suppressEmail flag becomes a
                                    // table row.
                                    var dataKv = ex.Data != null ? ex.Data.Cast<System.Collections.DictionaryEntry>()
                                        .ToDictionary(e => e.Key, e => e.Value)
                                        .Where(y => !excludeDataKeys.Contains(y.Key)) : null;

                                    // Keys and values go through Convert.ToString, so a null value
                                    // becomes an empty cell, and they are HTML-encoded before
                                    // insertion.
                                    var excDataMessage = ex.Data != null ? $"Exception Data:<br/><table border=\"1\" style=\"border-collapse:collapse;\"><tr><th style=\"padding:5px;\">Key</th><th style=\"padding:5px;\">Value</th></tr>{string.Join("", dataKv.Select(x => $"<tr><td style=\"padding:5px;\">{System.Net.WebUtility.HtmlEncode(Convert.ToString(x.Key))}</td><td style=\"padding:5px;\">{System.Net.WebUtility.HtmlEncode(Convert.ToString(x.Value))}</td></tr>"))}</table>" : "";

                                    // The timestamp is the local time of the send pass, not the
                                    // time the error happened.
                                    data = "<b>App Error - </b>" + DateTime.Now.ToString() + "<br><b> Exception Details :</b>  <br/>" + excDataMessage;

                                    // The match runs over the whole rendered text, table included,
                                    // so the phrase can appear in any key or value.
                                    Match match = re.Match(data); //Check if the error matches our regular expression "Cannot Retrieve User Context"
                                    if (match.Success)
                                    {


                                    }
                                    else
                                    {
                                        // index counts only the errors included in the email,
                                        // which drives both the "N of M" label and the check
                                        // below.
                                        index++;


                                        emailbuilder_message.AppendFormat("<p><strong>Error: {0} of {1}</strong> {2}<br /></p>", index.ToString(), count.ToString(), data);


                                    }
                                }

                                // If every dequeued error was filtered out, no email is sent, yet
                                // those errors are already off the queue.
                                if (index > 0)
                                {
                                    emailbuilder_message.Append("</p>");
                                    emailbuilder_message.Append("</div>");
                                    emailbuilder_message.Append("</div>");
                                    emailbuilder_message.Append("</body>");
                                    emailbuilder_message.Append("</html>");
                                    SendEmail em = new SendEmail();

                                    // SMTP settings are read for each batch, so configuration
                                    // changes take effect on the next send.
                                    em.SmtpServerName = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpServerName);

                                    em.SmtpServerPort = Convert.ToInt32(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpServerPort));
                                    em.AppSmtpClient.Credentials = new System.Net.NetworkCredential(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpServerAuthUserName),
                                                                                                    Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpServerAuthUserPassword));
                                    em.AppSmtpClient.EnableSsl = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpServerEnableSSL));
                                    em.FromEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpFromEmailAddress),
                                                                            Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpFromEmailLabel));
                                    bool useTestSmtp = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpUseTestAccount));
                                    // SmtpUseTestAccount redirects the batch to the test address.
                                    // Otherwise it goes to Helper.errorEmail.
                                    if (useTestSmtp)
                                    {
                                        em.ToEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpTestEmailAddress), "Critical Application Errors");

                                    }
                                    else
                                    {
                                        em.ToEmailAddress = new MailAddress(Helper.errorEmail, "Application Errors");

                                    }

                                    // The subject uses the snapshot count, which includes filtered
                                    // errors, so it can differ from the numbered entries in the
                                    // body.
                                    em.Subject = string.Format("App Errors-{0}, {1}", count, Helper.GetNodeConfigurationAppSetting("AppCustomerGuid"));
                                    TracerHelper.Info("About to send email", "Platform", "SendErrorEmail");
                                    em.Body = emailbuilder_message.ToString();
                                    em.Send();
                                    TracerHelper.Info("After email.send-done, should get emails now", "Platform", "SendErrorEmail");
                                }
                                else
                                    TracerHelper.Info("No errors to email", "Platform", "SendErrorEmail");
                            }
                            else
                                TracerHelper.Info("No errors to email errorcount 0", "Platform", "SendErrorEmail");


                        }

                    }
                    catch (Exception exp)
                    {
                        // A failure is only traced. In thread mode the loop carries on to the next
                        // sleep, so the thread survives, but the exceptions dequeued in the failed
                        // pass are not put back.
                        TracerHelper.Info("Error in the error emailer :" + exp.ToString(), "Platform", "SendErrorEmail");


                    }
                    // In FlushQueue mode, one pass is done whether it succeeded or failed.
                    if (!gotosleep)
                        break;
                }
        }

        /// <summary>
        /// Sends immediately, whatever the live status, to Helper.criticalErrorEmail unless the
        /// test account is on. errorstring is inserted into the body as it is, so any markup in it
        /// is rendered.
        /// </summary>
        public static void SendCriticalEmail(string Subject, string errorstring)
        {
            try
            {
                StringBuilder emailbuilder = new StringBuilder();
                StringBuilder emailbuilder_message = new StringBuilder();
                emailbuilder.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
                emailbuilder.Append("<html>");
                emailbuilder.Append("<head>");
                emailbuilder.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
                emailbuilder.Append("<title>Foundations - Critical Error - Needs Immediate Attention</title>");
                emailbuilder.Append("</head>");
                emailbuilder.Append("<body>");
                emailbuilder.Append("<div style=\"border: solid 1px #C0E0F9; width: 600px; font-size: 14px; font-family: Helvetica, Arial, 'Lucida Sans'\">");
                emailbuilder.Append("<div style=\"padding: 10px;\">");
                emailbuilder.Append("<div style=\"font-size: 14px; color: #1F75CC; font-weight: bold; border-bottom: dotted 1px #BBC0F0; padding-bottom: 8px;\">");
                emailbuilder.Append("Error &ndash; User Experience ");
                emailbuilder.Append("</div>");
                emailbuilder.Append("<p style=\"line-height: 18px; padding: 8px 0 8px 0; margin: 0;\">");
                emailbuilder.AppendFormat("Customer : {0} : {1}<br />", Helper.GetNodeConfigurationAppSetting("AppCustomerGuid"), System.Net.Dns.GetHostName());
                emailbuilder_message.Clear();
                emailbuilder_message.Append(emailbuilder);

                emailbuilder_message.AppendFormat("<p>Timestamp:{0}|<strong>Message:</strong> {1}<br /></p>", DateTime.Now.ToString(), errorstring);

                emailbuilder_message.Append("</p>");
                emailbuilder_message.Append("</div>");
                emailbuilder_message.Append("</div>");
                emailbuilder_message.Append("</body>");
                emailbuilder_message.Append("</html>");
                SendEmail em = new SendEmail();

                em.SmtpServerName = Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpServerName);

                em.SmtpServerPort = Convert.ToInt32(Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpServerPort));
                em.AppSmtpClient.Credentials = new System.Net.NetworkCredential(Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpServerAuthUserName),
                                                                                Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpServerAuthUserPassword));
                em.AppSmtpClient.EnableSsl = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpServerEnableSSL));
                em.FromEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SmtpFromEmailAddress), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpFromEmailLabel));
                bool useTestSmtp = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpUseTestAccount));
                if (useTestSmtp)
                {
                    em.ToEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SmtpTestEmailAddress), "Critical Application Errors");

                }
                else
                {
                    em.ToEmailAddress = new MailAddress(Helper.criticalErrorEmail, "Critical Application Errors");

                }

                em.Subject = string.Format("{0}, {1}", Subject, Helper.GetNodeConfigurationAppSetting("AppCustomerGuid"));
                em.Body = emailbuilder_message.ToString();
                em.Send();

            }
            catch (Exception exp)
            {
                // Hands a failed send to AppHandleError with a fixed user name. It is queued and
                // reaches the batched email on a later live pass.
                AppHandleError(exp, "sendimmediatemailerror", "", "");
            }
        }
    }
}
