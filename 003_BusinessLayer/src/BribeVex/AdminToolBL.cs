/*
 * Business logic for admin tools: listing the tools a user can see, loading one tool with readable
 * parameter names, checking run permission, and running a tool's stored procedure. RunAdminTool is
 * the main path. It validates the submitted parameter strings by DbType, reloads the tool by Guid
 * through AdminToolDAL to get its procedure name, and writes an audit entry listing the
 * parameters. It then executes the procedure and turns the outcome into MessageResults.
 * FilteredRunAdminToolData and ConvertDataTableToObjectList reshape a returned DataSet into column
 * and row structures. Failures are logged through ErrorHandler with the user's name and proxy
 * master user name; the other methods rethrow, while RunAdminTool reports them in its result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Net.Http;
using System.Linq;
using System.Text;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using System.Diagnostics;
using Newtonsoft.Json;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class AdminToolBL
    {

        /// <summary>
        /// Key into Validation_err_message_hints; the value there is the text shown to the user for
        /// this error code.
        /// </summary>
        public const string ERR_UNABLE_TO_GET_PARAMETER = "PARAMETER NOT FOUND";

        /// <summary>
        /// Static and mutable, so one instance is shared by every caller of this class.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>{
                                                        { ERR_UNABLE_TO_GET_PARAMETER, "Sorry, Could not find parameters" }
                                                        };



        /// <summary>
        /// Forwards to AdminToolDAL.Initialize; a failure is logged and then thrown again to the
        /// caller.
        /// </summary>
        public static void Initialize(string moreinfo)
        {
            try
            {
                AdminToolDAL.Initialize();
            }
            catch (Exception ex)
            {
                // No user context exists here, so the user fields of the log entry are left empty.
                ErrorHandler.AppHandleError(ex, "exception in AdminToolBL Initialize: ", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Adds one ValidationResult per bad parameter to the results passed in and returns that
        /// same object. Parameters flagged IsNull skip every check, so an empty Value is accepted
        /// for them. Values arrive as strings and are checked against their DbType.
        /// </summary>
        private static ValidationResults Validate_RunAdminTool(DTO_AdminTool DTOAdminTool, ValidationResults results)
        {
            foreach (DTO_AdminToolParam param in DTOAdminTool.ParamList) 
            {  
                if (!param.IsNull) 
                { 
                    switch (param.DataType)
                    {
                        case DbType.Boolean:
                            // Only the exact strings "1" and "0" pass; "true", "True" or an empty
                            // value each add an error.
                            if (param.Value != "1" && param.Value != "0")
                            {
                                results.AddResult(new ValidationResult("Invalid Boolean value.", null, param.Name, param.Name, null));
                            }
                            break;
                        case DbType.DateTime:
                            // Check if the value is not null or empty and if it's a valid DateTime
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                results.AddResult(new ValidationResult("DateTime value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            else
                            {
                                // DateTime.TryParse follows the current thread culture, so whether
                                // a given text passes depends on the server's culture settings.
                                if (!DateTime.TryParse(param.Value, out _))
                                {
                                    results.AddResult(new ValidationResult("Invalid format for DateTime value.", null, param.Name, param.Name, null));
                                }
                            }
                            break;
                        case DbType.Decimal:
                            // Check if the value is not null or empty and if it's a valid decimal
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                results.AddResult(new ValidationResult("Decimal value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            else
                            {
                                // decimal.TryParse also follows the current culture and accepts
                                // group separators; under en-US "1,000.5" passes.
                                if (!decimal.TryParse(param.Value, out _))
                                {
                                    results.AddResult(new ValidationResult("Invalid format for Decimal value.", null, param.Name, param.Name, null));
                                }
                            }
                            break;
                        case DbType.Double:
                            // Check if the value is not null or empty and if it's a valid double
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                results.AddResult(new ValidationResult("Double value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            else
                            {
                                if (!double.TryParse(param.Value, out _))
                                {
                                    results.AddResult(new ValidationResult("Invalid format for Double value.", null, param.Name, param.Name, null));
                                }
                            }
                            break;
                        case DbType.Int32:
                            // Check if the value is not null or empty and if it's a valid integer
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                results.AddResult(new ValidationResult("Integer value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            else 
                            {
                                // Values outside the Int32 range fail here; "3000000000" fails as
                                // Int32 but passes as Int64 below.
                                if (!Int32.TryParse(param.Value, out _)) 
                                {
                                    results.AddResult(new ValidationResult("Invalid format for Integer value.", null, param.Name, param.Name, null));
                                }
                            }
                            break;
                        case DbType.Int64:
                            // Check if the value is not null or empty and if it's a valid long (Int64)
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                // Int64 parameters use the same messages as Int32, so the user
                                // cannot tell the two types apart from the text.
                                results.AddResult(new ValidationResult("Integer value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            else
                            {
                                if (!Int64.TryParse(param.Value, out _))
                                {
                                    results.AddResult(new ValidationResult("Invalid format for Integer value.", null, param.Name, param.Name, null));
                                }
                            }
                            break;
                        case DbType.AnsiString:
                        case DbType.String:
                        // Any DbType not listed above, for example Guid or Date, only has to be
                        // non-empty; no format check is done.
                        default:
                            // For strings, check if the value is not null or empty
                            if (string.IsNullOrEmpty(param.Value))
                            {
                                results.AddResult(new ValidationResult("String value cannot be empty.", null, param.Name, param.Name, null));
                            }
                            break;
                    }
                }
            }
               
            return results;
        }

        /// <summary>
        /// Returns whatever AdminToolDAL.GetAllAdminTools yields for this user; this layer does no
        /// filtering.
        /// </summary>
        public static List<DTO_AdminTool> GetAdminTools(DTO_User userContext)
        {
            List<DTO_AdminTool> lstAdminTool = new List<DTO_AdminTool>();

            try
            {
                AdminToolDAL dal = new AdminToolDAL();
                lstAdminTool = dal.GetAllAdminTools(userContext);
            }
            catch (Exception ex)
            {
                // The log entry carries the user's first and last name, and the proxy master user
                // name or an empty string when it is null.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            return lstAdminTool;
        }

        /// <summary>
        /// Loads one tool by its Guid string and returns it wrapped in DTO_GetAdminTool, with
        /// parameter names rewritten for display.
        /// </summary>
        public static DTO_GetAdminTool GetAdminTool(String AdminToolGuid, DTO_User userContext)
        {
            DTO_GetAdminTool getAdminTool = new DTO_GetAdminTool();

            try
            {
                int loggedInUserID = userContext.Id;

                AdminToolDAL dal = new AdminToolDAL();
                DTO_AdminTool adminTool = dal.GetAdminToolByGuid(ConvertToGuid(AdminToolGuid), userContext);

                // If the tool is not found or has no parameter list, it is stored as returned,
                // possibly null, with no renaming.
                if (adminTool?.ParamList != null)
                {
                    foreach (DTO_AdminToolParam param in adminTool.ParamList)
                    {
                        // Removes "@" and adds a space wherever a lowercase letter is followed by
                        // an uppercase one: "@StartDate" becomes "Start Date", "@userID" becomes
                        // "user ID", and "@XMLFile" stays "XMLFile" because it has no
                        // lowercase-to-uppercase boundary.
                        param.Name = System.Text.RegularExpressions.Regex.Replace(param.Name.Replace("@", ""), @"(?<=[a-z])(?=[A-Z])", " ").Trim();
                    }
                }
                
                getAdminTool.AdminTool = adminTool;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return getAdminTool;
        }

        /// <summary>
        /// An accessType of 1 needs the read-only run feature; any value above 1 needs the full run
        /// feature. Zero or a negative value always returns false. For example, accessType 2 for a
        /// user with only the read-only feature returns false.
        /// </summary>
        public static bool isAccessToRunAdminTool(DTO_User userContext, int accessType)
        {
            if (accessType == 1 && userContext.IsFeatureAllowed(Helper.HLOperation.AdminRunToolReadOnly))
                return true;
            else if (accessType > 1 && userContext.IsFeatureAllowed(Helper.HLOperation.AdminRunTool))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds the parameter text for the audit entry, one "[position] name (type): value; "
        /// chunk per parameter. A null Value prints as nothing after the colon.
        /// </summary>
        private static string SerializeDtoAdminToolParams(List<DTO_AdminToolParam> paramList)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var param in paramList)
            {
                sb.AppendFormat("[{0}] {1} ({2}): {3}; ", param.Position, param.Name, param.DataType, param.Value);
            }
            // An empty parameter list produces "none", so the audit text never ends right after
            // the colon.
            if (sb.Length == 0)
            {
                 sb.Append("none");
            }
                return sb.ToString();
        }

        /// <summary>
        /// Produces one list per DataTable, with one dictionary per row keyed by column name, in
        /// table and row order.
        /// </summary>
        public static List<List<Dictionary<string, object>>> ConvertDataTableToObjectList(DataSet ds)
        {
            var allTables = new List<List<Dictionary<string, object>>>();

            foreach (DataTable table in ds.Tables)
            {
                var tableList = new List<Dictionary<string, object>>();

                // A table with no rows still yields one dictionary with every column mapped to
                // null, so the caller still receives the column names.
                if (table.Rows.Count == 0)
                {
                    // If there are no rows, add an empty dictionary with column names as keys
                    var emptyRowDict = new Dictionary<string, object>();
                    foreach (DataColumn column in table.Columns)
                    {
                        emptyRowDict[column.ColumnName] = null;
                    }
                    tableList.Add(emptyRowDict);
                }
                else
                {
                    // Convert each DataRow in the table to a dictionary
                    foreach (DataRow row in table.Rows)
                    {
                        var rowDict = new Dictionary<string, object>();
                        foreach (DataColumn column in table.Columns)
                        {
                            // Database nulls reach the dictionary as DBNull.Value, unlike the
                            // placeholder row above, which holds C# null.
                            rowDict[column.ColumnName] = row[column] ?? DBNull.Value; // Handle nulls
                        }
                        tableList.Add(rowDict);
                    }
                }

                // Add this table's list to the collection of all tables
                allTables.Add(tableList);
            }

            return allTables;
        }

        /// <summary>
        /// Works on the DTO passed in and returns that same instance. Either an anonymous
        /// two-result-set object is appended to its dataSet, or a Fail message is appended to its
        /// MessageResults.
        /// </summary>
        public static DTO_RunAdminTool FilteredRunAdminToolData(DTO_RunAdminTool AdminTools)
        {
            // Check if the result sets hold any rows
            if (ValtaTo.Utilities.Helper.GetDataSetRowCount(AdminTools.AdminToolResults) > 0)
            {
                // The shape requires exactly two tables; a DataSet with one or three tables gets
                // the "Exactly two" Fail message instead.
                if (AdminTools.AdminToolResults.Tables.Count == 2)
                {
                    // Create 2 objects for the first and second result sets
                    var combinedResults = new
                    {
                        ResultSet1 = new
                        {
                            ColumnNames = AdminTools.AdminToolResults.Tables[0].Columns
                                                    .Cast<DataColumn>()
                                                    .Select(c => c.ColumnName)
                                                    .ToArray(),

                            RowData = AdminTools.AdminToolResults.Tables[0].Rows
                                                    .Cast<DataRow>()
                                                    .Select(r => AdminTools.AdminToolResults.Tables[0].Columns
                                                                    .Cast<DataColumn>()
                                                                    .ToDictionary(c => c.ColumnName, c => r[c]))
                                                    .ToArray()
                        },
                        ResultSet2 = new
                        {
                            ColumnNames = AdminTools.AdminToolResults.Tables[1].Columns
                                                    .Cast<DataColumn>()
                                                    .Select(c => c.ColumnName)
                                                    .ToArray(),

                            RowData = AdminTools.AdminToolResults.Tables[1].Rows
                                                    .Cast<DataRow>()
                                                    .Select(r => AdminTools.AdminToolResults.Tables[1].Columns
                                                                    .Cast<DataColumn>()
                                                                    .ToDictionary(c => c.ColumnName, c => r[c]))
                                                    .ToArray()
                        }
                    };
                    // Add the combined results to the DataSet
                    AdminTools.dataSet.Add(combinedResults);
                    
                }
                else
                {
                    // MessageResults is appended to rather than replaced, so any earlier messages
                    // remain.
                    AdminTools.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), "Exactly two Result Sets not returned by Stored Procedure.", Helper.Status.Fail, string.Empty));
                }
            }
            else
            {
                AdminTools.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), "No result sets returned by the Stored Procedure.", Helper.Status.Fail, string.Empty));
                
            }
            return AdminTools;
        }
        /// <summary>
        /// The submitted AdminTool supplies the parameter list, and the tool reloaded by Guid
        /// supplies only the procedure name. If the Guid matches no tool, the result comes back
        /// with no messages and no data.
        /// </summary>
        public static DTO_RunAdminTool RunAdminTool(DTO_AdminTool AdminTool, DTO_User userContext)
        {
            DTO_RunAdminTool dTO_RunAdminTool = new DTO_RunAdminTool();

            try
            {
                ValidationResults results = new ValidationResults();
                // Validation runs on the submitted values before any database access; if it fails,
                // nothing is audited or executed.
                results = Validate_RunAdminTool(AdminTool, results);

                if (results.IsValid)
                {
                    AdminToolDAL dal = new AdminToolDAL();
                    DTO_AdminTool dTO_AdminTool = dal.GetAdminToolByGuid(ConvertToGuid(AdminTool.Guid), userContext);

                    // if adminTool is not null
                    if (dTO_AdminTool != null)
                    { 
                        // we want to set the param value to null for audit log purpose if the flag is set
                        foreach (DTO_AdminToolParam param in AdminTool.ParamList)
                        {
                            // Clearing Value for IsNull parameters makes the audit text show an
                            // empty value and hands null to RunAdminProcedure.
                            if (param.IsNull)
                            {
                                param.Value = null;
                            }
                        }

                        string contentsAudit = string.Format("Admin Proc \"{0}\" was run with params: {1}", dTO_AdminTool.ToolSPName, SerializeDtoAdminToolParams(AdminTool.ParamList));
                        // The audit entry is written before execution, so it exists even if the
                        // procedure then throws.
                        AuditBL.AddAudit(userContext, AuditType.AdminRunTool, contentsAudit, null);                        
                        
                        dTO_RunAdminTool.AdminToolResults = dal.RunAdminProcedure(dTO_AdminTool.ToolSPName, AdminTool.ParamList);
                        // Success means a non-null DataSet whose first table has at least one row.
                        // A procedure that runs but returns no rows in its first table is reported
                        // as Failed.
                        if(dTO_RunAdminTool.AdminToolResults != null && dTO_RunAdminTool.AdminToolResults.Tables.Count > 0 && dTO_RunAdminTool.AdminToolResults.Tables[0].Rows.Count > 0)
                        {
                            dTO_RunAdminTool.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), "Successful", Helper.Status.Ok, string.Empty));
                            
                            // we set a service flag if the result set includes the field "InvalidationSuccess", for ex. exec sp_TranslationMapping_Populate                            
                            if (dTO_RunAdminTool.AdminToolResults.Tables[0].Columns.Contains("InvalidationSuccess")) 
                            {
                                // Only the first row is read. A DBNull in this column makes
                                // Convert.ToBoolean throw, and that surfaces through the catch
                                // below.
                                bool InvalidationSuccess = Convert.ToBoolean(dTO_RunAdminTool.AdminToolResults.Tables[0].Rows[0]["InvalidationSuccess"]);                                
                                if(InvalidationSuccess)
                                {
                                    // A true value calls UserDAL.RemoveAllToken and sets
                                    // InvalidationSuccess on the result.
                                    UserDAL.RemoveAllToken();
                                    dTO_RunAdminTool.InvalidationSuccess = true;
                                }    
                                else
                                {
                                    // The first message is replaced rather than a second one
                                    // appended, so the result carries Failed instead of
                                    // Successful.
                                    dTO_RunAdminTool.MessageResults[0] = new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), "Failed", Helper.Status.Fail, string.Empty);
                                }
                            }
                        }
                        else 
                        {
                            dTO_RunAdminTool.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), "Failed", Helper.Status.Fail, string.Empty));
                        }
                    }
                }
                else
                {
                    // The message list is replaced by the one built from the validation results by
                    // MessageResults.Populate.
                    dTO_RunAdminTool.MessageResults = MessageResults.Populate(results).Values.ToList();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, exceptions are not rethrown. The caller gets the
                // message in displayMessage and a Fail MessageResult whose last argument holds the
                // stack trace.
                dTO_RunAdminTool.displayMessage = ex.Message;
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                dTO_RunAdminTool.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToolResult.ToString(), ex.Message, Helper.Status.Fail, ex.StackTrace));
                return dTO_RunAdminTool;
            }
            return dTO_RunAdminTool;
        }

    }
}
