/*
 * Keeps OCV settings records in step with the metadata drill-thru columns, and filters those
 * settings by user privilege. Initialize stores the default database, resets the shared mdsColumns
 * list and starts two background tasks. The first task links each drill-thru column that has no
 * OCV id to an existing or newly inserted setting. The second inserts the "Report" search setting.
 * Both tasks first wait for the critical bootstrap and log their own exceptions instead of
 * rethrowing them. The public lookups read settings through OCVSettingsDAL and keep only those
 * whose AllowedPrivileges JSON names a feature the user is allowed.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static ValtaTo.BusinessLayer.AppSettingBL;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class OCVSettingsBL
    {

        // Messages returned to UI

        public const string ERR_UNAUTHORIZED_ACCESS_TO_SEARCH = "Access Denied to this Searchable Object to this user.";
        /// <summary>
        /// Maps each UI error message to the hint passed with it when the matching exception is
        /// thrown.
        /// </summary>
        public static Dictionary<string, string> err_message_hints = new Dictionary<string, string>
        {
            {ERR_UNAUTHORIZED_ACCESS_TO_SEARCH, "Please contact IT admin for assistance."},
        };

        static string defaultDatabase = null;
        /// <summary>
        /// Both tasks are started and never awaited, so Initialize returns before either finishes
        /// and their relative order is not fixed. The catch here covers only creating and starting
        /// them, because each task body catches its own exceptions.
        /// </summary>
        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            try
            {
                OCVSettingsBL.defaultDatabase = defaultDatabase;
                // Reset to an empty, non-null list until UpdateOCVSettingsTable replaces it in the
                // background.
                mdsColumns = new List<DTO_DataMetadataDrillThruColumn>();
                var t = new Task(() => UpdateOCVSettingsTable());
                t.Start();
                var t2 = new Task(() => DoOCVSettingsTableForFindReport());
                t2.Start();
            }
            catch (Exception ex)
            {
                TracerHelper.Info("Exception in OCVSettingsBL: " + ex.ToString(), "Platform", "Initialize");
                ErrorHandler.AppHandleError(ex, "exception in OCVSettingsBL: ");
            }
        }
        public static DTO_OCVSettings GetOCVSettingFromId(int ocvId, DTO_User userContext)
        {
            DTO_OCVSettings ocv = OCVSettingsDAL.GetOCVSettingFromId(ocvId);
            // A setting with empty AllowedPrivileges fails this check, so it is refused to every
            // user.
            if (checkUserAccesibility(userContext, ocv))
                return ocv;
            else
                throw new FoundationsException(HttpStatusCode.Forbidden, ERR_UNAUTHORIZED_ACCESS_TO_SEARCH, err_message_hints[ERR_UNAUTHORIZED_ACCESS_TO_SEARCH]);
        }

        // Master Data Metadata Utilities
        static List<DTO_DataMetadataDrillThruColumn> mdsColumns = null;
        private static Task UpdateOCVSettingsTable()
        {
            // wait for critical bootstrap to complete
            AppSettingBL.WaitForCriticalBootStrap();

            try
            {
                mdsColumns = OCVSettingsDAL.GetMDSColumns();
                if (mdsColumns.Count > 0)
                {
                    // Only columns that name a fetch stored procedure are kept, since that name is
                    // the key used to find or create the setting below.
                    mdsColumns = mdsColumns.Where(x => !string.IsNullOrEmpty(x.storedProcedureToFetchTargetObject)).Select(x => x).ToList();
                    mdsColumns.ForEach(x =>
                    {
                        // A negative fk_ocvid marks a column not yet linked. For example, with
                        // fk_ocvid -1 and no setting found (0), InsertOCV runs; if it returns 12,
                        // the column row is updated to 12.
                        if (x.fk_ocvid < 0)
                        {
                            int ocvId = OCVSettingsDAL.GetOCVSetting(x.storedProcedureToFetchTargetObject);
                            if (ocvId <= 0)
                                ocvId = OCVSettingsDAL.InsertOCV(x.storedProcedureToFetchTargetObject, x.AllowedPrivileges);

                            // Update OCVId in MDSC table
                            if (ocvId > 0 && ocvId != x.fk_ocvid)
                                MetadataDrillThruColumnDAL.UpdateOCVMDSC(x.Id, ocvId);
                        }
                    });
                    TracerHelper.Info("Updated OCVSettings table", "Platform", "UpdateOCVSettingsTable");
                }
            }
            catch (Exception ex)
            {
                TracerHelper.Info("Exception in UpdateOCVSettingsTable: " + ex.ToString(), "Platform", "UpdateOCVSettingsTable");
                ErrorHandler.AppHandleError(ex, "exception in UpdateOCVSettingsTable: ");
            }

            // The work above runs synchronously, and the task built in Initialize discards this
            // completed task.
            var result = Task.FromResult("updated");
            return result;
        }
        public static List<DTO_OCVSettings> GetSearchableOCVS(DTO_User userContext, bool searchables = true)
        {
            List<DTO_OCVSettings> ocvlist = OCVSettingsDAL.GetAllOCVSettings(searchables);

            List<DTO_OCVSettings> result = UserAccesibilityList(userContext, ocvlist);

            return result;
        }
        /// <summary>
        /// Returns true on the first listed privilege the user holds. AllowedPrivileges is JSON
        /// with a "privilegeslist" array of HLOperation names, as in the Report setting below. For
        /// ["VisualUnit_Create","VisualUnit_Update"], a user with only VisualUnit_Update fails the
        /// first entry and passes the second.
        /// </summary>
        private static bool checkUserAccesibility(DTO_User userContext, DTO_OCVSettings ocv)
        {
            if (string.IsNullOrEmpty(ocv.AllowedPrivileges))
                return false;

            if (!string.IsNullOrEmpty(ocv.AllowedPrivileges))
            {
                JObject convertedj = Helper.ConvertToJSON(ocv.AllowedPrivileges);

                foreach (JToken allowedfeature in convertedj.GetValue("privilegeslist"))
                {
                    string entitlement = (string)allowedfeature;
                    Helper.HLOperation o = 0;
                    // An entry that does not parse leaves o at the enum's zero value, and that
                    // value is still checked against the user.
                    Enum.TryParse(entitlement, out o);

                    if (userContext.IsFeatureAllowed(o))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps the input order and skips settings with empty AllowedPrivileges before the JSON
        /// check.
        /// </summary>
        private static List<DTO_OCVSettings> UserAccesibilityList(DTO_User userContext, List<DTO_OCVSettings> ocvList)
        {
            List<DTO_OCVSettings> ocvs_Accessible = new List<DTO_OCVSettings>();
            foreach (DTO_OCVSettings ocv in ocvList)
            {
                if (!string.IsNullOrEmpty(ocv.AllowedPrivileges))
                {
                    if (checkUserAccesibility(userContext, ocv))
                        ocvs_Accessible.Add(ocv);
                }
            }
            return ocvs_Accessible;
        }


        // Report Drillthru search

        private static Task DoOCVSettingsTableForFindReport()
        {
            // wait for critical bootstrap to complete
            AppSettingBL.WaitForCriticalBootStrap();

            try
            {
                // Inserted on each Initialize call. The StoredProcParams template keeps
                // {searchValue}, $baseurl and $userId as literal placeholder text.
                DTO_OCVSettings ocv = new()
                {
                    Name = "Report",
                    Description = "Fetches the report details",
                    StoredProcedure = "ReportDetailsObjectFetcher",
                    StoredProcParams = "{\"name\":\"{searchValue}\", \"baseurl\":\"$baseurl\", \"userId\": \"$userId\"}",
                    AllowedPrivileges = "{\"privilegeslist\":[\"VisualUnit_Create\",\"VisualUnit_Update\"]}",
                    IsSearchable = true
                };
                int ocvId = OCVSettingsDAL.InsertOCV(ocv);
            }
            catch (Exception ex)
            {
                TracerHelper.Info("Exception in UpdateOCVSettingsTable: " + ex.ToString(), "Platform", "DoOCVSettingsTableForFindReport");
                ErrorHandler.AppHandleError(ex, "exception in UpdateOCVSettingsTable: ");
            }
            return Task.FromResult("updated");
        }
        /// <summary>
        /// Get the OCVSetting Id by the given name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static int GetOCVIdByName(string name)
        {
            // This is the same DAL lookup that UpdateOCVSettingsTable uses with a stored procedure
            // name, where a result of zero or less counts as not found.
            return OCVSettingsDAL.GetOCVSetting(name);
        }
    }
}
