/*
 * Sends scheduled report emails. A background thread started by Initialize wakes every five
 * minutes, and during the configured notification hour it sends once by calling
 * SendSummaryReportNotification. That method resolves each subscribed user and passes them to
 * RunAndEmailReportsForUser_Async. For each user this either builds an inline HTML table of
 * measure values per visual unit or, when SendNonSummaryEmailNotification is on, generates one PDF
 * for each daily, weekly or monthly frequency. Both paths end in SendNotifications, which wraps
 * the body in an HTML page and sets up SMTP from node settings, and then in SendEmailToUser, which
 * sends the message, releases the attachment and deletes the PDF. The static emailsentTime carries
 * the sent-this-hour state from one wake-up to the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using DTOs = ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using System.Net.Mail;
using System.Net;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using System.Net.Mime;


namespace ValtaTo.BusinessLayer
{
    public class EmailNotificationBL
    {
        /// <summary>
        /// This and AUTOQA below are the only two values SendSummaryReportNotification accepts for
        /// the AppNotificationType node setting. Any other value stops the run before users are
        /// loaded.
        /// </summary>
        public const string NotificationType_Everything = "EVERYTHING";
        /// <summary>
        /// With AUTOQA every user returned by the DAL is processed, whatever their
        /// EmailSummaryReport flag says.
        /// </summary>
        public const string NotificationType_AUTOQA = "AUTOQA";
        /// <summary>
        /// Loop flag for SendEmailThread. In the shown code it is set to true only when the thread
        /// is interrupted.
        /// </summary>
        static bool threadStop = false;
        private static Thread EmailNotificationThread;
        static int notificationTime = 0;
        /// <summary>
        /// MinValue means no email has been sent in the current notification hour. Any other value
        /// means this hour's send already happened, which blocks a second send until the hour has
        /// passed.
        /// </summary>
        static DateTime emailsentTime = DateTime.MinValue;

        /// <summary>
        /// Fallback handed to GetAppSettingValue when NotificationTime is not configured.
        /// </summary>
        public const string AppsettingNotificationTimeDefaultValue = "No or 24:00 hour time format";

        public static bool Initialize(String moreInfo)
        {
            try
            {
                // The listener thread starts only when the EnableNotificationListener node setting
                // converts to true.
                bool useNotificationListener = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EnableNotificationListener));
                // The null check makes repeated calls start at most one thread per process.
                if (EmailNotificationThread == null && useNotificationListener)
                {
                    // A background thread does not keep the process alive at shutdown, so the
                    // infinite loop in SendEmailThread does not block exit.
                    EmailNotificationThread = new Thread(SendEmailThread)
                    {
                        Name = " Email Notification Thread",
                        IsBackground = true
                    };
                    EmailNotificationThread.Start();
                }
            }
            catch (Exception e)
            {
                // If the thread was created before the failure, it is interrupted and then joined.
                // The null-conditional calls skip both steps when construction itself threw.
                EmailNotificationThread?.Interrupt();
                TracerHelper.Error("Could not start Email Notification Thread. Error :" + e, "Platform", "Initialize");
                ErrorHandler.AppHandleError(e, "exception in Email Notification Thread ", "", "");
                EmailNotificationThread?.Join();

            }
            // Returns false on every path, including after a successful start, so the return value
            // cannot be used to detect success.
            return false;
        }

        public static void SendEmailThread()
        {
            // Called once, before the loop reads any app setting.
            AppSettingBL.WaitForCriticalBootStrap();
            // Sets both the normal wake-up interval and the back-off after a general error.
            int threadSleepTimeMinutes = 5;

            while (!threadStop)
            {
                try
                {

                    string strnotificationTime = (string)AppSettingBL.GetAppSettingValue("NotificationTime", AppsettingNotificationTimeDefaultValue, true);
                    // The setting is read again on every wake-up, so a changed hour takes effect
                    // without a restart. An empty string maps to 0, and the check below treats 0
                    // as disabled.
                    int notificationTime = strnotificationTime == "" ? 0 : Convert.ToInt32(strnotificationTime);
                    // Used only for logging. For example, NotificationTime "7" logs a target of
                    // today at 07:00.
                    TimeSpan timespan =  new TimeSpan(notificationTime, 0, 0);
                    DateTime dtNotificationTime = DateTime.Now.Date.Add(timespan);
                    int whathourisit = DateTime.Now.Hour;
                    
                  TracerHelper.Info("Notification Thread wake up currenttime is " + DateTime.Now.ToString()+" send email at "+dtNotificationTime.ToString(), "Platform", "SendEmailThread");
                    TracerHelper.Info("Notification Thread wake up values whathourisit is " + whathourisit + " notificationtime value is  " + notificationTime+" email senttime value :"+ emailsentTime, "Platform", "SendEmailThread");

                    // For an integer hour, being >= n and < n+1 means the current hour equals n.
                    // Example: with n = 7, the first wake-up between 07:00 and 07:59 sends and
                    // stamps emailsentTime. The later wake-ups in that hour, about eleven at a
                    // five-minute interval, see the stamp and skip.
                    if (whathourisit >= notificationTime && whathourisit < (notificationTime + 1) && emailsentTime == DateTime.MinValue&&notificationTime!=0)
                    {
                        // The stamp is set before sending. A slow or failing send therefore cannot
                        // cause a repeat within the same hour.
                        emailsentTime = DateTime.Now;
                        SendSummaryReportNotification();
                    }
                    else
                    {
                        TracerHelper.Info("Notification Thread DID NOT send mail now " + DateTime.Now.ToString() + " send email at " + dtNotificationTime.ToString(), "Platform", "SendEmailThread");
                    }
                    // Once the hour has left the window, the stamp is cleared so the next day's
                    // window can send again. Example: with n = 7, the first wake-up at 08:00 or
                    // later resets it.
                    if ((whathourisit < notificationTime || whathourisit >= (notificationTime + 1)) && emailsentTime != DateTime.MinValue)
                    {
                        TracerHelper.Info("Notification Thread reset emailsenttime from " + emailsentTime.ToString() + " to " + DateTime.MinValue.ToString(), "Platform", "SendEmailThread");
                        emailsentTime = DateTime.MinValue;
                    }
                    else
                        TracerHelper.Info("Notification Thread did NOT reset emailsenttime ", "Platform", "SendEmailThread");

                    TracerHelper.Info("Notification Thread is going to sleep for " + threadSleepTimeMinutes.ToString() + " minutes", "Platform", "SendEmailThread");
                    // Sleeps for five minutes. Because of this interval, the send can start up to
                    // about five minutes after the hour begins.
                    Thread.Sleep(threadSleepTimeMinutes * 60 * 1000);

                }
                catch (ThreadInterruptedException Ex)
                {
                    // An interrupt ends the loop. The thread still sleeps five more minutes before
                    // the while condition is checked again.
                    threadStop = true;
                    ErrorHandler.AppHandleError(Ex, "Interruption: exception in Nightly Notification Processor Thread: ", "", "");
                    Thread.Sleep(300000);
                }
                catch (Exception Ex)
                {
                    ErrorHandler.AppHandleError(Ex, "exception in Nightly Notification Processor Thread: ", "", "");
                    // Other errors, such as a non-numeric NotificationTime from Convert.ToInt32,
                    // are logged and retried after the normal interval.
                    Thread.Sleep(threadSleepTimeMinutes * 60 * 1000);
                }

            }
        }
        /// <summary>
        /// Sends the summary report notification.
        /// </summary>
        /// 

        public static Task SendSummaryReportNotification()
        {
            // Writes a line of 25 '=' characters to mark the start of a run in the trace log.
            TracerHelper.Info(string.Empty.PadRight(25, '=').ToString(), "Platform", "SendSummaryReportNotification");
            TracerHelper.Info("Send email notifications - START", "Platform", "SendSummaryReportNotification");

            try
            {
                string userEmailAddress = string.Empty;
                string notificationType = Helper.GetNodeConfigurationAppSetting("AppNotificationType");
                string appfullurl = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AppWelcomePageURL);
                // The cast needs GetAppSettingValue to return a boolean for this key. This flag
                // picks the inline-summary path or the PDF path in
                // RunAndEmailReportsForUser_Async.
                bool sendNonSummaryEmailNotification = (bool)AppSettingBL.GetAppSettingValue("SendNonSummaryEmailNotification", "Yes",false);


                // validate notification type
                if (notificationType != NotificationType_AUTOQA && notificationType != NotificationType_Everything)
                {
                    // show error. Lowest tolearance
                    // To fix: edit app.config - add <add key="AppNotificationType" value="X" />
                    TracerHelper.Info(string.Format("[Error] Notification type {0} is invalid. Valid values: {1}|{2}", notificationType, NotificationType_AUTOQA, NotificationType_Everything), "Platform", "SendSummaryReportNotification");
                    // Returns null rather than a Task on this path, so a caller that awaits the
                    // result must allow for that.
                    return null;
                }
                TracerHelper.Info(string.Format("Notification type: {0}", notificationType), "Platform", "SendSummaryReportNotification");


                // get users
                List<DTO_EmailNotification> dtUsers = EmailNotificationDAL.getUsersForNotifications();


                if (dtUsers.Count > 0)
                {
                    foreach (DTO_EmailNotification dr in dtUsers)
                    {
                        // A user is included if they opted into summary reports ("Y") or if the
                        // run is in AUTOQA mode.
                        if (dr.EmailSummaryReport == "Y" || notificationType == EmailNotificationBL.NotificationType_AUTOQA)
                        {
                            userEmailAddress = dr.EmailAddress;
                            DTO_User userObject = null;
                            // Users without a regular email address are looked up by their
                            // external SSO id, and the external email is used as the address
                            // instead.
                            if (string.IsNullOrEmpty(userEmailAddress))
                            {
                                userEmailAddress = dr.ExternalUserEmail;
                                string extUserID = dr.ExternalUserId;
                                userObject = UserDAL.GetUserInfo_ExternalSSO(extUserID, false);
                            }
                            else
                            {
                                userObject = UserDAL.GetUserInfo_Email(userEmailAddress);
                            }


                            // Users that cannot be resolved are skipped quietly, and the loop
                            // moves on to the next row.
                            if (userObject == null)
                            {
                                // report and continue    
                                continue;
                            }

                            if (userObject != null)
                            {
                                // Clears any proxy user first, so the reports below run as this
                                // user. The resolved address is then written back so that the
                                // email goes to the address found above, including the external
                                // one.
                                userObject.ClearProxyUser();
                                userObject.EmailAddress = userEmailAddress;
                                // Each user is processed in turn. An exception that escapes for
                                // one user reaches the outer catch and ends the loop for the
                                // remaining users.
                                RunAndEmailReportsForUser(userObject, notificationType, appfullurl, sendNonSummaryEmailNotification);
                            }
                        }
                    }
                }
                else
                {
                    TracerHelper.Info("No users found to send email notifications.", "Platform", "SendSummaryReportNotification");
                }
            }
            catch (Exception Ex)
            {
                TracerHelper.Info(string.Format("[Error] Failed to send email notifications. {0}", Ex.Message), "Platform", "SendSummaryReportNotification");
                ErrorHandler.AppHandleError(Ex, "-send-notifications-", "", "");
            }

            // Returns a completed task even when the catch above ran, so the result does not show
            // whether any email went out.
            return Task.FromResult("Sent");
        }


        /// <summary>
        /// Runs the and email reports for user.
        /// </summary>
        /// <param name="userObject">The user.</param>
        /// <param name="notificationType">Type of the notification.</param>
        /// <param name="appfullurl">The application URL.</param>
        /// <param name="sendNonSummaryEmailNotification">Whether to send PDF report notifications.</param>
        /// 

        public static void RunAndEmailReportsForUser(DTO_User userObject, string notificationType,string appfullurl, bool sendNonSummaryEmailNotification)
        {
            // The returned Task is not awaited. This call therefore returns once the async method
            // reaches its first incomplete await, and any exceptions are handled inside that
            // method's own catch.
            RunAndEmailReportsForUser_Async(userObject, notificationType,appfullurl,sendNonSummaryEmailNotification);
        }

        public static async Task RunAndEmailReportsForUser_Async(DTO_User userObject, string notificationType,string appfullurl,bool sendNonSummaryEmailNotification)
        {
            string tempFileName = string.Empty;
            try
            {
                // generate email content
                StringBuilder emailContentBody = new StringBuilder();
                // Display name for the recipient in the To header, such as "Ann Lee".
                string emailLabel = string.Format("{0} {1}", userObject.FirstName, userObject.LastName);
                bool sendUserEmail = false;

                emailContentBody.Clear();
                List<string> includeemailfreq = new List<string>();
                // Builds a comma-separated list of quoted frequency codes that is passed to
                // getVUsForNotification. Daily is always included.
                string includeinemailtype = "'D'";
                string emailfrequency = "Daily";
                // Compares the current weekday name with the setting, ignoring case. For example,
                // "monday" matches on a Monday and adds 'W'.
                if (DateTime.Now.DayOfWeek.ToString().ToUpper() == ((string)AppSettingBL.GetAppSettingValue("WeeklyEmailNotificationDay", "Monday", false)).ToUpper())
                {
                    includeinemailtype += ",'W'";
                    emailfrequency = "Weekly";
                }
                // The day of the month is compared as text. "1" matches on the first, but a value
                // such as "01" never matches. On a Monday that is also the first, the list becomes
                // 'D','W','M' and emailfrequency ends as "Monthly".
                if (DateTime.Now.Day.ToString() == Convert.ToString(AppSettingBL.GetAppSettingValue("MonthlyEmailNotificationDate", "1", false)))
                {
                    includeinemailtype += ",'M'";
                    emailfrequency = "Monthly";
                }
                string subjectString = string.Format("Your Foundations Notifications.");
                string emailSubject = subjectString;
                // This title string already contains its own title tags.
                string emailTitle = "<title>" + subjectString + "</title>";
                // This div is left open on purpose. It is closed by the "</div>" at the end of the
                // intro sentence appended in either branch below.
                emailContentBody.AppendFormat("<div style=\"{0}\">", "font-size:16px; padding:0 0 3px 0;");
                emailContentBody.Append("Dear " + userObject.FirstName + ",<br>");

                TracerHelper.Info("Into Report Notification Processing", "Platform", "RunAndEmailReportsForUser_Async");

                if (!sendNonSummaryEmailNotification)
                {
                    emailContentBody.AppendFormat("This email contains your daily reports updates from Foundations. For additional information or to change report subscription settings, please <a href=\"{0}\">login.</a></div>", appfullurl);

                    // get user visual units
                    EmailNotificationDAL emailNotification = new EmailNotificationDAL();
                    // Returns the visual units this user should get for the frequency list built
                    // above. The list can hold the same unit more than once, which the HashSet
                    // below handles.
                    List<DTO_VUNotification> dsSummaryReport = emailNotification.getVUsForNotification(userObject, notificationType, includeinemailtype);

                    if (dsSummaryReport.Count > 0)
                    {
                        TracerHelper.Info("Into Report Notification for old summary Reports", "Platform", "RunAndEmailReportsForUser_Async");
                        TracerHelper.Info(string.Format("Computing Summary Reports for user {0}.", userObject.EmailAddress), "Platform", "RunAndEmailReportsForUser_Async");
                        VisualUnitBL visualUnitBL = new VisualUnitBL();
                        HashSet<int> vuIds = new HashSet<int>();

                        foreach (DTO_VUNotification vu in dsSummaryReport)
                        {
                            int userId = userObject.Id;
                            int vuId = vu.Id;

                            // Removes duplicates by id, so each visual unit appears in the email
                            // only once.
                            if (vuIds.Contains(vuId))
                                continue;
                            // The id is recorded before the unit is fetched or run. Units skipped
                            // below, or whose run returns no data, still count toward vuIds and so
                            // still trigger the send.
                            vuIds.Add(vuId);


                            DTO_VisualUnit tmpvu = VisualUnitBL.GetVisualUnit(vuId, userObject, "runtime");
                            if (tmpvu != null)
                            {
                                // Units with this viewer type are skipped without adding a table.
                                if (tmpvu.ViewerType == (Helper.VisualUnitViewerType)999)
                                    continue;
                                DataSet dsVisualUnitData = null;



                                try
                                {
                                    // The unit is run under a read-uncommitted transaction option.
                                    var transactionOption = Utils.CustomTransactionOptions.CreateReadUncommittedTransactionOptions();
                                    var visualUnitResult = VisualUnitBL.RunVisualUnit(userObject, tmpvu, userId, isDrillThru: false, 0, 0, 0, 0, transactionOption: transactionOption);

                                    dsVisualUnitData = visualUnitResult?.VisualUnitData;

                                }
                                catch (Exception exp)
                                {
                                    ErrorHandler.AppHandleError(exp, $"user:{userObject.EmailAddress}, vu:{tmpvu.VisualUnitId},{tmpvu.Name}");
                                    TracerHelper.Info($"Error in Running VU {tmpvu.VisualUnitId}-{tmpvu.Name}.", "Platform", "RunAndEmailReportsForUser_Async");
                                    // A unit whose run throws is removed from vuIds. If every unit
                                    // fails this way, vuIds ends up empty and no email is sent to
                                    // this user.
                                    vuIds.Remove(vuId);
                                    continue;
                                }

                                if (dsVisualUnitData != null)
                                {


                                    string tableWidth = (string)AppSettingBL.GetAppSettingValue("EmailTableWidth", "400", false);
                                    // An empty EmailTableWidth setting falls back to 400 px.
                                    if (string.IsNullOrEmpty(tableWidth)) tableWidth = "400";
                                    emailContentBody.Append("<br><div style=\"padding:0; margin:0;width:" + tableWidth + "px;\">");
                                    emailContentBody.Append("<table style=\"background:none repeat scroll 0 0 #FFFFFF; margin:5px 0 5px 0; border-collapse:collapse; border-spacing:0;border:solid 1px #000000;\">");
                                    // Name and description are HTML-encoded before they go into
                                    // the header row.
                                    emailContentBody.AppendFormat("<tr><td colspan='2' style=\"background:none repeat scroll 0 0 #E5E5E5; padding:5px; border:solid 1px #000000;\"><div style=\"font-weight:bold;\">{0}</div><div style=\"font-size:11px;\">{1}</div></td></tr>", Helper.Encode(tmpvu.Name, Helper.EncodeType.Html), Helper.Encode(tmpvu.Description, Helper.EncodeType.Html));

                                    foreach (DTO_VisualUnitDetail dtoMeasure in tmpvu.MeasureList)
                                    {
                                        emailContentBody.Append("<tr>");

                                        // Builds the column name to look up in the dataset: the
                                        // aggregate name and a space, then the field name. No
                                        // prefix is added when the aggregate is none. For example,
                                        // Sum with Revenue gives "Sum Revenue".
                                        string aggrMeasureName = string.Format("{0}{1}", dtoMeasure.AggregateFunction == Helper.HLAggregateFunction.none ? "" : dtoMeasure.AggregateFunction.ToString() + " ", dtoMeasure.MetaData.FieldName);
                                        // The looked-up value is converted to a double. Text, time
                                        // and date measures are then turned back into text by
                                        // GetFormattedMeasureDataPoint.
                                        double dataPoint = Helper.ConvertToDouble(Helper.GetDataSetFieldValue(dsVisualUnitData, aggrMeasureName));

                                        emailContentBody.AppendFormat("<td style=\"background:none repeat scroll 0 0 #F0F6FC; width:270px; padding:5px; border:solid 1px #000000;\">{0}</td>", GetFormattedMeasureName(dtoMeasure));
                                        emailContentBody.AppendFormat("<td style=\"background:none repeat scroll 0 0 #FFFFFF; width:110px; padding:5px; border:solid 1px #000000; text-align:right;\">{0}</td>", GetFormattedMeasureDataPoint(dtoMeasure.MetaData.DataType, dataPoint));
                                        emailContentBody.Append("</tr>");
                                    }

                                    emailContentBody.Append("</table>");
                                    emailContentBody.Append("</div>");
                                }
                                dsVisualUnitData = null;

                            }
                        }
                        emailContentBody.AppendFormat("<div style=\"{0}\"></div>", "padding:10px 0 30px 0;");

                        // The email is sent only if at least one unit id survived the loop.
                        if (vuIds.Count > 0)
                        {
                            sendUserEmail = true;
                        }


                        if (sendUserEmail)
                        {
                            SendNotifications(emailSubject, emailTitle, emailContentBody, userObject.EmailAddress, emailLabel);
                        }
                    }
                }
                else
                {
                    if (sendNonSummaryEmailNotification)
                    {
                        TracerHelper.Info("Into Report Notification for New Summary and Non summary Reports", "Platform", "RunAndEmailReportsForUser_Async");
                        string authToken = UserBL.generateAuthToken(userObject.Id, "NotificationsReport");
                        // The -4 argument is passed through unchanged. All of the user's visual
                        // units are loaded once and then filtered for each frequency below.
                        List<DTO_UserVisualUnit> lst_VU = UserVisualUnitBL.GetUserVisualUnitsInfo(-4, userObject, "displaytime").Select(u => u).ToList();
                        if (lst_VU.Count > 0)
                        {
                            // Declared outside the frequency loop. It is passed into each
                            // StartPDFProcessing call and replaced by that call's result, and the
                            // error check after it reads the current contents.
                            System.Text.StringBuilder getissues = new System.Text.StringBuilder();
                            string fPath = string.Empty;
                            string fName = string.Empty;
                            TracerHelper.Info(string.Format("Computing Reports for user {0}.", userObject.EmailAddress), "Platform", "RunAndEmailReportsForUser_Async");
                            // Turns the quoted code list back into single letters. "'D','W'"
                            // becomes D then W, so at most three emails go out, in daily, weekly,
                            // monthly order.
                            if (includeinemailtype.Contains("D"))
                                includeemailfreq.Add("D");
                            if (includeinemailtype.Contains("W"))
                                includeemailfreq.Add("W");
                            if (includeinemailtype.Contains("M"))
                                includeemailfreq.Add("M");
                            foreach (string freq in includeemailfreq)
                            {
                                StringBuilder tempemailContentBody = new StringBuilder();
                                // Each frequency starts from a copy of the shared greeting, so the
                                // intro sentences of different frequencies never build up in one
                                // body.
                                tempemailContentBody.Append(emailContentBody);
                                // Only units whose IncludeInEmail code equals this frequency
                                // count. A frequency with no matching units sends nothing.
                                List<DTO_UserVisualUnit> vustoemail = lst_VU.Where(x => x.IncludeInEmail == freq).ToList();
                                if (vustoemail != null && vustoemail.Count > 0)
                                {
                                    sendUserEmail = true;
                                    if (freq != null)
                                    {
                                        if (freq == "D")
                                            emailfrequency = "Daily";
                                        else if (freq == "W")
                                            emailfrequency = "Weekly";
                                        else
                                            emailfrequency = "Monthly";
                                        // Argument {1} is the frequency in lower case, such as
                                        // "weekly". The closing div ends the one opened at the
                                        // greeting.
                                        tempemailContentBody.AppendFormat("This email contains your {1} reports updates from Foundations. For additional information or to change report subscription settings, please <a href=\"{0}\">login.</a></div>", appfullurl, emailfrequency.ToLower());
                                        // Without an auth token, no PDF is requested.
                                        // SendNotifications adds an attachment only when both the
                                        // path and the name are non-empty.
                                        if (!string.IsNullOrEmpty(authToken))
                                        {
                                            // For example, user 42 on the weekly pass gets fName
                                            // "Foundations Weekly Reports(MM-dd-yyyy)". The file
                                            // on disk then becomes that name plus "_user42.pdf".
                                            fName = string.Format("Foundations {0} Reports({1})", emailfrequency, DateTime.Now.Date.ToString("MM-dd-yyyy"));

                                            // The PDF is rendered from the workspace notifications
                                            // page for this frequency code, such as
                                            // ".../notifications/W".
                                            string notificationWorkspaceURL = string.Format("{0}/ux/index.html#workspace/KMIs/notifications/{1}", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AppWelcomePageURL), freq);

                                            string function = Convert.ToString(Helper.FunctionalModule.FoundationsPrintPack);
                                            string filename = string.Format("{0}.{1}", fName + "_user" + userObject.Id.ToString(), "pdf");
                                            string basePath = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.CloudStorageBasePath);

                                            // Makes sure the storage folder exists before the PDF
                                            // path is built inside it.
                                            Helper.CreateDirectoriesInPath(basePath + function);
                                            fPath = Path.Combine(basePath, function, filename);

                                            // GetTempFileName creates an empty file on disk. A
                                            // ".js" path derived from it is handed to the PDF
                                            // step, and the finally block deletes only the root
                                            // file created here.
                                            string tempFileNameRoot = Path.GetTempFileName();
                                            tempFileName = tempFileNameRoot + ".js";

                                            DTOs.RequestPdfCreate request = new DTOs.RequestPdfCreate
                                            {
                                                ReportUrl = notificationWorkspaceURL,
                                                FileName = fPath,
                                                ApplicationURL = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.AppWelcomePageURL),
                                                OutputAbsPath = fPath,
                                                HeaderHtml = "<h1></h1>",
                                                FooterHtml = "<h1></h1>",
                                                AuthToken = authToken,
                                                isFullWidth = true
                                            };

                                            try
                                            {
                                                // Exceptions from PDF generation are logged and do
                                                // not stop the loop. In that case getissues keeps
                                                // its earlier contents.
                                                getissues = await AbstractionBL.StartPDFProcessing(request, tempFileName, getissues);
                                            }
                                            catch (Exception ex)
                                            {
                                                TracerHelper.Error(string.Format("Exception while generating Report PDF for User {0}:{1}", userObject.EmailAddress, ex.StackTrace), "Platform", "RunAndEmailReportsForUser_Async");
                                            }
                                            finally
                                            {
                                                File.Delete(tempFileNameRoot);
                                            }
                                        }

                                        // Failure is detected by searching the returned text for
                                        // this exact phrase. When it is found, the email for this
                                        // frequency is not sent.
                                        if (getissues.ToString().Contains("Error in generating the PDF"))
                                        {
                                            TracerHelper.Error(string.Format("Error while generating Report PDF for User : {0} in printpack: {1}", userObject.EmailAddress, getissues.ToString()), "Platform", "RunAndEmailReportsForUser_Async");
                                        }
                                        tempemailContentBody.AppendFormat("<div style=\"{0}\"></div>", "padding:10px 0 30px 0;");

                                        if (sendUserEmail && !getissues.ToString().Contains("Error in generating the PDF"))
                                        {
                                            // The PDF at fPath is attached under the name fName
                                            // plus ".pdf". SendEmailToUser deletes the file after
                                            // sending.
                                            SendNotifications(emailSubject, emailTitle, tempemailContentBody, userObject.EmailAddress, emailLabel, fPath, fName);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            TracerHelper.Info(string.Format("No Notification Reports for user {0} configured.", userObject.EmailAddress), "Platform", "RunAndEmailReportsForUser_Async");
                            emailContentBody.AppendFormat("No Notification Reports configured.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception for this user is logged here, so nothing escapes to
                // RunAndEmailReportsForUser or to the per-user loop.
                TracerHelper.Error(string.Format("Exception in RunAndEmailReportsForUser : {0}", ex.Message), "Platform", "RunAndEmailReportsForUser_Async");
            }
        }


        /// <summary>
        /// Sends the notifications.
        /// </summary>
        /// <param name="emailSubject">The subject.</param>
        /// <param name="emailBody">The body.</param>
        /// <param name="emailAddress">The email address.</param>
        /// 
      public static void SendNotifications(string emailSubject, string emailTitle, StringBuilder emailBody, string emailAddress, string emailLabel,string filePath=null,string filename=null)
        {
            Stopwatch stopwatchOpn = new Stopwatch();
            StringBuilder emailContentStart = new StringBuilder();
            StringBuilder emailContentEnd = new StringBuilder();

            try
            {

                TracerHelper.Info(string.Empty.PadRight(25, '=').ToString(), "Platform", "SendNotifications");
                TracerHelper.Info("Send email notifications - START", "Platform", "SendNotifications");

                // When test mode is on, SendEmailToUser sends every message to one configured test
                // recipient instead of the real user.
                bool useTestMode = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EmailNotificationTestMode));

                // initialize and validate settings

                SendEmail sendEmail = new SendEmail();
                // SMTP server, port, credentials, SSL and sender all come from node settings on
                // every call. A non-numeric port makes Convert.ToInt32 throw, which is caught
                // below, and nothing is sent.
                sendEmail.SmtpServerName = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SMTPServerName);
                sendEmail.SmtpServerPort = Convert.ToInt32(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SMTPServerPort));
                sendEmail.AppSmtpClient.Credentials = new NetworkCredential(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SMTPUsercode), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SMTPPassword));
                sendEmail.AppSmtpClient.EnableSsl = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SMTPSSL));
                sendEmail.FromEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EmailFrom), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EmailFromName));

                sendEmail.Subject = emailSubject;

                // An attachment is added only when both the path and the display name are given.
                // The inline-summary path passes neither.
                if(!string.IsNullOrEmpty(filePath)&&!string.IsNullOrEmpty(filename))
                {
                    System.Net.Mime.ContentType mimeType = new System.Net.Mime.ContentType();
                    mimeType.MediaType = "application/pdf";

                    // Opens the file at filePath as a PDF attachment. SendEmailToUser disposes it
                    // after the send, before the file is deleted.
                    sendEmail.Attachment = new System.Net.Mail.Attachment(filePath, mimeType);

                    sendEmail.Attachment.Name = filename + ".pdf";
                }

                
                emailContentStart.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">");
                emailContentStart.Append("<html>");
                emailContentStart.Append("<head>");
                emailContentStart.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
                emailContentStart.Append("<title>" + emailTitle + "</title>");
                emailContentStart.Append("</head>");
                emailContentStart.Append("<body>");
                emailContentStart.Append("<div style=\"font-size:14px; font-family:Helvetica, Arial, 'Lucida Sans'\">");

                emailContentEnd.Append("<p style=\"font-size:12px; color:#706666; padding:6px 0 0 0; margin:25px 0 0 0;text-align: center;\">");
                emailContentEnd.Append("Note: This email was automatically generated. Please do not respond to this email address.");
                emailContentEnd.Append("</p>");
                emailContentEnd.Append("</div>");
                emailContentEnd.Append("</body>");
                emailContentEnd.Append("</html>");

                // The caller's HTML fragment goes between a fixed HTML header and footer. The
                // footer closes the font div opened at the end of the header.
                sendEmail.Body = emailContentStart + emailBody.ToString() + emailContentEnd;

                SendEmailToUser(stopwatchOpn, emailAddress, emailLabel, useTestMode, sendEmail,filePath);

                TracerHelper.Info("Send email notifications - END", "Platform", "SendNotifications");
            }


            catch (Exception Ex)
            {
                TracerHelper.Info(string.Format("[Error] Failed to send email notifications. {0}", Ex.Message), "Platform", "SendNotifications");
                ErrorHandler.AppHandleError(Ex, "-send-notifications-", "", "");
            }
        }

        private static void SendEmailToUser(Stopwatch stopwatchOpn, string emailAddress, string emailLabel, bool useTestMode, SendEmail sendEmail,String filePath)
        {
            try
            {
                if (useTestMode)
                {
                    // The real address is replaced by the test recipient. The label keeps the
                    // user's name, followed by " Test " and a configured suffix.
                    emailLabel = emailLabel + " Test " + Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EmailNotificationTestEmailLabel);
                    emailAddress = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EmailNotificationTestEmailReceipient);
                    sendEmail.ToEmailAddress = new MailAddress(emailAddress, emailLabel);

                    stopwatchOpn.Restart();
                    stopwatchOpn.Stop();
                    sendEmail.Send();
                    TracerHelper.Info(string.Format("[TEST] Emailed {0} in {1} msecs", emailAddress, stopwatchOpn.ElapsedMilliseconds), "Platform", "SendEmailToUser");
                }
                else
                {
                    // In normal mode the time logged covers the Send call itself.
                    sendEmail.ToEmailAddress = new MailAddress(emailAddress, emailLabel);
                    stopwatchOpn.Restart();
                    sendEmail.Send();
                    stopwatchOpn.Stop();
                    TracerHelper.Info(string.Format("Emailed {0} in {1} msecs", emailAddress, stopwatchOpn.ElapsedMilliseconds), "Platform", "SendEmailToUser");
                }

                if (sendEmail != null && sendEmail.Attachment != null)
                {
                    // The attachment holds the PDF file open, so it is disposed before the delete
                    // on the next line.
                    sendEmail.Attachment.Dispose();
                }
                // The generated PDF is deleted only when it still exists.
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath)) File.Delete(filePath);
            }
            catch (Exception Ex)
            {
                TracerHelper.Info(string.Format("[Error] Failed to send email notifications. {0}", Ex.Message), "Platform", "SendEmailToUser");
                ErrorHandler.AppHandleError(Ex, "-send-notifications-", "", "");
            }
        }

        /// <summary>
        /// Matches the column name built in RunAndEmailReportsForUser_Async. TimeString measures
        /// get an " (hh:mm)" suffix, such as "Avg Duration (hh:mm)".
        /// </summary>
        private static string GetFormattedMeasureName(DTO_VisualUnitDetail vuDetail)
        {
            string measureName = string.Empty;

            switch (vuDetail.MetaData.DataType)
            {
                case Helper.HLDataType.TimeString:
                    measureName = string.Format("{0}{1} (hh:mm)", vuDetail.AggregateFunction == Helper.HLAggregateFunction.none ? "" : vuDetail.AggregateFunction.ToString() + " ", vuDetail.MetaData.FieldName);
                    break;
                default:
                    measureName = string.Format("{0}{1}", vuDetail.AggregateFunction == Helper.HLAggregateFunction.none ? "" : vuDetail.AggregateFunction.ToString() + " ", vuDetail.MetaData.FieldName);
                    break;
            }
            return measureName;
        }

        private static string GetFormattedMeasureDataPoint(Helper.HLDataType hlDataType, double dataPoint)
        {
            string measureDataPoint = string.Empty;

            switch (hlDataType)
            {
                // Whole-number types show two decimals only when they have a fraction. For
                // example, 12 becomes "12.00" and then "12", while 12.5 stays "12.50".
                case Helper.HLDataType.IntegerNumber:
                case Helper.HLDataType.Percentage:
                case Helper.HLDataType.Ratio:
                    measureDataPoint = string.Format("{0:0.00}", dataPoint);
                    if (measureDataPoint.EndsWith(".00"))
                    {
                        measureDataPoint = measureDataPoint.Replace(".00", "");
                    }
                    break;
                case Helper.HLDataType.DecimalNumber:
                case Helper.HLDataType.MetricRatio:
                    // Always shows two decimals. For example, 3.14159 becomes "3.14".
                    measureDataPoint = string.Format("{0:0.00}", dataPoint);
                    break;
                case Helper.HLDataType.TimeString:
                    // The value is treated as seconds and shown as hours:minutes, with seconds
                    // dropped. For example, -5400 gives 90 minutes and "- 1:30", and 3725 gives
                    // 62.08 minutes and "1:02".
                    bool isnegative = dataPoint < 0 ? true : false;
                    if (isnegative) dataPoint = dataPoint * -1;
                    TimeSpan t = TimeSpan.FromSeconds(dataPoint);
                    // Hours come from TotalMinutes / 60, so durations longer than a day show more
                    // than 24 hours instead of rolling over.
                    measureDataPoint = string.Format("{0}{1:0}:{2:00}", (isnegative) ? "- " : "", Math.Floor(t.TotalMinutes / 60), Math.Floor(t.TotalMinutes % 60));
                    break;
                case Helper.HLDataType.Currency:
                    measureDataPoint = Utils.RunVUHelper.FormatHLMoneyValue(dataPoint);
                    break;
                case Helper.HLDataType.DateTime:
                    // Date measures are shown as the raw numeric value followed by a space.
                    measureDataPoint =  string.Format("{0} ", dataPoint);
                    break;
                default:
                    measureDataPoint = dataPoint.ToString();
                    break;
            }

            return measureDataPoint;
        }
    }
}
