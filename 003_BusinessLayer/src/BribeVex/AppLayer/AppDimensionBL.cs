/*
 * Business-layer operations for "app dimensions": configurable tables whose columns are described
 * by field metadata rows fetched through AppDimensionDAL. Reads look up the dimension by its guid,
 * load its field metadata, find the primary-key field with GetPrimaryKeyName, and only then ask
 * the DAL for rows, one row, pulldown values or filtered pages. Add and edit build
 * DDTO_AppDimensionField objects from the metadata with SetAppDimensionField, fill their values
 * from the dynamic request row, and validate them with Validate_AppDimensionRow. Rows are written
 * inside a read-committed TransactionScope together with UpdateAppDimension, and audit lines are
 * written for the fields. Initialize must run before getAllDataMapperTools or DataMapperAction use
 * the shared static DataMapperToolsList, which DataMapperAction searches by key to pick the stored
 * procedure that receives the serialized payload.
 */
using System;
using System.Collections.Generic;
using ValtaTo.Utilities;
using System.Data;
using System.Web;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System.Diagnostics;
using System.Linq;
using ValtaTo.CommonPlatform;
using System.Net;
using System.Text.Json;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Holds no instance state: every member is static, and the only shared mutable state is
    /// DataMapperToolsList.
    /// </summary>
    public class AppDimensionBL
    {
        /// <summary>
        /// Process-wide cache of data mapper tools. It stays null until Initialize runs, after
        /// which it is never null. getAllDataMapperTools returns it as-is for ValtaToTSO users, and
        /// DataMapperAction looks tools up in it by key.
        /// </summary>
        public static List<DTO_DataMapperTool> DataMapperToolsList = null;

        /// <summary>
        /// Used as the FoundationsException message in DataMapperAction and as the key for its
        /// user-facing hint in Validation_err_message_hints.
        /// </summary>
        public const string ERR_INVALID_DATAMAPPERTOOL_CONFIGURATION = "ERROR in Data Mapper Tool: Incorrect configuration.";
        public const string ERR_GETTING_DIMENSION = "Getting Dimension Failed ";
        public const string ERR_GETTING_DIMENSION_VALUES = "Getting Dimension Values Failed ";
        public const string ERR_GETTING_DIMENSION_ROWS = "Getting Dimension Rows Failed";
        public const string ERR_ADDING_DIMENSION_ROWS = "Adding Dimension Rows Failed";
        public const string ERR_EDITING_DIMENSION_ROWS = "Editing Dimension Rows Failed";
        public const string ERR_FILTERING_DIMENSION = "Filtering Dimension Rows Failed";

        public AppDimensionBL()
        { }

        /// <summary>
        /// The DAL's static Initialize is called before any AppDimensionDAL instance is used, so
        /// that the instance queries run against defaultDatabase. The tool list is then loaded with
        /// a null user context.
        /// </summary>
        internal static void Initialize(string defaultDatabase)
        {
            AppDimensionDAL.Initialize(defaultDatabase);
            AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
            DataMapperToolsList = new List<DTO_DataMapperTool>();

            DataMapperToolsList = appDimensionDAL.GetAvailableDataMapperTools(null);
            // A null result from the DAL is replaced with an empty list so that later Where calls
            // on the cache do not throw.
            if (DataMapperToolsList == null)
            {
                DataMapperToolsList = new List<DTO_DataMapperTool>();
            }
        }

        /// <summary>
        /// Maps an error message constant to the hint shown to the user. ERR_GETTING_DIMENSION and
        /// ERR_GETTING_DIMENSION_VALUES have no entry, so looking them up with the indexer would
        /// throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            { ERR_INVALID_DATAMAPPERTOOL_CONFIGURATION, "Please contact Foundations System Admin" },
            { ERR_GETTING_DIMENSION_ROWS, "Sorry, Unable to get Row Dimensions" },
            { ERR_ADDING_DIMENSION_ROWS, "Sorry, Unable to Add Row Dimensions" },
            { ERR_EDITING_DIMENSION_ROWS, "Sorry, Unable to Edit Row Dimensions" },
            { ERR_FILTERING_DIMENSION, "Sorry, Unable to Filter Row Dimensions"}
        };



        /// <summary>
        /// Adds failures to the passed-in results and returns that same object, so callers can
        /// chain several calls into one collection. Computed fields are skipped entirely. For
        /// example, a required field described as "Region" with Value "" adds "Region cannot be
        /// empty." under the field's name.
        /// </summary>
        private static ValidationResults Validate_AppDimensionRow(int AppDimensionRowId, DTO_AppDimension AppDimension, List<DDTO_AppDimensionField> DDTOAppDimensionFields, ValidationResults results)
        {
            var appDimensionDAL = new AppDimensionDAL();

            foreach (var appdimfield in DDTOAppDimensionFields)
            {
                if (!appdimfield.Computed)
                {
                    if (!appdimfield.AllowEmptyOrNullValue && string.IsNullOrEmpty(appdimfield.Value))
                    {
                        results.AddResult(new ValidationResult(string.Format("{0} cannot be empty.", appdimfield.Description), null, appdimfield.Name, appdimfield.Name, null));
                    }

                    if (!appdimfield.AllowDuplicates)
                    {

                        // The full field list is fetched again for every field that disallows
                        // duplicates, only to find the key column name for the existence query.
                        var dimFields = appDimensionDAL.GetAppDimensionFields(Helper.ConvertToGuid(AppDimension.Guid));
                        // The row id goes to the DAL along with the table, column, value and key
                        // column. Adds pass -999999 because the new row has no id yet, and edits
                        // pass the real row id.
                        if (appDimensionDAL.IsAppDimensionFieldValueExists(AppDimension.TableName, appdimfield.Name, appdimfield.Value, BusinessLayer.AppDimensionBL.GetPrimaryKeyName(dimFields), AppDimensionRowId))
                        {
                            results.AddResult(new ValidationResult(string.Format("Value: '{0}' already exists.", appdimfield.Value), null, appdimfield.Name, appdimfield.Name, null));
                        }
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// Returns the FieldName of the first field whose PrimaryKey is exactly "Y" (the comparison
        /// is case-sensitive). It returns an empty string when no field qualifies, and callers take
        /// that as a reason to skip row queries and writes. A null list throws from Where.
        /// </summary>
        public static string GetPrimaryKeyName(List<DTO_AppDimensionField> dsAppDimFields)
        {
            var key = string.Empty;
            var row = dsAppDimFields.Where(p => p.PrimaryKey == "Y").FirstOrDefault();
            if (row != null)
            {
                key = row.FieldName;
            }
            return key;
        }
        /// <summary>
        /// Logs any DAL failure with the user's full name and rethrows with "throw;", so the
        /// original exception and stack reach the caller.
        /// </summary>
        public static List<DTO_AppDimension> GetAppDimensions(DTO_User userContext)
        {
            var returnList = new List<DTO_AppDimension>();

            try
            {
                AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
                returnList = appDimensionDAL.GetAllAppDimensions(userContext);
            }
            catch (Exception ex)
            {
                // The proxy master user name is passed as an empty string when it is null. The
                // same logging pattern repeats in the other methods below.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return returnList;
        }

        /// <summary>
        /// Only wraps the static DAL call: a failure is logged with the dimension name and then
        /// rethrown.
        /// </summary>
        public static void DisableDimension(string appDimensionName)
        {
            try
            {
                AppDimensionDAL.DisableDimension(appDimensionName);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, Helper.SafeToString("Failed to update app Dimension " + appDimensionName), "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Returns an empty DTO when the guid matches no dimension. Rows and the row count are
        /// filled only when a primary-key field exists. Item1 holds the requested page of rows and
        /// Item2 the count the DAL reports, while pageNumber and pageSize are passed through
        /// unchanged.
        /// </summary>
        public static DTO_GetAppDimensionValues GetAppDimensionValues(string AppDimensionGuid, DTO_User userContext, int pageNumber, int pageSize)
        {
            DTO_GetAppDimensionValues returnData = new DTO_GetAppDimensionValues();
            try
            {

                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(AppDimensionGuid);

                AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = appDimensionDAL.GetAppDimensionByGuid(guid);
                

                if (appDimension != null)
                {
                    // The DAL receives the trimmed copy built by FillDtoAppDimension, while the
                    // caller gets the dimension exactly as the DAL returned it.
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);

                    returnData.AppDimension = appDimension;
                    returnData.AppDimensionFields = appDimensionDAL.GetAppDimensionFields(guid);
                    string key = GetPrimaryKeyName(returnData.AppDimensionFields);
                    

                    if (!string.IsNullOrEmpty(key))
                    {
                        var AppDimensionRow = appDimensionDAL.GetAppDimensionRows(dsAppDimension, key, pageNumber, pageSize);
                        returnData.AppDimensionRows = AppDimensionRow.Item1;
                        returnData.AppDimensionRowCount = AppDimensionRow.Item2;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return returnData;
        }

        /// <summary>
        /// fetchSQL is a composite format string in which {0} is replaced by lookupKey. For example
        /// "SELECT Name FROM T WHERE Id = {0}" with 42 becomes "... WHERE Id = 42". Any other
        /// literal braces in the text must be doubled, or string.Format throws FormatException.
        /// </summary>
        public static object fetchFieldBySQL(string fetchSQL, int lookupKey){
            AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
            fetchSQL = string.Format(fetchSQL, lookupKey);
            return appDimensionDAL.fetchFieldBySQL(fetchSQL);
          }

        /// <summary>
        /// Copies exactly ten properties into a new DTO. Any other property of the source keeps its
        /// default value in the copy.
        /// </summary>
        private static DTO_AppDimension FillDtoAppDimension(DTO_AppDimension row)
        {
            DTO_AppDimension dsAppDimension = new DTO_AppDimension();

            dsAppDimension.Id = row.Id;
            dsAppDimension.Guid = row.Guid;
            dsAppDimension.Name = row.Name;
            dsAppDimension.Description = row.Description;
            dsAppDimension.TableName = row.TableName;
            dsAppDimension.FilterSQL = row.FilterSQL;
            dsAppDimension.SortBySQL = row.SortBySQL;
            dsAppDimension.Available = row.Available;
            dsAppDimension.AccessType = row.AccessType;
            dsAppDimension.DisplayRows = row.DisplayRows;

            return dsAppDimension;
        }

        /// <summary>
        /// Maps the metadata's FieldType text through the AppDimensionFieldType enum to a DbType.
        /// BOOLEAN, DATE, NUMBER and CURRENCY have their own cases, and every other member,
        /// PULLDOWN included, falls to DbType.String.
        /// </summary>
        private static DbType GetFieldDbType(DTO_AppDimensionField drRow)
        {
            var type = Helper.EnumParse<Helper.AppDimensionFieldType>(drRow.FieldType);
            
            switch (type)
            {
                case Helper.AppDimensionFieldType.BOOLEAN:
                    return DbType.Boolean;
                case Helper.AppDimensionFieldType.DATE:
                    return DbType.DateTime;
                case Helper.AppDimensionFieldType.NUMBER:
                    return DbType.Int32;
                case Helper.AppDimensionFieldType.CURRENCY:
                    return DbType.Decimal;
                default:
                    return DbType.String;
            }
        }
        /// <summary>
        /// Converts the metadata's flag columns to booleans with Helper.ConvertToBool and carries
        /// over the compute SQL. Value and OldValue are not set here; AddAppDimensionRow and
        /// EditAppDimensionRow fill them afterwards.
        /// </summary>
        private static DDTO_AppDimensionField SetAppDimensionField(DTO_AppDimensionField drRow)
        {
            DDTO_AppDimensionField appDimField = new DDTO_AppDimensionField();
            appDimField.Name = drRow.FieldName;
            appDimField.Description = drRow.FieldDescription;
            appDimField.AllowEmptyOrNullValue = Helper.ConvertToBool(drRow.AllowEmptyOrNullValue);
            appDimField.AllowDuplicates = Helper.ConvertToBool(drRow.AllowDuplicates);
            appDimField.UpdateFilters = Helper.ConvertToBool(drRow.UpdateFilters);
            appDimField.DataType = GetFieldDbType(drRow);
            appDimField.DefaultValue = drRow.DefaultValue;
            appDimField.Computed = Helper.ConvertToBool(drRow.Computed);
            appDimField.ComputedValue = drRow.ComputeSQL;
            appDimField.ComputedValueExt = drRow.ComputeSQLExt;
            return appDimField;
        }

        /// <summary>
        /// A row id of zero or less returns only the dimension and its fields with no row, which
        /// gives a caller the metadata it needs for an empty new-row form.
        /// </summary>
        public static DTO_DimensionRow GetAppDimensionRow(DTO_AppDimensionRow request, DTO_User userContext)
        {
            DTO_DimensionRow returnData = new DTO_DimensionRow();
            try
            {

                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(request.AppDimensionGuid);
                int AppDimensionRowId = request.AppDimensionRowId;

                AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = appDimensionDAL.GetAppDimensionByGuid(guid);

                if (appDimension != null)
                {
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);

                    returnData.AppDimension = appDimension;
                    returnData.AppDimensionFields = appDimensionDAL.GetAppDimensionFields(guid);

                    if (AppDimensionRowId > 0)
                    {
                        string key = GetPrimaryKeyName(returnData.AppDimensionFields);
                        if (!string.IsNullOrEmpty(key))
                        {
                            returnData.AppDimensionRow = appDimensionDAL.GetAppDimensionRow(dsAppDimension.TableName, AppDimensionRowId, key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return returnData;
        }
        
        /// <summary>
        /// The field is looked up by its id, independently of the dimension guid. Its FieldName is
        /// then queried against the guid dimension's table, and nothing is returned when either
        /// lookup yields null.
        /// </summary>
        public static DTO_GetAppDimensionFieldPulldownValues GetAppDimensionFieldPulldownValues(DTO_AppDimensionFieldPulldownValuesRequest request, DTO_User userContext)
        {
            DTO_GetAppDimensionFieldPulldownValues returnData = new DTO_GetAppDimensionFieldPulldownValues();
            try
            {

                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(request.AppDimensionGuid);

                AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = appDimensionDAL.GetAppDimensionByGuid(guid);
                

                if (appDimension != null)
                {
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);

                    DTO_AppDimensionField appDimensionField = appDimensionDAL.GetAppDimensionField(request.AppDimensionFieldId);
                    

                    if (appDimensionField != null)
                    {
                        returnData.AppDimensionFieldPulldownValues = appDimensionDAL.GetAppDimensionFieldPulldownValues(dsAppDimension.TableName, appDimensionField.FieldName);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return returnData;
        }

        /// <summary>
        /// Unlike the read methods, this one does not rethrow. Every failure ends up as a Failed
        /// MessageResult inside the returned DTO_Status.
        /// </summary>
        public static DTO_Status AddAppDimensionRow(DTO_EditAppDimensionRow request, DTO_User userContext)
        {
            DTO_Status result = new DTO_Status();

            try
            {
                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(request.AppDimensionGuid);
                dynamic appDimensionRow = request.AppDimensionRow;
                string details = "";
                var detailsList = new List<string>();
                var DimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = DimensionDAL.GetAppDimensionByGuid(guid);

                // The script-tag check runs on the string form of the row's Value member before
                // the dimension check. A match throws, and the catch below turns that into a
                // Failed message.
                if (appDimensionRow.Value != null && HelperBL.containsScriptTag(appDimensionRow.Value.ToString()))
                {
                    throw new Exception("Input contains forbidden <script> tag.");
                }

                if (appDimension != null)
                {
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);

                    var DDTOAppDimensionFields = new List<DDTO_AppDimensionField>();
                    var editableAppDimensionFields = new List<DDTO_AppDimensionField>();
                    var dsAppDimensionFields = DimensionDAL.GetAppDimensionFields(guid);
                    // Every field that is viewable or computed gets a value and is passed to the
                    // insert, but only the editable ones are collected for validation (see the
                    // check further down).
                    var appDimensionFields = dsAppDimensionFields.Where(p => p.ViewableInUI == "Y" || p.Computed == "Y").ToList();
                    foreach (var appDimField in appDimensionFields)
                    {
                        DDTO_AppDimensionField ddtoField = new DDTO_AppDimensionField();
                        ddtoField = SetAppDimensionField(appDimField);
                        
                        // If reading a field fails for any reason, such as a missing member on the
                        // dynamic row or a FieldType the enum parse rejects, that field gets an
                        // empty value instead of aborting the whole add.
                        try
                        {
                            var fieldType = Helper.EnumParse<Helper.AppDimensionFieldType>(appDimField.FieldType);

                            // Fields without a default take the sent value as it is. Fields with a
                            // default fall back to that default when the sent value is empty.
                            if (string.IsNullOrEmpty(ddtoField.DefaultValue))
                            {
                                ddtoField.Value = ExtractFieldValue(appDimensionRow, ddtoField, fieldType);
                            }
                            else
                            {
                                ddtoField.Value = GetFieldValueOrDefault(appDimensionRow, ddtoField, fieldType);
                            }
                        }
                        catch (Exception ex)
                        {
                            ddtoField.Value = string.Empty;
                        }
                        DDTOAppDimensionFields.Add(ddtoField);

                        if (appDimField.Editable == "Y")
                        {
                            editableAppDimensionFields.Add(ddtoField);
                        }

                        // One audit line per field is built here but written only after the insert
                        // reports at least one row, inside the transaction.
                        details = "{0} added dimension record:{1} for [{2} : {3} ].]";
                        details = string.Format(details, AuditBL.GetAuditStringForUser(userContext), dsAppDimension.Name, ddtoField.Description, ddtoField.Value);
                        detailsList.Add(details);
                    }

                    // -999999 stands in for the row id because the row does not exist yet. Only
                    // editable fields are validated.
                    ValidationResults results = Validate_AppDimensionRow(-999999, dsAppDimension, editableAppDimensionFields, new ValidationResults());
                    if (results.IsValid)
                    {
                        var key = GetPrimaryKeyName(dsAppDimensionFields);
                        // When no primary key is found, nothing is written and no success or
                        // failure message is added.
                        if (!string.IsNullOrEmpty(key))
                        {
                            // The insert, UpdateAppDimension and the audit writes share one
                            // read-committed scope. An exception before Complete disposes the
                            // scope uncommitted and rolls all of them back.
                            TransactionOptions opt = BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, opt))
                            {

                                int AppDimRow = DimensionDAL.AddAppDimensionRow(dsAppDimension.TableName, DDTOAppDimensionFields, key, userContext);
                                // status is set to "Success" only when the DAL reports at least
                                // one inserted row. Complete is still called when the count is
                                // lower.
                                if (AppDimRow >= 1)
                                {
                                    result.status = "Success";
                                    int saveresult2 = DimensionDAL.UpdateAppDimension(dsAppDimension.Id);
                                    foreach (var auditDetails in detailsList)
                                    {
                                        AuditBL.AddAudit(userContext, AuditType.CloudAppDimension, auditDetails);
                                    }
                                }
                                scope.Complete();
                            }
                            // This message is added after the scope closes, whatever the insert
                            // count was.
                            result.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.AppDimension.ToString(), "Dimension row added successfully", Helper.Status.Success, string.Empty));
                        }
                    }
                    else
                    {
                        // Replaces the message list with one message per validation failure and
                        // leaves status unset.
                        result.MessageResults = MessageResults.Populate(results).Values.ToList<MessageResult>();
                    }
                }
            }
            catch (Exception ex)
            {
                result.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.AppDimension.ToString(), ex.Message, Helper.Status.Failed, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
            }
            return result;
        }
        
        /// <summary>
        /// A PULLDOWN value arrives as an object, so its Value member is read. Other types are
        /// converted directly. After NormalizeFieldValue, an empty "Available" field becomes
        /// "false". For example, "\"East\"" yields "East" and "null" yields "" (or "false" for
        /// Available).
        /// </summary>
        private static string ExtractFieldValue(dynamic appDimensionRow, DDTO_AppDimensionField ddtoField, Helper.AppDimensionFieldType fieldType)
        {
            string result;

            var AppDimensionFieldValue = appDimensionRow[ddtoField.Name];

            if (fieldType == Helper.AppDimensionFieldType.PULLDOWN)
            {
                result = Helper.ConvertToString(AppDimensionFieldValue.Value);
            }
            else
            {
                result = Helper.ConvertToString(AppDimensionFieldValue);
            }

            result = NormalizeFieldValue(result);

            return string.IsNullOrEmpty(result) && ddtoField.Name == "Available"
                ? "false"
                : result;
        }

        /// <summary>
        /// Returns the sent value only when it is non-empty and differs from the default, and
        /// returns DefaultValue otherwise. With a default of "0": sent "" gives "0", sent "5" gives
        /// "5", and sent "0" gives "0". The raw member is converted directly whatever fieldType is.
        /// </summary>
        private static string GetFieldValueOrDefault(dynamic appDimensionRow, DDTO_AppDimensionField ddtoField, Helper.AppDimensionFieldType fieldType)
        {
            var AppDimensionFieldValue = appDimensionRow[ddtoField.Name];
            string stringConvert = Helper.ConvertToString(AppDimensionFieldValue);
            var result = NormalizeFieldValue(stringConvert);

            if (!string.IsNullOrEmpty(result) &&
                result != ddtoField.DefaultValue)
            {
                return string.IsNullOrEmpty(result) && ddtoField.Name == "Available" ? "false" : result;
            }

            return ddtoField.DefaultValue;
        }

        /// <summary>
        /// Trims all leading and trailing double quotes first and whitespace second, so the order
        /// matters. For example, ' "x"' has no leading quote before its space, loses only the
        /// trailing quote, and ends as "x with its opening quote kept. The literal text "null"
        /// becomes empty, so a JSON null and an empty value look the same.
        /// </summary>
        private static string NormalizeFieldValue(string value)
        {
            if (string.IsNullOrEmpty(value))
              return string.Empty;

            var normalized = value.TrimStart('\"').TrimEnd('\"').Trim();
            return normalized == "null" ? string.Empty : normalized;
        }
        /// <summary>
        /// Works only on editable fields and only for a row id above zero; otherwise it returns a
        /// status with no messages. Each field is compared with its stored value. Only changed
        /// fields are validated and audited, but all editable fields are sent to the DAL edit.
        /// </summary>
        public static DTO_Status EditAppDimensionRow(DTO_EditAppDimensionRow request, DTO_User userContext)
        {
            DTO_Status result = new DTO_Status();
            List<ValidationResults> results = new List<ValidationResults>();

            try
            {
                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(request.AppDimensionGuid);
                int AppDimensionRowId = request.AppDimensionRowId;
                dynamic AppDimensionRow = request.AppDimensionRow;

                List<string> detailsList = new List<string>();
                ValidationResults vRes = new ValidationResults();

                if (AppDimensionRow.Value != null && HelperBL.containsScriptTag(AppDimensionRow.Value.ToString()))
                {
                    throw new Exception("Input contains forbidden <script> tag.");
                }

                var DimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = DimensionDAL.GetAppDimensionByGuid(guid);


                if (appDimension != null)
                {
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);

                    if (AppDimensionRowId > 0)
                    {
                        var DDTOAppDimensionFields = new List<DDTO_AppDimensionField>();
                        var dsAppDimensionFields = DimensionDAL.GetAppDimensionFields(guid);
                        var appDimensionFields = dsAppDimensionFields.Where(p => p.Editable == "Y").ToList();


                        var key = GetPrimaryKeyName(dsAppDimensionFields);
                        foreach (var appDimField in appDimensionFields)
                        {
                            DDTO_AppDimensionField ddtoField = new DDTO_AppDimensionField();
                            ddtoField = SetAppDimensionField(appDimField);

                            try
                            {
                                // The same normalization as NormalizeFieldValue, written inline:
                                // surrounding quotes are trimmed first, then whitespace, then
                                // "null" becomes empty.
                                ddtoField.Value = Helper.ConvertToString(AppDimensionRow[ddtoField.Name]).TrimStart('\"').TrimEnd('\"');
                                ddtoField.Value = ddtoField.Value?.Trim();
                                if (ddtoField.Value == "null")
                                {
                                    ddtoField.Value = string.Empty;
                                }
                            }
                            catch (Exception ex)
                            {
                                ddtoField.Value = string.Empty;
                            }

                            // One DAL read per field. The comparison below is an ordinal string
                            // comparison, so any difference in text form between the sent value
                            // and the stored value counts as a change.
                            ddtoField.OldValue = DimensionDAL.GetAppDimOldValue(dsAppDimension.TableName, ddtoField.Name, AppDimensionRowId, key);
                            
                            DDTOAppDimensionFields.Add(ddtoField);
                            
                            if (ddtoField.Value != ddtoField.OldValue)
                            {
                                // Each changed field is validated on its own, with the real row
                                // id, and every failing field contributes its own
                                // ValidationResults entry.
                                vRes = Validate_AppDimensionRow(request.AppDimensionRowId, dsAppDimension, new List<DDTO_AppDimensionField> { ddtoField }, new ValidationResults());
                                if (!vRes.IsValid)
                                {
                                    results.Add(vRes);
                                }

                                string details = "{0} edited dimension table record for dimension: {1} on field: [{2} : {3} ]. Old value : [{4}]";
                                details = string.Format(details, AuditBL.GetAuditStringForUser(userContext), dsAppDimension.Name, ddtoField.Description, ddtoField.Value, ddtoField.OldValue);
                                detailsList.Add(details);
                            }
                        }

                        // The row is written only if no changed field failed validation. Otherwise
                        // status is Failed and the validation messages follow the generic failure
                        // message.
                        if (results.Count <= 0)
                        {
                            if (!string.IsNullOrEmpty(key))
                            {
                                TransactionOptions opt = BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, opt))
                                {
                                    // The edit, the filter updates for fields flagged
                                    // UpdateFilters, and UpdateAppDimension run in one scope. When
                                    // editstatus is below 1, Complete is never called and
                                    // disposing the scope rolls back.
                                    int editstatus = DimensionDAL.EditAppDimensionRow(dsAppDimension.TableName, AppDimensionRowId, DDTOAppDimensionFields, key, userContext);
                                    if (editstatus >= 1)
                                    {
                                        //Update historical information for edit
                                        foreach (var field in DDTOAppDimensionFields)
                                        {
                                            if (field.UpdateFilters) DimensionDAL.UpdateVUDetail_Filter_DimensionUpdate(dsAppDimension.TableName, AppDimensionRowId, field, key);
                                        }

                                        int saveresult2 = DimensionDAL.UpdateAppDimension(dsAppDimension.Id);
                                        // The scope commits before saveresult2 is checked, so the
                                        // edit persists even when the dimension update reports no
                                        // rows. In that case status stays unset and no success
                                        // message is added.
                                        scope.Complete();
                                        if (saveresult2 >= 1)
                                        {
                                            result.status = Helper.ConvertToString(Nest.Status.Success);
                                            result.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.FilterAppDimension.ToString(), "Dimension row updated successfully", Helper.Status.Success, string.Empty));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            result.status = Helper.ConvertToString(Helper.Status.Failed);
                            result.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.FilterAppDimension.ToString(), "Failed to update AppDimension ", Helper.Status.Failed, string.Empty));
                        }

                        // Audit lines are written after the transaction has ended, and only when
                        // status holds the text "Success".
                        if (result.status == "Success")
                        {
                            foreach (var details in detailsList)
                            {
                                AuditBL.AddAudit(userContext, AuditType.CloudAppDimension, details);
                            }
                        }

                        // Adds one message per validation failure after any status message.
                        foreach (ValidationResults r in results)
                        {
                            var messageResults = MessageResults.Populate(r).Values.ToList<MessageResult>();
                            result.MessageResults.AddRange(messageResults);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and reports it as a Failed message with its stack trace
                // instead of rethrowing.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                result.status = Helper.ConvertToString(Helper.Status.Failed);
                result.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.FilterAppDimension.ToString(), ex.Message, Helper.Status.Failed, ex.StackTrace));
            }
            return result;
        }

        /// <summary>
        /// Pages default to page 1 with 10 rows. The field metadata is fetched twice: one copy is
        /// returned to the caller, and the other is turned into the viewable-or-computed DDTO list
        /// handed to the DAL.
        /// </summary>
        public static DTO_FilterAppDimensionValues FilterAppDimensionValues(DTO_FilterAppDimensionValues request, DTO_User userContext, int pageNumber = 1, int pageSize = 10)
        {
            DTO_FilterAppDimensionValues returnData = new DTO_FilterAppDimensionValues();

            try
            {
                int UserId = userContext.Id;
                Guid guid = Helper.ConvertToGuid(request.AppDimensionGuid);

                AppDimensionDAL appDimensionDAL = new AppDimensionDAL();
                DTO_AppDimension appDimension = appDimensionDAL.GetAppDimensionByGuid(guid);

                if (appDimension != null)
                {
                    DTO_AppDimension dsAppDimension = FillDtoAppDimension(appDimension);
                    

                    returnData.AppDimension = appDimension;
                    returnData.AppDimensionFields = appDimensionDAL.GetAppDimensionFields(guid);

                    var DDTOAppDimensionFields = new List<DDTO_AppDimensionField>();
                    var dsAppDimensionFields = appDimensionDAL.GetAppDimensionFields(guid);
                    var appDimensionFields = dsAppDimensionFields.Where(p => p.ViewableInUI == "Y" || p.Computed == "Y").ToList();
                    foreach (var appDimField in appDimensionFields)
                    {
                        DDTO_AppDimensionField ddtoField = new DDTO_AppDimensionField();
                        ddtoField = SetAppDimensionField(appDimField);
                        DDTOAppDimensionFields.Add(ddtoField);
                    }


                    string key = GetPrimaryKeyName(returnData.AppDimensionFields);
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Passes the dimension's own FilterSQL and DisplayRows along with the
                        // request's search text and sort, plus the paging arguments. Item1 holds
                        // the rows and Item2 the count.
                        var AppDimensionRow = appDimensionDAL.GetAppDimensionRowsByFilter(dsAppDimension, dsAppDimension.TableName, DDTOAppDimensionFields,
                            key, dsAppDimension.FilterSQL, request.SearchText, request.SortDir, request.SortField, dsAppDimension.DisplayRows, pageNumber, pageSize);
                        returnData.AppDimensionRowsRes = AppDimensionRow.Item1;
                        returnData.AppDimensionRowCount = AppDimensionRow.Item2;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return returnData;
        }

        /// <summary>
        /// ValtaToTSO users get the list cached by Initialize, which is null if Initialize has not
        /// run. Every other user triggers a DAL query with their own context on each call.
        /// </summary>
        public static List<DTO_DataMapperTool> getAllDataMapperTools(DTO_User userContext)
        {

            var appDimensionDAL = new AppDimensionDAL();
            if (userContext.UserTypeNum == Helper.UserType.ValtaToTSO) 
                return DataMapperToolsList;
            else
            {
                var availableDataMapperTools = appDimensionDAL.GetAvailableDataMapperTools(userContext);
                return availableDataMapperTools;

            }

        }

        public static object DataMapperAction(DTO_keyValues payload, DTO_User userContext)
        {
            try
            {

                // The caller's id overwrites any userId the payload carried before it is
                // serialized.
                payload.userId = userContext.Id;
                // Payloads flagged isDataMapper are serialized with System.Text.Json and all
                // others with Newtonsoft.Json. The two libraries can differ in property naming and
                // in how they handle null values and nested objects.
                var jsonStr = payload.isDataMapper ? JsonSerializer.Serialize(payload): Newtonsoft.Json.JsonConvert.SerializeObject(payload);

                var appDimensionDAL = new AppDimensionDAL();
                // Picks the first cached tool whose key equals the payload's key. The cache must
                // have been filled by Initialize, because a null list makes Where throw.
                var dataMapper = DataMapperToolsList.Where(x => x.key.Equals(payload.key)).FirstOrDefault();
                TracerHelper.Info("DataMapper PayLoad::: " + jsonStr, "Platform", "DataMapperAction");
                // The audit line is written before the tool is checked. An unknown key is
                // therefore still audited, with the tool name formatted as empty.
                string details = string.Format("{0} is launching {1} tool with action: {2}",
                userContext.FullName, dataMapper?.Value, payload.action);
                AuditBL.AddAudit(userContext, AuditType.DataMapper, details);
                if (dataMapper != null)
                {
                    // The matched tool's StoredProc receives the serialized JSON, and the DAL's
                    // result is returned untyped.
                    return appDimensionDAL.AppDataMapperToolAction(dataMapper.StoredProc, jsonStr);
                }
                else
                {
                    // An unknown key becomes an HTTP 500 FoundationsException carrying the
                    // configuration error and its hint. The catch below logs it and rethrows it.
                    throw new FoundationsException(HttpStatusCode.InternalServerError, ERR_INVALID_DATAMAPPERTOOL_CONFIGURATION, Validation_err_message_hints[ERR_INVALID_DATAMAPPERTOOL_CONFIGURATION]);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure together with the attempted action, then rethrows the original
                // exception unchanged.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, " (FormsEngine Error: Action performed:" + payload.action + ")");
                throw;
            }
        }
    }
}
