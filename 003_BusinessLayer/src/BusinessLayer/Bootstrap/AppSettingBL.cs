/*
 * Boots the application and serves its settings. InitializeApplication runs once at start-up. It
 * sets up error handling, opens the default database and loads the logging settings. It then calls
 * each module's Initialize in a fixed order, fills cachedSettings and clears the bootstrap flag.
 * Setting reads go through GetAppSettingValue, which wraps GetAppSetting; GetAppSetting asks
 * AppSettingDAL and writes a non-empty default back when nothing is stored. The static flag
 * waitforcriticalbootstrap is shared with WaitForCriticalBootStrap, which background work such as
 * the description check polls until bootstrap ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using ValtaTo.DataTransferObjects;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;
using ValtaTo.BusinessLayer.Utils;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    public class AppSettingBL
    {
        /// <summary>
        /// Named values for the force argument of GetAppSetting and GetAppSettingValue.
        /// </summary>
        public const bool DO_NOT_FORCE_UPDATE = false;
        public const bool FORCE_UPDATE = true;

        /// <summary>
        /// Starts true and is set false only at the end of a fully successful
        /// InitializeApplication; anything blocked in WaitForCriticalBootStrap waits until then.
        /// </summary>
        static bool waitforcriticalbootstrap = true;
        /// <summary>
        /// Shared across the process and filled by loadCachedAppSettings with the keys
        /// availableLocations, afhVU, buildVersion and emailPatterns.
        /// </summary>
        public static Dictionary<string, object> cachedSettings = new Dictionary<string, object>();

        /// <summary>
        /// Expose the configured culture to everything else in the application.
        /// </summary>
        public static CultureInfo SafeConfiguredCulture => AppSettingDAL.SafeConfiguredCulture;

        /// <summary>
        /// Returns true or throws; there is no path that returns false. Each failure is traced,
        /// reported through ErrorHandler and sent as a critical email before it is rethrown.
        /// </summary>
        public static bool InitializeApplication(string defaultDatabase)
        {          
            DateTime dtstart = DateTime.Now;
            DateTime dtend = DateTime.Now;
            string applicationbootstartinfo = "Bootstrap Started: " + dtstart.ToString();

            TracerHelper.Info(applicationbootstartinfo, GeneralHelper.FoundationsSubsystems.Platform.ToString(), MethodInfo.GetCurrentMethod().Name);

            string mode = "nomoreinfo";
            try
            {
                 // Set up before anything else, so the later failure paths can use ErrorHandler;
                 // if this step fails, only the critical email is tried before rethrowing.
                 ErrorHandler.Initialize(mode);
            }
            catch (Exception ex)
            {
                ErrorHandler.SendCriticalEmail("CRITICAL ERROR INTERVENTION NEEDED: Error Handler Init Failed",ex.ToString());
                
                throw ex;
            }  
            
            // Checked before any database work; a null or empty name stops the boot with a
            // critical email and an exception.
            if(Helper.IsNullOrEmpty(defaultDatabase))
            {
                ErrorHandler.SendCriticalEmail("CRITICAL ERROR INTERVENTION NEEDED: ", " Default Database Null or Empty");
                throw new Exception("Null or Empty Default Database");
            }

            try
            {
                Helper.CurrentApplicationStatus = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ApplicationStatus);
                // The default database must be set before any setting is read, because every
                // GetAppSettingValue call below goes through AppSettingDAL.
                BaseDAL.BaseDALInitialize(defaultDatabase);// -- we are using default database only to be used for cold boot
            
                // Must run before the first GetAppSettingValue call, which comes next inside
                // GetLog4netConfigurations.
                AppSettingDAL.Initialize();//-- this must also be done once

                LogConfiguration log = GetLog4netConfigurations();

                Dictionary<string, string> AppSettings = new Dictionary<string, string>()
                {
                    { "ElasticLogIndex", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ElasticLogIndex)},
                    { "ElasticURL", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ElasticURL)},
                    { "ElasticUserName", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ElasticUserName)},
                    { "ElasticPassword", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ElasticPassword)},
                    { "ElasticPurgeOlderThanDays", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ElasticPurgeOlderThanDays)}
                };

                // Node-level values such as the Elastic connection details and SkipLogging come
                // from Helper's node configuration, not from the settings table.
                bool isSkippingLogging = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.SkipLogging));


                // The tracer is configured only after the log configuration has been read, so
                // settings read before this point are fetched before full tracing is set up.
                TracerHelper.Initialize("no more info", log, isSkippingLogging, AppSettings);

                // These reads discard their results but still store the defaults for settings that
                // have no value yet, through GetAppSetting's write-back.
                var useNolock = AppSettingBL.GetAppSettingValue("UseNOLOCK", "Yes");
                var enableMaxdop = AppSettingBL.GetAppSettingValue("EnableMaxdopOption", "No");

                var bulkInsertionDequeueCountForDeviceDetails = AppSettingBL.GetAppSettingValue("BulkInsertionDequeueCountForBrowserDetails", "5");
                var bulkInsertionDequeueCountForActivity = AppSettingBL.GetAppSettingValue("BulkInsertionDequeueCountForActivity", "25");
                var enableElasticQueryEngine = AppSettingBL.GetAppSettingValue("EnableElasticQueryEngine", "No");

                // The casts to string and bool on GetAppSettingValue results rely on explicit
                // conversions defined on DTO_AppSetting.
                Helper.errorEmail = (string)AppSettingBL.GetAppSettingValue("ErrorEmail", "errors@mailhost.example");
                Helper.criticalErrorEmail = (string)AppSettingBL.GetAppSettingValue("CriticalErrorEmail", "criticalerrors@mailhost.example");

                // Starts the background description check now; it blocks at once in
                // WaitForCriticalBootStrap and does its work only after the flag below is cleared.
                Initialize();


                
                // Schema and supporting tables are created before the modules that use them are
                // initialized.
                SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
                LocksBL.Initialize();
                RubricBL.Initialize();
                TargetBL.Initialize(defaultDatabase);
                SnapshotBL.Initialize();

                TokenVendorBL.Initialize();
                AuditBL.Initialize();

               

                FoundationsGuideBL.Initialize(defaultDatabase);
                ContactSupportBL.Initialize();
              
                DeviceBL.Initialize();
                UtilityBL.Initialize(defaultDatabase);
                UserOperationsBL.Initialize();

                RoleBL.Initialize(mode, defaultDatabase);
                UserBL.Initialize(mode, defaultDatabase);

                MetaDataBL.Initialize(mode, defaultDatabase);
                UserActivityBL.Initialize();
                AdminToolBL.Initialize(mode);
                DashBoardBL.Initialize(mode, defaultDatabase);
                VisualUnitBL.Initialize(mode, defaultDatabase);
                VisualUnitDrillThruBL.Initialize(mode, defaultDatabase);
                OCVSettingsBL.Initialize(mode, defaultDatabase);                
                UserVisualUnitBL.Initialize(mode);
                AppDimensionBL.Initialize(defaultDatabase);
                AbstractionBL.Initialize();

                AP_StatCaseManagerBL.Initialize(mode);

                PipelineProcessorBL.Initialize(mode);
                WorkloadManagerBL.Initialize("Workload Manager");


                NotificationBL_New.Initialize(mode, defaultDatabase);
                EmailNotificationBL.Initialize(GeneralHelper.FoundationsSubsystems.EmailNotification.ToString());
                ExternalAuthenticationBL.Initialize();
                DFXDAL.Initialize();

                NodeMonitorBL.Initialize();
                URLLookupSettingsBL.Initialize();
                GenericObjectViewerBL.Initialize();
                DimensionBL.Initialize(mode);
                HelpRequestBL.Initialize();
                
              
                MetadataDrillThruBL.Initialize(defaultDatabase);

                // Read-committed options are used only for the drill-through metadata step below.
                TransactionOptions advancedTransactionOptions = BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                SchemaInitDAL.migrate_data();
                SchemaInitDAL.InitPlatformMetadata();

                SchemaInitDAL.initialize_metadatadrillthruMetaData(advancedTransactionOptions);
                BusinessParameterBL.Initialize(mode, defaultDatabase);
                MaintenanceBL.Initialize();
                AutoTestBL.Initialize(mode, defaultDatabase);
                PopulateSanityCheckBL.Initialize(defaultDatabase);
                ElasticSearchBL.Initialize();
                FoundationsGuideBL.Initialize(defaultDatabase);


                bool formEngineEnabled = false; //ths is to control formengine access only to those clients who use it to its fullest - we do not wan to check ha go here based on whether they have access to it or not - as this is just needed to to run forms specific views, procedures etc  and not for elasticsearch functions
                formEngineEnabled = (bool)AppSettingBL.GetAppSettingValue("FormEngineEnabled", "No");

                bool formsGen2Enabled = false;
                formsGen2Enabled = (bool)AppSettingBL.GetAppSettingValue("EnableFormsGen2", "No");

                bool formsWidgetEnabled = false;
                formsWidgetEnabled = (bool)AppSettingBL.GetAppSettingValue("BootstrapQA'sGnericForm", "No");


                // Gen2 forms and their locks are set up only when EnableFormsGen2 is on.
                if (formsGen2Enabled == true)
                {
                    FormsGen2BL.Initialize("");
                    FormsGen2LocksBL.Initialize();
                }

              

                // The forms widget is checked on its own setting and does not depend on the Gen2
                // flag above.
                if (formsWidgetEnabled == true)
                {
                    FormsGen2BL.FormsWidgetMasterBLInitialize();
                }

               

                // Called only so that ProviderId and ProviderLocationId get stored with -1 when
                // they are missing.
                AppSettingBL.GetAppSetting("ProviderId", "-1");

                AppSettingBL.GetAppSetting("ProviderLocationId", "-1");

                LeaveManagerBL.Initialize();


                PluginBL.Initialize();
                ClientsideEventsCollectorBL.Initialize();
                UserBL.SetupUserStatusMetaData();
                SchemaInitDAL.UpdateMetaDataFKs();

                // Runs last because it reads from MetaDataBL, HelpRequestBL and UserBL, which are
                // all initialized above.
                loadCachedAppSettings();
                waitforcriticalbootstrap = false;

                dtend = DateTime.Now;
                // Elapsed time is in seconds, measured from dtstart taken at the top of the
                // method.
                TracerHelper.Info("Completed Application Bootstrap Started: "+(dtend - dtstart).TotalSeconds.ToString() + " seconds, " + dtstart.ToString() + " End:"+dtend.ToString(), GeneralHelper.FoundationsSubsystems.Platform.ToString(), MethodInfo.GetCurrentMethod().Name);

            }
            catch (Exception ex)
            {
                // The failure is written to the trace log, passed to AppHandleError and sent as a
                // critical email, in that order, before it is rethrown; the bootstrap flag stays
                // true.
                TracerHelper.Info("Critical Error: Bootstrap Failed exception: " + ex.ToString(), GeneralHelper.FoundationsSubsystems.Platform.ToString(), MethodInfo.GetCurrentMethod().Name);

                ErrorHandler.AppHandleError(ex, "Critical Error: Bootstrap Failed", "", "");
                ErrorHandler.SendCriticalEmail("CRITICAL ERROR INTERVENTION NEEDED", ex.ToString());
                
                throw ex;

            }

            return true;

        }

        /// <summary>
        /// Whether the bootstrap is still making the tables and their first rows.
        /// </summary>
        public static bool IsBootstrapping => waitforcriticalbootstrap;

        /// <summary>
        /// Polls every 2 seconds with Thread.Sleep, so it blocks the calling thread, and it returns
        /// only after InitializeApplication has cleared the flag.
        /// </summary>
        public static void WaitForCriticalBootStrap()
        {
            while (waitforcriticalbootstrap == true)
            {
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Reads the JSON stored in the Log4netConfiguration setting. If the setting is empty, the
        /// JSON of a default LogConfiguration is stored and that default is returned. Any exception
        /// is swallowed, and whatever logConfiguration holds at that point is returned.
        /// </summary>
        public static LogConfiguration GetLog4netConfigurations()
        {
            LogConfiguration logConfiguration = new LogConfiguration();
            
            try
            {
                string result = string.Empty;
               
                // The empty default means GetAppSetting writes nothing back here, so an empty
                // result shows the setting is missing.
                string logConfigJSON = (string)AppSettingBL.GetAppSettingValue("Log4netConfiguration", "");//set false as do not force update, this is also bootstrap so not expecting critical values wiped out
                
                if(string.IsNullOrEmpty(logConfigJSON))
                {
                    logConfigJSON = JsonConvert.SerializeObject(logConfiguration);
                    // The force flag and a non-empty default make GetAppSetting store the
                    // serialized default, so the row exists for later overrides; the returned
                    // string is not parsed again.
                    logConfigJSON = (string)AppSettingBL.GetAppSettingValue("Log4netConfiguration", logConfigJSON, force: true); //--- set force to true , during bootstrapping we want the log4netconfig be there in appsetting table for user to override default settings, or set default settings for the 1st time
                }
                else
                {
                    // If parsing fails, the catch below returns the fresh default instance made at
                    // the top.
                    logConfiguration = JsonConvert.DeserializeObject<LogConfiguration>(logConfigJSON);
                }

            }
            catch (Exception ex)
            {
            }

            return logConfiguration;
        }

        /// <summary>
        /// Builds the list of optional features from settings. The first two are opt-in with a
        /// default of no; AskForHelp is opt-out, added only when DisableAFH is off, and its default
        /// Yes leaves it out.
        /// </summary>
        public static List<Helper.FoundationsFeatures> getEnabledFeatures()
        {

            List<Helper.FoundationsFeatures> features = new List<Helper.FoundationsFeatures>();

            if ((bool)AppSettingBL.GetAppSettingValue("EnableDrillthruSetManager", "no"))
            {
                features.Add(ValtaTo.Utilities.Helper.FoundationsFeatures.Drillthru_Constructor);
            }

          
            if ((bool)AppSettingBL.GetAppSettingValue("EnableAutomatedDeploymentManager", "no"))
            {
                features.Add(ValtaTo.Utilities.Helper.FoundationsFeatures.Automated_Deplpoyment_Manager);
            }

            if (!(bool)AppSettingBL.GetAppSettingValue("DisableAFH", "Yes"))
            {
                features.Add(ValtaTo.Utilities.Helper.FoundationsFeatures.AskForHelp);
            }




            return features;
        }

        /// <summary>
        /// Passes straight through to AppSettingDAL; GetAppSetting and AddSettingDescription both
        /// use it to write values.
        /// </summary>
        public static string CheckAndUpdateAppSetting(string appsettingname, string settingvalue)
        {
            return AppSettingDAL.CheckAndUpdateAppSetting(appsettingname, settingvalue);
        }

        /// <summary>
        /// Asks AppSettingDAL first. If the DAL gives null or empty and a default was given, the
        /// default is written through CheckAndUpdateAppSetting and its result is returned. With an
        /// empty default nothing is written, and the empty or null value is returned.
        /// </summary>
        public static string GetAppSetting(string name, string defaultvalue = "", bool force = false)
        {
            string resultValue= AppSettingDAL.AppSettingValue(name, defaultvalue, force);
            
            if ((resultValue==null ||resultValue==string.Empty)  && !string.IsNullOrEmpty(defaultvalue))
            {
                
                resultValue=AppSettingBL.CheckAndUpdateAppSetting(name,defaultvalue);
            }

            return resultValue;
        }

        /// <summary>
        /// Starts AddSettingDescription on a new task and returns without waiting for it.
        /// </summary>
        public static void Initialize()
        {           

            Task descritpionTask = new Task(() => AddSettingDescription());
            descritpionTask.Start();
           
        }

        /// <summary>
        /// Runs synchronously inside the task started by Initialize; the returned Task.FromResult
        /// is already complete and is not awaited there.
        /// </summary>
        private static Task AddSettingDescription()
        {
            WaitForCriticalBootStrap();
           
            try
            {
                List<string> invalidDescriptionEmailContent = new List<string>();
                var desceriptionEmpty = new List<DTO_AppSetting>();
                if (AppSettingDAL.appSettingList != null && AppSettingDAL.appSettingList.Count > 0)
                {
                    // Only settings with an empty Description are checked.
                    desceriptionEmpty = AppSettingDAL.appSettingList.Where(x => string.IsNullOrEmpty(x.Description)).ToList();
                    foreach (var item in desceriptionEmpty)
                    {
                        // A name with no entry in AppSettingsDescDictionary is added once to the
                        // report list, so duplicate rows give one entry.
                        if (string.IsNullOrEmpty(item.Description) && !ValtaTo.Utilities.Helper.AppSettingsDescDictionary.ContainsKey(item.Name) && !invalidDescriptionEmailContent.Contains(item.Name))
                        {
                            invalidDescriptionEmailContent.Add(item.Name);
                        }
                        else if (string.IsNullOrEmpty(item.Description))//we can not remove it from here because we want AppHandleError to notify admin because of below logic
                        {
                            // Reached when the name has a known description, or when its name is
                            // already in the report list; the second case finds no description and
                            // does nothing.
                            string desc = string.Empty;
                            ValtaTo.Utilities.Helper.AppSettingsDescDictionary.TryGetValue(item.Name, out desc);
                            if (!string.IsNullOrEmpty(desc))
                            {
                                AppSettingBL.CheckAndUpdateAppSetting(item.Name, item.Value);
                            }
                        }
                    }
                }

                // All names without a known description go to AppHandleError as one joined,
                // comma-separated message.
                if (invalidDescriptionEmailContent.Count > 0)
                {
                    var invalidSetting = string.Join(",", invalidDescriptionEmailContent);
                    ErrorHandler.AppHandleError(new Exception("Description is missing for appsettings:" + invalidSetting), ValtaTo.Utilities.Helper.AppSetting.Bootstrap.ToString(), "", "");
                }
            }

            catch (Exception ex)
            {
                TracerHelper.Error("Exception in AddSettingDescription task: " + ex.ToString(), GeneralHelper.FoundationsSubsystems.Platform.ToString(), MethodInfo.GetCurrentMethod().Name);
                ErrorHandler.AppHandleError(ex, "exception in AddSettingDescription Task: ", "", "");
            }
            // Exceptions are traced and reported above and not rethrown, so the task always ends
            // with this result.
            var result = Task.FromResult("description added");

            return result;
        }

        /// <summary>
        /// Each call overwrites all four cache entries, so it can be re-run to refresh them.
        /// </summary>
        private static void loadCachedAppSettings()
        {
            // The LocationMetadata setting, cast to int, chooses the metadata value list; each
            // entry's KeyValue becomes id and DisplayText becomes location.
            cachedSettings["availableLocations"] =  MetaDataBL.GetValueList((int)AppSettingBL.GetAppSettingValue("LocationMetadata", "LocationMetadata"), ValtaTo.Utilities.Helper.HLMetaDataValueType.AppSettingParam, "", "")
                                                    .Select(x => new DTO_Location() { id=x.KeyValue, location=x.DisplayText }).ToList<DTO_Location>();
                                                   
            cachedSettings["afhVU"] = HelpRequestBL.getHelpRequestVUDetail();
            // Reads scripts/buildV.js under the application base directory; a missing file throws
            // here.
            StreamReader r = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "buildV.js"));
            string line = r.ReadToEnd();
            r.Close();
            // Keeps the text after the first '=' and up to any second one, trimmed, with quotes
            // and semicolons removed. For example, version = "1.2.3"; becomes 1.2.3.
            cachedSettings["buildVersion"] = line.Split('=')[1].Trim().Replace("\"", "").Replace(";", "");

            cachedSettings["emailPatterns"] =  UserBL.GetEmailPatterns();
            // Add more settings here as needed
        }

        /// <summary>
        /// Wraps the string from GetAppSetting in a new DTO_AppSetting; callers cast it to string,
        /// bool or int.
        /// </summary>
        public static DTO_AppSetting GetAppSettingValue(string name, string defaultvalue = "", bool force = false)
        {
            DTO_AppSetting dtoappsetting = new DTO_AppSetting();

            dtoappsetting.Value = AppSettingBL.GetAppSetting(name, defaultvalue, force);

            return dtoappsetting;

        }

        /// <summary>
        /// On a missing key the whole cache is reloaded once and the lookup retried; a key that is
        /// still missing throws KeyNotFoundException from the second lookup.
        /// </summary>
        public static object GetCachedAppSetting(string name)
        {
            try
            {
                return AppSettingBL.cachedSettings[name];
            }
            catch (KeyNotFoundException ex)
            {
                AppSettingBL.loadCachedAppSettings();
                return AppSettingBL.cachedSettings[name];
            }
        }



    }
}
