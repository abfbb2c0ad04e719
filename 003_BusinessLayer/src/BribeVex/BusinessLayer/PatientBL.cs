/*
 * Serves patient lookup requests and records patient-related actions, auditing each view or change
 * through AuditBL. PatientLookup decides whether the user may run the request, calls PatientDAL
 * and audits the view. ResponsePatientLookup then walks the returned DataSet, whose first table
 * lists the sections held in the later tables. It routes each section to a response field, to an
 * HTML table built by BuildPatientDataTable, or to a list built by BuildFTList or BuildCNList. The
 * other methods add a financial transaction and raise a location notification, add a case note,
 * update a procedure and fetch a timeline; each logs failures with the user's name and proxy, then
 * rethrows.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static ValtaTo.Utilities.Helper;
using AuditType = ValtaTo.CommonPlatform.AuditType;
using AppSettingDAL = Foundations.CommonPlatform.DataLayer.AppSettingDAL;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Apart from the hint map it holds no state, and each call creates its own PatientDAL.
    /// </summary>
    public class PatientBL
    {
        // "PatientKey": "65",
        // "PatientMRN": "P65656-12341234",
        // "AccessionNumber": "HN2719-12345",
        // "Context": "FinancialTransaction",
        // "ContextKey": "679645"

        public const string INVALID_REQUEST = "PATIENT LOOKUP FAILED";
        /// <summary>
        /// Maps the lookup failure message to the hint shown to the user.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {
            {INVALID_REQUEST, "Sorry, Patient Lookup Failed"},
        };

        /// <summary>
        /// When the request is refused, the method returns a result with no PatientData instead of
        /// throwing, so the refusal shows only in the audit trail and the empty result.
        /// </summary>
        public static DTO_PatientLookup PatientLookup(DTO_PatientLookupReq request, DTO_User userContext)
        {
            DTO_PatientLookup result = new DTO_PatientLookup();

            try
            {
                int userId = userContext.Id;
                bool global_patientSearch = userContext.IsFeatureAllowed(Helper.HLOperation.Global_PatientSearch);
                string auditMessage = "";

                bool proceedFurther = false;

                // A "search" requires the global patient search right
                if (request.lookupType == "search")
                {
                    if (global_patientSearch)
                        proceedFurther = true;
                }
                // For everything else we need the authentication
                else
                    proceedFurther = true;

                if (proceedFurther == false)
                {
                    // The refused attempt is still audited as a PatientRecordView before the empty
                    // result is returned.
                    auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} unauthorized attempt to view record [HLPatientMRN:{request.PatientKey}|MRN={request.PatientMRN}].";
                    AuditBL.AddAudit(userContext, AuditType.PatientRecordView, auditMessage);
                    return result;
                }

                // data layer call
                PatientDAL patLookupDAL = new PatientDAL();
                result.PatientData = patLookupDAL.PatientLookup(request.PatientMRN, request.AccessionNumber, request.PatientKey,
                    request.ContextKey, request.Context);

                // Picks the audit entry. A non-zero PatientKey or a non-empty MRN, together with
                // AccessionNumber exactly "", is a patient view: for example, PatientKey 65 with
                // no accession. Any accession number, a null one, or an empty key and MRN is
                // audited as an exam view keyed by ContextKey.
                if (((request.PatientKey != 0) || (request.PatientMRN != "")) && request.AccessionNumber == "")
                {
                    auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} viewed patient record [PatientMRN:{request.PatientKey}|MRN={request.PatientMRN}].";
                    AuditBL.AddAudit(userContext, AuditType.PatientRecordView, auditMessage);
                }
                else
                {
                    auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} viewed exam record [HLAccessionNumber:{request.ContextKey}|ACC={request.AccessionNumber}].";
                    AuditBL.AddAudit(userContext, AuditType.EncounterRecordView, auditMessage);
                }
            }
            catch (Exception exc)
            {
                // Logs with the user's full name and the proxy master name, or an empty string
                // when there is none, then rethrows the original exception.
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }


        /// <summary>
        /// PatientLookup, the date-format read and the JSON conversion run outside the try, so
        /// their exceptions reach the caller. Failures while building the sections are logged
        /// through UIHandleError, and the partly filled result is still returned.
        /// </summary>
        public static DTO_PatientLookupResponse ResponsePatientLookup(DTO_PatientLookupReq requestPatientLookup, DTO_User currentuser)
        {
            DTO_PatientLookupResponse result = new DTO_PatientLookupResponse();
            DTO_PatientLookup ptobject = PatientLookup(requestPatientLookup, currentuser);
            // The second argument is the format passed in case GlobalDateFormat has no value.
            string date_format = AppSettingDAL.AppSettingValue("GlobalDateFormat", "M/d/yyyy h:mm:ss tt");
            Dictionary<string, object> sickdata = Helper.DataSetToJSON(ptobject.PatientData, date_format);

            try
            {
                if (ptobject != null)
                {
                    DataSet ds = ptobject.PatientData;
                    // An empty DataSet leaves every field of the response at its default.
                    if (GetDataSetRowCount(ds) > 0)
                    {
                        StringBuilder patientDataAsHtml = new StringBuilder();
                        if (ds.Tables.Count > 0)
                        {
                            // Table 0 is an index: its row n, counting from 0, describes
                            // ds.Tables[n + 1]. With index rows "Patient", "Order" and
                            // "Financial", the sections are read from tables 1, 2 and 3. tableId
                            // moves forward once per index row, whatever branch runs.
                            int tableId = 1;
                            foreach (DataRow row in Helper.GetDataTableRows(ds.Tables[0]))
                            {
                                string tableheader = GetDataRowFieldValue(row, "LookupType");
                                string tableHeaderValue;
                                switch (tableheader)
                                {
                                    case "Patient":
                                        tableHeaderValue = BuildPatientDataTable(ds.Tables[tableId], currentuser);
                                        try
                                        {
                                            // The key and context come from the first row of the
                                            // Patient table. If either read throws, the error is
                                            // traced, the keys keep their defaults and pt is still
                                            // set from the HTML.
                                            result.patientkey = Helper.ConvertToInt32(GetDataRowFieldValue(ds.Tables[tableId].Rows[0], "PatientKey"));
                                            result.contextkey = Helper.ConvertToInt32(GetDataRowFieldValue(ds.Tables[tableId].Rows[0], "ContextKey"));
                                        }
                                        catch (Exception) { TracerHelper.Error("Tried to get patientkey or contextkey, it is not available. Check drillthrough configuration", "Platform", "ResponsePatientLookup"); }
                                        result.pt = tableHeaderValue;
                                        break;
                                    case "Order":
                                        result.procedures = BuildPatientDataTable(ds.Tables[tableId], currentuser);
                                        result.procedurelist = ds.Tables[tableId];
                                        break;
                                    // Both names fill the same workflow field, so when both appear
                                    // the later table wins.
                                    case "WorkflowState":
                                    case "Workflow":
                                        result.workflow = ds.Tables[tableId];
                                        break;
                                    case "Clinical":
                                        result.clinical = ds.Tables[tableId];
                                        break;
                                    case "Staff":
                                        result.staff = ds.Tables[tableId];
                                        break;
                                    case "VitalSigns":
                                        result.vitalsigns = ds.Tables[tableId];
                                        break;
                                    case "Inventory":
                                        result.inventory = ds.Tables[tableId];
                                        break;
                                    case "Financial":
                                        // The Financial and Case Notes lists are built onto
                                        // ptobject and copied to the response after the loop.
                                        BuildFTList(ref ptobject, ds.Tables[tableId], currentuser);
                                        break;
                                    case "Case Notes":
                                        BuildCNList(ref ptobject, ds.Tables[tableId], currentuser);
                                        break;
                                    default:
                                        // Section names not matched above are rendered
                                        // generically. The header div's id embeds the section
                                        // name, the "top" class goes only on table 1, and an Add
                                        // Transaction link is added when the index row's
                                        // FindSimilarPatients converts to 1. A section with no
                                        // rows gets a "No data found." div instead of a table.
                                        patientDataAsHtml.AppendFormat("<div id='patient-data-section-header-{0}' class='patient-data-section-header {1}'>{2} {3}</div>",
                                            tableheader, tableId == 1 ? "top" : "", tableheader, Helper.ConvertToInt32(GetDataRowFieldValue(row, "FindSimilarPatients")) == 1 ? "<div style='float:right'><a href='javascript:void(0);' onclick='valtaToPatientView.showAddTransaction();'>Add Transaction</a></div>" : "");
                                        if (Helper.GetDataTableRowCount(ds.Tables[tableId]) > 0)
                                            patientDataAsHtml.Append(BuildPatientDataTable(ds.Tables[tableId], currentuser));
                                        else
                                            patientDataAsHtml.Append("<div>No data found.</div>");
                                        break;
                                }
                                tableId++;
                            }
                        }
                        result.patientDataAsHtml = patientDataAsHtml.ToString();
                        // The offered transaction types depend only on the user's
                        // PatientLookup_AddTransaction right, not on whether a Financial section
                        // exists.
                        if (currentuser.IsFeatureAllowed(Helper.HLOperation.PatientLookup_AddTransaction))
                        {
                            result.allowedtransactiontypes = new List<string>();
                            result.allowedtransactiontypes.Add("Charge");
                            result.allowedtransactiontypes.Add("Credit");
                        }

                        // This method fills ptobject.ft only when a Financial section was present.
                        result.ft = ptobject.ft;

                        if (currentuser.IsFeatureAllowed(Helper.HLOperation.PatientLookup_AddCaseNote))
                        {
                            result.allowednotetypes = new List<string>();
                            result.allowednotetypes.Add("Financial");
                        }
                        result.notes = ptobject.ptnotes;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.UIHandleError(ex, currentuser.FirstName + currentuser.LastName);
            }

            return result;
        }
        /// <summary>
        /// Returns an empty string for a table with no rows. Header cells skip PatientKey and drop
        /// a two-character prefix when the second character is '_', so "1_Amount" becomes "Amount".
        /// Data cells keep the full column name in their id, with spaces replaced by underscores.
        /// </summary>
        private static string BuildPatientDataTable(DataTable dataTable, DTO_User curruser)
        {
            StringBuilder patientDataTableAsHtml = new StringBuilder();

            if (GetDataTableRowCount(dataTable) > 0)
            {
                patientDataTableAsHtml.Append("<table class='patient-data-table'>");
                // add header row
                patientDataTableAsHtml.Append("<tr class='patient-data-header'>");
                foreach (DataColumn column in Helper.GetDataTableColumns(dataTable))
                {
                    if (column.ColumnName == "PatientKey") { }  //skip the patientkey column
                    else
                        patientDataTableAsHtml.AppendFormat("<td class='left'>{0}</td>", column.ColumnName[1] == '_' ? column.ColumnName.Substring(2) : column.ColumnName);
                }
                patientDataTableAsHtml.Append("</tr>");

                // add data rows
                foreach (DataRow row in Helper.GetDataTableRows(dataTable))
                {
                    // Each row gets its Accession Number value as its id; if reading that field
                    // throws, the row is written without an id.
                    try
                    {
                        //Special case for procedure lookup row and find person section they have 1 as prefix header in column names 
                        patientDataTableAsHtml.AppendFormat("<tr id='{0}' class='patient-data-row'>", GetDataRowFieldValue(row, "Accession Number"));
                    }
                    catch (Exception)
                    {
                        patientDataTableAsHtml.Append("<tr class='patient-data-row'>");
                    }

                    // Cells follow the column order of the header so they line up. For ordinary
                    // cells the value is HTML-encoded, and the "hl-ui-editable" class is added
                    // only when the column name starts with '1' and the user holds
                    // PatientLookup_AddTransaction. For example, "1_Amount" for such a user yields
                    // class "left hl-ui-editable".
                    foreach (DataColumn column in Helper.GetDataTableColumns(dataTable))
                    {
                        if (column.ColumnName == "PatientKey") { }  //skip the patientkey column
                        else
                        {
                            // Any column whose lowercase name contains "birth" is parsed with
                            // DateTime.Parse and shown as MM/dd/yyyy, and DBNull gives an empty
                            // cell. A value that does not parse throws out of this method to the
                            // catch in ResponsePatientLookup.
                            if (column.ColumnName.ToLower().Contains("birth"))
                            {
                                if (!(row[column.ColumnName] is DBNull))
                                    patientDataTableAsHtml.AppendFormat("<td id='{0}' class='left'>{1}</td>", column.ColumnName, DateTime.Parse(row[column.ColumnName].ToString()).ToString("MM/dd/yyyy"));
                                else
                                    patientDataTableAsHtml.AppendFormat("<td id='{0}' class='left'></td>", column.ColumnName);
                            }
                            else
                            {
                                // When the CathpciModule setting is on, accession columns in rows
                                // with a non-empty Patientkey become links that open cathpci.aspx.
                                // The link target ends in "cathpci:{PatientKey}:{value}#section1",
                                // and the link text is the accession value.
                                if ((bool)AppSettingBL.GetAppSettingValue("CathpciModule", "no", false))
                                {
                                    // Build the cath link dynamically based on the application path
                                    if (column.ColumnName.ToLower().Contains("accession") && SafeGetDataRowFieldValue(row, "Patientkey", "") != "")
                                    {
                                        string URL = $"{ValtaTo.Utilities.Helper.GetFullyQualifiedApplicationPath()}/app/cathpci.aspx?";
                                        patientDataTableAsHtml.AppendFormat("<td class='left'><a onclick=\"javascript:window.open('{2}cathpci:{0}:{1}#section1', '_blank'); return true;\">{1}</a></td>",
                                            GetDataRowFieldValue(row, "PatientKey"), row[column.ColumnName].ToString(), URL);
                                    }
                                    else
                                        patientDataTableAsHtml.AppendFormat("<td id='{0}' class='left {2}'>{1}</td>", column.ColumnName.ToString().Replace(' ', '_'), System.Net.WebUtility.HtmlEncode(row[column.ColumnName].ToString()),
                                                                                                                                                            column.ColumnName[0] == '1' && curruser.IsFeatureAllowed(Helper.HLOperation.PatientLookup_AddTransaction) ? "hl-ui-editable" : "");

                                }
                                else
                                    patientDataTableAsHtml.AppendFormat("<td id='{0}' class='left {2}'>{1}</td>", column.ColumnName.ToString().Replace(' ', '_'), System.Net.WebUtility.HtmlEncode(row[column.ColumnName].ToString()),
                                                                                                                                                        column.ColumnName[0] == '1' && curruser.IsFeatureAllowed(Helper.HLOperation.PatientLookup_AddTransaction) ? "hl-ui-editable" : "");
                            }
                        }
                    }

                    patientDataTableAsHtml.Append("</tr>");
                }
                patientDataTableAsHtml.Append("</table>");
            }

            return patientDataTableAsHtml.ToString();
        }
        /// <summary>
        /// Each row becomes a DTO_CaseNote read from fixed column names. A missing column makes the
        /// DataRow indexer throw, which ends the section build in ResponsePatientLookup's catch.
        /// </summary>
        private static void BuildCNList(ref DTO_PatientLookup ptobject, DataTable cntable, DTO_User curruser)
        {
            ptobject.ptnotes = cntable.Rows.Cast<DataRow>().Select(row => new DTO_CaseNote
            {
                accessionnumber = row["AccessionNumber"].ToString(),
                notetype = row["CaseNoteType"].ToString(),
                note = row["Comment"].ToString(),
                who = row["ReviewedBy"].ToString(),
                when = row["ReviewDateTime"].ToString()
            }).ToList();
        }
        /// <summary>
        /// Rows are mapped by fixed column names, and Amount is kept as text in valuestring.
        /// </summary>
        private static void BuildFTList(ref DTO_PatientLookup ptobject, DataTable fttable, DTO_User curruser)
        {
            ptobject.ft = fttable.Rows.Cast<DataRow>().Select(row => new DTO_FinancialTransaction
            {
                accessionnumber = row["AccessionNumber"].ToString(),
                transactiontype = row["Type"].ToString(),
                cptcode = row["CPTCode"].ToString(),
                chargedescription = row["ChargeDescription"].ToString(),
                transactiondescription = row["Description"].ToString(),
                valuestring = row["Amount"].ToString(),
            }).ToList();

            // These allowed types stay on ptobject; the response's allowedtransactiontypes are set
            // separately in ResponsePatientLookup.
            if (curruser.IsFeatureAllowed(Helper.HLOperation.PatientLookup_AddTransaction))
            {
                ptobject.allowedfttypes = new();
                ptobject.allowedfttypes.Add("Credit");
                ptobject.allowedfttypes.Add("Charge");
            }
        }

        /// <summary>
        /// The DAL write runs first, with a fixed zero and two nulls. Status, audit and
        /// notification follow, so an exception in those later steps is rethrown after the
        /// transaction has already been written.
        /// </summary>
        public static Response_AddFinancialTransaction ProcedureAddFinancialTransaction(DTO_FinancialTransaction ftlist, DTO_User userContext)
        {
            Response_AddFinancialTransaction result = new Response_AddFinancialTransaction();
            PatientDAL ftDAL = new PatientDAL();
            string auditMessage = "";

            try
            {
                DataSet ds = ftDAL.ProcedureAddFinancialTransaction(null, ftlist.accessionnumber, ftlist.transactiontype, 0, ftlist.value, null, ftlist.transactiondescription);

                result.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.OK;
                result.ftlist.Add(ftlist);

                // A positive value is described as a charge; anything else, zero included, is a
                // credit. For example, 25 gives "charge for $25" and -25 gives "credit for $-25".
                auditMessage = $"{userContext.FirstName + " " + userContext.LastName} added a {(ftlist.value > 0 ? "charge" : "credit")} for ${ftlist.value} for Accession number: {ftlist.accessionnumber}.";

                AuditBL.AddAudit(userContext, AuditType.FT_AddTransaction, auditMessage);

                #region add notification

                DTO_NewNotification newNotification = new();
                newNotification.ObjectId = -1;
                newNotification.ObjectType = NotificationObjectType.Logs;
                newNotification.Action = NotificationAction.AddTransaction;
                newNotification.CreatedOn = DateTime.Now;
                newNotification.UpdatedOn = newNotification.CreatedOn;
                newNotification.ExpiredBy = DateTime.Now.AddDays(7);    // expires after 7 days
                newNotification.IssuerId = userContext.Id;
                // The first three characters of the accession number are the location code, so
                // "ABC1234" gives "ABC", and the code is resolved to that location's Id. An
                // accession number shorter than three characters makes Substring throw, and a
                // non-numeric Id makes int.Parse throw.
                string location = ftlist.accessionnumber.Substring(0, 3);
                newNotification.RecipientType = NotificationRecipientType.Location;
                newNotification.RecipientId = int.Parse(DimensionBL.GetAttributeValue("Locations", "Code", location, "Id"));
                newNotification.Message = auditMessage;
                newNotification.IncludeInEmail = Helper.ConvertToString('Y');
                NotificationDAL_New notificationDAL = new NotificationDAL_New();
                notificationDAL.CreateNewNotification(newNotification);

                #endregion add notification
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }
        /// <summary>
        /// The note is stamped with the current user and time before the DAL call. "Just Now" is
        /// the display text echoed back to the caller in cnlist.
        /// </summary>
        public static Response_AddCaseNote AddCaseNote(DTO_CaseNote cn, DTO_User userContext)
        {
            Response_AddCaseNote result = new Response_AddCaseNote();
            PatientDAL cnDAL = new PatientDAL();
            string auditMessage = "";

            try
            {
                cn.whoid = userContext.Id;
                cn.whenproper = System.DateTime.Now;
                cn.when = "Just Now";
                cn.who = userContext.FirstName + " " + userContext.LastName;

                DataSet ds = cnDAL.AddCaseNote(cn);

                result.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.OK;
                result.cnlist.Add(cn);

                // The P# part appears only when patientMRN is not empty: "P#:X A#:Y" versus
                // "A#:Y".
                auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} Added a Case Note [{(cn.patientMRN != string.Empty ? "P#:" + cn.patientMRN + " " : "")}A#:{cn.accessionnumber}].";

                AuditBL.AddAudit(userContext, AuditType.AddPatientLookupCaseNote, auditMessage);

                result.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.OK;
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Use ProcedureDAL.UpdateProcedure instead!!!
        /// </summary>
        /// <param name="proc"></param>
        /// <param name="userContext"></param>
        /// <returns></returns>

        public static Response_UpdatePatientProcedure UpdatePatientProcedure(DTO_Procedure proc, DTO_User userContext)
        {
            Response_UpdatePatientProcedure result = new Response_UpdatePatientProcedure();
            PatientDAL pDAL = new PatientDAL();
            string auditMessage = "";

            try
            {
                int responsecode = pDAL.UpdatePatientProcedure(proc, userContext);

                // The DAL reports success with 1. Any other code returns Failed with no audit
                // entry.
                if (responsecode == 1)
                {
                    result.Status.OperationStatus = MessageStatus.StatusType.OK;

                    auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} Attempted to update Procedure [{(proc.patientkey != string.Empty ? "P#:" + proc.patientkey + " " : "")}A#:{proc.procedureid}].";

                    AuditBL.AddAudit(userContext, AuditType.OrganizeStudySave, auditMessage);
                }
                else
                {
                    result.Status.OperationStatus = MessageStatus.StatusType.Failed;
                    // return here
                    return result;
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }

        /// <summary>
        /// Reads the timeline for the key and time window from PatientDAL. The view is audited only
        /// when PatientKey is non-zero.
        /// </summary>
        public static Response_PatientTimeline PatientTimeline(Request_PatientTimeline request, DTO_User userContext)
        {
            Response_PatientTimeline result = new Response_PatientTimeline();
            try
            {
                int userId = userContext.Id;
                string auditMessage = "";

                // data layer call
                PatientDAL pDAL = new PatientDAL();
                result.TimelineData = pDAL.PatientTimeline(request.PatientKey, request.startTime, request.endTime);

                result.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.OK;
                if (request.PatientKey != 0)
                {
                    auditMessage = $"{AuditBL.GetAuditStringForUser(userContext)} viewed patient Timeline [HLPatientKey:{request.PatientKey}].";
                    AuditBL.AddAudit(userContext, AuditType.PatientRecordView, auditMessage);
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;
        }
    }
}
