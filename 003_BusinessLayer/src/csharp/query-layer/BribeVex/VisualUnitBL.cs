/*
 * Implements the business operations on reports (visual units): it validates a report definition,
 * creates, copies, edits, explores and deletes reports inside read-committed transactions, loads a
 * report with its details, targets and rubrics, and runs it. A run copies the client definition
 * into DDTO detail lists through GetDDTO_VisualUnit, then sends it either to the elastic query
 * path or to the SQL data layer. On the SQL path, a named mutex per report (or per report and
 * user) serialises runs, and a runtime cache is checked before running. Initialize must run first:
 * it sets the shared mutex_context and cache_context suffixes and starts the orphan cleanup. Most
 * public methods log through ErrorHandler with the user's name and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Caching;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using Foundations.CommonPlatform.DataLayer;
using System.Transactions;
using ValtaTo.CommonPlatform;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Net;
using System.Data;
using Foundations.CoreQuery;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// VisualUnitBL class provides all the functionalities that can be performed on VisualUnits.
    /// </summary>
    public class VisualUnitBL
    {
        /// <summary>
        /// Text that EditSaveVisualUnit adds as a validation result when the stored report carries
        /// an AppGUID and the caller did not ask to skip that check.
        /// </summary>
        const string const_reporthasappguid_loc_msg = "Report has App Guid, cannot modify";
        /// <summary>
        /// Suffix for every non-personalised mutex name built by GetVUMutexName. It keeps the
        /// literal "notinitialized" until Initialize replaces it with the node's configured value,
        /// so any name built before that point shares the literal suffix.
        /// </summary>
        private static String mutex_context = "notinitialized";
        /// <summary>
        /// Suffix for every shared cache key built by GetVUCacheKey. Initialize copies
        /// mutex_context into it, so a report's cache key and its mutex name end with the same node
        /// value.
        /// </summary>
        private static String cache_context = "notinitialized";
        public const string ERR_INVALID_VISUALUNIT_INPUT = "Unable to run visual unit";
        public const string TOGGLE_EMAIL_FAILED = "TOGGLE EMAIL FAILED";
        /// <summary>
        /// Maps error codes to user-facing text. The initializer can use constants declared further
        /// down because const values are fixed at compile time, not in textual order. Only the
        /// codes listed here have entries; ERR_REMOVE_FROM_FAVOURITE_BAD_DATA,
        /// ERR_VISUAL_UNIT_NOT_UPDATED and ERR_UNAUTHORIZED_ACCESS have none, so reading one of
        /// those with the indexer throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>() {
          {"TOGGLE EMAIL FAILED","Failed to toggle the email notification."},
          {ERR_REMOVE_FAVOURITE_FAILED,"Sorry, Failed to remove from favourites."},
          {ERR_ADD_TO_FAVOURITE_FAILED,"Sorry, Failed to add to favourites."},
          {ERR_REMOVE_FROM_FAVOURITE_NOT_ALLOWED,"Sorry, You are not allowed to remove from favourite."},
          {ERR_VISUAL_UNIT_NOT_FOUND,"Visual unit with given details not found."},
          {ERR_VISUAL_UNIT_NOT_CREATED,"Visual unit Id was not greater than or equal to 1"},
          {ERR_VISUAL_UNIT_NOT_DELETED, "Sorry, You do not have the permission to delete this visual unit."},
          {ERR_VISUAL_UNIT_MEASURES_OR_FILTER_NOT_FOUND, "Visual unit measures not found."},
          {ERR_SNAPSHOT_NOT_FOUND,"Sorry, Snapshot not found."},
          {ERR_ADD_SNAPSHOT_NOTE_FAILED,"Sorry, Failed to add snapshot note."},
          {ERR_DELETE_SNAPSHOT_FAILED,"Sorry, Failed to delete the snapshot."},
          {ERR_DELETE_SNAPSHOT_NOTE_FAILED,"Sorry, Failed to delete the snapshot note."}
        };
        /// <summary>
        /// Error codes shared with callers. In this class they appear as the ErrorCode of an Error,
        /// as MessageResult text or detail, and as the code of a thrown FoundationsException
        /// (ERR_VISUAL_UNIT_MEASURES_OR_FILTER_NOT_FOUND).
        /// </summary>
        public const string ERR_REMOVE_FAVOURITE_FAILED = "FAILED TO REMOVE FROM FAVOURITE";
        public const string ERR_ADD_TO_FAVOURITE_FAILED = "FAILED TO ADD TO FAVOURITE";
        public const string ERR_REMOVE_FROM_FAVOURITE_NOT_ALLOWED = "REMOVE FROM FAVOURITE NOT ALLOWED";
        public const string ERR_REMOVE_FROM_FAVOURITE_BAD_DATA = "WRONG DATA FOR REMOVING FROM FAVOURITE";
        public const string ERR_VISUAL_UNIT_NOT_UPDATED = "VISUAL UNIT CANNOT BE UPDATED";
        public const string ERR_VISUAL_UNIT_NOT_FOUND = "VISUAL UNIT NOT FOUND";
        public const string ERR_VISUAL_UNIT_NOT_CREATED = "VISUAL UNIT CAN NOT BE CREATED";
        public const string ERR_VISUAL_UNIT_NOT_DELETED = "VISUAL UNIT CAN NOT BE DELETED";
        public const string ERR_VISUAL_UNIT_MEASURES_OR_FILTER_NOT_FOUND = "VISUAL UNIT MEASURES/FILTERS NOT FOUND";
        public const string ERR_SNAPSHOT_NOT_FOUND = "FAILED TO LOAD SNAPSHOTS";
        public const string ERR_ADD_SNAPSHOT_NOTE_FAILED = "FAILED TO ADD SNAPSHOT NOTE";
        public const string ERR_DELETE_SNAPSHOT_FAILED = "FAILED TO DELETE SNAPSHOT";
        public const string ERR_DELETE_SNAPSHOT_NOTE_FAILED = "FAILED TO DELETE SNAPSHOT NOTE";
        /// <summary>
        /// Used as the message text of the failure results returned by SaveAsNewVisualUnit and
        /// DeleteVisualUnit when a dashboard lock or a missing permission blocks the operation.
        /// </summary>
        public const string ERR_UNAUTHORIZED_ACCESS = "UNAUTHORIZED ACCESS";

        /// <summary>
        /// Initializes the VisualUnitBL class.
        /// </summary>
        public static void Initialize(String moreinfo, string defaultDatabase)
        {
            // Every startup step sits in one try, so a failure in the settings read, the node
            // configuration read or VisualUnitDAL.Initialize is logged and then rethrown, which
            // stops initialisation.
            try
            {
                AppSettingBL.GetAppSettingValue("QueryTimeout", "60", true); // throw away: just load appsetting into memory
                // Reads the node-specific mutex context from configuration. It must be set before
                // any report run, because both the mutex names and the shared cache keys append
                // it.
                mutex_context = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.MutexContext);
                // The cache suffix takes the same value, so report 42 with context "N1" gets
                // "vu42N1" both as its cache key and as its mutex name.
                VisualUnitBL.cache_context = VisualUnitBL.mutex_context;

                // The data layer is initialised before the cleanup task starts, because
                // DeleteOrphanVisualUnit calls VisualUnitDAL and VisualUnitDetailDAL straight
                // away.
                VisualUnitDAL.Initialize(moreinfo, defaultDatabase);
                // The lambda is used as an Action, so the Task that DeleteOrphanVisualUnit returns
                // is discarded. The whole cleanup runs synchronously inside this started task, and
                // Initialize does not wait for it. The cleanup catches and logs its own
                // exceptions, so none of them reach this method.
                System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() => DeleteOrphanVisualUnit());
                task.Start();
            }
            catch (Exception ex)
            {
                // Logs with a fixed context string, because no user exists at startup, then
                // rethrows to the host.
                ErrorHandler.AppHandleError(ex, "exception in VisualUnitBL Initialize: ", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Default VisualUnitBL constructor.
        /// </summary>
        public VisualUnitBL()
        {
        }

        /// <summary>
        /// Gets the unique cache key of the report.
        /// </summary>
        /// <param name="vuid"></param>
        /// <returns></returns>
        public static string GetVUCacheKey(int vuid)
        {
            // Builds the shared cache key from "vu", the id and cache_context; id 7 with context
            // "N1" gives "vu7N1". Personalised results use UserVisualUnitBL.GetUserVUCacheKey
            // instead, which this class chooses by the isPersonalized flag.
            return "vu" + vuid.ToString() + VisualUnitBL.cache_context;
        }

        /// <summary>
        /// Gets the mutex name of the report.
        /// </summary>
        /// <param name="vuid"></param>
        /// <returns></returns>
        static string GetVUMutexName(int vuid)
        {
            // Builds the machine-wide mutex name for a non-personalised run. RunVisualUnit uses
            // UserVisualUnitBL.GetUserVUMutexName when the report is personalised, so users with
            // different data do not block one another.
            return "vu" + vuid.ToString() + VisualUnitBL.mutex_context;
        }


        // Validation Ruleset ---- Start

        /// <summary>
        /// Validates the report name.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitName(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // A null or empty name fails. Otherwise only a length above 100 fails, so a
            // 100-character name passes. Every validator adds to the ValidationResults it was
            // given and returns that same instance, so callers may ignore the return value.
            if (String.IsNullOrEmpty(DTOVisualUnit.Name))
            {
                results.AddResult(new ValidationResult("Name cannot be empty.", null, "VisualUnitName", "VisualUnitName", null));
                return results;
            }
            else
                if (DTOVisualUnit.Name.Length > 100)
                {
                    // This is the rule that CreateVisualUnitInt relies on when it truncates a
                    // copy's name to 100 characters after this check fails.
                    results.AddResult(new ValidationResult("Report name cannot be more than 100 characters. Please provide a valid Report name.", null, "VisualUnitName", "VisualUnitName", null));
                    return results;
                }
            return results;
        }

        /// <summary>
        /// Validates Report description.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitDescription(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // The description is optional; null or empty passes, and only a length above 255
            // fails.
            if (!String.IsNullOrEmpty(DTOVisualUnit.Description))
                if (DTOVisualUnit.Description.Length > 255)
                {
                    results.AddResult(new ValidationResult("Description cannot be more than 255 characters.", null, "VisualUnitDescription", "VisualUnitDescription", null));
                    return results;
                }
            return results;
        }

        /// <summary>
        /// Validates Report ViewerType.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitViewerType(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Enum.IsDefined checks that the numeric value is a declared member of
            // VisualUnitViewerType. A value cast from an undeclared integer, such as one sent by a
            // client, fails here.
            if (!Enum.IsDefined(typeof(Helper.VisualUnitViewerType), DTOVisualUnit.ViewerType))
            {
                results.AddResult(new ValidationResult("Invalid viewer type.", null, "VisualUnitViewerType", "VisualUnitViewerType", null));
                return results;
            }
            return results;
        }

        /// <summary>
        /// Performs Validte ruleset for create report.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_Ruleset_CreateVisualUnit(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Runs every rule against the shared results object, so one call gathers every message
            // instead of stopping at the first failure. A null MeasureList, FilterableList,
            // XAxisList or YAxisList throws inside the matching validator, so the caller must
            // supply all four lists, possibly empty.
            Validate_VisualUnitName(DTOVisualUnit, results);
            Validate_VisualUnitDescription(DTOVisualUnit, results);
            Validate_VisualUnitViewerType(DTOVisualUnit, results);

            Validate_VisualUnitMeasure(DTOVisualUnit, results);
            Validate_VisualUnitFilter(DTOVisualUnit, results);
            Validate_VisualUnitDimensionXAxis(DTOVisualUnit, results);
            Validate_VisualUnitDimensionYAxis(DTOVisualUnit, results);
            Validate_VisualUnitDimension(DTOVisualUnit, results);
            return results;
        }

        /// <summary>
        /// Validates the ruleset for Editing Report.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_Ruleset_EditVisualUnit(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // The edit rule set is the same sequence as the create rule set, so any new rule has
            // to be added to both to keep create and edit consistent.
            Validate_VisualUnitName(DTOVisualUnit, results);
            Validate_VisualUnitDescription(DTOVisualUnit, results);
            Validate_VisualUnitViewerType(DTOVisualUnit, results);

            Validate_VisualUnitMeasure(DTOVisualUnit, results);
            Validate_VisualUnitFilter(DTOVisualUnit, results);
            Validate_VisualUnitDimensionXAxis(DTOVisualUnit, results);
            Validate_VisualUnitDimensionYAxis(DTOVisualUnit, results);
            Validate_VisualUnitDimension(DTOVisualUnit, results);
            return results;
        }

        /// <summary>
        /// Validates Report measures.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitMeasure(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // An empty measure list adds one error and returns early, which skips the count and
            // duplicate checks below.
            if (DTOVisualUnit.MeasureList.Count <= 0)
            {
                results.AddResult(new ValidationResult("Add at least one measure.", null, "VisualUnitMeasure", "VisualUnitMeasure", null));
                return results;
            }
            // Each category has a "seen" dictionary and a "seen twice" dictionary. A key goes into
            // the second one the second time it appears, so a key repeated three times is still
            // recorded once.
            Dictionary<String, int> dictAggregates = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyMeasures = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyAggregates = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyParams = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlySVs = new Dictionary<String, int>();
            Dictionary<String, int> dictDuplicateMeasures = new Dictionary<String, int>();
            Dictionary<String, int> dictDuplicateParams = new Dictionary<String, int>();
            Dictionary<String, int> dictDuplicateSVs = new Dictionary<String, int>();


            // Each measure falls into the first matching category: a measure set, then a business
            // parameter (id > 0), then a single-value report (id > 0), else a plain aggregate.
            // Every key starts with "MetaDataId_", so the same field may appear once per distinct
            // set, parameter, report or aggregate.
            foreach (DTO_VisualUnitDetail dtoVUDetail in DTOVisualUnit.MeasureList)
            {
                if (dtoVUDetail.MeasureSet != null)
                {
                    String onlyMeasure = String.Format("{0}_{1}", dtoVUDetail.MetaDataId.ToString(), dtoVUDetail.MeasureSet.Id);
                    if (!dictOnlyMeasures.ContainsKey(onlyMeasure))
                    {
                        dictOnlyMeasures.Add(onlyMeasure, 0);
                    }
                    else
                    {
                        if (!dictDuplicateMeasures.ContainsKey(onlyMeasure))
                        {
                            dictDuplicateMeasures.Add(onlyMeasure, 0);
                        }
                    }

                }
                else if (dtoVUDetail.BusinessParameterId > 0)
                {
                    String onlyBP = String.Format("{0}_{1}", dtoVUDetail.MetaDataId.ToString(), dtoVUDetail.BusinessParameterId);
                    if (!dictOnlyParams.ContainsKey(onlyBP))
                    {
                        dictOnlyParams.Add(onlyBP, 0);
                    }
                    else
                    {
                        if (!dictDuplicateParams.ContainsKey(onlyBP))
                        {
                            dictDuplicateParams.Add(onlyBP, 0);
                        }
                    }
                }
                else if (dtoVUDetail.SingleValueReportId > 0)
                {
                    String onlySV = String.Format("{0}_{1}", dtoVUDetail.MetaDataId.ToString(), dtoVUDetail.SingleValueReportId);
                    if (!dictOnlySVs.ContainsKey(onlySV))
                    {
                        dictOnlySVs.Add(onlySV, 0);
                    }
                    else
                    {
                        if (!dictDuplicateSVs.ContainsKey(onlySV))
                        {
                            dictDuplicateSVs.Add(onlySV, 0);
                        }
                    }
                }
                else
                {
                    // The aggregate key uses the enum name; field 12 with Sum gives "12_Sum". Two
                    // Sum measures on field 12 collide, but a Sum and an Avg on field 12 do not.
                    String primaryKey = String.Format("{0}_{1}", dtoVUDetail.MetaDataId.ToString(), dtoVUDetail.AggregateFunction);
                    if (!dictAggregates.ContainsKey(primaryKey))
                    {
                        dictAggregates.Add(primaryKey, 0);
                    }
                    else
                    {
                        if (!dictOnlyAggregates.ContainsKey(primaryKey))
                        {
                            dictOnlyAggregates.Add(primaryKey, 0);
                        }
                    }
                }
            }
            // More than five measures adds an error but does not return, so a six-measure list
            // with duplicates reports both problems.
            if (DTOVisualUnit.MeasureList.Count > 5)
            {
                results.AddResult(new ValidationResult("Only five measures are allowed", null, "VisualUnitMeasure", "VisualUnitMeasure", null));
            }
            // The duplicate error is raised for repeated aggregates, business parameters and
            // single-value reports, then the method returns.
            if ((dictOnlyAggregates.Count > 0 || dictDuplicateParams.Count > 0) || dictDuplicateSVs.Count > 0)
            {
                results.AddResult(new ValidationResult("Duplicate measures are not allowed.", null, "VisualUnitMeasure", "VisualUnitMeasure", null));
                return results;
            }
            return results;
        }

        /// <summary>
        /// Gets the FilterId with the specified filterValue.
        /// </summary>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        internal static int GetFilterIdWithFilterValue(string filterValue)
        {
            return VisualUnitDAL.GetFilterIdWithFilterValue(filterValue);
        }

        /// <summary>
        /// Gets the FilterId with the specified filterValue and dataType.
        /// </summary>
        /// <param name="filterValue"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        internal static int GetFilterIdWithFilterValueAndDataType(string filterValue, string dataType)
        {
            return VisualUnitDAL.GetFilterIdWithFilterValueAndDataType(filterValue, dataType);
        }

        /// <summary>
        /// Validates the Report filters.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitFilter(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Filters are checked one at a time, and the first invalid one ends validation of the
            // filter list.
            Dictionary<String, int> dictFilterables = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyFilterables = new Dictionary<String, int>();

            foreach (DTO_VisualUnitDetail dtoVUDetailDim in DTOVisualUnit.FilterableList)
            {
                // The flag stays true for an acceptable value and becomes false to reject the
                // filter.
                bool filterValueNegative = true;
                if (string.IsNullOrEmpty(dtoVUDetailDim.FilterValue) || dtoVUDetailDim.FilterValue.Contains("[]"))
                {
                    // A null or empty value, or one containing "[]", is rejected unless "] []" or
                    // "[] [" also appears. So "[INCLUDE] [ANY] []" passes, because "] []" occurs,
                    // while "[INCLUDE][ANY][]" is rejected.
                    bool allowedException = !string.IsNullOrEmpty(dtoVUDetailDim.FilterValue) && (dtoVUDetailDim.FilterValue.Contains("] []") || dtoVUDetailDim.FilterValue.Contains("[] ["));
                    if (!allowedException)
                        filterValueNegative = false;

                }

                if (!filterValueNegative)
                {
                    results.AddResult(new ValidationResult("Filter condition values are not set correctly.", null, "VisualUnitFilter", "VisualUnitFilter", null));
                    // Returning here skips the remaining filters and the fifteen-filter limit
                    // below.
                    return results;
                }

                String primaryKey = string.Format("{0}", dtoVUDetailDim.MetaDataId.ToString());
                if (!dictFilterables.ContainsKey(primaryKey))
                {
                    dictFilterables.Add(primaryKey, 0);
                }
                else
                {
                    if (!dictOnlyFilterables.ContainsKey(primaryKey))
                    {
                        dictOnlyFilterables.Add(primaryKey, 0);
                    }
                }

            }
            // Sixteen or more filters fail. The message is filed under the "VisualUnitMeasure"
            // field name, not a filter name, which matters to any client that groups messages by
            // field.
            if (DTOVisualUnit.FilterableList.Count > 15)
            {
                results.AddResult(new ValidationResult("Only fifteen filters are allowed", null, "VisualUnitMeasure", "VisualUnitMeasure", null));
            }
            return results;
        }


        /// <summary>
        /// Validates the x axis dimensions.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>

        static ValidationResults Validate_VisualUnitDimensionXAxis(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Row entries are keyed by MetaDataId and bin id, so a null MetaDataBin on any row
            // entry throws NullReferenceException here.
            Dictionary<String, int> dictX = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyX = new Dictionary<String, int>();

            foreach (DTO_VisualUnitDetail dtoVUDetailDim in DTOVisualUnit.XAxisList)
            {
                String primaryKey = String.Format("{0}_{1}", dtoVUDetailDim.MetaDataId.ToString(), dtoVUDetailDim.MetaDataBin.Id);
                if (!dictX.ContainsKey(primaryKey))
                {
                    dictX.Add(primaryKey, 0);
                }
                else
                {
                    if (!dictOnlyX.ContainsKey(primaryKey))
                    {
                        dictOnlyX.Add(primaryKey, 0);
                    }
                }
            }
            // Three or more row dimensions add an error, but checking continues so duplicates are
            // still reported.
            if (DTOVisualUnit.XAxisList.Count > 2)
            {
                results.AddResult(new ValidationResult("Sorry, only two organize rows allowed (for now).", null, "VisualUnitDimensionXAxis", "VisualUnitDimensionXAxis", null));
            }

            // The same field twice with the same bin is a duplicate; field 7 with bins 0 and 3
            // gives "7_0" and "7_3" and passes.
            if (dictOnlyX.Count > 0)
            {
                results.AddResult(new ValidationResult("Duplicate dimensions are not allowed.", null, "VisualUnitDimensionXAxis", "VisualUnitDimensionXAxis", null));
            }
            return results;
        }

        /// <summary>
        /// Validates the y axis dimension.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>

        static ValidationResults Validate_VisualUnitDimensionYAxis(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Same keying as the row check, applied to the column list; a null MetaDataBin throws
            // here too.
            Dictionary<String, int> dictY = new Dictionary<String, int>();
            Dictionary<String, int> dictOnlyY = new Dictionary<String, int>();

            foreach (DTO_VisualUnitDetail dtoVUDetailDim in DTOVisualUnit.YAxisList)
            {
                String primaryKey = String.Format("{0}_{1}", dtoVUDetailDim.MetaDataId.ToString(), dtoVUDetailDim.MetaDataBin.Id);
                if (!dictY.ContainsKey(primaryKey))
                {
                    dictY.Add(primaryKey, 0);
                }
                else
                {
                    if (!dictOnlyY.ContainsKey(primaryKey))
                    {
                        dictOnlyY.Add(primaryKey, 0);
                    }
                }
            }
            // Three or more column dimensions add an error, and the duplicate check below still
            // runs.
            if (DTOVisualUnit.YAxisList.Count > 2)
            {
                results.AddResult(new ValidationResult("Sorry, only two organize columns allowed (for now).", null, "VisualUnitDimensionYAxis", "VisualUnitDimensionYAxis", null));
            }

            if (dictOnlyY.Count > 0)
            {
                results.AddResult(new ValidationResult("Duplicate dimensions are not allowed.", null, "VisualUnitDimensionYAxis", "VisualUnitDimensionYAxis", null));
            }
            return results;
        }

        /// <summary>
        /// Gets the available reports with the specified business parameter id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static List<String> GetReportsWithBusinessParameter(int id)
        {
            // Returns whatever list the data layer produced for the business parameter id; the
            // empty list created first is replaced.
            List<string> lstReturnstring = new List<string>();
            lstReturnstring = VisualUnitDAL.GetReportsWithBusinessParameter(id);
            return lstReturnstring;
        }

        /// <summary>
        /// Validates the report dimensions.
        /// </summary>
        /// <param name="DTOVisualUnit"></param>
        /// <param name="results"></param>
        /// <returns></returns>
        static ValidationResults Validate_VisualUnitDimension(DTO_VisualUnit DTOVisualUnit, ValidationResults results)
        {
            // Checks each row dimension against the columns. When both entries have a bin, the
            // field and the bin id must both match for a conflict. When either bin is null, a
            // matching MetaDataId alone counts. The first conflict adds one error and returns.
            foreach (DTO_VisualUnitDetail dimX in DTOVisualUnit.XAxisList)
            {
                DTO_VisualUnitDetail foundDimY = DTOVisualUnit.YAxisList.Find(
                    delegate(DTO_VisualUnitDetail dimY)
                    {
                        bool isSame = false;
                        if (dimX.MetaDataBin != null && dimY.MetaDataBin != null)
                        {
                            if (dimX.MetaDataId == dimY.MetaDataId
                                && dimX.MetaDataBin.Id == dimY.MetaDataBin.Id) isSame = true;
                        }
                        else
                            if (dimX.MetaDataId == dimY.MetaDataId) isSame = true;

                        return isSame;
                    }
                    );
                if (foundDimY != null)
                {
                    results.AddResult(new ValidationResult("Same dimension (with same binning) cannot be present in row and column.", null, "VisualUnitDimension", "VisualUnitDimension", null));
                    return results;
                }
            }
            return results;
        }
        // Validation Ruleset ---- End

        // BL Methods ---- Start


        /// <summary>
        /// Creates new report in the given workspace.
        /// </summary>
        /// <param name="VisualUnitId"></param>
        /// <param name="DashBoardId"></param>
        /// <param name="userContext"></param>
        /// <param name="AppGuid"></param>
        /// <returns></returns>
        public static DTO_CreateVisualUnit CreateVisualUnitInt(int VisualUnitId, int DashBoardId, DTO_User userContext, String AppGuid = "")
        {
            // newVUId is set only at the end, so on every early return it keeps its default, and
            // it stays AppConstant.INT_INVALID_ID when no insert ran.
            DTO_CreateVisualUnit response = new DTO_CreateVisualUnit();
            int newVisualUnitId = AppConstant.INT_INVALID_ID;

            DTO_VisualUnit DTOVisualUnit = new DTO_VisualUnit();

            int newVUNumber = 0;
            try
            {
                Int32 signInUserId = userContext.Id;
                // The add-report permission is read once and checked by both the new-report branch
                // and the copy branch.
                bool featureAllowed = userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitAdd);
                // An id of -1 builds a new report from configured defaults; any other id copies
                // that existing report.
                if (VisualUnitId == -1) // new report
                {
                    //permission check
                    if (!featureAllowed)
                    {
                        response.MessageResults.Add(new MessageResult("CheckAddNewVisualUnit", "Operation Not Allowed", Helper.Status.Failure, String.Empty));
                        return response;
                    }

                    // A missing dashboard does not block the operation. Only an existing dashboard
                    // whose lock is not Open refuses it.
                    DTO_DashBoard dashboard = DashBoardDAL.GetDashBoard(DashBoardId);
                    if (dashboard != null)
                        if (dashboard.PrivacyLock != Helper.PrivacyLock.Open)
                        {
                            response.MessageResults.Add(new MessageResult("CheckAddNewVisualUnit", "Operation Not Allowed", Helper.Status.Failure, String.Empty));
                            return response;
                        }

                    // userprefs must already be loaded on the user here; unlike
                    // EditSaveVisualUnit, this method does not load it when null. With
                    // TempVUNumber 3 the default name is "New report (3) by <first> <last>".
                    newVUNumber = userContext.userprefs.TempVUNumber;
                    DTOVisualUnit.Name = string.Format("New {0} ({1}) by {2} {3}", "report", newVUNumber, userContext.FirstName, userContext.LastName);

                    DTOVisualUnit.Description = String.Empty;
                    DTOVisualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                    DTOVisualUnit.Preview = "Y";
                    DTOVisualUnit.RefreshInterval = 0;
                    DTOVisualUnit.PrivacyLock = Helper.PrivacyLock.Open;
                    DTOVisualUnit.AllowDrillThru = "Y";
                    DTOVisualUnit.UpdatedByUserId = signInUserId;
                    DTOVisualUnit.UserId = signInUserId;
                    DTOVisualUnit.AppGUID = AppGuid;
                    DTOVisualUnit.IsNewVu = true;
                    // Get list of predefined fields to be added as default measure 
                    MetaDataDAL metaDataDAL = new MetaDataDAL();
                    // 'M' asks the metadata layer for the fields configured as default measures of
                    // a new report.
                    List<DTO_MetaData> measuresList = metaDataDAL.GetAddNewVUMetaData('M');
                    // Processing continues after this message. The empty measure list then fails
                    // Validate_VisualUnitMeasure, and the validation results are returned instead
                    // of a created report.
                    if (measuresList.Count == 0)
                    {
                        ValidationResults validationResults = new ValidationResults();
                        validationResults.AddResult(new ValidationResult("Default measure is not configured.", null, "VisualUnitMeasure", "VisualUnitMeasure", null));
                        response.MessageResults = MessageResults.Populate(validationResults).Values.ToList();
                    }
                    // Default measures get display orders 0, 1, 2… in the order the metadata layer
                    // returns them.
                    int loopCount = 0;
                    foreach (DTO_MetaData dtoMetaData in measuresList)
                    {
                        DTO_VisualUnitDetail dtoVUDetail = new DTO_VisualUnitDetail();
                        dtoVUDetail.MetaDataId = dtoMetaData.FieldKey;
                        dtoVUDetail.AxisType = "M";
                        dtoVUDetail.AggregateFunction = Helper.HLAggregateFunction.None;
                        dtoVUDetail.AggregateFunctionName = dtoVUDetail.AggregateFunction.ToString();
                        dtoVUDetail.DisplayOrder = loopCount;
                        DTOVisualUnit.MeasureList.Add(dtoVUDetail);
                        loopCount++;
                    }

                    // Default dimensions all go on the row axis with display order 0. Boolean
                    // fields get the fixed bin id 40905 and others bin 0, matching the rule
                    // CreateVisualUnitDetail applies when saving. The viewer switches to Line as
                    // soon as any default dimension exists.
                    List<DTO_MetaData> dimsList = metaDataDAL.GetAddNewVUMetaData('D');
                    foreach (DTO_MetaData dtoMetaData in dimsList)
                    {
                        DTO_VisualUnitDetail dtoVUDetail = new DTO_VisualUnitDetail();
                        dtoVUDetail.MetaDataId = dtoMetaData.FieldKey;
                        dtoVUDetail.AxisType = "X";
                        dtoVUDetail.DisplayOrder = 0;
                        dtoVUDetail.MetaDataBin.Id = (dtoMetaData.DataType == Helper.HLDataType.Boolean) ? 40905 : 0;
                        DTOVisualUnit.XAxisList.Add(dtoVUDetail);
                        DTOVisualUnit.ViewerType = Helper.VisualUnitViewerType.Line;
                    }
                    // The generated defaults go through the normal create rules, so a
                    // configuration with more than five default measures or repeated dimensions is
                    // refused like any user input.
                    ValidationResults results = Validate_Ruleset_CreateVisualUnit(DTOVisualUnit, new ValidationResults());
                    if (results.IsValid)
                    {
                        VisualUnitDAL visualUnitDAL = new VisualUnitDAL();

                        // A new header object is filled instead of saving DTOVisualUnit directly,
                        // so only these header fields reach VisualUnitDAL.Create; the detail lists
                        // are saved separately inside the transaction.
                        DTO_VisualUnit visualUnit = new DTO_VisualUnit();
                        visualUnit.Name = DTOVisualUnit.Name;
                        visualUnit.Description = DTOVisualUnit.Description;
                        visualUnit.ViewerType = DTOVisualUnit.ViewerType;
                        visualUnit.UserId = signInUserId;
                        visualUnit.Preview = "Y";
                        visualUnit.Deleted = "N";
                        visualUnit.RefreshInterval = DTOVisualUnit.RefreshInterval;
                        visualUnit.PrivacyLock = DTOVisualUnit.PrivacyLock;
                        visualUnit.CreatedOn = DateTime.Now;
                        visualUnit.LastUpdatedOn = DateTime.Now;
                        visualUnit.AllowDrillThru = DTOVisualUnit.AllowDrillThru;
                        visualUnit.AppGUID = DTOVisualUnit.AppGUID;
                        visualUnit.UpdatedByUserId = DTOVisualUnit.UpdatedByUserId;
                        visualUnit.IsNewVu = true;
                        // The header insert, the detail inserts and the dashboard link share one
                        // read-committed scope. Complete is called only when Create returned an id
                        // of 1 or more, so otherwise disposal rolls back any partial writes.
                        TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                        using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                        {
                            newVisualUnitId = VisualUnitDAL.Create(visualUnit, null);
                            DTOVisualUnit.VisualUnitId = newVisualUnitId;
                            if (newVisualUnitId >= 1)
                            {
                                CreateVisualUnitDetail(DTOVisualUnit.MeasureList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.XAxisList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.YAxisList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.FilterableList, newVisualUnitId);
                                // The new report is linked to the dashboard with the fixed display
                                // order 5.
                                DashBoardDAL.AddVisualUnitToDashBoard(DashBoardId, newVisualUnitId, 5);

                                scope.Complete();
                            }
                        }
                        // The dashboard is read again after the transaction for the audit text. A
                        // missing dashboard gives an empty workspace name through the
                        // null-conditional fallback.
                        DTO_DashBoard db = DashBoardBL.GetDashBoard(DashBoardId);
                        // The audit text includes the report id; the message returned to the user
                        // below leaves the id out.
                        string sAuditMessage = string.Format("Workspace [{2}]: Report [{0}-{1}] created successfully.",DTOVisualUnit.VisualUnitId,DTOVisualUnit.Name, db?.Name ?? string.Empty);
                        AuditBL.AddAudit(userContext, AuditType.VisualUnitCreate, sAuditMessage);

                        sAuditMessage = string.Format("Workspace [{1}]: Report [{0}] created successfully.", DTOVisualUnit.Name, db?.Name ?? string.Empty);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.CreateVisualUnit.ToString(), sAuditMessage, Helper.Status.Success, String.Empty));
                    }
                    else
                    {
                        response.MessageResults = MessageResults.Populate(results).Values.ToList();
                    }
                }
                else // createacopy
                {
                    // The copy branch repeats the permission and dashboard-lock checks of the
                    // new-report branch, with the "CheckCopyVisualUnit" key.
                    if (!featureAllowed)
                    {
                        response.MessageResults.Add(new MessageResult("CheckCopyVisualUnit", "Operation Not Allowed", Helper.Status.Failure, String.Empty));
                        return response;
                    }

                    DTO_DashBoard dashboard = DashBoardDAL.GetDashBoard(DashBoardId);
                    if (dashboard != null)
                        if (dashboard.PrivacyLock != Helper.PrivacyLock.Open)
                        {
                            response.MessageResults.Add(new MessageResult("CheckCopyVisualUnit", "Operation Not Allowed", Helper.Status.Failure, String.Empty));
                            return response;
                        }

                    // A full load (not shallow) in display mode, so the copy gets deduplicated
                    // axis and filter lists, targets and rubrics.
                    DTO_VisualUnit visualUnitFromDB = GetVisualUnit(VisualUnitId, userContext, "displaytime", false);

                    if (visualUnitFromDB != null)
                    {
                        DTOVisualUnit = visualUnitFromDB;
                        // Target and rubric links are reset to -1 with empty objects, so the
                        // copy's detail rows do not point at the source report's user or default
                        // targets and rubrics.
                        foreach (DTO_VisualUnitDetail dtoVUDetail in DTOVisualUnit.MeasureList)
                        {
                            if (dtoVUDetail.DefaultTargetId > 0)
                            {
                                dtoVUDetail.DefaultTargetId = -1;
                                dtoVUDetail.DefaultTarget = new DTO_Target();
                            }
                            if (dtoVUDetail.UserRubricId > 0)
                            {
                                dtoVUDetail.UserRubricId = -1;
                                dtoVUDetail.UserRubric = new DTO_Rubric();
                            }
                            if (dtoVUDetail.UserTargetId > 0)
                            {
                                dtoVUDetail.UserTargetId = -1;
                                dtoVUDetail.UserTarget = new DTO_Target();
                            }
                        }

                    }
                    else
                        throw new Exception("Internal Error: Can find VU when there should be one" + VisualUnitId.ToString());

                    // The copying user's own view of the source supplies the copy's viewer type
                    // and its chart, switch and table settings.
                    DTO_UserVisualUnit receivedUserVisualUnit = UserVisualUnitBL.GetUserVisualUnit(VisualUnitId, userContext);

                    ValidationResults results = Validate_Ruleset_CreateVisualUnit(DTOVisualUnit, new ValidationResults());
                    if (results.IsValid)
                    {
                        VisualUnitDAL visualUnitDAL = new VisualUnitDAL();

                        DTO_VisualUnit visualUnit = new DTO_VisualUnit();
                        // GenerateVuName appends a counter until the name is unused, for example
                        // "Copy of Sales", then "Copy of Sales 2".
                        visualUnit.Name = GenerateVuName("Copy of " + visualUnitFromDB.Name, 0);
                        visualUnit.Description = DTOVisualUnit.Description;
                        visualUnit.ViewerType = receivedUserVisualUnit.ViewerType;
                        visualUnit.UserId = signInUserId;
                        visualUnit.Preview = "Y";
                        visualUnit.Deleted = "N";
                        visualUnit.RefreshInterval = DTOVisualUnit.RefreshInterval;
                        visualUnit.PrivacyLock = Helper.PrivacyLock.Open;
                        visualUnit.AllowDrillThru = DTOVisualUnit.AllowDrillThru;
                        visualUnit.UpdatedByUserId = signInUserId;
                        visualUnit.CreatedOn = DateTime.Now;
                        visualUnit.LastUpdatedOn = DateTime.Now;
                        visualUnit.ChartSettings = receivedUserVisualUnit.ChartSettings;
                        visualUnit.ChartSwitch = receivedUserVisualUnit.ChartSwitch;
                        visualUnit.TableSettings = receivedUserVisualUnit.TableSettings;
                        visualUnit.IsEnabledAutoNavigation = DTOVisualUnit.IsEnabledAutoNavigation;
                        visualUnit.DrillthruPageSize = DTOVisualUnit.DrillthruPageSize;

                        // "Copy of " makes the name non-empty, so failing the name rule here can
                        // only mean it is longer than 100 characters. That is why Substring(0,
                        // 100) stays in range.
                        String possibleColname = visualUnit.Name;
                        ValidationResults resultName = Validate_VisualUnitName(visualUnit, new ValidationResults());
                        if (!resultName.IsValid)
                        {
                            possibleColname = possibleColname.Substring(0, 100);
                        }

                        TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                        using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                        {
                            visualUnit.Name = possibleColname;

                            newVisualUnitId = VisualUnitDAL.Create(visualUnit, null);
                            if (newVisualUnitId >= 1)
                            {
                                CreateVisualUnitDetail(DTOVisualUnit.MeasureList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.XAxisList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.YAxisList, newVisualUnitId);
                                CreateVisualUnitDetail(DTOVisualUnit.FilterableList, newVisualUnitId);
                                // The copy goes after the dashboard's current highest display
                                // order, instead of the fixed 5 used for new reports.
                                DashBoardDAL.AddVisualUnitToDashBoard(DashBoardId, newVisualUnitId, VisualUnitDAL.getmaxDisplayorder(DashBoardId) + 1);

                                scope.Complete();
                            }
                        }
                        // Saves the copy's default view settings. Only when that reports at least
                        // one row does the copying user get a per-user row and their own view
                        // settings updated to match.
                        int defViewerType = VisualUnitDAL.UpdateDefaultViewerType(visualUnit);
                        if (defViewerType >= 1)
                        {
                            Request_SaveUserVisualUnitViewerType updateRequest = new Request_SaveUserVisualUnitViewerType();
                            updateRequest.VisualUnitId = visualUnit.VisualUnitId;
                            updateRequest.UpdateViewerType = visualUnit.ViewerType;
                            updateRequest.ChartSwitch = visualUnit.ChartSwitch;
                            updateRequest.ChartSettings = visualUnit.ChartSettings;
                            updateRequest.TableSettings = visualUnit.TableSettings;

                            UserVisualUnitDAL.CheckAndInsertDefaultRow(userContext.Id, visualUnit.VisualUnitId);
                            UserVisualUnitBL.UpdateUserVisualUnitViewertype(updateRequest, userContext, true);
                        }
                        DTO_DashBoard db = DashBoardDAL.GetDashBoard(DashBoardId);
                        string sAuditMessage = string.Format("Workspace [{2}]: Report [{0}-{1}] created successfully.", DTOVisualUnit.VisualUnitId, visualUnit.Name, db?.Name ?? string.Empty);
                        AuditBL.AddAudit(userContext, AuditType.VisualUnitCreate, sAuditMessage);

                        sAuditMessage = string.Format("Workspace [{1}]: Report [{0}] created successfully.", visualUnit.Name, db?.Name ?? string.Empty);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.CreateVisualUnit.ToString(), sAuditMessage, Helper.Status.Success, String.Empty));
                    }
                    else
                    {
                        response.MessageResults = MessageResults.Populate(results).Values.ToList();
                    }
                }
            }

            catch (Exception ex)
            {
                // The error is recorded on the response and logged with the user's name and any
                // proxy user name, then rethrown, so callers still receive the exception.
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.CreateVisualUnit.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            response.newVUId = newVisualUnitId;
            return response;
        }


        /// <summary>
        /// Creates an empty shell of report.
        /// </summary>
        /// <param name="userContext"></param>
        /// <param name="AppGuid"></param>
        /// <returns></returns>
        public static DTO_VisualUnit CreateEmptyShellVisualUnit(DTO_User userContext, String AppGuid = "")
        {
            // Inserts a header row carrying only the owner and AppGuid, with no validation,
            // transaction or detail rows. Whatever Create returns, including a value below 1, is
            // stored as the id.
            DTO_VisualUnit visualUnit = new DTO_VisualUnit();
            visualUnit.UserId = userContext.Id;
            visualUnit.AppGUID = AppGuid;

            int insertStatus = VisualUnitDAL.Create(visualUnit, null);

            visualUnit.VisualUnitId = insertStatus;

            return visualUnit;
        }

        /// <summary>
        /// Generate the unique name of report.
        /// </summary>
        /// <param name="vname"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        public static String GenerateVuName(String vname, int counter)
        {
            // Counter 0 means the bare name. When a name is taken the counter goes to 2, then 3,
            // and so on. If "Copy of A" and "Copy of A 2" both exist, the third call returns "Copy
            // of A 3". Each attempt costs one lookup, and the recursion depth equals the number of
            // taken names.
            String new_vname = vname + (counter == 0 ? "" : " " + counter.ToString());
            DTO_VisualUnit vu = VisualUnitDAL.GetVisualUnitByName(new_vname);
            if (vu != null) //exists, increase counter, recursive
            {
                counter = counter == 0 ? 2 : counter + 1;
                new_vname = GenerateVuName(vname, counter);
            }
            return new_vname;
        }

        /// <summary>
        /// Checks if the new version is available for specified report.
        /// </summary>
        /// <param name="vutocheck"></param>
        /// <param name="ts_compare"></param>
        /// <returns></returns>
        public static bool IsNewVersionAvailable(DTO_VisualUnit vutocheck, DateTime ts_compare)
        {
            // Reads the stored header and returns true only when its LastUpdatedOn is strictly
            // later than the given time. A report missing from the store throws
            // NullReferenceException.
            DTO_VisualUnit VersionFromDB = GetVisualUnit(vutocheck.VisualUnitId);
            if (VersionFromDB.LastUpdatedOn > ts_compare)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the report is editable or not.
        /// </summary>
        /// <param name="VisualUnitId"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public static DTO_CheckEditSaveVU CheckEditVisualUnit(int VisualUnitId, DTO_User userContext)
        {
            // Reports how many users and dashboards use the report, so a caller can warn before an
            // edit that affects others.
            DTO_CheckEditSaveVU checkEditSaveResponse = new DTO_CheckEditSaveVU();
            try
            {
                Int32 signInUserId = userContext.Id;

                VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
                List<Int32> userIds = visualUnitDAL.GetUsersUsingVisualUnit(VisualUnitId);
                checkEditSaveResponse.UsersUsingVUs = (userIds.Count());

                List<Int32> dashboardIds = visualUnitDAL.GetDashBoardsUsingVisualUnit(VisualUnitId);
                checkEditSaveResponse.DashBoardsUsingVUs = (dashboardIds.Count());

                // The shallow flag makes GetVisualUnit return before FillVisualUnitDetails, so
                // MeasureList is whatever the data layer put on the header object.
                DTO_VisualUnit visualUnit = GetVisualUnit(VisualUnitId, userContext, "displaytime", true);
                checkEditSaveResponse.MeasureList = visualUnit.MeasureList;

                // A privacy change is refused only when all three hold: the caller is not the last
                // updater, the lock is Locked or above, and the caller lacks the modify-all
                // permission.
                if ((Int32)userContext.Id != visualUnit.UpdatedByUserId && ((Int32)visualUnit.PrivacyLock) >= (Int32)Helper.PrivacyLock.Locked && !userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitModifyAll))
                {
                    checkEditSaveResponse.allowPrivacyChange = 0;
                }
                else
                {
                    checkEditSaveResponse.allowPrivacyChange = 1;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return checkEditSaveResponse;
        }

        /// <summary>
        /// Edits and Saves the report configuration.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>
        /// 
        public static Response_EditSaveVisualUnit EditSaveVisualUnit(Request_EditSaveVisualUnit request, DTO_User userContext, bool skipGuidCheck = false)
        {
            Response_EditSaveVisualUnit response = new Response_EditSaveVisualUnit();

            try
            {
                Int32 signInUserId = userContext.Id;
                Int32 requestVisualUnitId = request.VisualUnitId;

                DTO_VisualUnit ToSaveVU = request.VisualUnit;
                ToSaveVU.DashBoardId = request.DashBoardId; // dark knowledge antipattern but this will do for mvp
                // Validates the incoming definition before any stored data is read, so invalid
                // input never reaches the transaction.
                ValidationResults results = Validate_Ruleset_EditVisualUnit(ToSaveVU, new ValidationResults());
                if (results.IsValid)
                {
                    VisualUnitDetailDAL visualUnitDetailDAL = new VisualUnitDetailDAL();
                    VisualUnitDAL visualUnitDAL = new VisualUnitDAL();

                    // When the stored report is null, neither branch below runs and the response
                    // is returned with no status or messages.
                    DTO_VisualUnit visualUnit = GetVisualUnit(request.VisualUnitId, userContext);
                    //if visualunit has app guid skip editsave and add a message for log.
                    if (visualUnit != null)
                        if (!String.IsNullOrEmpty(visualUnit.AppGUID) && !skipGuidCheck)
                        {
                            response.Status.OperationStatus = MessageStatus.StatusType.Failure;

                            results.AddResult(new ValidationResult(const_reporthasappguid_loc_msg, null, "VisualUnitName", "VisualUnitName", null));
                        }
                        else
                        {
                            // Preferences are loaded on demand, because the temporary report
                            // number below needs them.
                            if (userContext.userprefs == null)
                            {
                                userContext.userprefs = UserPreferencesBL.GetUserPreferenceObject(userContext.Id);
                            }
                            // If the report still has the default name built from the current
                            // number, the number is increased so the next new report gets a fresh
                            // name. With number 3 and name "New report (3) by <first> <last>", 4
                            // is stored. Otherwise the same number is written back.
                            int newVUNumber = userContext.userprefs.TempVUNumber;
                            string newDefaultVUName = string.Format("New {0} ({1}) by {2} {3}", "report", newVUNumber, userContext.FirstName, userContext.LastName);
                            if (newDefaultVUName.Equals(visualUnit.Name))
                            {
                                newVUNumber++;
                            }
                            UserBL.SetUserPreference(signInUserId, typeof(int), Helper.UserPreference.tempvunumber, newVUNumber);
                            userContext.userprefs.TempVUNumber = newVUNumber;

                            // A name containing a script tag throws. The catch below logs it and
                            // rethrows, so nothing is saved.
                            if (HelperBL.containsScriptTag(request.VisualUnit.Name))
                            {
                                throw new Exception("Name not allowed for visual unit");
                            }

                            visualUnit.Name = request.VisualUnit.Name;
                            visualUnit.Description = request.VisualUnit.Description;

                            // Viewer type rules: with no row or column dimensions, anything other
                            // than SingleValue or Pie becomes Table. With at least one dimension,
                            // Table becomes Line, and every other type is kept.
                            visualUnit.ViewerType = request.VisualUnit.ViewerType;
                            if (request.VisualUnit.XAxisList.Count == 0 && request.VisualUnit.YAxisList.Count == 0)
                            {
                                if (request.VisualUnit.ViewerType != Helper.VisualUnitViewerType.SingleValue && request.VisualUnit.ViewerType != Helper.VisualUnitViewerType.Pie) visualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                            }
                            else
                            {
                                if (request.VisualUnit.ViewerType == Helper.VisualUnitViewerType.Table && (request.VisualUnit.XAxisList.Count > 0 || request.VisualUnit.YAxisList.Count > 0))
                                    visualUnit.ViewerType = Helper.VisualUnitViewerType.Line;
                            }

                            visualUnit.Preview = request.VisualUnit.Preview;
                            visualUnit.Deleted = request.VisualUnit.Deleted;
                            visualUnit.LastUpdatedOn = DateTime.Now;
                            visualUnit.RefreshInterval = request.VisualUnit.RefreshInterval;
                            visualUnit.PrivacyLock = request.VisualUnit.PrivacyLock;
                            visualUnit.AllowDrillThru = request.VisualUnit.AllowDrillThru;
                            visualUnit.UpdatedByUserId = userContext.Id;
                            visualUnit.IsEnabledAutoNavigation = request.VisualUnit.IsEnabledAutoNavigation;
                            visualUnit.DrillthruPageSize = request.VisualUnit.DrillthruPageSize;
                            visualUnit.AppGUID = request.VisualUnit.AppGUID;
                            //New Functionality added for VU Custom Settings and DefaultSettings   
                            bool bUpdateWithUserVU = UserVisualUnitDAL.CheckIfDefaultRowExists(userContext.Id, requestVisualUnitId);
                            if (!bUpdateWithUserVU)
                            {
                                visualUnit.ChartSettings = request.updateChartSettings == null ? new DTO_ChartSettings() : request.updateChartSettings;
                                visualUnit.ChartSwitch = request.updateChartSwitch == null ? new DTO_ChartSwitch() : request.updateChartSwitch;
                                visualUnit.TableSettings = request.updateTableSettings == null ? new DTO_TableSettings() : request.updateTableSettings;
                            }

                            TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                            {

                                // Detail changes happen only when the header update reports
                                // exactly one row. Otherwise the scope is never completed and the
                                // response gets no success status.
                                if (visualUnitDAL.Update(visualUnit) == 1)
                                {
                                    // if XAxis and Yaxis is empty, then  viewer type should be table always

                                    if (request.VisualUnit.XAxisList.Count == 0 && request.VisualUnit.YAxisList.Count == 0)
                                    {
                                        visualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                                        // Matches incoming measures to stored ones by field and
                                        // aggregate, and also by single-value report id when the
                                        // stored measure has one. The stored rubric and target ids
                                        // and objects are copied onto each match, because the
                                        // detail rows are about to be deleted and recreated from
                                        // the request.
                                        foreach (DTO_VisualUnitDetail dtoVUDetail in request.VisualUnit.MeasureList)
                                        {
                                            DTO_VisualUnitDetail itemFound = visualUnit.MeasureList.Where(mitem => mitem.MetaDataId == dtoVUDetail.MetaDataId && mitem.AggregateFunction == dtoVUDetail.AggregateFunction && (mitem.SingleValueReportId > 0 ? mitem.SingleValueReportId == dtoVUDetail.SingleValueReportId : true)).FirstOrDefault();
                                            if (itemFound != null)
                                            {
                                                dtoVUDetail.UserRubric = itemFound.UserRubric;
                                                dtoVUDetail.UserRubricId = itemFound.UserRubricId;
                                                dtoVUDetail.DefaultTarget = itemFound.DefaultTarget;
                                                dtoVUDetail.DefaultTargetId = itemFound.DefaultTargetId;
                                                dtoVUDetail.UserTarget = itemFound.UserTarget;
                                                dtoVUDetail.UserTargetId = itemFound.UserTargetId;
                                            }
                                        }

                                        var singleValuedItem = new Request_DeleteVUTarget();
                                        var requestRubric = new DTO_ModifyVURubric();
                                        // Stored measures with no incoming measure of the same
                                        // field and aggregate count as removed, and their targets
                                        // and rubrics are cleaned up.
                                        var removedList = visualUnit.MeasureList.Where(x => !request.VisualUnit.MeasureList.Any(y => x.MetaDataId.Equals(y.MetaDataId) && x.AggregateFunction.Equals(y.AggregateFunction))).Distinct().ToList();
                                        if (removedList != null && removedList.Count > 0)
                                        {
                                            foreach (var item in removedList)
                                            {
                                                // Removed measures without a user or default target
                                                // need no cleanup. One request object of each kind
                                                // is reused, and its fields are overwritten for each
                                                // measure.
                                                if (item.UserTargetId > 0 || item.DefaultTargetId > 0)
                                                {
                                                    singleValuedItem.VisualUnitId = visualUnit.VisualUnitId;
                                                    singleValuedItem.MetaDataId = item.MetaDataId;
                                                    singleValuedItem.AggregateFunction = item.AggregateFunction.ToString();
                                                    singleValuedItem.userTargetId = item.UserTargetId;
                                                    // With a default target, the deletion is sent as a
                                                    // preset change, and the user target id is replaced
                                                    // by the default target id, so the rubric deletion
                                                    // below is keyed to that target.
                                                    if (item.DefaultTargetId > 0)
                                                    {
                                                        singleValuedItem.defaultTargetId = item.DefaultTargetId;
                                                        singleValuedItem.changePreset = true;
                                                        singleValuedItem.usePreset = true;
                                                        requestRubric.DeleteUserRubric = false;
                                                        item.UserTargetId = item.DefaultTargetId; //dark knowledge antipattern
                                                    }
                                                    else
                                                    {
                                                        singleValuedItem.changePreset = false;
                                                        singleValuedItem.usePreset = false;
                                                        requestRubric.DeleteUserRubric = true;
                                                    }
                                                    // The rubric is deleted only when the measure had
                                                    // one and the target deletion reported Success.
                                                    var resp_svuTarget = TargetBL.DeleteVUTarget(singleValuedItem, userContext);
                                                    if (item.UserRubricId > 0)
                                                    {
                                                        if (resp_svuTarget.Status.OperationStatus == MessageStatus.StatusType.Success)
                                                        {
                                                            requestRubric.TargetId = item.UserTargetId;
                                                            requestRubric.DeleteUserRubric = true;
                                                            requestRubric.UserRubricId = item.UserRubricId;
                                                            requestRubric.VisualUnitId = visualUnit.VisualUnitId;
                                                            requestRubric.MetaDataId = item.MetaDataId;
                                                            RubricBL.DeleteVURubric(requestRubric, userContext);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Drill-through set and sort columns are carried over with the
                                    // same matching rule, so they survive the delete-and-recreate
                                    // of the details.
                                    foreach (DTO_VisualUnitDetail dtoVUDetail in request.VisualUnit.MeasureList)
                                    {
                                        DTO_VisualUnitDetail itemFound = visualUnit.MeasureList.Where(mitem => mitem.MetaDataId == dtoVUDetail.MetaDataId && mitem.AggregateFunction == dtoVUDetail.AggregateFunction && (mitem.SingleValueReportId > 0 ? mitem.SingleValueReportId == dtoVUDetail.SingleValueReportId : true)).FirstOrDefault();
                                        if (itemFound != null)
                                        {
                                            dtoVUDetail.DrillThruSetId = itemFound.DrillThruSetId;
                                            dtoVUDetail.SortColumns = itemFound.SortColumns;
                                        }
                                    }
                                    // All detail rows are deleted, then recreated in the order
                                    // measures, rows, columns, filters. request.VisualUnit and
                                    // ToSaveVU are the same object, so the ids copied above are
                                    // saved.
                                    DeleteVisualUnitDetails(requestVisualUnitId);
                                    CreateVisualUnitDetail(ToSaveVU.MeasureList, requestVisualUnitId);
                                    CreateVisualUnitDetail(ToSaveVU.XAxisList, requestVisualUnitId);
                                    CreateVisualUnitDetail(ToSaveVU.YAxisList, requestVisualUnitId);
                                    CreateVisualUnitDetail(ToSaveVU.FilterableList, requestVisualUnitId);

                                    // With a per-user row, the current IncludeInEmail and MyFav
                                    // values are kept ("N" and 0 when no row is found). The row is
                                    // then deleted and rewritten with the new settings.
                                    if (bUpdateWithUserVU)
                                    {
                                        DTO_UserVisualUnit receivedUserVisualUnit = UserVisualUnitBL.GetUserVisualUnit(requestVisualUnitId, userContext);
                                        string includeInEmail = "N";
                                        int MyFav = 0;
                                        if (receivedUserVisualUnit != null)
                                        {
                                            includeInEmail = receivedUserVisualUnit.IncludeInEmail;
                                            MyFav = receivedUserVisualUnit.MyFav;
                                        }

                                        DeleteUserVisualUnit(requestVisualUnitId, userContext);
                                        UpdateUserVisualUnitSettings(ToSaveVU, request.updateChartSettings, request.updateChartSwitch, request.updateTableSettings, userContext, includeInEmail, MyFav);
                                    }
                                    else
                                    {
                                        // Without a per-user row, a table with exactly two row or
                                        // two column dimensions gets empty and zero values hidden
                                        // in the report's default table settings.
                                        if(request.VisualUnit.XAxisList.Count == 2 || request.VisualUnit.YAxisList.Count == 2) //Two Row Two col Table as of now
                                        {
                                            if(visualUnit.TableSettings != null)
                                            {
                                                visualUnit.TableSettings.ShowNullOrEmpty = false;
                                                visualUnit.TableSettings.ShowTableZeroValues = false;
                                                VisualUnitDAL.UpdateDefaultViewerType(visualUnit);
                                            }
                                        }
                                    }
                                    // Completing here commits the header, detail and settings
                                    // changes together when the scope is disposed.
                                    scope.Complete();
                                    response.Status.OperationStatus = MessageStatus.StatusType.Success;
                                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.UpdateVisualUnit.ToString(), "VisualUnit Edited Successfully", Helper.Status.Success, String.Empty));
                                }
                            }
                            // Preview reports (Preview "Y") are not audited; only saved reports
                            // ("N") get an edit entry.
                            if (ToSaveVU.Preview == "N")
                            {
                                AuditBL.AddAudit(userContext, AuditType.VisualUnitEdit, string.Format("Workspace [{2}]: Report [{0}-{1}] successfully edited.", ToSaveVU.VisualUnitId, ToSaveVU.Name, request.dashboardName));
                            }
                            // The cached result is dropped after the save, outside the
                            // transaction, so the next run reads the new definition. It runs even
                            // when the header update reported no row.
                            RemoveRealTimeVUResponseObjectCache(ToSaveVU.VisualUnitId, userContext);
                        }
                }
                else
                {
                    response.MessageResults = MessageResults.Populate(results).Values.ToList();
                }
            }
            catch (Exception ex)
            {
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.UpdateVisualUnit.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return response;
        }

        /// <summary>
        /// Save as new report.
        /// </summary>
        /// <param name="VisualUnit"></param>
        /// <param name="DashBoardId"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public static Response_SaveAsNewVisualUnit SaveAsNewVisualUnit(DTO_VisualUnit VisualUnit, int DashBoardId, DTO_User userContext)
        {
            Response_SaveAsNewVisualUnit response = new Response_SaveAsNewVisualUnit();

            try
            {
                Int32 signInUserId = userContext.Id;

                DTO_VisualUnit request = VisualUnit;

                // A missing dashboard does not block the save; an existing one that is not Open
                // returns an unauthorized failure.
                DTO_DashBoard dashboard = DashBoardDAL.GetDashBoard(DashBoardId);
                if (dashboard != null)
                    if (dashboard.PrivacyLock != Helper.PrivacyLock.Open)
                    {
                        response.MessageResults.Add(new MessageResult("CheckEdit", ERR_UNAUTHORIZED_ACCESS, Helper.Status.Failure, "Cannot Save Visual Unit"));
                        return response;
                    }

                if (HelperBL.containsScriptTag(VisualUnit.Name))
                {
                    throw new Exception("Name not allowed for visual unit");
                }

                ValidationResults results = Validate_Ruleset_CreateVisualUnit(request, new ValidationResults());
                if (results.IsValid)
                {
                    string sAuditMessage = string.Empty;
                    VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
                    // visualUnit is the caller's own object, so the viewer type set below is also
                    // visible to the caller.
                    DTO_VisualUnit visualUnit = VisualUnit;
                    // With no dimensions on either axis the viewer type becomes Table; otherwise
                    // the requested type is kept unchanged (unlike EditSaveVisualUnit, Table is
                    // not switched to Line here).
                    if (request.XAxisList.Count == 0 && request.YAxisList.Count == 0)
                        visualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                    else
                        visualUnit.ViewerType = request.ViewerType;
                    int newVisualUnitId = -1;
                    TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                    {
                        // The caller's object is inserted as it stands, so every header field it
                        // carries reaches the data layer.
                        newVisualUnitId = VisualUnitDAL.Create(visualUnit, null);
                        if (newVisualUnitId >= 1)
                        {
                            CreateVisualUnitDetail(request.MeasureList, newVisualUnitId);
                            CreateVisualUnitDetail(request.XAxisList, newVisualUnitId);
                            CreateVisualUnitDetail(request.YAxisList, newVisualUnitId);
                            CreateVisualUnitDetail(request.FilterableList, newVisualUnitId);
                            // The new report is linked to the dashboard with the fixed display
                            // order 5, as in CreateVisualUnitInt.
                            DashBoardDAL.AddVisualUnitToDashBoard(DashBoardId, newVisualUnitId, 5);

                            scope.Complete();
                            // The new id, viewer type and Success status are set only after
                            // Complete, so the audit below can tell success from failure by the
                            // status.
                            response.NewVisualUnitId = newVisualUnitId;
                            response.ViewerType = request.ViewerType;

                            response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        }
                    }
                    DTO_DashBoard db = DashBoardDAL.GetDashBoard(DashBoardId);
                    // Both outcomes are audited; only the success path returns the "Report Created
                    // Successfully" message.
                    if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        sAuditMessage = string.Format("Workspace [{2}]: Report [{0}-{1}] created successfully.", request.VisualUnitId, request.Name, db?.Name ?? string.Empty);
                        AuditBL.AddAudit(userContext, AuditType.VisualUnitCreate, sAuditMessage);

                        sAuditMessage = string.Format("Workspace [{1}]: Report [{0}] created successfully.", request.Name, db?.Name ?? string.Empty);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.SaveAsNewVisualUnit.ToString(), "Report Created Successfully", Helper.Status.Success, String.Empty));
                    }
                    else
                    {
                        sAuditMessage = string.Format("Workspace [{2}]: Report [{0}-{1}] failed to create.", request.VisualUnitId, request.Name, db?.Name ?? string.Empty);
                        AuditBL.AddAudit(userContext, AuditType.VisualUnitCreate, sAuditMessage);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.SaveAsNewVisualUnit.ToString(), "Failed To Create VisualUnit", Helper.Status.Error, String.Empty));

                    }
                }
                else
                {
                    // Validation failures are returned one message per rule, each tagged with
                    // ERR_VISUAL_UNIT_NOT_UPDATED as detail.
                    foreach (ValidationResult singleResults in results)
                    {
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.UpdateVisualUnit.ToString(), singleResults.Message, Helper.Status.Error, ERR_VISUAL_UNIT_NOT_UPDATED));
                    }
                }
            }
            catch (Exception ex)
            {
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.SaveAsNewVisualUnit.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return response;
        }

        /// <summary>
        /// Explore report configuration.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public static Response_ExploreVisualUnit ExploreVisualUnit(Request_ExploreVisualUnit request, DTO_User userContext)
        {
            Response_ExploreVisualUnit response = new Response_ExploreVisualUnit();
            DTO_VisualUnit exploreVU = null;
            try
            {
                Int32 signInUserId = userContext.Id;

                DTO_VisualUnit requestVU = request.VisualUnit;

                ValidationResults results = Validate_Ruleset_CreateVisualUnit(requestVU, new ValidationResults());
                if (results.IsValid)
                {
                    VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
                    // An exploreReuseId of 0 or less creates a new temporary report. A positive id
                    // reloads that report's header and overwrites it, so repeated explores by a
                    // client reuse one row.
                    if (request.exploreReuseId <= 0)
                    {
                        exploreVU = new DTO_VisualUnit();
                        exploreVU.Name = requestVU.Name;
                        exploreVU.Description = requestVU.Description;
                    }
                    else
                    {
                        exploreVU = VisualUnitDAL.GetVisualUnit(request.exploreReuseId);
                    }

                    // Same viewer rule as SaveAsNewVisualUnit: no dimensions means Table,
                    // otherwise the requested type.
                    if (requestVU.XAxisList.Count == 0 && requestVU.YAxisList.Count == 0)
                        exploreVU.ViewerType = Helper.VisualUnitViewerType.Table;
                    else
                        exploreVU.ViewerType = requestVU.ViewerType;

                    exploreVU.UserId = signInUserId;
                    // Explore reports are always saved with Preview "Y", drill-through allowed and
                    // not deleted.
                    exploreVU.Preview = "Y";
                    exploreVU.Deleted = "N";
                    exploreVU.RefreshInterval = requestVU.RefreshInterval;
                    exploreVU.AllowDrillThru = "Y";
                    exploreVU.IsEnabledAutoNavigation = requestVU.IsEnabledAutoNavigation;
                    exploreVU.DrillthruPageSize = requestVU.DrillthruPageSize;

                    // The detail lists are shared with the request object, not copied, so the
                    // inserts below write DetailId values back onto the request's details.
                    exploreVU.MeasureList = requestVU.MeasureList;
                    exploreVU.FilterableList = requestVU.FilterableList;
                    exploreVU.XAxisList = requestVU.XAxisList;
                    exploreVU.YAxisList = requestVU.YAxisList;
                    exploreVU.ChartSettings = request.VisualUnit.ChartSettings;
                    exploreVU.ChartSwitch = request.VisualUnit.ChartSwitch;
                    exploreVU.TableSettings = request.VisualUnit.TableSettings;
                    TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                    {
                        // A new report is inserted first so its id exists before the default
                        // settings and the details are written. A reused report has its defaults
                        // and header updated and its old details deleted first.
                        if (request.exploreReuseId <= 0)
                        {
                            exploreVU.VisualUnitId = VisualUnitDAL.Create(exploreVU, null);
                            exploreVU.CreatedOn = DateTime.Now;
                            exploreVU.LastUpdatedOn = DateTime.Now;
                            VisualUnitDAL.UpdateDefaultViewerType(exploreVU);
                        }
                        else
                        {
                            exploreVU.UpdatedByUserId = userContext.Id;
                            exploreVU.LastUpdatedOn = DateTime.Now;
                            VisualUnitDAL.UpdateDefaultViewerType(exploreVU);
                            visualUnitDAL.Update(exploreVU);
                            DeleteVisualUnitDetails(exploreVU.VisualUnitId);
                        }

                        // Details are recreated in both cases, so a reused report ends up with
                        // exactly the requested details.
                        CreateVisualUnitDetail(requestVU.MeasureList, exploreVU.VisualUnitId);
                        CreateVisualUnitDetail(requestVU.XAxisList, exploreVU.VisualUnitId);
                        CreateVisualUnitDetail(requestVU.YAxisList, exploreVU.VisualUnitId);
                        CreateVisualUnitDetail(requestVU.FilterableList, exploreVU.VisualUnitId);
                        scope.Complete();
                        // The temporary id goes back to the client, which can send it as
                        // exploreReuseId on its next explore.
                        response.TempVisualUnitId = exploreVU.VisualUnitId;
                        response.ViewerType = exploreVU.ViewerType;
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ExploreVisualUnit.ToString(), "Successfull", Helper.Status.Success, String.Empty));
                    }
                }
                else
                {
                    response.MessageResults = MessageResults.Populate(results).Values.ToList();
                }
            }
            catch (Exception ex)
            {
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ExploreVisualUnit.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return response;
        }

        /// <summary>
        /// Creates report visual unit details.
        /// </summary>
        /// <param name="vuDetailList"></param>
        /// <param name="visualUnitId"></param>
        /// <returns></returns>
        private static bool CreateVisualUnitDetail(List<DTO_VisualUnitDetail> vuDetailList, int visualUnitId)
        {
            VisualUnitDetailDAL visualUnitDetailDAL = new VisualUnitDetailDAL();

            // Details with MetaDataId 0 are skipped, so empty slots from the client are not
            // stored. Each detail must have a non-null MetaData and MetaDataBin.
            foreach (DTO_VisualUnitDetail dtoVUDetailDim in vuDetailList)
            {
                if (dtoVUDetailDim.MetaDataId == 0)
                {
                    continue;
                }
                // A boolean dimension on the row or column axis with no bin gets the fixed bin id
                // 40905, the same value CreateVisualUnitInt gives default boolean dimensions.
                if (dtoVUDetailDim.MetaData.DataType == Helper.HLDataType.Boolean && dtoVUDetailDim.MetaDataBin.Id == 0 && (dtoVUDetailDim.AxisType == "X" || dtoVUDetailDim.AxisType == "Y"))
                {
                    dtoVUDetailDim.MetaDataBin.Id = 40905;

                }

                // Each new detail id is written back onto the DTO, so callers holding the list see
                // the stored ids. The method returns true whatever the inserts return.
                dtoVUDetailDim.DetailId = visualUnitDetailDAL.Create(dtoVUDetailDim, visualUnitId);
            }
            return true;
        }

        /// <summary>
        /// Deletes the report details.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <returns></returns>
        private static bool DeleteVisualUnitDetails(int visualUnitId)
        {
            VisualUnitDetailDAL visualUnitDetailDAL = new VisualUnitDetailDAL();
            // Deletes every detail row of the report; the method returns true whatever the data
            // layer did.
            visualUnitDetailDAL.DeleteVisualUnitDetails(visualUnitId);
            return true;
        }

        /// <summary>
        /// Deletes the user visual unit.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        /// 
        private static bool DeleteUserVisualUnit(int visualUnitId, DTO_User user)
        {
            VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
            // Removes the user's per-user row for this report; the row count is ignored and true
            // is returned.
            int queryresult = visualUnitDAL.DeleteUserVisualUnit(visualUnitId, user.Id);
            return true;
        }

        /// <summary>
        /// Fills the report details.
        /// </summary>
        /// <param name="vunit"></param>
        /// <param name="userContext"></param>
        /// <param name="displaytime"></param>
        /// <param name="shallow"></param>
        /// <returns></returns>
        /// 
        public static List<DTO_VisualUnitDetail> FillVisualUnitDetails(ref DTO_VisualUnit vunit, DTO_User userContext, string displaytime = "displaytime", bool shallow = false)
        {
            // The signed-in user's id is used as the key for user targets and rubrics.
            int rolePrimaryId = userContext.Id;
            int visualUnitId = vunit.VisualUnitId;

            // Loads every stored detail of the report. The loop enriches each one, then files it
            // into the measure, filter, row or column list, which replace the lists on vunit at
            // the end.
            List<DTO_VisualUnitDetail> lstVUDetailsTemp = VisualUnitDetailDAL.GetVisualUnitDetail(visualUnitId);

            List<DTO_VisualUnitDetail> measures = new List<DTO_VisualUnitDetail>();
            List<DTO_VisualUnitDetail> filters = new List<DTO_VisualUnitDetail>();
            List<DTO_VisualUnitDetail> organizeRow = new List<DTO_VisualUnitDetail>();
            List<DTO_VisualUnitDetail> organizeColumn = new List<DTO_VisualUnitDetail>();

            foreach (DTO_VisualUnitDetail dtoVUDetail in lstVUDetailsTemp)
            {
                // For a business-parameter detail, the full parameter list is loaded and searched
                // by id on every such detail. The match is copied through
                // FillDtoBusinessParameter; an unknown id leaves BusinessParameter unset.
                if (dtoVUDetail.BusinessParameterId > 0)
                {
                    Foundations.CommonPlatform.DataLayer.BusinessParameterDAL bpDAL = new Foundations.CommonPlatform.DataLayer.BusinessParameterDAL();
                    List<DTO_BusinessParameter> bp = bpDAL.GetAllBusinessParameters();
                    if (bp.Count > 0)
                    {
                        DTO_BusinessParameter params1 = bp.Where(p => p.Id == dtoVUDetail.BusinessParameterId).FirstOrDefault();
                        if (params1 != null)
                            dtoVUDetail.BusinessParameter = FillDtoBusinessParameter(params1);
                    }
                }
                // Ids of 0 or less become -1, so "no single-value report" is always -1 in later
                // checks and in the user-target lookup; 0 becomes -1.
                dtoVUDetail.SingleValueReportId = (dtoVUDetail.SingleValueReportId <= 0) ? -1 : dtoVUDetail.SingleValueReportId;

                if (dtoVUDetail.SingleValueReportId > 0)
                {
                    // The referenced single-value report is loaded with the same display mode and
                    // shallow flag.
                    dtoVUDetail.SingleValueReport = GetVisualUnit(dtoVUDetail.SingleValueReportId, userContext, displaytime, shallow); //**** RECURSIVE ****
                }
                TargetDAL targetDAL = new TargetDAL();

                dtoVUDetail.DefaultTargetId = dtoVUDetail.DefaultTargetId;
                // When the target's input type is 1, TargetValue holds a business parameter id.
                // The parameter's converted value is stored (the last one wins when several come
                // back), and a value that does not parse gives "-1".
                if (dtoVUDetail.DefaultTargetId > 0)
                {
                    dtoVUDetail.DefaultTarget = targetDAL.FillTarget(dtoVUDetail.DefaultTargetId);
                    if (dtoVUDetail.DefaultTarget.TargetInputType == 1)
                    {
                        Foundations.CommonPlatform.DataLayer.BusinessParameterDAL bpDAL = new Foundations.CommonPlatform.DataLayer.BusinessParameterDAL();
                        int bpId;
                        if (int.TryParse(dtoVUDetail.DefaultTarget.TargetValue.ToString(), out bpId))
                        {
                            List<DTO_BusinessParameter> bp = bpDAL.GetBusinessParameterById(bpId);
                            foreach (DTO_BusinessParameter param in bp)
                            {
                                dtoVUDetail.DefaultTarget.BPValue = Foundations.CommonPlatform.DataLayer.BusinessParameterDAL.ConvertBPValue(param);
                            }
                        }
                        else
                        {
                            dtoVUDetail.DefaultTarget.BPValue = "-1";
                        }
                    }
                    // MapRubricDetails is called with the default target set; it prefers
                    // UserTargetId when that is already positive.
                    MapRubricDetails(dtoVUDetail, rolePrimaryId);
                }

                // User targets are looked up per user, report, field, aggregate and single-value
                // report id, so one field can have different user targets per aggregate.
                DTO_VisualUnitTarget userVUTarget = targetDAL.GetUserVisualUnitTargetInfo(rolePrimaryId, visualUnitId, dtoVUDetail.MetaDataId, dtoVUDetail.AggregateFunction, dtoVUDetail.SingleValueReportId);
                if (userVUTarget != null && userVUTarget.TargetId > 0)
                {
                    int userTargetId = userVUTarget.TargetId;
                    dtoVUDetail.UserTargetId = userTargetId;
                    dtoVUDetail.UserTarget = targetDAL.FillTarget(userTargetId);
                    if (dtoVUDetail.UserTarget.TargetInputType == 1)
                    {
                        Foundations.CommonPlatform.DataLayer.BusinessParameterDAL bpDAL = new Foundations.CommonPlatform.DataLayer.BusinessParameterDAL();
                        int bpId;
                        if (int.TryParse(dtoVUDetail.UserTarget.TargetValue.ToString(), out bpId))
                        {
                            List<DTO_BusinessParameter> bp = bpDAL.GetBusinessParameterById(bpId);
                            foreach (DTO_BusinessParameter param in bp)
                            {
                                dtoVUDetail.UserTarget.BPValue = Foundations.CommonPlatform.DataLayer.BusinessParameterDAL.ConvertBPValue(param);
                            }
                        }
                        else
                        {
                            dtoVUDetail.UserTarget.BPValue = "-1";
                        }
                    }
                    // Mapping again after the user target is set makes the user target's rubric
                    // replace any rubric found for the default target.
                    MapRubricDetails(dtoVUDetail, rolePrimaryId);
                }
                // In any mode other than "displaytime", a single-value measure's field name
                // becomes "<report name>_<report id>" when the report loaded, such as
                // "Revenue_57". In display mode the field name is kept.
                if (dtoVUDetail.MetaData.DataType == Helper.HLDataType.SingleValueMeasure)
                    dtoVUDetail.MetaData.FieldName = displaytime != "displaytime" ? (dtoVUDetail.SingleValueReport != null ? dtoVUDetail.SingleValueReport.Name + "_" + dtoVUDetail.SingleValueReport.VisualUnitId.ToString() : dtoVUDetail.MetaData.FieldName) : dtoVUDetail.MetaData.FieldName;
                switch (dtoVUDetail.AxisType)
                {
                    case "D":
                        // Type "D" details go to rows when the XAxisList already on vunit is
                        // empty, and to columns otherwise. That is the list vunit had before this
                        // method, not the rows collected in this loop.
                        if (vunit.XAxisList.Count == 0)
                        {
                            organizeRow.Add(dtoVUDetail);
                        }
                        else
                        {
                            organizeColumn.Add(dtoVUDetail);
                        }
                        break;
                    case "X":
                        organizeRow.Add(dtoVUDetail); // for side-by-side dim
                        break;
                    case "Y":
                        organizeColumn.Add(dtoVUDetail);
                        break;
                    case "F":
                        filters.Add(dtoVUDetail);
                        break;
                    case "M":
                        measures.Add(dtoVUDetail);
                        break;
                    // Unknown axis types are left out of the four lists but stay in the returned
                    // raw list.
                    default:
                        break;

                }

            }
            // The four lists are replaced, not appended to, so calling this twice on the same
            // object does not duplicate details.
            vunit.XAxisList = organizeRow;
            vunit.YAxisList = organizeColumn;
            vunit.FilterableList = filters;
            vunit.MeasureList = measures;

            return lstVUDetailsTemp;
        }

        /// <summary>
        /// Gets the report with the specified report Id.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnit(int visualUnitId)
        {
            // Header-only lookup by id through the data layer, with no details, targets or user
            // context.
            return VisualUnitDAL.GetVisualUnit(visualUnitId);
        }

        /// <summary>
        /// Gets the visual unit by unit identifier and viewer type.
        /// </summary>
        /// <param name="viewerType"></param>
        /// <param name="GUIDs"></param>
        /// <returns></returns>
        public static List<DTO_VisualUnit> GetVisualUnitByGuidAndViewerType( int viewerType, string[] GUIDs)
        {
            // Pass-through to the data layer for reports matching a viewer type and any of the
            // given GUIDs.
            return VisualUnitDAL.GetVisualUnitByGuidAndViewerType( viewerType, GUIDs);
        }
        
        /// <summary>
        /// Gets the report with the specified report name.
        /// </summary>
        /// <param name="visualUnitName"></param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnit(String visualUnitName)
        {
            // Header-only lookup by exact name; GenerateVuName uses the same data-layer call to
            // test whether a name is taken.
            return VisualUnitDAL.GetVisualUnitByName(visualUnitName);
        }
        
        /// <summary>
        /// Gets the report configuration with specified report Id.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <param name="userContext"></param>
        /// <param name="displaytime"></param>
        /// <param name="shallow"></param>
        /// <param name="ignoreVuCache"></param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnit(int visualUnitId, DTO_User userContext, string displaytime = "displaytime", bool shallow = false, bool ignoreVuCache = false)
        {
            DTO_VisualUnit vu = null;
            try
            {
                // ignoreVuCache is passed to the data layer's header read; a null header makes the
                // method return null.
                DTO_VisualUnit vuTemp = VisualUnitDAL.GetVisualUnit(visualUnitId, ignoreVuCache);
                if (vuTemp != null)
                {
                    
                    vu = vuTemp;
                    // Shallow callers get the bare header: no details, no deduplication and no
                    // viewer-type correction.
                    if (shallow) return vu;
                    FillVisualUnitDetails(ref vu, userContext, displaytime, shallow);
                    if (displaytime == "displaytime")
                    {
                        // In display mode, filters sharing a field and lookup type are reduced to
                        // one, keeping the first after a descending sort on FieldKey. The key
                        // joins the two numbers as text, so field 12 with lookup 3 becomes "123".
                        List<DTO_VisualUnitDetail> FilterableList = vu.FilterableList.OrderByDescending(f => f.MetaData.FieldKey).GroupBy(f => f.MetaDataId + f._internal_types_filterlookup.ToString()).Select(f => f.First()).ToList();
                        vu.FilterableList = FilterableList;
                    }
                    if (displaytime == "displaytime")
                    {

                        // Rows and columns are deduplicated by field and bin id, with a missing
                        // bin counted as empty text. Other modes such as "runtime" keep every
                        // entry.
                        List<DTO_VisualUnitDetail> XAxis = vu.XAxisList.GroupBy(x => x.MetaDataId + (x.MetaDataBin != null ? x.MetaDataBin.Id.ToString() : "")).Select(x => x.First()).ToList();
                        vu.XAxisList = XAxis;
                    }
                    if (displaytime == "displaytime")
                    {
                        List<DTO_VisualUnitDetail> YAxis = vu.YAxisList.GroupBy(y => y.MetaDataId + (y.MetaDataBin != null ? y.MetaDataBin.Id.ToString() : "")).Select(y => y.First()).ToList();
                        vu.YAxisList = YAxis;
                    }
                    // A report that allows drill-through passes "Y" to each measure; with "N",
                    // each measure keeps its stored value.
                    foreach (DTO_VisualUnitDetail m in vu.MeasureList)
                    {
                        if (vu.AllowDrillThru == "Y") { m.AllowDrillThru = vu.AllowDrillThru; }
                    }
                    // Any viewer other than Custom becomes Table when there are no row or column
                    // dimensions.
                    if (vu.ViewerType != Helper.VisualUnitViewerType.Custom && (vu.YAxisList.Count == 0 && vu.XAxisList.Count == 0))
                    {
                        vu.ViewerType = Helper.VisualUnitViewerType.Table;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return vu;
        }

        /// <summary>
        /// Fills the rubric with the specified rubric Id.
        /// </summary>
        /// <param name="rubricId"></param>
        /// <returns></returns>
        private static DTO_Rubric FillRubric(int rubricId)
        {
            // Copies selected rubric fields into a new object; an unknown id gives an empty
            // DTO_Rubric instead of null.
            DTO_Rubric dtoRubric = new DTO_Rubric();
            RubricDAL rubricDAL = new RubricDAL();
            DTO_Rubric rubric = RubricBL.GetRubricDetail(rubricId);
            if (rubric != null)
            {
                dtoRubric.Id = Helper.ConvertToInt32(rubric.Id);
                dtoRubric.UserId = Helper.ConvertToInt32(rubric.UserId);
                dtoRubric._DataType = rubric._DataType;
                dtoRubric._AggregateFunction = rubric._AggregateFunction;
                dtoRubric.CreatedOn = Helper.ConvertToDateTime(rubric.CreatedOn);
                dtoRubric.LastUpdatedOn = Helper.ConvertToDateTime(rubric.LastUpdatedOn);
                dtoRubric.LastNotifiedOn = rubric.LastNotifiedOn;
                dtoRubric.TargetId = rubric.TargetId;
                dtoRubric.emailnotify = rubric.emailnotify;

            }
            return dtoRubric;
        }
        
        /// <summary>
        /// Fills the business parameter with the specified business parameter.
        /// </summary>
        /// <param name="bpRow"></param>
        /// <returns></returns>
        private static DTO_BusinessParameter FillDtoBusinessParameter(DTO_BusinessParameter bpRow)
        {
            // Builds a display copy of a business parameter: the creator as "first last", dates as
            // full formatted strings, and the scope turned into a name.
            DTO_BusinessParameter dtoParam = new DTO_BusinessParameter();

            dtoParam.Id = Helper.ConvertToInt32(bpRow.Id);
            dtoParam.Guid = bpRow.Guid;
            dtoParam.Name = bpRow.Name;
            dtoParam.Description = bpRow.Description;

            dtoParam.CreatedBy = String.Format("{0} {1}", bpRow.FirstName, bpRow.LastName);
            dtoParam.CreatedOn = Helper.GetDateTimeFormattedFull(Helper.ConvertToDateTime(bpRow.CreatedOn));
            dtoParam.LastUpdatedOn = Helper.GetDateTimeFormattedFull(Helper.ConvertToDateTime(bpRow.LastUpdatedOn));

            dtoParam.Scope = (Helper.EnumParse<Helper.BusinessParameterScope>(bpRow.Scope, false));
            // Department and User scopes show the department or user name; every other scope shows
            // "Company Wide".
            switch (((Helper.BusinessParameterScope)dtoParam.Scope))
            {
                case Helper.BusinessParameterScope.Department:
                    dtoParam.ScopeName = Helper.ConvertToString(bpRow.DepartmentName);
                    break;
                case Helper.BusinessParameterScope.User:
                    dtoParam.ScopeName = Helper.ConvertToString(bpRow.UserFullName);
                    break;
                default:
                    dtoParam.ScopeName = "Company Wide";
                    break;
            }
            dtoParam.SourceId = Helper.ConvertToInt32(bpRow.SourceId);
            dtoParam.SourceName = bpRow.SourceName;
            var datatype = bpRow._DataType;
            dtoParam.DataType = (Helper.EnumParse<Helper.HLDataType>(datatype, false));
            dtoParam.BPValue = bpRow.BPValue;
            dtoParam.ValidUntilString = Helper.GetDateTimeFormattedFull(Helper.ConvertToDateTime_AllowNull(bpRow.ValidUntil));
            return dtoParam;
        }

        /// <summary>
        /// Runs the report with the specified report Id.
        /// </summary>
        /// <param name="workspacecontext"></param>
        /// <param name="request"></param>
        /// <param name="userContext"></param>
        /// <param name="transactionOptions"></param>
        /// <returns></returns>
        public static Response_RunVisualUnitWithId RunVisualUnitWithId(DTO_DashBoard workspacecontext, Request_RunVisualUnitWithId request, DTO_User userContext, TransactionOptions transactionOptions)
    {
        // Set as the message when the run returns a DataSet with no tables.
        // ConvertElasticResultToDataSet produces such an empty DataSet when the result's columns
        // or rows are null.
        const string ELASTIC_OMISSION_WARNING = "No data to display, AreaDepirvedIndex filters should be used only with non AreaDepirvedIndex filters.";
        Response_RunVisualUnitWithId response = null;
        response = new Response_RunVisualUnitWithId();

            // In maintenance mode no report runs; the caller gets Failure with OperationAborted
            // and a retry message.
            if (Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.IsInMaintenance)))
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                response.Status.OperationResult.Message = "Analytics engine is being upgraded, please try again in 15-30 minutes.";
                response.Status.OperationCode = MessageStatus.StatusCode.OperationAborted;
            }
            else
            {
            int userId = userContext.Id;

            DTO_VisualUnit visualUnitInfo = null;
            // A negative id skips loading, so the response carries only the edit flag.
            if (request.VisualUnitId >= 0)
            {

                visualUnitInfo = GetVisualUnit(request.VisualUnitId, userContext);
            }

            if (userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitModify))
            {
                response.IsEditAllowed = true;
            }

            if (visualUnitInfo != null)
            {
                DTO_VisualUnit vuFromClient = visualUnitInfo;
                // vuFromClient is the loaded object itself, so the dynamic filters and bin
                // replacements change only this run's copy, not stored data.
                if (request.dynamicFilters != null)
                {
                    vuFromClient.FilterableList = vuFromClient.FilterableList.Concat(request.dynamicFilters).ToList();

                }
                if (request.replacementBins != null)
                {
                    // Each replacement is keyed by (field id, bin id). The matching row entry is
                    // looked for first, then the column entry, and its bin is swapped; keys
                    // matching neither axis are ignored.
                    foreach (KeyValuePair<(int, int), DTO_MetaDataBin> replacement in request.replacementBins)
                    {
                        var (metadataId, metadataBinId) = replacement.Key;
                        var Vuitem = vuFromClient.XAxisList.FirstOrDefault(x => x.MetaDataId== metadataId && x.MetaDataBin.Id == metadataBinId);
                        var isXAxis = Vuitem == null ? false : true;
                        if (Vuitem == null)
                        {
                            Vuitem = vuFromClient.YAxisList.FirstOrDefault(x => x.MetaDataId == metadataId && x.MetaDataBin.Id == metadataBinId);
                        }
                        if (Vuitem == null)
                        {
                            continue;
                        }
                        Vuitem.MetaDataBin = replacement.Value;
                        if (isXAxis) vuFromClient.XAxisList[vuFromClient.XAxisList.IndexOf(Vuitem)] = Vuitem; else vuFromClient.YAxisList[vuFromClient.YAxisList.IndexOf(Vuitem)] = Vuitem;
                    }
                }
                response.VisualUnit = vuFromClient;
                // The request's BuildQuery flag travels on the definition into RunVisualUnit.
                vuFromClient.BuildQuery = request.BuilDQuery;
                // A normal run: no drill-through, no paging, default settings, with forceRefresh
                // from the request controlling the cache read.
                DDTO_RunVisualUnitResult vuResult = RunVisualUnit(userContext, vuFromClient, userId, false, 0, 0, 0, 0, transactionOptions, 0, request.forceRefresh,"",false,null,false);
                // An empty-filter result is an error only for a real run. A query-only build skips
                // this check.
                if (!vuFromClient.BuildQuery && vuResult != null && vuResult.FilterEmpty)
                {
                    throw new FoundationsException("Sorry, displaying data failed! Please check the report configuration. Add appropriate filters or organizers for the selected measure.",
                        ValtaTo.BusinessLayer.VisualUnitBL.ERR_VISUAL_UNIT_MEASURES_OR_FILTER_NOT_FOUND);
                }
                

                // A negative DbTimeInMillisecs is how RunVisualUnit reports a caught
                // InvalidOperationException. Its message is returned as an aborted failure.
                if (vuResult != null && vuResult.DbTimeInMillisecs < 0 )
                {
                    response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                    response.Status.OperationResult.Message = vuResult.VURunMessage;
                    response.Status.OperationCode = MessageStatus.StatusCode.OperationAborted;
                }
                else
                {
                    response.DbTimeInMillisecs = (vuResult != null ? vuResult.DbTimeInMillisecs : -1);
                    response.ViewerType = request.ViewerType;
                    response.VisualUnit.BuildQuery = request.BuilDQuery;
                    DataSet vuData = (vuResult != null) ? vuResult.VisualUnitData : null;
                    response.VisualUnitQuery = (vuResult != null) ? vuResult.SqlString : string.Empty;
                    if (vuData != null)
                    {
                        bool emptyResponseData = false;

                            if (vuResult.VisualUnitData.Tables.Count > 0)
                            {
                                response.VisualUnitData = vuData;
                                response.Status.OperationStatus = MessageStatus.StatusType.Success;

                                // A null callerType becomes empty so the lowercase comparisons
                                // below cannot throw.
                                if (request.callerType == null) request.callerType = string.Empty;

                                // Views are audited only for saved reports (Preview "N") and not
                                // for auto-refresh or export callers.
                                if ((vuResult.VisualUnitData != null)  && (response.VisualUnit.Preview.Equals("N") && !((emptyResponseData) && request.forceRefresh > 0) && request.callerType.ToLower() != "autorefresh" && request.callerType.ToLower() !="export")
                                                       )
                                    AuditBL.AddAudit(userContext, AuditType.VisualUnitGet, string.Format("Workspace [{3}]: {0} [{1}-{2}] was viewed successfully.", "Report", request.VisualUnitId, visualUnitInfo.Name, workspacecontext?.Name ?? string.Empty));
                            }
                            else
                        {
                            // A DataSet without tables still counts as Success, with an error code
                            // and the omission warning for the client to show.
                            response.Status.OperationStatus = MessageStatus.StatusType.Success;
                            response.Status.OperationResult.Error = new Error() { ErrorCode = ERR_VISUAL_UNIT_NOT_FOUND, Message = ELASTIC_OMISSION_WARNING };
                        }
                    }
                    else
                    {
                        // A missing DataSet is also Success, with only the not-found error code.
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        response.Status.OperationResult.Error = new Error() { ErrorCode = ERR_VISUAL_UNIT_NOT_FOUND };
                    }

                }
            }
            }
        return response;
    }

        /// <summary>
        /// Creates the filter from drill through.
        /// </summary>
        /// <param name="drillThruValue"></param>
        /// <param name="visualUnitDef"></param>
        /// <param name="pastAxisList"></param>
        /// <returns></returns>

        public static DTO_VisualUnitDetail CreateFilterFromDrillThru(DTO_VisualUnitDrillThruValue drillThruValue, DTO_VisualUnit visualUnitDef, List<DTO_VisualUnitDetail> pastAxisList = null)
    {
        //Nullability of drillThruValue.FilterValue is verified before calling it here.
        if (drillThruValue.FilterValue == "SUMMATION")
            return null;

        // Finds the axis entry that produced the clicked cell: rows first, then columns, then the
        // earlier axis list from previous drill steps. A bin id of 0 matches an entry with no bin;
        // otherwise the bin ids must match.
        DTO_VisualUnitDetail correspDTOVuDetail = null;

        if (visualUnitDef.XAxisList.Count > 0)
        {
            correspDTOVuDetail = visualUnitDef.XAxisList.Find(
            delegate (DTO_VisualUnitDetail vuDetail)
            {
                return (vuDetail.MetaDataId == drillThruValue.MetaDataId &&
                        (((drillThruValue.MetaDataBinId == 0 && vuDetail.MetaDataBin == null)) || (vuDetail.MetaDataBin != null && drillThruValue.MetaDataBinId == vuDetail.MetaDataBin.Id)));

            }
            );
        }

        if (correspDTOVuDetail == null && visualUnitDef.YAxisList.Count > 0)
        {
            correspDTOVuDetail = visualUnitDef.YAxisList.Find(
            delegate (DTO_VisualUnitDetail vuDetail)
            {
                return (vuDetail.MetaDataId == drillThruValue.MetaDataId &&
                        (((drillThruValue.MetaDataBinId == 0 && vuDetail.MetaDataBin == null)) || (vuDetail.MetaDataBin != null && drillThruValue.MetaDataBinId == vuDetail.MetaDataBin.Id)));
            }
            );
        }

        if (correspDTOVuDetail == null && pastAxisList != null)
        {
            correspDTOVuDetail = pastAxisList.Find(
            delegate (DTO_VisualUnitDetail vuDetail)
            {
                return (vuDetail.MetaDataId == drillThruValue.MetaDataId &&
                        (((drillThruValue.MetaDataBinId == 0 && vuDetail.MetaDataBin == null)) || (vuDetail.MetaDataBin != null && drillThruValue.MetaDataBinId == vuDetail.MetaDataBin.Id)));
            }
            );
        }

        // With no matching axis entry, no filter is created and the caller skips this drill value.
        if (correspDTOVuDetail == null)
            return null;

        // The matched entry is cloned, so turning it into a filter leaves the axis entry
        // unchanged.
        DTO_VisualUnitDetail newFilterDTOVuDetail = (DTO_VisualUnitDetail)correspDTOVuDetail.Clone();
        // filter value for year for yyyy case, Quarter ~Q, Month ~M and Week ~W cases all need special handling
        string filterValue = drillThruValue.FilterValue;
        int qIdx = 0;
        // For these period values, everything after the first "~" becomes the filter value: "X~GFY
        // 2" gives "GFY 2". A "Year To Date" value with no "~" does not match and stays unchanged.
        if (filterValue.Contains("~GFY") || filterValue.Contains("Year To Date"))
        {
            Match matchRegex = Regex.Match(filterValue, "~(.*)", RegexOptions.IgnoreCase);
            if (matchRegex.Success)
            {
                filterValue = matchRegex.Groups[1].Value;
            }
        }

        else if (filterValue.Contains("~"))
        {
            // Digits directly before the first "~" go to qIdx and the rest becomes the value:
            // "2~Mar" gives 2 and "Mar". When no digits come right before the "~", such as "~W",
            // the group is empty and Convert.ToInt32 throws FormatException.
            Match matchRegex = Regex.Match(filterValue, "([0-9]*)~(.*)", RegexOptions.IgnoreCase);
            if (matchRegex.Success)
            {
                qIdx = Convert.ToInt32(matchRegex.Groups[1].Value);
                filterValue = matchRegex.Groups[2].Value;
            }
        }

        // The filter is written in bracket form with no spaces, such as "[INCLUDE][ANY][Mar]", and
        // placed on the filter axis.
        newFilterDTOVuDetail.FilterValue = "[INCLUDE][ANY][" + filterValue + "]";
        newFilterDTOVuDetail.AxisType = "F";
        return newFilterDTOVuDetail;
    }

    /// <summary>
    /// Drill Through report with specified report Id.
    /// </summary>
    /// <param name="request"></param>
    /// <param name="userContext"></param>
    /// <param name="skipFetchRowCount"></param>
    /// <returns></returns>
    /// 
    public static Response_DrillThruVisualUnitWithId DrillThruVisualUnitWithId(Request_DrillThruVisualUnitWithId request,
        DTO_User userContext, bool skipFetchRowCount = false)
    {

        Response_DrillThruVisualUnitWithId response = new Response_DrillThruVisualUnitWithId();
        try
        {
            // A non-empty search is audited with the raw search text; a null search becomes empty
            // for the run below.
            if (!string.IsNullOrEmpty(request.drillThruSearchString))
            {
                AuditBL.AddAudit(userContext, AuditType.VisualUnitDrillThruSearch, userContext.FirstName + " " + userContext.LastName + " searched for '" + request.drillThruSearchString + "'");
            }
            else
            {
        request.drillThruSearchString = "";
            }
            Int32 signInUserId = userContext.Id;

            // "runtime" mode keeps repeated axis and filter entries and renames single-value
            // measure fields, unlike display mode.
            DTO_VisualUnit visualUnitInfo = GetVisualUnit(request.VisualUnitId, userContext, "runtime");

            // A report that disallows drill-through, or that does not exist, gives an empty
            // response with no data and no audit.
            if (visualUnitInfo != null && visualUnitInfo.AllowDrillThru == "Y")
            {
                // Setting Pass Through Filters
                List<DTO_VisualUnitDetail> pastAxisList = request.pastAxisList;
                // Each clicked cell becomes an extra include filter, so the detail rows are
                // limited to that cell's dimension values.
                foreach (DTO_VisualUnitDrillThruValue drillThruValue in request.DrillThruValues)
                {
                    DTO_VisualUnitDetail newFilterDTOVuDetail = CreateFilterFromDrillThru(drillThruValue, visualUnitInfo, pastAxisList);
                    if (newFilterDTOVuDetail != null)
                    {
                        visualUnitInfo.FilterableList.Add(newFilterDTOVuDetail);
                    }
                }

                if (request.dynamicFilters != null)
                {
                    visualUnitInfo.FilterableList = visualUnitInfo.FilterableList.Concat(request.dynamicFilters).ToList();
                }

                // Drill-through reads use read-uncommitted options, which RunVisualUnit applies to
                // its own transaction scope.
                TransactionOptions tOptionsUncommited = Utils.CustomTransactionOptions.CreateReadUncommittedTransactionOptions();

                // Runs in drill-through mode with the measure, paging, drill set, search,
                // per-column search and sort from the request; drill-through skips the cache and
                // the mutex.
                DDTO_RunVisualUnitResult vuResult = RunVisualUnit(userContext, visualUnitInfo, signInUserId, true, request.MeasureId, request.PageNumber, request.PageSize, request.DrillThruSetId, tOptionsUncommited, 0, 0, request.drillThruSearchString,false,request.InputSearchList,skipFetchRowCount, request.SortColumns, request.callerType);
                response.sortColumns = (vuResult != null) ? vuResult.SortColumns : string.Empty;
                DataSet vuData = (vuResult != null) ? vuResult.VisualUnitData : null;

                if (vuData != null)
                {
                    response.DrillThruData = vuData;
                    response.sequenceColumn_DataTypes = vuResult.DrillThruColumns_DataTypes;
                    response.sequenceColumn_emptycolors = vuResult.DrillThruColumns_EmptyColor;
                    response.sequenceColumn_JavascriptTarget = vuResult.DrillThruColumns_JavascriptTarget;
                }
                response.DrillthruQuery = (vuResult != null) ? vuResult.SqlString : string.Empty;
                // audit

                StringBuilder sbFilter = new StringBuilder();
                foreach (DTO_VisualUnitDrillThruValue dt in request.DrillThruValues)
                {
                    // Builds text such as "[HLDimension:5|East] , [HLDimension:9|Q1] " after the
                    // leading ", " is trimmed.
                    sbFilter.Append(string.Format(", [HLDimension:{0}|{1}] ", dt.MetaDataId, dt.FilterValue));
                }
                string strFilterFullValues = sbFilter.ToString().TrimStart(',', ' ');
                // First throws InvalidOperationException when no measure has the requested
                // FieldKey, so MeasureId must be one of the report's measures.
                string measureColumnDBName = visualUnitInfo.MeasureList.First(m => m.MetaData.FieldKey == request.MeasureId).MetaData.FieldName;
                string callerType; if (request.callerType == null) callerType = string.Empty; else callerType = request.callerType.ToLower();
                // Auto-refresh drill-throughs are not audited.
                if (callerType.Equals("autorefresh"))
                {
                    
                }
                else
                {
                    // The audit text marks exports and adds the filter values only when there are
                    // any.
                    string sAuditMessage = string.Format("{0} {1} drilled through for {2} [{3}-{4}] for [HLMeasure:{5}|{6}]{7}.", AuditBL.GetAuditStringForUser(userContext), request.DrillThruForExport ? "exported ":"","report", request.VisualUnitId, visualUnitInfo.Name, request.MeasureId, measureColumnDBName, strFilterFullValues == string.Empty ? "" : " for filter value " + strFilterFullValues);
                    AuditBL.AddAudit(userContext, AuditType.VisualUnitDrillThru, sAuditMessage);
                }
            }

        }
        catch (Exception ex)
        {
            ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
            throw;
        }

        return response;
    }

    /// <summary>
    /// Runs visual unit with specified parameters.
    /// </summary>
    /// <param name="userContext"></param>
    /// <param name="visualUnitDef"></param>
    /// <param name="signInUserId"></param>
    /// <param name="isDrillThru"></param>
    /// <param name="measureId"></param>
    /// <param name="pageNumber"></param>
    /// <param name="pageSize"></param>
    /// <param name="drillThruSetId"></param>
    /// <param name="transactionOption"></param>
    /// <returns></returns>
    public static DDTO_RunVisualUnitResult RunVisualUnit(DTO_User userContext, DTO_VisualUnit visualUnitDef, Int32 signInUserId, bool isDrillThru, Int32 measureId, int pageNumber, int pageSize, int drillThruSetId,
            TransactionOptions transactionOption, int recursive = 0, int forceRefresh =0, string searchString ="", bool disableSort = false, List<SearchColumnValues> InputSearchList = null, bool skipFetchRowCount = false, string sortColumns = "", string callerType = "")
    {
        string userType1ErrorMsg = string.Empty;
        MetaDataDAL mdDAL = new MetaDataDAL();
        //seperating client Object from BL, after few steps in BL
        DDTO_VisualUnit ddtoVisualUnitDef = new DDTO_VisualUnit();

        // The DDTO copy is what the data layer runs. The client-facing definition is changed here
        // only by the governance filters and by the final deduplication.
        ddtoVisualUnitDef.Id = visualUnitDef.VisualUnitId;
        ddtoVisualUnitDef.Name = visualUnitDef.Name;
        ddtoVisualUnitDef.BuildQuery = visualUnitDef.BuildQuery;
        DDTO_RunVisualUnitResult ddtoRunVisualUnitresult = null;
        string filterError = string.Empty;


        ddtoVisualUnitDef.PageNumber = pageNumber;
        ddtoVisualUnitDef.PageSize = pageSize;
        ddtoVisualUnitDef.CustomSQL = visualUnitDef.CustomSQL;
        ddtoVisualUnitDef.CustomDTSQL = visualUnitDef.CustomDTSQL;


        // Collects every detail in the order measures, rows, columns, then filters (added after
        // governance), so filters added by governance are converted too.
        List<DTO_VisualUnitDetail> cumulativelist = new List<DTO_VisualUnitDetail>();
        cumulativelist.AddRange(visualUnitDef.MeasureList);

        // Get the Set Columns Expanded for Dynamic Measures in Set == List of ColumnList
        foreach (DTO_VisualUnitDetail dtoVUDetail in visualUnitDef.MeasureList)
        {
            // A measure of the Set subtype is expanded: its set is reloaded and each member
            // measure is added to the run list ahead of the regular measures.
            if (dtoVUDetail.AxisSubType == Helper.AxisSubType.Set)
            {
                dtoVUDetail.MeasureSet = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMeasureSet(dtoVUDetail.MeasureSet.Id, dtoVUDetail.MetaData.FieldKey);
                ddtoVisualUnitDef.MeasureList.AddRange(dtoVUDetail.MeasureSet.MeasureList);
            }
        }

        cumulativelist.AddRange(visualUnitDef.XAxisList);
        cumulativelist.AddRange(visualUnitDef.YAxisList);

        // Governance adds implicit filters only when the report already has at least one filter.
        if (ApplyForceDataGovernance(userContext))
        {
            if (visualUnitDef.FilterableList != null && visualUnitDef.FilterableList.Count > 0)
            {
                List<string> lstOfFactTables = new List<string>();
                lstOfFactTables.AddRange(visualUnitDef.MeasureList.Select(X => X.FactTableName).ToList());
                lstOfFactTables.AddRange(visualUnitDef.FilterableList.Select(X => X.FactTableName).ToList());
                lstOfFactTables.AddRange(visualUnitDef.__ANDORFilterableList.Select(X => X.FactTableName).ToList());
                lstOfFactTables.AddRange(visualUnitDef.XAxisList.Select(X => X.FactTableName).ToList());
                lstOfFactTables.AddRange(visualUnitDef.YAxisList.Select(X => X.FactTableName).ToList());

                List<int> metadataids = new List<int>();
                foreach (string factableName in lstOfFactTables.Distinct())
                {
                    // For every distinct fact table used anywhere in the report, the implicit
                    // filter fields configured for the user's primary role are collected.
                    metadataids.AddRange( mdDAL.GetImplicitfilterbyTblName(factableName, userContext.PrimaryRole.Id).Select(x => x.metadataid).ToList());
                    }

                foreach (int fieldkey in metadataids.Distinct())
                {
                    // A field with no existing filter gets a personalised include filter. Its
                    // marker value is the one IsPersonalizedVu looks for, so such runs use the
                    // per-user cache and mutex.
                    if (visualUnitDef.FilterableList.Find(x => x.MetaDataId.Equals(fieldkey)) == null)
                    {
                        DTO_VisualUnitDetail currentUserOutletfilter = new DTO_VisualUnitDetail();
                        currentUserOutletfilter.MetaDataId = fieldkey;
                        currentUserOutletfilter.FactTableName = "";
                        currentUserOutletfilter.AxisType = "F";
                        currentUserOutletfilter.DisplayOrder = 2;
                        currentUserOutletfilter._internal_types_filterlookup = 0;
                        currentUserOutletfilter.FilterValue = "[INCLUDE] [ANY] [- personalized via user setting -]";
                        currentUserOutletfilter.FilterDisplayText = "[INCLUDE] [ANY] [- personalized via user setting -]";
                        currentUserOutletfilter.ImplicitFilter = true; // not displayed in move to filter section in edit vu
                        visualUnitDef.FilterableList.Add(currentUserOutletfilter);
                    }
                }
            }
        }
        cumulativelist.AddRange(visualUnitDef.FilterableList);
        
        // The distinct fact tables used across all five lists; GetDDTO_VisualUnit uses it to drop
        // fact-table variants of a field that the report does not touch.
        List<string> lstFactTables = visualUnitDef.YAxisList.Select(vuDet => vuDet.FactTableName).Union(visualUnitDef.XAxisList.Select(vuDet => vuDet.FactTableName)).Union(visualUnitDef.MeasureList.Select(vuDet => vuDet.FactTableName)).Union(visualUnitDef.FilterableList.Select(vuDet => vuDet.FactTableName)).Union(visualUnitDef.__ANDORFilterableList.Select(vuDet => vuDet.FactTableName)).ToList().Distinct().ToList();
        foreach (DTO_VisualUnitDetail dtoVUDetailDim in visualUnitDef.MeasureList)
        {
            // One report measure can become several run measures, one per fact table that holds
            // the field.
            List<DDTO_VisualUnitDetail> addMField = GetDDTO_VisualUnit(dtoVUDetailDim, signInUserId, lstFactTables, -1, isDrillThru);
            ddtoVisualUnitDef.MeasureList.AddRange(addMField);
        }

        // Computed measures can refer to other fields as "<m>digits</m>" in their SQL function.
        // Any referenced field not yet in the run list is added, and mIdx grows so added measures
        // are scanned too. If measure A holds "<m>12</m>" and field 12 is absent, field 12 is
        // added and then scanned itself.
        int mIdx = ddtoVisualUnitDef.MeasureList.Count;
        for (int m = 0; m < mIdx; m++)
        {
            var measure = ddtoVisualUnitDef.MeasureList[m];

            if (ValtaTo.Utilities.Helper.IsComputed(measure.MetaData.SqlColumnFunctionText))
            {
                String sqlcolumnfun = measure.MetaData.SqlColumnFunction;
                String repstr = sqlcolumnfun;
                String mtchstr = sqlcolumnfun;
                var regexItem = new Regex("<m>[0-9]+</m>");
                foreach (Match match in regexItem.Matches(sqlcolumnfun))
                {
                    int fieldKey = -1;
                    string fieldKeyString = Regex.Match(match.Value, @"\d+").Value;
                    int fldkey = Helper.ConvertToInt32(fieldKeyString);

                    // Digit strings that do not fit an Int32 are skipped.
                    if (!Int32.TryParse(fieldKeyString, out fieldKey))
                    {

                        continue;
                    }
                    bool found = false;
                    foreach (var item in ddtoVisualUnitDef.MeasureList)
                    {
                        if (item.MetaData.FieldKey == fieldKey) found = true;
                    }
                    if (!found)
                    {
                        // The referenced field is converted with the computed measure as its
                        // template but with the referenced field's own data type and no aggregate.
                        List<DDTO_VisualUnitDetail> addMField = GetDDTO_VisualUnit(measure, signInUserId, lstFactTables, fieldKey, isDrillThru);
                        ddtoVisualUnitDef.MeasureList.AddRange(addMField);
                        mIdx += addMField.Count;
                    }
                }

            }



        }

        // In a normal run, each single-valued measure runs its own report first, with recursive
        // set to 1, and the result is attached to the measure. A measure referring to the report
        // being run is skipped.
        if (!isDrillThru)
        {
            foreach (var singleValuedMeasure in ddtoVisualUnitDef.MeasureList)
            {
                if (singleValuedMeasure.AxisSubType == Helper.AxisSubType.SingleValued && singleValuedMeasure.SingleValueReportId != ddtoVisualUnitDef.Id)
                {
                    DTO_VisualUnit visualUnitsviewinfo = GetVisualUnit(singleValuedMeasure.SingleValueReportId, userContext, "runtime");
                    DDTO_RunVisualUnitResult svuResult = RunVisualUnit(userContext, visualUnitsviewinfo, userContext.Id, isDrillThru, measureId, pageNumber, pageSize, drillThruSetId, transactionOption,1);
                    singleValuedMeasure.SVUResult = svuResult;
                }
            }
        }
        // Rows, columns and filters are converted by their stored axis type, so a detail whose
        // AxisType does not match its list is converted under its AxisType.
        List<DTO_VisualUnitDetail> miscList = cumulativelist.Where(x => x.AxisType == "X").ToList();
        if (miscList != null)
        {
            foreach (DTO_VisualUnitDetail dtoVUDetailDim in cumulativelist.Where(x => x.AxisType == "X").ToList())
            {
                List<DDTO_VisualUnitDetail> addRField = GetDDTO_VisualUnit(dtoVUDetailDim, signInUserId, lstFactTables, -1, isDrillThru);
                ddtoVisualUnitDef.XAxisList.AddRange(addRField);
            }
        }

        miscList = cumulativelist.Where(x => x.AxisType == "Y").ToList();
        if (miscList != null)
        {
            foreach (DTO_VisualUnitDetail dtoVUDetailDim in cumulativelist.Where(x => x.AxisType == "Y").ToList())
            {
                List<DDTO_VisualUnitDetail> addCField = GetDDTO_VisualUnit(dtoVUDetailDim, signInUserId, lstFactTables, -1, isDrillThru);
                ddtoVisualUnitDef.YAxisList.AddRange(addCField);
            }
        }

        miscList = cumulativelist.Where(x => x.AxisType == "F").ToList();
        if (miscList != null)
        {
            foreach (DTO_VisualUnitDetail dtoVUDetailDim in cumulativelist.Where(x => x.AxisType == "F").ToList())
            {
                List<DDTO_VisualUnitDetail> addFField = GetDDTO_VisualUnit(dtoVUDetailDim, signInUserId, lstFactTables, -1, isDrillThru);
                ddtoVisualUnitDef.FilterableList.AddRange(addFField);
            }
        }

        // AND/OR filters are converted into their own list, separate from the regular filters.
        foreach (DTO_VisualUnitDetail dtoVUDetailDim in visualUnitDef.__ANDORFilterableList)
        {
            List<DDTO_VisualUnitDetail> addFField = GetDDTO_VisualUnit(dtoVUDetailDim, signInUserId, lstFactTables, -1, isDrillThru);
            ddtoVisualUnitDef.__ANDORFilterableList.AddRange(addFField);
        }

        VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
        string tracermsg = "1 ";
        // The elastic path is used only when the setting (default "No") is on and at least one run
        // measure belongs to the "elastic" fact group.
        bool enableElasticQueryEngine = Helper.ConvertToBool(AppSettingBL.GetAppSetting("EnableElasticQueryEngine", "No", false));
        if (enableElasticQueryEngine && visualUnitDef.MeasureList != null &&
            IsElasticMeasure(ddtoVisualUnitDef.MeasureList))
        {
            var elasticSearchSQL = ElasticSearchDAL.ComputeElasticSQL(userContext, ddtoVisualUnitDef, measureId, isDrillThru, drillThruSetId, searchString, disableSort,  InputSearchList, skipFetchRowCount, sortColumns, true);
            // An empty generated elastic query is traced and thrown, with the report and user
            // names in the message.
            if (elasticSearchSQL != null && string.IsNullOrEmpty(elasticSearchSQL.SqlString))
            {
                tracermsg += ": Elastic Query is empty for VU: " + ddtoVisualUnitDef.Name + ":" + userContext.FullName;
                TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                throw new Exception(tracermsg);
            }
            elasticSearchSQL.SqlString = elasticSearchSQL.SqlString.Trim();
            // A query-only build returns the generated query without running it.
            if (ddtoVisualUnitDef.BuildQuery)
            {
                ddtoRunVisualUnitresult = elasticSearchSQL;
            } else { 
                DTO_ElasticSearchSQL gres = ElasticSearchBL.ExecuteElasticSQLquery(elasticSearchSQL.SqlString);
                // Any status other than 1 from the elastic engine throws with the query and the
                // engine's message included.
                if (gres.statusCode != 1)
                {
                    tracermsg += ": Null Elastic Result" + ddtoVisualUnitDef.Name + ":" + userContext.FullName + " Elasticquery : " + elasticSearchSQL.SqlString;
                    tracermsg += " Error Message: " + gres.statusmessage;
                    TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                    throw new Exception(tracermsg);
                }
                // Rows become string columns, with HTML stripped only for an "Export" caller.
                elasticSearchSQL.VisualUnitData = ConvertElasticResultToDataSet(gres, callerType);
                ddtoRunVisualUnitresult = elasticSearchSQL;
            }
        }
        else
        {
            // Drill-through runs skip the cache and the mutex, and run directly in a scope with
            // the caller's transaction options.
            if (isDrillThru)
            {
                using (TransactionScope unCommitedScope = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                {
                    try
                    {
                        ddtoRunVisualUnitresult = visualUnitDAL.RunVisualUnitWithParams(userContext, ddtoVisualUnitDef, measureId, isDrillThru, drillThruSetId, searchString, disableSort, InputSearchList, skipFetchRowCount, sortColumns, callerType);
                        unCommitedScope.Complete();
                    }

                    catch (InvalidOperationException exInvalidOper) //none of this should have happened if the cluster's SQL was properly generated
                    {
                        // A mapping failure becomes a result with DbTimeInMillisecs -1 and the
                        // message, and the scope is still completed. RunVisualUnitWithId reads -1
                        // as an aborted run.
                        ddtoRunVisualUnitresult = new DDTO_RunVisualUnitResult();
                        ddtoRunVisualUnitresult.DbTimeInMillisecs = -1;

                        ddtoRunVisualUnitresult.VURunMessage = exInvalidOper.Message;
                        TracerHelper.Error("User mapping error for VU " + ddtoVisualUnitDef.Id + " (DrillThru): " + exInvalidOper.Message, "Platform", "RunVisualUnit");
                        unCommitedScope.Complete();
                    }
                }
            }
            else
            {
                try
                {
                    tracermsg += "vu:" + ddtoVisualUnitDef.Name;
                    bool isPersonalizedVu = false;
                    // Personalised reports, and every run by a governed user, use the per-user
                    // cache key and mutex.
                    if (IsPersonalizedVu(ddtoVisualUnitDef) || ApplyForceDataGovernance(userContext))
                    {
                        tracermsg += " :personalized report";
                        isPersonalizedVu = true;
                    }

                    // forceRefresh 1 skips the cache read; any other value returns a cached result
                    // when one exists.
                    if (forceRefresh != 1)
                    {  //forcerefresh = 1 will not get responseobject from cache, but will  set it for autorefresh...dirty hack for mvp

                        ddtoRunVisualUnitresult = GetRealTimeVUResponseObjectCache(ddtoVisualUnitDef.Id, userContext, isPersonalizedVu);
                    }
                    else { ddtoRunVisualUnitresult = null; }

                    tracermsg += "vuresult = " + ((ddtoRunVisualUnitresult == null) ? "null-" : "not null good-") + ddtoVisualUnitDef.Name + ":" + userContext.FullName;
                    if (ddtoRunVisualUnitresult == null)
                    {
                        tracermsg += " :VisualUnit is null : entering refresh while loop:";
                        // Up to five attempts, each waiting 500 ms for the mutex and sleeping 50
                        // ms after a miss, about 2.75 s at most before the run gives up.
                        int retryCount = 5;
                        while (retryCount-- > 0)
                        {
                            Mutex mutex = null;
                            bool mutexWasCreated = false;
                            var mutex_name = isPersonalizedVu
                                ? UserVisualUnitBL.GetUserVUMutexName(ddtoVisualUnitDef.Id, userContext.Id)
                                        : GetVUMutexName(ddtoVisualUnitDef.Id);

                            Boolean runvuLockAvailabe = false;

                            tracermsg += ": Got MutexName for report  " + ddtoVisualUnitDef.Name + ":" + userContext.FullName + ",mutexname= " + mutex_name + " : ";

                            try
                            {
                                // Opens the named mutex, or creates it when missing;
                                // initiallyOwned is false, so ownership comes only from the
                                // WaitOne call below.
                                mutex = new Mutex(false, mutex_name, out mutexWasCreated);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                //if it is a named mutex and is not created by us but by someone else, then we have been denied access to it.
                                //log and retry it is likely for another site.
                                TracerHelper.Info("Logging UnauthorizedAccessException here when other process trying to create same named mutex:" + mutex_name, "Platform", "RunVisualUnit");
                            }
                            catch (Exception ex)
                            {
                                TracerHelper.Info("Exception while creating/accessing mutex:" + ex.Message, "Platform", "RunVisualUnit");

                            }
                            try
                            {
                                if (mutex==null)
                                {
                                    tracermsg += ": Could not Createmutex for report  " + ddtoVisualUnitDef.Name + ":" + userContext.FullName + " ->throw exception :";
                                    TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                                }
                                // retryCount is decremented on entry, so it is 0 on the fifth
                                // attempt. That attempt checks the cache again first and returns a
                                // result that another run stored while this one waited.
                                if (retryCount == 0)
                                {
                                    DDTO_RunVisualUnitResult cachedResult = GetRealTimeVUResponseObjectCache(ddtoVisualUnitDef.Id, userContext, isPersonalizedVu);
                                    if (cachedResult != null) return cachedResult;
                                }
                                try
                                {
                                    if (mutex != null)
                                        runvuLockAvailabe = mutex.WaitOne(500);
                                }
                                catch (AbandonedMutexException)
                                {
                                    // AbandonedMutexException means the previous owner ended
                                    // without releasing; the wait still grants ownership, so the
                                    // run goes ahead.
                                    runvuLockAvailabe = true;
                                }

                                if (!runvuLockAvailabe)
                                {
                                    tracermsg += "Could not get mutex for report  " + ddtoVisualUnitDef.Name + ": retryCount:" + retryCount.ToString() + " : " + userContext.FullName + " ->sleeping.";

                                    TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                                    Thread.Sleep(50);
                                    continue;
                                }

                                // Holding the mutex ends the loop after this attempt, whether or
                                // not the run succeeds.
                                retryCount = 0;
                                tracermsg += "Got mutex, running  VU for: " + ddtoVisualUnitDef.Name + " :" + userContext.FullName;

                                TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                                using (TransactionScope commitedScope = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                                {
                                    try
                                    {
                                        ddtoRunVisualUnitresult = visualUnitDAL.RunVisualUnitWithParams(userContext, ddtoVisualUnitDef, -1);// -1 for normal run, >0 for customspend measure id
                                        commitedScope.Complete();
                                    }
                                    catch (InvalidOperationException exInvalidOper)
                                    {
                                        // A mapping failure becomes a result with
                                        // DbTimeInMillisecs -1 and the message, as on the
                                        // drill-through path.
                                        ddtoRunVisualUnitresult = new DDTO_RunVisualUnitResult();
                                        ddtoRunVisualUnitresult.DbTimeInMillisecs = -1;
                                        ddtoRunVisualUnitresult.VURunMessage = exInvalidOper.Message;
                                        TracerHelper.Error("User mapping error for VU " + ddtoVisualUnitDef.Id + ": " + exInvalidOper.Message, "Platform", "RunVisualUnit");
                                        commitedScope.Complete();
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other failure is logged and the scope completed,
                                        // leaving the result null. The null check below then
                                        // throws, the empty catch absorbs it, and the null-result
                                        // exception after the loop is raised.
                                        var tmsg = String.Format("Exception while in running VU: " + ddtoVisualUnitDef.Id.ToString() + " exception:" + ex.Message + " UserName:" + userContext.FullName);
                                        tracermsg += " :" + ex.Message;
                                        TracerHelper.Info(tmsg, "Platform", "RunVisualUnit");
                                        ErrorHandler.AppHandleError(ex, userContext.FullName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                                        commitedScope.Complete();
                                    }
                                }

                                if (ddtoRunVisualUnitresult == null)
                                {
                                    tracermsg += ": Null VUResult" + ddtoVisualUnitDef.Name + ":" + userContext.FullName + " : this is impossible VUResult to be null if RunVisualUnitWithParams returns ";
                                    TracerHelper.Info(tracermsg, "Platform", "RunVisualUnit");
                                    throw new Exception(tracermsg);
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                            finally
                            {
                                // The mutex is released only when this thread got it, and it is
                                // always disposed, so another waiter can run after this attempt.
                                if (runvuLockAvailabe)
                                {
                                    try
                                    {
                                        mutex.ReleaseMutex();
                                    }
                                    catch (Exception ex)
                                    {
                                        TracerHelper.Error("Run VU-inner-exceptionreleasingmutex " + ex.ToString(), "Platform", "RunVisualUnit");
                                    }
                                }
                                mutex?.Dispose();
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    if (e.Data[Helper.UserErrorDataIndex] != null)
                    {
                        userType1ErrorMsg = e.Data[Helper.UserErrorDataIndex].ToString();
                    }
                    if (e.Data[Helper.FilterErrorDataIndex] != null)
                    {
                        filterError = e.Data[Helper.FilterErrorDataIndex].ToString();
                    }

                    // Deadlocks and timeouts on auto-refreshing reports (RefreshInterval not 0)
                    // are logged separately; the exception is rethrown in every case.
                    if (visualUnitDef.RefreshInterval != 0 && (e.Message.Contains("deadlock") || e.Message.Contains("Timeout expired")))
                    {
                        ErrorHandler.AppHandleError(e, "deadlock or timeout", "", "");
                        TracerHelper.Info("retrying runVU for cache: " + ddtoVisualUnitDef.Name + " :" + ddtoVisualUnitDef.Id.ToString(), "Platform", "RunVisualUnit");
                    }

                    throw e;
                }
            }
            // Reached with null when every attempt failed to get the mutex or the run failed; the
            // accumulated trace text goes into the exception.
            if (ddtoRunVisualUnitresult == null)
            {
                var ex = new Exception("Failed in VisualUnit Run, could not get mutex, see tracer message, outside cacher and run logic:" + ddtoVisualUnitDef.Name + ":" + userContext.FullName + " : tracermsg : " + tracermsg + " <<end tracemsg.");
                throw ex;
            
            }
            // removing duplicates based on metadataid. 
            List<DTO_VisualUnitDetail> uniqueFilter = visualUnitDef.FilterableList.OrderByDescending(f => f.MetaData.FieldKey).GroupBy(f => f.MetaDataId).Select(f => f.First()).ToList();
            visualUnitDef.FilterableList = uniqueFilter;

            // Here the bin id is read directly, so every row and column entry needs a non-null
            // MetaDataBin.
            List<DTO_VisualUnitDetail> uniqueXaxis = visualUnitDef.XAxisList.GroupBy(x => x.MetaDataId.ToString() + x.MetaDataBin.Id.ToString()).Select(x => x.First()).ToList();
            visualUnitDef.XAxisList = uniqueXaxis;

            List<DTO_VisualUnitDetail> uniqueYaxis = visualUnitDef.YAxisList.GroupBy(y => y.MetaDataId.ToString() + y.MetaDataBin.Id.ToString()).Select(y => y.First()).ToList();
            visualUnitDef.YAxisList = uniqueYaxis;
        }

        return ddtoRunVisualUnitresult;
    }

    /// <summary>
    /// Gets the DDTO VisualUnit with the specified data requirements.
    /// </summary>
    /// <param name="dtoVUDetail"></param>
    /// <param name="signInUserId"></param>
    /// <param name="lstFactTables"></param>
    /// <param name="metadataid"></param>
    /// <param name="isDrillThrough"></param>
    /// <returns></returns>
    private static List<DDTO_VisualUnitDetail> GetDDTO_VisualUnit(DTO_VisualUnitDetail dtoVUDetail, int signInUserId, List<string> lstFactTables, int metadataid = -1, bool isDrillThrough = false)
    {
        // A positive metadataid loads that referenced field; otherwise the detail's own field. One
        // metadata entry is returned per fact table that holds the field.
        List<DTO_MetaData> fetchedMeasure = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataWithColumnDetails(metadataid > 0 ? metadataid : dtoVUDetail.MetaDataId, isDrillThrough);
        bool multiFactQuery = false;
        if (fetchedMeasure.Count() > 1)
            multiFactQuery = true;

        List<DDTO_VisualUnitDetail> vuDetList = new List<DDTO_VisualUnitDetail>();
        foreach (DTO_MetaData meta in fetchedMeasure)
        {
            // When a field exists in several fact tables, only the variants in tables the report
            // already uses are kept. A field with a single variant is always kept.
            if (multiFactQuery && !lstFactTables.Contains(meta.SqlFactTableName))
            {
                continue;
            }
            DDTO_VisualUnitDetail newMeasure = new DDTO_VisualUnitDetail();

            newMeasure.AxisType = dtoVUDetail.AxisType;
            newMeasure.FilterValue = dtoVUDetail.FilterValue;
            newMeasure.MetaDataId = dtoVUDetail.MetaDataId;
            newMeasure.AxisSubType = dtoVUDetail.AxisSubType;
            newMeasure.BusinessParameterId = dtoVUDetail.BusinessParameterId;
            newMeasure.SingleValueReportId = dtoVUDetail.SingleValueReportId;
            newMeasure.MeasureSet = dtoVUDetail.MeasureSet;
            newMeasure.SVUName = dtoVUDetail.SingleValueReport;
            newMeasure.DisplayOrder = dtoVUDetail.DisplayOrder;
            // Regular details use their own data type and aggregate. A referenced field from a
            // computed measure uses its own data type with no aggregate.
            if (metadataid == -1)
            {
                newMeasure.MetaDataAggregate = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataAggregate(dtoVUDetail.MetaData.DataType, dtoVUDetail.AggregateFunction);
            }
            else
            {
                newMeasure.MetaDataAggregate = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataAggregate(meta.DataType, Helper.HLAggregateFunction.None);
            }
            newMeasure.MetaData = meta;
            newMeasure.MetaDataBin = dtoVUDetail.MetaDataBin;

            //Get Value 
            newMeasure.MetaDataValue = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataValue(dtoVUDetail);

            //Get user id for  filters
            if (MetaDataBL.IsPersonalizable(newMeasure.MetaData.DataType))
            {
                DTO_UserAttribute userAttr = UserDAL.GetUserAttributes(signInUserId, newMeasure.MetaDataId).FirstOrDefault();
                newMeasure.MetaDataUserAttribute = Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataUserAttribute(dtoVUDetail.MetaDataId, signInUserId, userAttr);
            }

            newMeasure.InputFilterType = dtoVUDetail.InputFilterType;
            vuDetList.Add(newMeasure);
        }

        return vuDetList;

    }

        /// <summary>
        /// Gets the list of reports with the specified details.
        /// </summary>
    /// <param name="request"></param>
    /// <param name="userContext"></param>
    /// <param name="ViewerType"></param>
    /// <returns></returns>
    /// 
    public static IEnumerable<DTO_BriefVisualUnitInfo> GetVisualUnitsList(Request_GetVisualUnitsList request, DTO_User userContext, Helper.VisualUnitViewerType ViewerType)
    {
        IEnumerable<DTO_BriefVisualUnitInfo> str = null;
        // The search text is trimmed, and null becomes empty.
        request.searchstring = !String.IsNullOrEmpty(request.searchstring) ? request.searchstring.Trim() : String.Empty;
        string stringPattern = @"[%'%]";
        // The character class matches "%" or "'", and each match becomes two single quotes: "a'b"
        // becomes "a''b" and "50%" becomes "50''".
        request.searchstring = Regex.Replace(request.searchstring, stringPattern, "''", RegexOptions.None);

        try
        {
            // Users who may modify all reports get the list for PrivacyLock.Invalid. View-all, add
            // or modify users get the Private list. Anyone else gets null.
            if (userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitModifyAll))
                return VisualUnitDAL.GetBriefVisualUnitList(Helper.PrivacyLock.Invalid, ViewerType, request.searchstring, userContext);
            if(userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitViewAll) || userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitAdd) || userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitModify))
            {
                str = VisualUnitDAL.GetBriefVisualUnitList(Helper.PrivacyLock.Private, ViewerType, request.searchstring, userContext);
                return str;
            }
        }
        catch (Exception ex)
        {

            ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
            throw;
        }

        return str;

    }


    /// <summary>
    /// Deletes the report from the workspace.
    /// </summary>
    /// <param name="request"></param>
    /// <param name="userContext"></param>
    /// <returns></returns>
    public static List<MessageResult> DeleteVisualUnit(DTO_DeleteVisualUnit request, DTO_User userContext)
    {
        bool IsDeleted = false;
        List<MessageResult> returnMsg = new List<MessageResult>();
        try
        {
            Int32 userId = userContext.Id;
            DTO_VisualUnit visualUnit = GetVisualUnit(request.VisualUnitId);

            // Permission and dashboard-lock checks apply only to saved reports; a preview report
            // (Preview "Y") or a missing one skips them.
            if (visualUnit != null && visualUnit.Preview != "Y")
            {
                // Deletion is refused without the remove-publish permission, or when the request's
                // privacyLock is above 0.
                if (!userContext.IsFeatureAllowed(Helper.HLOperation.VisualUnitRemovePublish) || request.privacyLock > 0)
                {
                    returnMsg.Add(new MessageResult("CheckDelete", ERR_UNAUTHORIZED_ACCESS, Helper.Status.Failure, "Cannot Delete Visual Unit"));
                    return returnMsg;
                }

                DTO_DashBoard dashboard = DashBoardDAL.GetDashBoard(request.DashBoardId);
                if (dashboard != null)
                    if (dashboard.PrivacyLock != Helper.PrivacyLock.Open)
                    {
                        returnMsg.Add(new MessageResult("CheckDelete", ERR_UNAUTHORIZED_ACCESS, Helper.Status.Failure, "Cannot Delete Visual Unit"));
                        return returnMsg;
                    }
            }

            TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            // The delete and the dashboard unlink share one transaction. The cache eviction inside
            // it is not transactional and happens even if the scope later rolls back.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
            {
                VisualUnitDAL visualUnitDAL = new VisualUnitDAL();

                visualUnitDAL.DeleteVisualUnit(request.VisualUnitId);

                DashBoardDAL.RemoveVisualUnitFromDashBoard(request.DashBoardId, request.VisualUnitId);
                RemoveRealTimeVUResponseObjectCache(request.VisualUnitId, userContext);
                scope.Complete();
                IsDeleted = true;
            }
            if (IsDeleted)
            {
                // The report and dashboard names are read after the commit for the audit text; a
                // successful delete returns an empty message list.
                AuditBL.AddAudit(userContext, AuditType.VisualUnitDelete, string.Format("Report {0} was deleted from workspace {1}.", GetVisualUnit(request.VisualUnitId).Name, DashBoardBL.GetDashBoard(request.DashBoardId).Name));
            }
            else
            {
                AuditBL.AddAudit(userContext, AuditType.VisualUnitDelete, string.Format("Report {0} failed to delete from workspace {1}.", GetVisualUnit(request.VisualUnitId).Name, DashBoardBL.GetDashBoard(request.DashBoardId).Name));
            }
        }
        catch (Exception ex)
        {
            ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
            throw;
        }
        return returnMsg;
    }

    /// <summary>
    /// Expose the ability for a user to change the report settings (viewer type, chart settings etc)
    /// regardless of whether he has modification rights or not.
    /// </summary>
    /// <param name="request"></param>
    /// <param name="userContext"></param>
    /// <returns></returns>
    public static bool ChangeVUDefaults(DTO_VisualUnit request, DTO_User userContext)
    {
        try
        {
            Int32 signInUserId = userContext.Id;

            VisualUnitDAL visualUnitDAL = new VisualUnitDAL();

            TransactionOptions tOptions = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
            {

                // The new defaults and the user's own view settings are written in one scope. Only
                // when the defaults update reports at least one row is the scope completed and
                // true returned; otherwise the scope rolls back and false is returned.
                int defViewerType = VisualUnitDAL.UpdateDefaultViewerType(request);
                if (defViewerType >= 1)
                {
                    Request_SaveUserVisualUnitViewerType updateRequest = new Request_SaveUserVisualUnitViewerType();
                    updateRequest.VisualUnitId = request.VisualUnitId;
                    updateRequest.UpdateViewerType = request.ViewerType;
                    updateRequest.ChartSwitch = request.ChartSwitch;
                    updateRequest.ChartSettings = request.ChartSettings;
                    updateRequest.TableSettings = request.TableSettings;

                    UserVisualUnitBL.UpdateUserVisualUnitViewertype(updateRequest, userContext, true);

                    scope.Complete();
                    return true;
                }
            }


        }
        catch (Exception ex)
        {

            ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
            throw;
        }

        return false;
    }

    /// <summary>
    /// Updates the users report settings.
    /// </summary>
    /// <param name="vu"></param>
    /// <param name="chartsetting"></param>
    /// <param name="chartswitch"></param>
    /// <param name="tablesetting"></param>
    /// <param name="userContext"></param>
    /// <param name="includeInEmail"></param>
    /// <returns></returns>
    public static bool UpdateUserVisualUnitSettings(DTO_VisualUnit vu, DTO_ChartSettings chartsetting, DTO_ChartSwitch chartswitch, DTO_TableSettings tablesetting, DTO_User userContext, string includeInEmail, int MyFav = 0)
    {
        // Fills a per-user row object and saves it. Each setting is applied, with its apply flag
        // set to true, only when the caller supplied it.
        UserVisualUnitDAL ubf = new UserVisualUnitDAL();
        ubf.UserId = userContext.Id;
        ubf.VisualUnitId = vu.VisualUnitId;
        ubf.ViewerType = vu.ViewerType;
        if (chartswitch != null)
        {
            ubf.ChartSwitch = chartswitch;
            ubf.ChartSwitch.ApplySwitchValues = true;
        }

        if (chartsetting != null)
        {
            ubf.ChartSettings = chartsetting;
            ubf.ChartSettings.ApplySettings = true;
        }
        if (tablesetting != null)
        {
            ubf.TableSettings = tablesetting;
            ubf.TableSettings.ApplySettings = true;
        }
        // An empty or null includeInEmail leaves the row object's own value untouched.
        if (!string.IsNullOrEmpty(includeInEmail))
        {
            ubf.IncludeInEmail = includeInEmail;
        }
        // Only 1 is written for MyFav, so passing 0 never clears a favourite through this method.
        if (MyFav == 1)
        {
            ubf.MyFav = MyFav;
        }
       

        // UpdateUserVisualUnit(false) must report at least one row for the method to return true.
        if (ubf.UpdateUserVisualUnit(false) > 0) return true;

        return false;

    }
    /// <summary>
    /// Gets the visual unit associated with the application.
    /// </summary>
    /// <param name="app"></param>
    /// <param name="vutype"></param>
    /// <returns></returns>
    public static Tuple<int, int> GetVisualUnitByApp(string app, string vutype)
    {
        // Pass-through lookup of the report tied to an app and report type, returned as a pair of
        // ints.
        return VisualUnitDAL.GetVisualUnitByApp(app, vutype);
    }
    /// <summary>
    /// Gets the visual unit associated with the application section.
    /// </summary>
    /// <param name="app"></param>
    /// <param name="section"></param>
    /// <returns></returns>
    public static List<Tuple<int, int>> GetVisualUnitByAppSection(string app, string section)
    {
        // Pass-through lookup of every report tied to an app section, returned as pairs of ints.
        return VisualUnitDAL.GetVisualUnitByAppSection(app, section);
    }
    /// <summary>
    /// Builds the filter phrase.
    /// </summary>
    /// <param name="vu"></param>
    /// <param name="metadataid"></param>
    /// <param name="rootcontextkey"></param>
    /// <param name="subjectcontextkey"></param>
    /// <param name="casekey"></param>
    /// <returns></returns>
    public static DTO_VisualUnitDetail BuildFilterPhrase(DTO_VisualUnit vu, Int32 metadataid, Int64 rootcontextkey, Int64 subjectcontextkey, string casekey)
    {

        // Builds one filter detail whose value is the given case key, on the loaded metadata of
        // the field.
        DTO_VisualUnitDetail vuDetail = new DTO_VisualUnitDetail();
        vuDetail.MetaData = MetaDataBL.GetMetaData(metadataid);
        vuDetail.MetaDataId = metadataid;
        vuDetail.AxisType = "F";
        vuDetail.FilterValue = casekey;
        if (metadataid == 3014) //diabetic test
        {
            // For field 3014, the loaded metadata's fact table and the filter lookup type are
            // overridden with fixed values.
            vuDetail.MetaData.SqlFactTableName = "EXAM_CQI";
            vuDetail._internal_types_filterlookup = 13;
        }
        return vuDetail;
    }
    /// <summary>
    /// Builds the filter.
    /// </summary>
    /// <param name="metadataid"></param>
    /// <param name="filterValues"></param>
    /// <returns></returns>
    
    public static DTO_VisualUnitDetail BuildFilter(int metadataid, List<string> filterValues)
    {
        DTO_VisualUnitDetail vuDetail = new DTO_VisualUnitDetail(); //for filters
        Foundations.CommonPlatform.DataLayer.MetaDataDAL metaDataDAL = new Foundations.CommonPlatform.DataLayer.MetaDataDAL();

        vuDetail.MetaDataId = metadataid;
        vuDetail.AxisType = "F";
        vuDetail.DisplayOrder = 2;
        vuDetail._internal_types_filterlookup = 0;
        // The first value's wording picks the date filter lookup type, which is fetched with a
        // LIKE pattern using "\" as escape. Order matters: the exact "from today onwards
        // (including empty dates)" test must run before the general "from … including empty dates"
        // test, which would also match it. A pattern with no configured lookup type makes
        // filterLookupTypes[0] throw.
        if (filterValues != null && filterValues.Count > 0 && filterValues[0].IndexOf("from") >= 0 && filterValues[0].IndexOf("to ") > 0)
        {
            List<int> filterLookupTypes = new List<int>();
            filterLookupTypes = metaDataDAL.GetFilterforDataType("HLDate", "'from \\[%\\] \\[%\\] to \\[%\\] \\[%\\]'  escape '\\'");
            vuDetail.FilterValue = filterValues[0].ToString();
            // The display text is the value with brackets removed: "from [a] [b] to [c] [d]"
            // becomes "from a b to c d".
            vuDetail.FilterDisplayText = filterValues[0].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
            vuDetail._internal_types_filterlookup = filterLookupTypes[0];
        }
        else if (filterValues != null && filterValues.Count > 0 && filterValues[0].IndexOf("upto") >= 0 && filterValues[0].IndexOf("including empty dates") > 0)
        {
            List<int> filterLookupTypes = new List<int>();
            filterLookupTypes = metaDataDAL.GetFilterforDataType("HLDate", "'upto \\[%\\] \\[%\\] (including empty dates)'  escape '\\'");
            vuDetail.FilterValue = filterValues[0].ToString();
            vuDetail.FilterDisplayText = filterValues[0].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
            vuDetail._internal_types_filterlookup = filterLookupTypes[0];
        }
        else if (filterValues != null && filterValues.Count > 0 && filterValues[0] == "from today onwards (including empty dates)")
        {
            List<int> filterLookupTypes = new List<int>();
            filterLookupTypes = metaDataDAL.GetFilterforDataType("HLDate", "'from today onwards (including empty dates)'");
            vuDetail.FilterValue = filterValues[0].ToString();
            vuDetail.FilterDisplayText = filterValues[0].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
            vuDetail._internal_types_filterlookup = filterLookupTypes[0];
        }
        else if (filterValues != null && filterValues.Count > 0 && filterValues[0].IndexOf("from") >= 0 && filterValues[0].IndexOf("including empty dates") > 0)
        {
            List<int> filterLookupTypes = new List<int>();
            filterLookupTypes = metaDataDAL.GetFilterforDataType("HLDate", "'from \\[%\\] \\[%\\] onwards (including empty dates)'   escape '\\'");
            vuDetail.FilterValue = filterValues[0].ToString();
            vuDetail.FilterDisplayText = filterValues[0].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
            vuDetail._internal_types_filterlookup = filterLookupTypes[0];
        }
        else if (filterValues != null && filterValues.Count > 0 && filterValues[0] == "in the past")
        {
            List<int> filterLookupTypes = new List<int>();
            filterLookupTypes = metaDataDAL.GetFilterforDataType("HLDate", "'in the past'");
            vuDetail.FilterValue = filterValues[0].ToString();
            vuDetail.FilterDisplayText = filterValues[0].ToString().Replace("[", string.Empty).Replace("]", string.Empty);
            vuDetail._internal_types_filterlookup = filterLookupTypes[0];
        }
        else
        {
            // Any other values become an include-any list joined by "__": ["East","West"] gives "
            // [INCLUDE] [ANY] [East__West]". Only FilterValue has the leading space, and a null
            // list throws here.
            vuDetail.FilterValue = " [INCLUDE] [ANY] [";

            vuDetail.FilterDisplayText = "[INCLUDE] [ANY] [";
            int loopCount = 0;
            foreach (string filterValue in filterValues)
            {
                if (loopCount > 0)
                {
                    vuDetail.FilterValue += "__";
                    vuDetail.FilterDisplayText += "__";
                }

                vuDetail.FilterValue += filterValue;

                vuDetail.FilterDisplayText += filterValue;
                loopCount++;
            }
            vuDetail.FilterValue += "]";
            vuDetail.FilterDisplayText += "]";
        }

        return vuDetail;
    }

    /// <summary>
    /// Puts the real time vu response object cache.
    /// </summary>
    /// <param name="userObject"></param>
    /// <param name="vuDef"></param>
    /// <param name="refreshInterval"></param>
    /// <param name="ddtoRunVisualUnitresult"></param>
    /// <returns></returns>
    public static int PutRealTimeVUResponseObjectCache(DTO_User userObject, DDTO_VisualUnit vuDef, 
        int refreshInterval, DDTO_RunVisualUnitResult ddtoRunVisualUnitresult, int forceRefresh, bool isPersonalizedVU)
    {
            // The key is per user for personalised reports and shared otherwise, matching the keys
            // GetRealTimeVUResponseObjectCache reads.
            string vuCacheKeyName = isPersonalizedVU ? UserVisualUnitBL.GetUserVUCacheKey(vuDef.Id, userObject.Id) : GetVUCacheKey(vuDef.Id);
        try
        {
            // A null result stores nothing, yet the method still returns 1.
            if (ddtoRunVisualUnitresult != null)
            {
                DTO_UserVisualUnit userVisualUnit = null;
                if(isPersonalizedVU)
                {
                    userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(vuDef.Id, userObject);
                }
                CacheItemPolicy policy = NewPolicy(refreshInterval);
            // Set replaces any entry under the same key. The stored value carries the user,
            // definition, interval, a timestamp and, for personalised reports, the user's row.
            CacheValue value = new CacheValue(userObject, vuDef, ddtoRunVisualUnitresult, refreshInterval, DateTime.Now.Ticks, userVisualUnit, isPersonalizedVU);
            Helper.runtimeCache.Set(vuCacheKeyName, value, policy);
            TracerHelper.Info("putrealtimevuresponseobjectcache - added vu into cache:" + vuCacheKeyName, "Platform", "PutRealTimeVUResponseObjectCache");
            }
        }
        catch (System.Exception e)
        {
        
            TracerHelper.Error("error adding object to cache" + vuCacheKeyName, "Platform", "PutRealTimeVUResponseObjectCache");
            ErrorHandler.AppHandleError(e, "putRealTimeVUResponseObjectCache: Error in Adding or Updating Object Cache", "", "");
            throw;
        }

        return 1;
    }

    /// <summary>
    /// Removes the real time vu response object cache.
    /// </summary>
    /// <param name="vuId"></param>
    /// <param name="userObject"></param>
    /// <returns></returns>
    public static bool RemoveRealTimeVUResponseObjectCache(int vuId, DTO_User userObject)
    {
        // Removes this user's personalised entry and the shared entry. Other users' personalised
        // entries for the report stay until they expire.
        string vuCacheKeyName = GetVUCacheKey(vuId);

        try
        {
                string vuUserPersCacheKeyName = UserVisualUnitBL.GetUserVUCacheKey(vuId, userObject.Id);
                if (Helper.runtimeCache.Get(vuUserPersCacheKeyName) != null)
                {
                    CacheValue objGot = (CacheValue)Helper.runtimeCache.Get(vuUserPersCacheKeyName);
                    // refreshInterval is set to -1 on the cached object before removal, so code
                    // still holding a reference to that object sees -1.
                    objGot.refreshInterval = -1;
                    TracerHelper.Info("RemoveRealTimeVUResponseObjectCache decache VU " + vuCacheKeyName,"Platform", "RemoveRealTimeVUResponseObjectCache");
                    Helper.runtimeCache.Remove(vuUserPersCacheKeyName);
                }

                if (Helper.runtimeCache.Get(vuCacheKeyName) != null)
            {
                CacheValue objGot = (CacheValue)Helper.runtimeCache.Get(vuCacheKeyName);
                objGot.refreshInterval = -1;
                TracerHelper.Info("RemoveRealTimeVUResponseObjectCache decache VU " + vuCacheKeyName,"Platform", "RemoveRealTimeVUResponseObjectCache");
                Helper.runtimeCache.Remove(vuCacheKeyName);
                // True only when the shared entry existed; removing just the personalised entry
                // returns false. Errors are logged and also give false.
                return true;
            }
                return false;
        }
        catch (System.Exception e)
        {
            TracerHelper.Error("error in decache VU " + vuCacheKeyName, "Platform", "RemoveRealTimeVUResponseObjectCache");
            ErrorHandler.AppHandleError(e, "removeRealTimeVUResponseObjectCache: Error in Removing object from Object Cache", "", "");
        }
        return false;
    }

    /// <summary>
    /// Gets the real time vu response object cache.
    /// </summary>
    /// <param name="VUId"></param>
    /// <param name="userObject"></param>
    /// <returns></returns>
        public static DDTO_RunVisualUnitResult GetRealTimeVUResponseObjectCache(int VUId, DTO_User userObject,bool isPersonalized)
    {
            // The key choice must match the one used when the entry was stored, so the same
            // isPersonalized value is required on both sides.
            string vuCacheKeyName = isPersonalized ? UserVisualUnitBL.GetUserVUCacheKey(VUId, userObject.Id) : GetVUCacheKey(VUId);

        try
        {
            CacheValue cachedItem = Helper.runtimeCache.Get(vuCacheKeyName) as CacheValue;

            if (cachedItem != null)
            {
                // A hit returns the cached result; a miss, or an entry with no result, returns
                // null and the caller runs the report.
                if (cachedItem.ddtoRunVisualUnitResult != null)
                    {
                            return cachedItem.ddtoRunVisualUnitResult;
                    }
                    return null;


                }
                else
            {
                TracerHelper.Info("failed to get cache item:" + vuCacheKeyName, "Platform", "GetRealTimeVUResponseObjectCache");
            }
        }
        catch (System.Exception e)
        {
            ErrorHandler.AppHandleError(e, "getRealTimeVUResponseObjectCache: Error in Accessing ObjectCache", "", "");
            throw;
        }
        return null;
    }

    /// <summary>
    /// Creates a new cache policy based on the report refresh interval.
    /// </summary>
    /// <param name="refreshInterval"></param>
    /// <returns></returns>
    /// 
    public static CacheItemPolicy NewPolicy(int refreshInterval)
    {

        CacheItemPolicy policy = new CacheItemPolicy();
        Random rnd = new Random();
        // refreshInterval is in minutes and becomes seconds plus jitter: Next(10,20) minus
        // Next(5,10) adds between 1 and 14 seconds. An interval of 2 expires after 121 to 134 s.
        // The jitter spreads out the expiry of entries stored at the same moment.
        int backupExpTime = 60 * refreshInterval + rnd.Next(10, 20) - rnd.Next(5, 10);
        // An interval of 0 means 300 seconds minus 5 to 29, so between 271 and 295 seconds.
        if (refreshInterval == 0) backupExpTime = 300 - rnd.Next(5, 30);
        policy.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(backupExpTime);
        // The removal callback fires whenever an entry leaves the cache, both on expiry and on
        // explicit Remove.
        policy.RemovedCallback = new CacheEntryRemovedCallback(callBackUpdate);
        return policy;

    }

    /// <summary>
    /// Triggers whenever the cache element is removed from cache based on the absolute expiration cache policy.
    /// </summary>
    /// <param name="arguments"></param>
    public static void callBackUpdate(CacheEntryRemovedArguments arguments)
    {
        // Only reads the removed entry's key; nothing else happens on removal.
        string vuCacheKeyName = arguments.CacheItem.Key;
    }

        /// <summary>
        /// Determines if the report is personalizable report.
        /// </summary>
        /// <param name="vuDef"></param>
        /// <returns></returns>
        public static bool IsPersonalizedVu(DDTO_VisualUnit vuDef)
        {
            List<DDTO_VisualUnitDetail> rowList = vuDef.FilterableList;
            foreach (DDTO_VisualUnitDetail dtoVUDetailDim in rowList)
            {
                // A filter counts as personalised when its value holds either marker string. The
                // first one is the value RunVisualUnit gives governance filters. A null
                // FilterValue throws here.
                if (dtoVUDetailDim.FilterValue.Contains("- personalized via user setting -") || dtoVUDetailDim.FilterValue.Contains("-k36a963-"))
                {
                    return true;
                }
            }

            foreach (DDTO_VisualUnitDetail dtoVUDetailDim in vuDef.XAxisList)
            {
                // A row bin counts as personalised when its column name or case filter holds
                // "[asPerUserSetting]", or when any bin label contains "MINE" or "OTHERS" in any
                // letter case.
                if (dtoVUDetailDim.MetaDataBin.BinColumnName != null && dtoVUDetailDim.MetaDataBin.BinColumnName.Contains("[asPerUserSetting]")) return true;
                if (dtoVUDetailDim.MetaDataBin.BinCaseFilter != null && dtoVUDetailDim.MetaDataBin.BinCaseFilter.Contains("[asPerUserSetting]")) return true;
                if (dtoVUDetailDim.MetaDataBin.BinDetail != null)
                {
                    foreach (DTO_MetaDataBinDetail binDetail in dtoVUDetailDim.MetaDataBin.BinDetail)
                    {
                        if (binDetail.DisplayText != null)
                            if (binDetail.DisplayText.ToUpper().Contains("MINE") || binDetail.DisplayText.ToUpper().Contains("OTHERS")) return true;
                    }
                }
            }
            foreach (DDTO_VisualUnitDetail dtoVUDetailDim in vuDef.YAxisList)
            {
                // Columns are checked by the same rules as rows; each entry needs a non-null
                // MetaDataBin.
                if (dtoVUDetailDim.MetaDataBin.BinColumnName != null && dtoVUDetailDim.MetaDataBin.BinColumnName.Contains("[asPerUserSetting]")) return true;
                if (dtoVUDetailDim.MetaDataBin.BinCaseFilter != null && dtoVUDetailDim.MetaDataBin.BinCaseFilter.Contains("[asPerUserSetting]")) return true;
                if (dtoVUDetailDim.MetaDataBin.BinDetail != null)
                {
                    foreach (DTO_MetaDataBinDetail binDetail in dtoVUDetailDim.MetaDataBin.BinDetail)
                    {
                        if (binDetail.DisplayText != null)
                            if (binDetail.DisplayText.ToUpper().Contains("MINE") || binDetail.DisplayText.ToUpper().Contains("OTHERS")) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Does the current role require to restrict metas via metagroup that are not connected to the measure said user is trying to look at..
        /// </summary>
        /// <param name="userContext"></param>
        /// <returns></returns>
        public static bool ApplyForceDataGovernance(DTO_User userContext)
    {
        // Governance applies to any non-admin user with the force-governance permission; a null
        // user never gets it.
        if (userContext != null)
            return (userContext.UserTypeNum != Helper.UserType.Admin &&
        userContext.IsFeatureAllowed(Helper.HLOperation.ForceDataGovernance));
        return false;
    }

    /// <summary>
    /// Checks if the report is elastic queryable.
    /// </summary>
    /// <param name="metadatas"></param>
    /// <returns></returns>
    
    public static bool IsElasticMeasure(List<DDTO_VisualUnitDetail> metadatas)
    {
        DTO_VisualUnitDetail elasticMeasure = null;

        if (metadatas != null && metadatas.Count > 0)
        {
            // True when any run measure's fact group is "elastic" in any letter case; a null or
            // empty list gives false. A null SqlFactGroupName throws.
            elasticMeasure = (metadatas.Where(x => x.MetaData.SqlFactGroupName.ToLower().Equals("elastic"))).FirstOrDefault();
        }
        return elasticMeasure != null ? true : false;

    }

        /// <summary>
        /// Gets the visual unit details with the specified report Id.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <returns></returns>
    
    public static List<DTO_VisualUnitDetail> GetVisualUnitDetail(int visualUnitId)
    {
        // Pass-through read of the stored detail rows, without the enrichment done by
        // FillVisualUnitDetails.
        return VisualUnitDetailDAL.GetVisualUnitDetail(visualUnitId);
    }
    
    private static Task DeleteOrphanVisualUnit()
    {
        // Waits for bootstrap, then merges deleted and orphan report ids (Union also removes
        // repeats). It deletes their rubrics, user rows, headers, details and dashboard entries in
        // that order, then evicts each from the report cache. Errors are logged and not rethrown.
        AppSettingBL.WaitForCriticalBootStrap();
        List<int> vuIDsToBeDeleted = new List<int>();
        try
        {
            List<int> deletedVUs = VisualUnitDAL.GetDeletedReports();

            if (deletedVUs != null && deletedVUs.Count > 0)
            {
                vuIDsToBeDeleted = deletedVUs.Union(vuIDsToBeDeleted).ToList();
            }

            List<int> orphanVUs = VisualUnitDAL.GetOrphanReports();
            if (orphanVUs.Count > 0)
            {
                vuIDsToBeDeleted = orphanVUs.Union(vuIDsToBeDeleted).ToList();
            }

            if (vuIDsToBeDeleted.Count > 0)
            {
                RubricBL.DeleteOrphanVuRubric(vuIDsToBeDeleted);
                UserVisualUnitBL.DeleteUserVUList(vuIDsToBeDeleted);
                VisualUnitDAL.DeleteVisualUnitList(vuIDsToBeDeleted);
                VisualUnitDetailDAL.DeleteVisualUnitDetailList(vuIDsToBeDeleted);
                DashBoardDetailBL.DeleteDashBoardDetailList(vuIDsToBeDeleted);
            }

            foreach (int visualUnitId in vuIDsToBeDeleted)
            {
                VisualUnitDAL.DeCacheVisualUnit(visualUnitId);
            }

            TracerHelper.Info("Deleting orphan reports task completed - vuIDsToBeDeleted=" + vuIDsToBeDeleted.ToString(), "Platform", "DeleteOrphanVisualUnit");
        }
        catch (Exception ex)
        {
            TracerHelper.Info("exception in DeleteOrphanVisualUnit Task: " + ex.ToString(), "Platform", "DeleteOrphanVisualUnit");
            ErrorHandler.AppHandleError(ex, "exception in DeleteOrphanVisualUnit Task: ", "", "");
        }

        // The work is already done when this line runs, so the returned task is just a completed
        // marker.
        return Task.FromResult<string>("deleted");
    }

        /// <summary>
        /// Gets the report details with the specified visualUnitId.
        /// </summary>
        /// <param name="vuId"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DTO_VisualUnit GetVisualUnitDetails(int vuId, DTO_User user)
    {
        // Same as the full GetVisualUnit with display mode, not shallow and cache allowed.
        return GetVisualUnit(vuId, user);
    }

        /// <summary>
        /// Checks whether the report has PHI/PII metadata.
        /// </summary>
        /// <param name="visualUnitId"></param>
        /// <returns></returns>
        public static string IsExistPIIMetadata(int visualUnitId)
    {
        // Pass-through; the data layer returns the answer as a string.
        return VisualUnitDAL.IsExistPIIMetadata(visualUnitId);
    }

    /// <summary>
    /// Determines if an entry in a report has a drill-thru dialog allowed...
    /// </summary>
    /// <param name="vu"></param>
    /// <param name="FactTableName"></param>
    /// <param name="dtoVUDetailDim"></param>
    /// <param name="userObject"></param>
    /// <returns></returns>
    public static string GetAllowDrillThru(DTO_VisualUnit vu, string FactTableName, DTO_VisualUnitDetail dtoVUDetailDim, DTO_User userObject)
    {
        // Returns "N" when the report disallows drill-through, the fact table is computed, or the
        // field has no drill-through type. Otherwise the answer depends on the user's view-detail
        // permission.
        if (vu.AllowDrillThru == "N" || Helper.IsComputed(FactTableName) || string.IsNullOrEmpty(dtoVUDetailDim.MetaData.DrillThruType))
            // if detail column = DTO drillthrutype is set to NULL or "", returm "N" for DrillThruType
            return "N";

        bool isAllowed = userObject.IsFeatureAllowed(Helper.HLOperation.ReportViewDetail);
        if (!isAllowed)
        {
            return "N";
        }
        return "Y";

    }

    /// <summary>
    /// Determines if a bin is zero.
    /// </summary>
    /// <param name="dimDataPoint"></param>
    /// <returns></returns>
    public static bool isDimDataPointZero(string dimDataPoint)
    {
        // Treats as zero: a single "0" or "-", "$0.00", "0 day", and markup with "span" whose text
        // before the first "<" is "0", such as "0<span>…". An empty string returns false, and null
        // throws.
        if (dimDataPoint.Length == 1)
        {
            if (dimDataPoint[0] == '0' || dimDataPoint[0] == '-')
            {
                return true;
            }
        }
        if (dimDataPoint == "$0.00") { return true; }
        if (dimDataPoint == "0 day") { return true; }


        if (dimDataPoint.Contains("span"))
        {
            string[] dimdataPoints = dimDataPoint.Split('<');
            if (dimdataPoints[0] == "0")
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks if the visual unit exists as a single value report.
    /// </summary>
    /// <param name="visualUnitId"></param>
    /// <returns></returns>
    public static bool IsVUExistAsSingleValueReport(int visualUnitId)
    {
        // Pass-through check for whether the report is used as a single-value report elsewhere.
        return VisualUnitDAL.IsVUExistAsSingleValueReport(visualUnitId);
    }

    /// <summary>
    /// Gets all available reports for the list.
    /// </summary>
    /// <param name="clientDtoRequest"></param>
    /// <param name="userContext"></param>
    /// <returns></returns>
    
    public static List<Utils.FoundationsResponse.BriefVisualUnitInfo> GetAllVisualUnits(Utils.FoundationsRequest.GetAllVisualUnits clientDtoRequest, DTO_User userContext)
    {


            // Builds display rows for every report the user may list, across all viewer types. Any
            // error is logged through UIHandleError, and the rows built so far are returned
            // instead of rethrowing.
            List<Utils.FoundationsResponse.BriefVisualUnitInfo> BriefVisualUnitInfoList = new List<Utils.FoundationsResponse.BriefVisualUnitInfo>();

            try
            {
                Request_GetVisualUnitsList request = new Request_GetVisualUnitsList();
                request.signedInUserId = userContext.Id;
                request.signedInUserType = userContext.UserTypeNum;
                request.searchstring=clientDtoRequest.searchstring;
                IEnumerable<DTO_BriefVisualUnitInfo> visualUnitInfoList = GetVisualUnitsList(request, userContext, Helper.VisualUnitViewerType.All);
                if (visualUnitInfoList != null)
                {
                    foreach (DTO_BriefVisualUnitInfo tempBVUInfo in visualUnitInfoList)
                    {
                        var id = tempBVUInfo.id;
                        var isSummary = true;

                    Utils.FoundationsResponse.BriefVisualUnitInfo viBVUInfoList = new Utils.FoundationsResponse.BriefVisualUnitInfo();

                    viBVUInfoList.id = id;

                    viBVUInfoList.name = tempBVUInfo.name;
                    viBVUInfoList.description = tempBVUInfo.description;
                    viBVUInfoList.isSummary = tempBVUInfo.isSummary;
                    viBVUInfoList.userId = tempBVUInfo.userId;
                    // The creator is looked up per report; a missing user shows "- unknown -".
                    DTO_User user = UserBL.GetUserShallowById(viBVUInfoList.userId);
                    if (user != null)
                    {
                        viBVUInfoList.createdBy = user.FirstName + " " + user.LastName;
                    }
                    else viBVUInfoList.createdBy = "- unknown -";

                    viBVUInfoList.privacyLock = tempBVUInfo.privacyLock;

                    viBVUInfoList.updatedByUserId = tempBVUInfo.updatedByUserId;

                    String privacyLockStr = "";
                    // Privacy values other than Private, Open and Locked leave the label empty.
                    switch (Helper.EnumParse<Helper.PrivacyLock>(viBVUInfoList.privacyLock, false))
                    {
                        case Helper.PrivacyLock.Private:
                            privacyLockStr = "Private";
                            break;

                        case Helper.PrivacyLock.Open:
                            privacyLockStr = "Open access";
                            break;
                        case Helper.PrivacyLock.Locked:
                            privacyLockStr = "Locked";
                            break;
                    }
                    string updatedOn = tempBVUInfo.lastUpdatedOn.ToString("MMM d, yyyy");
                    viBVUInfoList.createdOn = tempBVUInfo.createdOn.ToString("MMM d, yyyy");
                    string lastUpdatedMessageStr = "";

                    // The update clause appears only when an updater id is set; otherwise that
                    // part of the summary is empty.
                    if (viBVUInfoList.updatedByUserId > 0)
                    {
                        DTO_User objUpdatedByUser = UserBL.GetUserShallowById(viBVUInfoList.updatedByUserId);
                        if (objUpdatedByUser != null)
                        {
                            viBVUInfoList.updatedByUserName = objUpdatedByUser.FirstName + " " + objUpdatedByUser.LastName;
                        }
                        else viBVUInfoList.updatedByUserName = "- unknown -";
                        lastUpdatedMessageStr = "last updated by " + viBVUInfoList.updatedByUserName + " on " + updatedOn;
                    }

                    // lastUpdatedOn carries a full summary: "<privacy> <summary|detailed> report;
                    // <last updated clause>; Created by <name> on <date>", with dates shown as
                    // "MMM d, yyyy".
                    viBVUInfoList.lastUpdatedOn = string.Format("{0} {1} report; {2}; Created by {3} on {4}",
                        privacyLockStr, viBVUInfoList.isSummary ? "summary" : "detailed", lastUpdatedMessageStr, viBVUInfoList.createdBy, viBVUInfoList.createdOn);

                    viBVUInfoList.viewerType = tempBVUInfo.viewerType;

                    BriefVisualUnitInfoList.Add(viBVUInfoList);
                    }
                }
            }
            catch (System.Exception Exception)
            {
                ErrorHandler.UIHandleError(Exception, userContext.FullName + "clientDtoRequest:" + clientDtoRequest.ToString());
            }

            return BriefVisualUnitInfoList;

        
    }

    /// <summary>
    /// Deletes the temporary reports of the user.
    /// </summary>
    /// <param name="userid"></param>
    /// <returns></returns>
    public static Task DeleteTempVisualUnit(int userid)
        {
            // Deletes the user's preview reports synchronously and returns a completed task with
            // the data layer's count.
            VisualUnitDAL visualUnitDAL = new VisualUnitDAL();
            Int32 queryresult = visualUnitDAL.DeleteVisualUnitPreview(userid);

            return Task.FromResult<Int32>(queryresult);
        }

        
        /// <summary>
        /// Returns the full name for a positive id of an existing user, and an empty string
        /// otherwise.
        /// </summary>
        public static String GetVUUserByFullName(DTO_User currentUser, int UserId)
    {
        String str = string.Empty;
        
        if (UserId > 0)
        {
            DTO_User user = UserBL.GetUserShallowById(UserId);
            if (user != null)
            {
                    str = user.FullName;
            }
        }

        return str;

    }

    /// <summary>
    /// maps rubric detail on vu details.
    /// </summary>
    /// <param name="dtoVUDetail"></param>
    /// <param name="signinuserId"></param>
    static public void MapRubricDetails(DTO_VisualUnitDetail dtoVUDetail, int signinuserId)
    {
        // Prefers the user target and falls back to the default target. No rubric for that target
        // and user leaves the detail unchanged.
        int finder = dtoVUDetail.UserTargetId > 0 ? dtoVUDetail.UserTargetId : dtoVUDetail.DefaultTargetId;
        DTO_Rubric rubricResult = RubricBL.GetRubricByTargetAndUser(finder, signinuserId);
        if (rubricResult == null) return;
        dtoVUDetail.UserRubricId = rubricResult.Id;
        dtoVUDetail.UserRubric = rubricResult;
        // TargetInfo is set to the user target, which is null when only a default target exists.
        dtoVUDetail.UserRubric.TargetInfo = dtoVUDetail.UserTarget;
    }

    static string SanitizeHTML(string input)
    {
        // Removes every tag with a non-greedy match, then trims: "<b>5</b> " becomes "5". Null and
        // empty are returned as they are.
        if (string.IsNullOrEmpty(input)) return input;
            return Regex.Replace(input, "<.*?>", string.Empty).Trim();
    }

    static DataSet ConvertElasticResultToDataSet(DTO_ElasticSearchSQL result, string callerType)
    {
        // Every column is typed as string, and rows are added as object arrays in column order. A
        // null result, or one with null columns or rows, gives a DataSet with no tables.
        DataSet dataSet = new DataSet();
        try
        {
            if (result != null && result.Columns != null && result.Rows != null)
            {
                DataTable dataTable = new DataTable();

                foreach (Column column in result.Columns)
                {
                    dataTable.Columns.Add(column.Name, typeof(string));
                }

                foreach (List<object> row in result.Rows)
                {
                    // HTML is stripped only when callerType is exactly "Export"; this comparison
                    // is case-sensitive, unlike the lowercase checks used elsewhere.
                    if (callerType == "Export")
                    {
                        var updatedRow = row.Select(value => SanitizeHTML(value?.ToString())).ToArray();
                        dataTable.Rows.Add(updatedRow.ToArray());
                    }
                    else
                    {
                        dataTable.Rows.Add(row.ToArray());
                    }
                }

                dataSet.Tables.Add(dataTable);
            }
        }
        catch (Exception exception)
        {
            ErrorHandler.AppHandleError(exception, "Elastic Search Data converting to Dataset failed Exception: " + exception.Message, "", "");
            // Conversion failures are logged and rethrown as a FoundationsException with status
            // 500 and the original message and stack trace.
            throw new FoundationsException(HttpStatusCode.InternalServerError, exception.Message, exception.StackTrace, false);
        }
        return dataSet;
    }
}
}
