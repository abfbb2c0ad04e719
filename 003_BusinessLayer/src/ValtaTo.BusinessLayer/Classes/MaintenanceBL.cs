/*
 * Runs the application's background maintenance: a single Initialize call starts three endless
 * loop threads, a one-off thread that deletes BodyPart* files, and an hourly-windowed maintenance
 * task. Each loop first blocks on AppSettingBL.WaitForCriticalBootStrap, then repeats its work
 * with a fixed sleep in a finally block, so the pause applies after both success and failure. The
 * five-minute loop feeds a stored JSON payload to a report endpoint. It forwards the returned
 * records to a prediction service and writes the predictions as pipe-delimited files. Settings
 * held in static fields are read once, when the type is first used.
 */
using CsvHelper;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static ValtaTo.Utilities.Helper;
using HLAPIResponse = ValtaTo.PresentationLayer.ControllerHelpers.HLResponse;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Holds only static state; the thread fields are what make repeated Initialize calls reuse,
    /// rather than restart, the already running loops.
    /// </summary>
    public class MaintenanceBL
    {
        private static Thread CleanUpProcessorThread;
        private static Thread EverydayCleanupThread;
        private static Thread UpdateLastSignInTodayThread;

        /// <summary>
        /// Relative path appended to _baseUrl with a slash, so the base URL should not end in one.
        /// </summary>
        private static string apiDrillThruData = "API/Report/DrillThruData";        

        /// <summary>
        /// These node settings are read once at type initialization, so changing them later has no
        /// effect until the process restarts.
        /// </summary>
        private static string _baseUrl = Helper.GetNodeConfigurationAppSetting(AppSetting.ValtaToURL);
        private static string _psvOut = Helper.GetNodeConfigurationAppSetting(AppSetting.AIMLPredictionOutputFilePath);
        private static string MLAPIURL = Helper.GetNodeConfigurationAppSetting(AppSetting.AIMLAPIURL);

        private static string _apiToken = Helper.GetNodeConfigurationAppSetting(AppSetting.TokenID);


        private const string JsonMediaType = "application/json";
        /// <summary>
        /// Prepares the cleanup data layer and table before any thread starts, then launches the
        /// loops; any exception from this setup is logged through the outer catch rather than
        /// thrown to the caller.
        /// </summary>
        public static void Initialize()

        {
            try
            {
                CleanUpDAL.Initialize();
                // Runs synchronously before the loops start, so table creation finishes before any
                // cleanup work can use it.
                InitializeTableCleanup();
                // The null checks stop a second Initialize call from starting duplicate loops on
                // the same static fields.
                if (CleanUpProcessorThread == null)
                {
                    CleanUpProcessorThread = new Thread(CleanUpProcessor_ThreadAsync);
                    CleanUpProcessorThread.Start();
                }
                if (EverydayCleanupThread == null)
                {
                    EverydayCleanupThread = new Thread(EverydayCleanup);
                    EverydayCleanupThread.Start();
                }
                if (UpdateLastSignInTodayThread == null)
                {
                    UpdateLastSignInTodayThread = new Thread(UpdateLastSignInToday);
                    UpdateLastSignInTodayThread.Start();
                }
                // The delete runs on its own thread so that Initialize does not wait for the
                // bootstrap to complete.
                var service = new Thread(() =>
                {
                    AppSettingBL.WaitForCriticalBootStrap();
                    //delete old body parts file
                    foreach (var file in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "BodyPart*"))
                    {
                        // Each file is deleted in its own try block, so one locked or missing file
                        // is logged and the loop moves on to the rest.
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            TracerHelper.Info("AFH Bootstrapper - Unable to delete file: " + file, "Platform", "Initialize");
                            ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                        }
                    }
                });
                service.Start();
                #region Valtato maintenance
                bool isWebMaintenance = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(AppSetting.ExecuteHLMaintenance));
                // The maintenance window runs one hour from this value; for example, 2 means it
                // runs only when Initialize is called between 02:00 and 02:59 local time.
                int timeHour = Helper.ConvertToInt32(Helper.GetNodeConfigurationAppSetting(AppSetting.HLMaintenanceExecutionTime));
                int currentHour = DateTime.Now.Hour;
                // The window is checked only once, at startup; the condition is not re-evaluated
                // later.
                if (isWebMaintenance && currentHour >= timeHour && currentHour < (timeHour + 1))
                {
                    TracerHelper.Info("HLMaintenance started", "Platform", "Initialize");
                    // Task.Run starts the table cleanup at once, while the maintenance task is
                    // created cold and started two lines later; neither is awaited, so their
                    // exceptions never reach this method's catch.
                    var HLMaintenance = new Task(() => CleanUpDAL.ExecuteHLMaintenance());
                    var tableCleanup = Task.Run(() => SchemaInitDAL.ExecuteAllTableCleanup());
                    HLMaintenance.Start();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in Notification loading Thread: ", "", "");
            }
        }

        private static void InitializeTableCleanup()
        {
            SchemaInitDAL.CreateHLTableCleanup();
        }

        /// <summary>
        /// Marks the signed-in state through UserDAL every 30 minutes (1800000 ms) after bootstrap;
        /// failures are logged and the loop continues.
        /// </summary>
        private static async void UpdateLastSignInToday()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            while (true)
            {
                try
                {

                    UserDAL.UpdateLastSignedIn();
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "MaintenanceBL - UpdateLastSignInToday", "", "");
                }
                finally
                {
                    Thread.Sleep(1800000);
                }
            }
        }

        /// <summary>
        /// Runs once every 24 hours (86400000 ms), re-reading its flags on each pass so that
        /// setting changes take effect on the next cycle.
        /// </summary>
        private static async void EverydayCleanup()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            while (true)
            {
                try
                {
                    bool isPerfOn = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(AppSetting.PerformanceEnabled));
                    if (isPerfOn)
                    {
                        // Performance data is cleaned only while performance tracking is on; 90 is
                        // passed as the argument to the visual unit performance cleanup.
                        AuditBL.CleanupActivityLogsTable();
                        VisualUnitDAL.DeleteOldVUPErfData(90);
                    }

                    bool peerReviewEnabled = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(AppSetting.PeerReviewEnabled));
                    // Needs both the node-level flag and the application setting PeerReviewModel,
                    // which defaults to "No" when it is absent.
                    if (peerReviewEnabled && Helper.ConvertToBool(AppSettingBL.GetAppSetting("PeerReviewModel", "No")))
                    {
                        string PeerReviewStoredProc = AppSettingBL.GetAppSetting("PeerReviewStoredProc", "Not Available");
                        // Only a null or empty name is skipped; any other value, including the
                        // default, is passed on as the procedure to run with no parameters.
                        if (!string.IsNullOrEmpty(PeerReviewStoredProc))
                            Foundations.CommonPlatform.DataLayer.BaseDAL.RunStoredProcedure(PeerReviewStoredProc, null);
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "MaintenanceBL - EverydayCleanup", "", "");
                }
                finally
                {
                    Thread.Sleep(86400000);
                }
            }
        }

        /// <summary>
        /// Repeats every five minutes (300000 ms): it clears auth tokens, then runs one fetch,
        /// predict and write cycle when both the node-level and application-level AIMLEnabled
        /// settings are on.
        /// </summary>
        private static async void CleanUpProcessor_ThreadAsync()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            while (true)
            {
                try
                {
                    bool ismlai = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(AppSetting.AIMLEnabled));
                    if (ismlai)
                    {
                        UserBL.CleanupAuthTokens();
                        // GetAppSettingValue returns an object that is cast directly, so a
                        // non-boolean stored value throws and is caught below; the cycle is then
                        // retried on the next pass.
                        bool isApplicationMLAIEnabled = (bool)AppSettingBL.GetAppSettingValue("AIMLEnabled", "No");
                        if (isApplicationMLAIEnabled)
                        {
                            // Payload for Form ML/AI
                            JObject parsedObj = JObject.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "\\MLPayLoad.json"));
                            // Parsing and re-serializing rejects malformed JSON in MLPayLoad.json
                            // before any request is sent; a missing or bad file aborts only this
                            // cycle.
                            string sj = JsonConvert.SerializeObject(parsedObj);

                            TracerHelper.Info("Form ML/AI : Trying to fetch input payload using DrillThru API report", "Platform", "CleanUpProcessor_ThreadAsync");

                            var client = new HttpClient();
                            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(JsonMediaType));
                            client.DefaultRequestHeaders.Add("APIToken", _apiToken);
                            // The request goes to the application's own report API and is
                            // authenticated by the configured APIToken header.
                            var endpoint = _baseUrl + "/" + apiDrillThruData;
                            var newPostRequest = new HttpRequestMessage(HttpMethod.Post, endpoint);
                            // Stringifying the JSON payload to Content header to send the request.
                            newPostRequest.Content = new StringContent(sj, Encoding.UTF8, JsonMediaType);

                            bool isMock = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(AppSetting.ValtaToURLMock));
                            if (isMock)
                                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => true; //bypass invalid certs for local testing

                            var result = await client.SendAsync(newPostRequest);
                            List<ResponseMLProtocol> responses = null;
                            if (result != null)
                            {
                                TracerHelper.Info("Form ML/AI : Got Data from DrillThruSet API report", "Platform", "CleanUpProcessor_ThreadAsync");

                                // Get String response
                                var memStream = new MemoryStream();
                                await result.Content.CopyToAsync(memStream);
                                // The body is read into memory and decoded as UTF-8, whatever
                                // charset the response declares.
                                string resultContent = Encoding.UTF8.GetString(memStream.ToArray());

                                //Deserializing response content to Response class with DrillThrusSet

                                HLAPIResponse apiResponse = JsonConvert.DeserializeObject<HLAPIResponse>(resultContent);
                                // The report response wraps its records in data; that value is
                                // turned back into JSON text and deserialized as the list of
                                // records that the prediction step sends.
                                responses = JsonConvert.DeserializeObject<List<ResponseMLProtocol>>(apiResponse.data.ToString());

                                TracerHelper.Info(apiResponse.data.ToString(), "Platform", "CleanUpProcessor_ThreadAsync");
                            }

                            #region Form ML Prediction
                            // The report records are forwarded unchanged as the prediction
                            // request, so the order of predictions must follow the order of these
                            // records.
                            sj = JsonConvert.SerializeObject(responses);
                            TracerHelper.Info("Form ML/AI : Sending DrillThruSet API response to Python ML Flask API", "Platform", "CleanUpProcessor_ThreadAsync");
                            var clt = new HttpClient();
                            clt.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(JsonMediaType));
                            clt.DefaultRequestHeaders.Add("APIToken", _apiToken);
                            // An unset prediction URL becomes an empty string, so the request
                            // fails and is logged instead of failing on a null address.
                            var endpoint1 = MLAPIURL ?? "";
                            var newPostRequest1 = new HttpRequestMessage(HttpMethod.Post, endpoint1);
                            // Stringifying the JSON payload to Content header to send the request.
                            newPostRequest1.Content = new StringContent(sj, Encoding.UTF8, JsonMediaType);
                            result = await clt.SendAsync(newPostRequest1);
                            ResponseMLPrediction predictions = null;
                            if (result != null)
                            {
                                TracerHelper.Info("Form ML/AI Python API: Got Prediction from Python ML Flask API", "Platform", "CleanUpProcessor_ThreadAsync");

                                var memStream1 = new MemoryStream();
                                await result.Content.CopyToAsync(memStream1);
                                string response = Encoding.UTF8.GetString(memStream1.ToArray());

                                TracerHelper.Info(response, "Platform", "CleanUpProcessor_ThreadAsync");
                                predictions = JsonConvert.DeserializeObject<ResponseMLPrediction>(response);
                            }

                            if (predictions.Prediction != null)
                            {
                                TracerHelper.Info("Form ML/AI Python API: Writing Prediction in PSV Files", "Platform", "CleanUpProcessor_ThreadAsync");
                                // The file name is the local timestamp to the second; for example,
                                // a run at 14:05:09 produces a name ending in 140509.psv, and two
                                // writes within the same second would target the same file.
                                using (var writer = new StreamWriter(_psvOut + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".psv"))

                                using (var csvWriter = new CsvWriter(writer, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.CurrentCulture)
                                {
                                    Delimiter = "|",
                                    Encoding = Encoding.UTF8
                                }))
                                {
                                    // Header row for the four columns written per prediction
                                    // below.
                                    csvWriter.WriteField("info");
                                    csvWriter.WriteField("Key");
                                    csvWriter.WriteField("predictedVal1");
                                    csvWriter.WriteField("predictedVal2");

                                    csvWriter.NextRecord();
                                    // The row count comes from the first prediction list, and each
                                    // row is matched by position to responses[i]. The service must
                                    // therefore return no more values than the records it was
                                    // sent.
                                    for (int i = 0; i < predictions.Prediction[0].Count; i++)
                                    {
                                        csvWriter.WriteField("MLPredictedData");
                                        csvWriter.WriteField(responses[i].ConsultKey);
                                        csvWriter.WriteField(predictions.Prediction[0][i]);
                                        // A second prediction list is optional; without it, the
                                        // last column is written empty, so a one-list reply of
                                        // [[0.7, 0.2]] produces two rows ending in an empty field.
                                        csvWriter.WriteField(predictions.Prediction.Count > 1 ? predictions.Prediction[1][i] : "");
                                        csvWriter.NextRecord();
                                    }
                                    csvWriter.Flush();
                                }
                            }
                            #endregion
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The stack trace is traced separately before the general error handler runs;
                    // the loop then sleeps and tries again.
                    TracerHelper.Error("Cleanup Thread:" + ex.StackTrace, "Platform", "CleanUpProcessor_ThreadAsync");
                    ErrorHandler.AppHandleError(ex, "exception in CleanUp Processor Thread: ", "", "");
                }
                finally
                {
                    Thread.Sleep(300000);
                }
            }
        }
    }
}
