/*
 * Receives JSON commands from a browser extension over native messaging and drives one PACS viewer
 * adapter with them, while a separate loop uploads local log files to the server.
 * ProcessReceivedMessage dispatches on "command". GoTo validates the launch fields, caches the
 * server URL and user JSON, creates the adapter on first use and loads an order. Close and
 * ShutDown act on that same adapter. The fields foundationsUser, serverurl and hlToken are written
 * by message handling and read by UploadLogs on another thread, so uploads wait until a message
 * has set them. DetectEnvironment is a console-only path that Program runs instead of listening.
 */
using FoundationsNativeMessagingApp;
using PacsViewers = FoundationsNativeMessagingApp.PacsViewers;
using ValtaTo.CommonPlatform;
using ValtaTo.PresentationLayer;
using NativeMessaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace FoundationsNativeMessaging
{
    /// <summary>
    /// Keeps a single adapter across messages, so the first GoTo after startup or after an error
    /// fixes the viewer type and its configuration.
    /// </summary>
    public class FoundationsHost : Host
    {
        private const bool SendConfirmationReceipt = true;
        public override string Hostname
        {
            get { return "com.valtato.foundations.nativehost"; }
        }

        /// <summary>
        /// User JSON from the last GoTo, or from a failing message that carried one; its
        /// hl-user-token, userId, userEmail and userName values feed the audit lines and the
        /// uploads.
        /// </summary>
        private JObject foundationsUser = null;
        
        /// <summary>
        /// Server base address from the last GoTo; used for audit logging, for exception reporting
        /// and as the HttpClient base address in UploadLogs.
        /// </summary>
        private String serverurl = null;

        /// <summary>
        /// Copied from foundationsUser when an order is loaded or the viewer is shut down;
        /// UploadLogs skips every round while this is null.
        /// </summary>
        public String hlToken = null;

        /// <summary>
        /// Created by the first GoTo or by DetectEnvironment and reused afterwards; set back to
        /// null whenever a command throws, so the next GoTo builds and initializes a new adapter.
        /// </summary>
        PACSViewerBase PACSControl = null;

        public FoundationsHost() : base(true)
        {

        }
        /// <summary>
        /// Every exception from a command is caught here and reported with the token carried by the
        /// message itself, and the same JObject is then passed to SendMessage.
        /// </summary>
        protected override void ProcessReceivedMessage(JObject data)
        {
            try
            {
                // A command not listed here falls through to default, and only the SendMessage
                // call runs.
                switch ((string)data.GetValue("command"))
                {
                    case "SimulateException":
                        int numerator = 0;
                        int denominator = 0;
                        // Dividing zero by zero throws DivideByZeroException, so this command
                        // always takes the catch path, which resets the adapter and reports to the
                        // server.
                        int result = numerator/denominator;
                        break;
                    case "GoTo":
                        {
                            String PACSType = (String)data.GetValue("PACSType");
                            // The base keys are lowercase ("username", "baseurl", "sessionid"),
                            // which are the exact keys the InteleViewer adapter's setPACSConfig
                            // switches on.
                            Dictionary<String, Object> PACSControlConfig = new Dictionary<String, Object>();
                            // The required fields are checked in this order and each missing one
                            // throws; serverurl is stored before foundationsUser is checked, so a
                            // message without foundationsUser still updates serverurl.
                            if (data.GetValue("userName") != null)
                            {
                                PACSControlConfig["username"] = (String)data.GetValue("userName");
                            }
                            else
                            {
                                throw new Exception("PACS Username not provided for launching PACS viewer");
                            }

                            if (data.GetValue("baseURL") != null)
                            {
                                PACSControlConfig["baseurl"] = (String)data.GetValue("baseURL");
                            }
                            else
                            {
                                throw new Exception("PACS Base URL not provided for launching PACS viewer");
                            }
                            String mrn = (String)data.GetValue("mrn");
                            // The MRN is optional and is passed on as an empty string when absent.
                            mrn = mrn == null ? "" : mrn;

                            if (data.GetValue("sessionId") != null)
                            {
                                PACSControlConfig["sessionid"] = (String)data.GetValue("sessionId");
                            }
                            else
                            {
                                throw new Exception("PACS SessionId not provided for launching PACS viewer");
                            }
                            if (data.GetValue("serverURL") != null)
                            {
                                serverurl = (String)data.GetValue("serverURL");
                            }
                            else
                            {
                                throw new Exception("Foundations Server URL not provided for launching PACS viewer");
                            }
                            if (data.GetValue("foundationsUser") != null)
                            {
                                foundationsUser = (JObject)data.GetValue("foundationsUser");
                            }
                            else
                            {
                                throw new Exception("Foundations User details not provided for launching PACS viewer");
                            }

                            // Extra entries are copied over the base config, so an entry named
                            // "username" here replaces the value taken from userName.
                            JToken PACSSpecificConfiguration = (JToken)data.GetValue("PACSSpecificConfiguration");
                            if (PACSSpecificConfiguration != null)
                            {
                                // ToObject into a dictionary needs this token to be a JSON object.
                                foreach (KeyValuePair<String, Object> addConfigParameter in PACSSpecificConfiguration.ToObject<Dictionary<String, Object>>())
                                {
                                    PACSControlConfig[addConfigParameter.Key] = addConfigParameter.Value;
                                }
                            }

                            // Later GoTo messages skip this block, so any new PACSType,
                            // credentials or extra settings they carry never reach the existing
                            // adapter.
                            if (PACSControl == null)
                            {
                                // Matching ignores case: "Intelerad" and "INTELERAD" both select
                                // the InteleViewer adapter.
                                switch (PACSType.ToLower())
                                {
                                    case "intelerad":
                                        PACSControl = new PacsViewers.IntelleradPACSViewer();
                                        break;
                                    case "isite":
                                        PACSControl = new PacsViewers.ISitePACSViewer();
                                        break;
                                }
                                PACSControl.initPACSViewerControl(PACSControlConfig);
                            }
                            // This check runs after initialization, so a GoTo without accessionNum
                            // still creates the adapter before it throws.
                            String accessionNumber = (String)data.GetValue("accessionNum");
                            if (accessionNumber != null)
                            {
                                // Refreshing hlToken here is also what lets the UploadLogs loop
                                // start posting files.
                                hlToken = (String)foundationsUser.GetValue("hl-user-token");
                                // Audit text starts with userId, userEmail and userName joined by
                                // "|"; for example, the values 7, mail and name give "7|mail|name:
                                // Attempted to Launch...".
                                Log.LogMessage(AuditType.PACS_order_launch, ActivityType.PACS_Order_launch, String.Format("{0}|{1}|{2}", foundationsUser?.GetValue("userId"), foundationsUser?.GetValue("userEmail"), foundationsUser?.GetValue("userName")) + ": Attempted to Launch PACSViewer for loading order for accesionNumber: " + accessionNumber, hlToken, serverurl);
                                // "accesionNumber" is spelled exactly as the InteleViewer adapter
                                // reads it; the iSite adapter sends this entire dictionary,
                                // including the token and server URL, down its pipe.
                                PACSControl.loadOrder(new Dictionary<string, object>()
                                {
                                    {"command","GoTo" },
                                    {"accesionNumber",accessionNumber},
                                    {"patientMRN",mrn},
                                    {"hlToken",hlToken },
                                    {"serverurl",serverurl }
                                });
                            }
                            else
                            {
                                throw new Exception("Accession number not provided for launching PACS viewer");
                            }
                        }
                        break;
                    case "Close":
                        {
                            String closeAccessionNumber = (String)data.GetValue("accessionNum");
                            // Close reads the MRN from "patientMRN", whereas GoTo reads it from
                            // "mrn".
                            String closeAccessionMRN = (String)data.GetValue("patientMRN");
                            // With an accession number, only that order is closed; if the close
                            // throws, every order is closed instead. Without one, every order is
                            // closed at once.
                            if (closeAccessionNumber != null)
                            {
                                try
                                {
                                    PACSControl.close(closeAccessionNumber,closeAccessionMRN);
                                    Log.LogMessage(AuditType.PACS_order_close, ActivityType.PACS_Order_close, String.Format("{0}|{1}|{2}", foundationsUser?.GetValue("userId"), foundationsUser?.GetValue("userEmail"), foundationsUser?.GetValue("userName")) + ": unloaded order for accesion number: " + closeAccessionNumber, (String)foundationsUser.GetValue("hl-user-token"), serverurl);
                                }
                                catch (Exception )
                                {
                                    // If this fallback also throws, the exception reaches the
                                    // outer catch and the adapter is reset.
                                    PACSControl.closeAll();
                                    Log.LogMessage(AuditType.PACS_order_close, ActivityType.PACS_Order_close, String.Format("{0}|{1}|{2}", foundationsUser?.GetValue("userId"), foundationsUser?.GetValue("userEmail"), foundationsUser?.GetValue("userName")) + ": unloading ALL ORDERS as there was an issue unloading order by accession number.", (String)foundationsUser.GetValue("hl-user-token"), serverurl);
                                }
                            }
                            else
                            {
                                PACSControl.closeAll();
                                Log.LogMessage(AuditType.PACS_order_close, ActivityType.PACS_Order_close, String.Format("{0}|{1}|{2}", foundationsUser?.GetValue("userId"), foundationsUser?.GetValue("userEmail"), foundationsUser?.GetValue("userName")) + ": unloaded ALL ORDERS.", (String)foundationsUser.GetValue("hl-user-token"), serverurl);
                            }
                        }
                        break;
                    case "ShutDown":
                        // Expects foundationsUser and PACSControl to have been set by an earlier
                        // GoTo; if either is null, the exception goes to the catch below.
                        hlToken = (String)foundationsUser.GetValue("hl-user-token");
                        PACSControl.closeAll();
                        PACSControl.shutdown();
                        Log.LogMessage(AuditType.PACS_viewer_shutdown, ActivityType.PACS_Viewer_shutdown, String.Format("{0}|{1}|{2}", foundationsUser?.GetValue("userId"), foundationsUser?.GetValue("userEmail"), foundationsUser?.GetValue("userName")) + ": requested to shut down PACS viewer.", hlToken, serverurl);
                        break;
                        
                    default:
                        break;
                }      
            }
            catch (Exception e)
            {
                // Dropping the adapter makes the next GoTo rebuild and reinitialize it from the
                // data in that message.
                PACSControl = null;
                // This local shadows the field, so the reported token comes only from the failing
                // message and the hlToken field stays as it was.
                String hlToken = null;
                if (data.GetValue("foundationsUser") != null)
                {
                    // A failing message that carries user details still replaces the cached
                    // foundationsUser.
                    foundationsUser = (JObject)data.GetValue("foundationsUser");
                    hlToken = (String)foundationsUser.GetValue("hl-user-token");
                }
                // The ApiDTO_ExceptionTrack type carries a JsonConverter attribute, so it is
                // serialized through FoundationsStringJsonConverter.
                ApiDTO_ExceptionTrack exceptionDTO = new ApiDTO_ExceptionTrack()
                {
                    exception = e,
                    ExceptionTime = DateTime.Now,
                    source = "Foundations Native Messaging App"

                };
                // serverurl is still null if no GoTo has reached the point where it is stored.
                Log.CallClientSideException(exceptionDTO,serverurl,hlToken);
            }
            SendMessage(data);
        }

        /// <summary>
        /// Runs forever on the thread that Program starts. It waits one minute, then once an hour
        /// posts each file in the log folder as multipart form data to
        /// API/v3/ClientSideExceptions/UploadLogs, doing nothing in rounds where hlToken or
        /// serverurl is unset.
        /// </summary>
        public override void UploadLogs()
        {
            Thread.Sleep(60000);
            while (true)
            {
                try
                {
                    if (hlToken!=null && serverurl != null)
                    {
                        DirectoryInfo d = new DirectoryInfo(Log.MessageLogLocation);
                        FileInfo[] files = d.GetFiles();
                        // Each file has its own try, so a file that fails to open or send is
                        // logged and the remaining files are still processed.
                        foreach (FileInfo file in files)
                        {
                            try
                            {
                                // A fresh client is built for each file, with the token sent as
                                // the hl-user-token header.
                                HttpClient client = new HttpClient();
                                client.BaseAddress = new Uri(serverurl);
                                client.DefaultRequestHeaders.Add("hl-user-token", hlToken);
                                FileStream fileS = System.IO.File.OpenRead(file.FullName);
                                HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, "API/v3/ClientSideExceptions/UploadLogs");
                                MultipartFormDataContent form = new MultipartFormDataContent
                                {
                                    { new StreamContent(fileS), "file", file.Name }
                                };
                                // The form carries the userId from the cached user JSON next to
                                // the file part; the field name includes literal quotes.
                                form.Add(new StringContent((String)foundationsUser?.GetValue("userId")), "\"userId\"");
                                message.Content = form;
                                // The send is not awaited. The continuation runs when the task
                                // completes, whatever its outcome, and deletes the file unless its
                                // name ends in ".log": "a.txt" is removed, while "a.log" is kept
                                // and posted again in every later round.
                                client.SendAsync(message).ContinueWith(t1 =>
                                {
                                    if(!file.FullName.EndsWith(".log")) 
                                        System.IO.File.Delete(file.FullName);
                                });
                            }
                            catch(Exception e)
                            {
                                Log.LogMessage(null, null, "Unable to upload " + file.FullName + ": " + e.Message);
                            }
                        }
                    }
                }
                catch (Exception e1)
                {
                    Log.LogMessage(null, null, "Error while uploading Logs to Server: " + e1.Message);
                }
                finally
                {
                    // sleep 1 hour
                    Thread.Sleep(3600000);
                }
            }
        }

        /// <summary>
        /// Console check that builds the adapter for PACSType without opening a viewer. It prints
        /// the detected version or a failure message, logs the same text, then prints the .NET
        /// runtime version.
        /// </summary>
        override public void DetectEnvironment(String PACSType,List<string> additionalParams)
        {

            String message = "Detecting Environment...";
            Log.LogMessage(null, null, message);
            try
            {
                // additionalParams is the whole command line: for "--detectEnv isite ip dsn user
                // pw", indices 2 to 5 are ip, dsn, user and pw.
                switch (PACSType.ToLower())
                {
                    case "intellerad":
                        PACSControl = new PacsViewers.IntelleradPACSViewer();
                        // An empty config only creates the COM control and sets no properties on
                        // it.
                        PACSControl.initPACSViewerControl(new Dictionary<String, object>());
                        break;
                    case "isite":
                        PACSControl = new PacsViewers.ISitePACSViewer();
                        Dictionary<String, object> PACSControlParameters = new Dictionary<String, object>();
                        PACSControlParameters["serverIp"] = additionalParams[2];
                        PACSControlParameters["imageSuiteDSN"] = additionalParams[3];
                        PACSControlParameters["userName"] = additionalParams[4];
                        PACSControlParameters["passWord"] = additionalParams[5];
                        // With launchViewer false, init only stores the settings; getClientDetails
                        // then runs the viewer executable in its detection mode.
                        PACSControlParameters["launchViewer"] = false;
                        PACSControl.initPACSViewerControl(PACSControlParameters);
                        break;
                    default:
                        break;
                }
                Console.BackgroundColor = ConsoleColor.Green;
                Console.ForegroundColor = ConsoleColor.White;
                message = "PACSViewer installation for " + PACSType + " detected with version: "+PACSControl.getClientDetails()["versionInfo"];
                Console.WriteLine(message);
            }
            catch(COMException)
            {
                Console.BackgroundColor = ConsoleColor.Green;
                Console.ForegroundColor = ConsoleColor.White;
                message = "Unable to load PACSViewer for " + PACSType + ". Please check installation.";
                Console.WriteLine(message);
            }
            catch (Exception )
            {
                Console.BackgroundColor = ConsoleColor.Red;
                Console.ForegroundColor = ConsoleColor.White;
                message = "Unable to load PACSViewer for " + PACSType + ". Please check installation.";
                Console.WriteLine(message);
            }
            finally
            {
                // Runs on success and on failure, so the console colours are always reset and the
                // final message is always logged.
                Console.ResetColor();
                Log.LogMessage(null, null,message);
            }

            Console.WriteLine(".NET Runtime: " + RuntimeEnvironment.GetSystemVersion());
        }

        
    }

}
