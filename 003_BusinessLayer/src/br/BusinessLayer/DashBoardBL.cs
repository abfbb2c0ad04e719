/*
 * Business rules for workspaces (dashboards): creating, editing, deleting and detaching them,
 * resolving fixed pseudo-workspaces, listing and reordering their visual units, and emailing a
 * workspace as a PDF. Each public operation follows the same path: check the user's feature
 * permission from the DTO_User, run the private Validate_* checks into one ValidationResults, then
 * make the DashBoardDAL and UserDashBoardDAL writes inside one read-committed TransactionScope
 * that is completed only when the data layer reports success. Results go back as MessageResult
 * lists with Green, Amber or Red status. Unexpected exceptions are logged through ErrorHandler and
 * rethrown, except in the email task, which logs them and returns. Initialize must run first,
 * because it sets the shared static database name and initialises the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using System.Transactions;
using ValtaTo.BusinessLayer.Utils;


using System.IO;

namespace ValtaTo.BusinessLayer {
    /// <summary>
    /// All members are static, so the class holds no per-request state; the only mutable shared
    /// value is defaultDatabase, which every caller in the process sees.
    /// </summary>
    public class DashBoardBL {
        /// <summary>
        /// Set only by Initialize; it stays null until that call succeeds.
        /// </summary>
        private static string defaultDatabase = null;




        /// <summary>
        /// Names of rule sets for the three write operations, kept as constants so every caller
        /// uses the same string.
        /// </summary>
        public const string Ruleset_AddNewDashBoard = "AddNewDashBoard";
        public const string Ruleset_EditDashBoard = "EditDashBoard";
        public const string Ruleset_DetachDashBoard = "DetachDashBoard";


        /// <summary>
        /// Error texts that double as keys of Validation_err_message_hints; changing one of these
        /// strings also changes which hint is found for it.
        /// </summary>
        public const string ERR_INVALID_WORKSPACE_INPUT = "Invalid Workspace Details";
        public const string VALIDATION_FAILED_DUPLICATE_WORKSPACE_NAME = "Workspace with the same name already exists";
        public const string ERR_WORKSPACE_NOT_CREATED = "WORKSPACE NOT CREATED";
        public const string ERR_CAN_NOT_SORT = "ERR CANNOT SORT";
        public const string ERR_WORKSPACE_NOT_FOUND = "WORKSPACE NOT FOUND";
        public const string ERR_DETACH_WORKSPACE_FAILED = "DETACH WORKSPACE FAILED";
        public const string ERR_WORKSPACE_DETAILS_NOT_VALID = "WORKSPACE DETAILS NOT VALID";
        public const string ERR_DETACHED_WORKSPACE_NOT_ALLOWED = "DETACH WORKSPACE NOT ALLOWED";
        public const string ERR_WORKSPACE_UNAUTHORISED_ACCESS = "UNAUTHORISED ACCESS";
        /// <summary>
        /// Has no entry in the hint dictionary, so a lookup by this key finds nothing.
        /// </summary>
        public const string ERR_LOCK_ALL_REPORTS_FAILED = "LOCKING ALL REPORTS FAILED.";

        public const string ERR_EDITDASHBOARD_WORKSPACE_NOT_ALLOWED = "EDITING PERMISSION NOT GRANTED";
        public const string ERR_DELETE_WORKSPACE_FAILED = "DELETING WORKSPACE FAILED.";
        public const string ERR_INVALID_DETACH_REQUEST = "Invalid Detach Request";


        /// <summary>
        /// Built when the type is initialised, so the limits are written into the text; if the
        /// checks in Validate_Name or Validate_Description change, these texts do not follow.
        /// </summary>
        public static string VALIDATION_FAILED_WORKSPACE_NAME_TOO_LONG = "Workspace Name should be " + 50.ToString() + " characters or less";
        public static string VALIDATION_FAILED_WORKSPACE_NAME_CONTAINS_SPECIAL_CHARS = "Workspace Name should not contain special characters";
        public static string VALIDATION_FAILED_WORKSPACE_DESCRIPTION_TOO_LONG = "Workspace Name should be " + 255.ToString() + " characters or less";
        public static string VALIDATION_FAILED_WORKSPACE_NAME_EMPTY = "Workspace Name should not be empty.";
        public static string VALIDATION_FAILED_WORKSPACE_DESCRIPTION_EMPTY = "Workspace Description should not be empty.";
        public static string VALIDATION_FAILED_WORKSPACE_ACCESS_LEVEL_INVALID_VAL = "Workspace Access Level invalid.";
        /// <summary>
        /// Maps each message constant to a user-facing hint. Static initialisers run in textual
        /// order, so this dictionary must stay below the fields it uses as keys, or those keys
        /// would still be null. The initializer throws on a repeated key, so two constants with
        /// identical text would make the whole class fail to load.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        { { VALIDATION_FAILED_DUPLICATE_WORKSPACE_NAME, "Try using another name for Workspace."},
          { VALIDATION_FAILED_WORKSPACE_NAME_EMPTY, "Try filling the name for workspace."},
          { VALIDATION_FAILED_WORKSPACE_NAME_TOO_LONG, "Try using shorter name for Workspace."},
          { VALIDATION_FAILED_WORKSPACE_DESCRIPTION_TOO_LONG, "Try using shorter description for Workspace."},
          { VALIDATION_FAILED_WORKSPACE_NAME_CONTAINS_SPECIAL_CHARS, "Try removing the special characters in the workspace name."},
          { VALIDATION_FAILED_WORKSPACE_DESCRIPTION_EMPTY, "Try filling the description for workspace."},
          { VALIDATION_FAILED_WORKSPACE_ACCESS_LEVEL_INVALID_VAL, "Please select the given access levels."},
          { ERR_WORKSPACE_NOT_CREATED, "Could not create workspace, unexpected error occoured."},
          { ERR_CAN_NOT_SORT, "Problem in sorting workspaces, unexpected error occoured"},
          { ERR_WORKSPACE_NOT_FOUND, "Workspace with given details not found."},
          { ERR_DETACH_WORKSPACE_FAILED, "Failed to detach workspace." },
          { ERR_WORKSPACE_DETAILS_NOT_VALID, "Workspace details are not valid."},
          { ERR_DETACHED_WORKSPACE_NOT_ALLOWED, "Sorry, you are not allowed to do this operation."},
          { ERR_DELETE_WORKSPACE_FAILED, "Sorry, you are not allowed to do this operation."},
          { ERR_INVALID_WORKSPACE_INPUT, "Sorry, invalid input for workspace."},
          { ERR_WORKSPACE_UNAUTHORISED_ACCESS, "Sorry, You do not have access to this workspace."},
          { ERR_EDITDASHBOARD_WORKSPACE_NOT_ALLOWED, "Sorry, you are not allowed to do this operation."},

          { ERR_INVALID_DETACH_REQUEST, "Invlid request to detatch visualunit."}

        };

        /// <summary>
        /// Stores the database name and then initialises DashBoardDAL. Any failure is logged and
        /// rethrown, so callers must not use the class after a failed start.
        /// </summary>
        public static void Initialize(string moreinfo, string defaultDatabase) {
            try {
                // Written before the DAL call, so the name is kept even when DAL initialisation
                // throws.
                DashBoardBL.defaultDatabase = defaultDatabase;
                DashBoardDAL.Initialize(moreinfo);
            }
            catch (Exception e) { ErrorHandler.AppHandleError(e, "exception in DashBoardBL Initialize: ", "", ""); throw e; }
        }



        /// <summary>
        /// Adds at most one Name result, because each failing check returns at once. Example: a
        /// 51-character name gets only the length message, and the script-tag check never runs on
        /// it.
        /// </summary>
        private static void Validate_Name(string name, ValidationResults results) {
            if (string.IsNullOrEmpty(name)) {
                // Null and "" are rejected here; a name of spaces only passes this check, because
                // string.IsNullOrEmpty does not trim.
                results.AddResult(new ValidationResult("Workspace name cannot be empty.", null, "Name", "Name", null));
                return;
            }

            else if (name.Length > 50) {
                results.AddResult(new ValidationResult("Workspace name cannot be more than " + 50.ToString() + " characters.", null, "Name", "Name", null));
                return;
            }
            // Runs only on names of 1 to 50 characters.
            if (HelperBL.containsScriptTag(name)) {
                results.AddResult(new ValidationResult("Name not allowed for Workspace.", null, "Name", "Name", null));
                return;
            }

        }

        /// <summary>
        /// Must run after Validate_Name. When results.FindAll("Name") returns true, the database
        /// existence query is skipped, so a name that already failed costs no round trip.
        /// </summary>
        private static void Validate_AddNewDashBoard_Name(string name, ValidationResults results) {
            bool nameIsInvalid = results.FindAll("Name");
            if (nameIsInvalid) { return; }
            else {
                // Passes -1 as the workspace id, where the edit path passes the workspace's own
                // id.
                if (DashBoardDAL.DashBoardNameExists(-1, name)) {
                    results.AddResult(new ValidationResult("Workspace name already exists. Please enter a different name.", null, "Name", "Name", null));
                }
            }
        }

        /// <summary>
        /// The pattern matches any character outside a-z, A-Z, the À-ÿ range, period, comma,
        /// exclamation mark, parentheses, digits, whitespace and colon. Example: "Sales (Q1)"
        /// returns false; "Sales/Q1" returns true because of the slash.
        /// </summary>
        static bool IsSpecialCharacter(string str) {
            var regexItem = new System.Text.RegularExpressions.Regex("[^a-zA-ZÀ-ÿ.,!()\\d\\s:]");
            var match = regexItem.Match(str);
            return match.Success;
        }
        /// <summary>
        /// Null returns false; "" returns true, since All on an empty sequence is true; "   "
        /// returns true; "\t" returns false, because only the space character is counted.
        /// </summary>
        static bool IsEmptyOrAllSpaces(string str) {
            return (str != null && str.All(c => c.Equals(' ')));
        }
        /// <summary>
        /// Unlike the add path, this check runs even when earlier Name results exist, so one bad
        /// name can produce two Name results.
        /// </summary>
        private static void Validate_EditDashBoard_Name(int dashid, string name, ValidationResults results) {
            if (Helper.IsNullOrEmpty(name)) {
                results.AddResult(new ValidationResult("Workspace name cannot be empty. Please provide a workspace name.", null, "Name", "Name", null));
                return;
            }
            else {
                // The existence query receives dashid, so the lookup is scoped to this workspace's
                // id, unlike the add path's -1.
                if (DashBoardDAL.DashBoardNameExists(dashid, name)) {
                    results.AddResult(new ValidationResult("Workspace name already exists. Please enter a different one.", null, "Name", "Name", null));
                }
            }
        }

        private static void Validate_Description(string description, ValidationResults results) {
            // An empty or missing description is accepted; only length is limited. Example: 255
            // characters pass and 256 fail.
            if (!Helper.IsNullOrEmpty(description)) {
                if (description.Length > 255) {
                    results.AddResult(new ValidationResult("Workspace description cannot be more than 255 characters.", null, "Description", "Description", null));
                    return;
                }
            }
        }

        private static void Validate_PrivacyLock(int privacyLock, ValidationResults results) {
            // Enum.IsDefined checks the raw int against the values declared in Helper.PrivacyLock,
            // so any int not declared there is rejected before it is cast to the enum.
            if (!Enum.IsDefined(typeof(Helper.PrivacyLock), privacyLock)) {
                results.AddResult(new ValidationResult("PrivacyLock can not be a value other than 0,1 and 2.", null, "PrivacyLock", "PrivacyLock", null));
                return;
            }
        }


        /// <summary>
        /// Creates the workspace row and then the creator's ownership link in one transaction. Name
        /// and Description are checked before any write, and privacy must be a declared PrivacyLock
        /// value. dashGuid is stored as given. When it is left empty, the returned DashBoardGuid is
        /// whatever the DTO holds after the data layer call.
        /// </summary>
        public static Response_AddNewDashBoard AddNewDashBoard(string Name, string Description, int privacy, DTO_User userContext, string dashGuid = "") {
            Response_AddNewDashBoard retVal = new Response_AddNewDashBoard();

            try {
                int userId = userContext.Id;

                //check for 'operation not allowed'
                bool featurePermission = userContext.IsFeatureAllowed(Helper.HLOperation.NEW_WORKSPACE_OPERATION);
                // A denied user gets an Amber message and _status text, but Status.OperationStatus
                // is left unchanged.
                if (!featurePermission) {
                    retVal._status = "Operation Not Allowed";
                    retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.generic.ToString(), "Operation Not Allowed", Helper.Status.Amber, string.Empty));
                    return retVal;
                }

                // All four validators write into the same results, and the order matters:
                // Validate_AddNewDashBoard_Name relies on the Name results that Validate_Name has
                // already added.
                ValidationResults results = new ValidationResults();
                Validate_Name(Name, results);
                Validate_AddNewDashBoard_Name(Name, results);
                Validate_Description(Description, results);
                Validate_PrivacyLock(privacy, results);

                if (results.IsValid) {
                    // Captured once, so CreatedOn and LastUpdatedOn hold the same value.
                    DateTime dateTimeNow = DateTime.Now;

                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    // Both inserts share this scope. If the scope is disposed without Complete,
                    // the workspace row is rolled back as well, so no workspace is left without an
                    // owner link.
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) {
                        List<DTO_UserDashBoard> listUserDashBoard = new List<DTO_UserDashBoard>();

                        DTO_UserDashBoard dtoUserDashBoard = new DTO_UserDashBoard();
                        dtoUserDashBoard.db = new DTO_DashBoard();
                        dtoUserDashBoard.db.Name = Name;
                        dtoUserDashBoard.db.Description = Description;
                        dtoUserDashBoard.db.LastUpdatedByUserId = userId;
                        dtoUserDashBoard.db.CreatedOn = dateTimeNow;
                        dtoUserDashBoard.db.LastUpdatedOn = dateTimeNow;
                        dtoUserDashBoard.db.DashBoardGuid = dashGuid;
                        dtoUserDashBoard.db.PrivacyLock = (Helper.PrivacyLock)privacy;
                        dtoUserDashBoard.db.CreatedByUserId = userId;
                        dtoUserDashBoard.db.ShareType = Helper.DashBoardShareType.DirectOwner;

                        // The data layer's return value is taken as the new id; any value below 1
                        // is treated as a failed insert.
                        dtoUserDashBoard.db.DashBoardId = DashBoardDAL.CreateNewDashBoard(dtoUserDashBoard.db);
                        // On a failed insert the list stays empty, but AddUserDashBoard below is
                        // still called with it.
                        if (dtoUserDashBoard.db.DashBoardId >= 1) {
                            dtoUserDashBoard.userId = userId;
                            // The new workspace is placed at display order 5 in the creator's
                            // list, and SharedBy -1 marks a link that was not shared by another
                            // user.
                            dtoUserDashBoard.DisplayOrder = 5;
                            dtoUserDashBoard.HowShared = Helper.DashBoardShareType.DirectOwner;
                            dtoUserDashBoard.SharedOn = DateTime.Now;
                            dtoUserDashBoard.SharedBy = -1;
                            dtoUserDashBoard.LastAccessedOn = DateTime.Now;

                            listUserDashBoard.Add(dtoUserDashBoard);
                        }
                        // A result of 0 or more commits the scope. A negative result leaves it
                        // incomplete, so the transaction rolls back and no success message is
                        // added.
                        if (UserDashBoardDAL.AddUserDashBoard(listUserDashBoard, dtoUserDashBoard.db.DashBoardId, -1) >= 0) {
                            scope.Complete();

                            retVal.Status.OperationStatus = MessageStatus.StatusType.Success;
                            retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.generic.ToString(),
                                                                                "Workspace '" + Name + "' created successfully.",
                                                                                Helper.Status.Green, string.Empty));
                            retVal._status = "Success";
                            // Audited inside the scope after Complete, so the audit call is part
                            // of the same ambient transaction.
                            AuditBL.AddAudit(userContext, AuditType.DashBoardAdded, "Workspace " + Name + " created.");
                        }
                        // Set whether or not the insert succeeded, so callers must check the
                        // status and not just the id.
                        retVal.DashBoardId = dtoUserDashBoard.db.DashBoardId;
                        retVal.DashBoardGuid = dtoUserDashBoard.db.DashBoardGuid;

                    }
                }
                else {
                    // Replaces the message list with the validation results as converted by
                    // MessageResults.Populate.
                    retVal.MessageResults = MessageResults.Populate(results).Values.ToList();
                }
            }
            catch (System.Exception e) {
                // The message is added but the exception is then rethrown, so a caller only sees
                // it if it keeps a reference to retVal some other way.
                retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.generic.ToString(), e.Message, Helper.Status.Red, e.StackTrace));
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Updates name, description, privacy lock and colour of an existing workspace. Workspaces
        /// with an AppGUID may change privacy and colour but not name or description. The audit
        /// entry names both the old and new name when the name changes.
        /// </summary>
        public static DTO_Status EditDashBoard(DTO_DashBoard request, DTO_User userContext) {
            DTO_Status retVal = new DTO_Status();
            // Becomes true only after the scope is completed; it decides between the success and
            // failure messages after the transaction ends.
            bool flag = false;
            try {
                int userId = userContext.Id;
                bool isFeatureAllowed = false;
                isFeatureAllowed = userContext.IsFeatureAllowed(Helper.HLOperation.EDIT_WORKSPACE_ATTRIBUTES);
                if (!isFeatureAllowed) {
                    retVal.status = "Operation Not Allowed";
                    retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(), "Operation Not Allowed", Helper.Status.Amber, string.Empty));
                    return retVal;
                }

                ValidationResults results = new ValidationResults();
                Validate_Name(request.Name, results);
                Validate_EditDashBoard_Name(request.DashBoardId, request.Name, results);
                Validate_Description(request.Description, results);
                // The enum is cast back to int so that values outside the declared members are
                // caught by Enum.IsDefined.
                Validate_PrivacyLock((int)request.PrivacyLock, results);

                // Placeholder; every path that reaches the audit has already replaced it with the
                // stored name.
                string existingName = "uninitialized";
                string newName = request.Name;


                if (results.IsValid) {
                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) {
                        // Loaded inside the scope, so the read and the update share the same
                        // transaction. The empty guid means a non-positive id without a
                        // pseudo-workspace match is looked up by that empty guid.
                        DTO_DashBoard dashboard = GetDashBoard(request.DashBoardId, "");
                        if (dashboard == null) {
                            retVal.status = "Operation Not Allowed";
                            retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(), "Operation Not Allowed", Helper.Status.Red, string.Empty));
                            // Returning here disposes the scope without Complete, so nothing is
                            // written.
                            return retVal;
                        }

                        // An AppGUID marks the workspace as bound to an application. In that case
                        // only changes that leave Name and Description exactly equal (ordinal
                        // string comparison) may go through.
                        if (!Helper.IsNullOrEmpty(dashboard.AppGUID) &&
                              (request.Name != dashboard.Name || request.Description != dashboard.Description)) {
                            retVal.status = "Operation Not Allowed";
                            retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(), "Operation Not Allowed", Helper.Status.Amber, string.Empty));
                            return retVal;
                        }

                        existingName = dashboard.Name;

                        // The loaded record is updated in place and written back, so fields not
                        // copied here keep their stored values.
                        dashboard.DashBoardId = request.DashBoardId;
                        dashboard.Name = request.Name;
                        dashboard.Description = request.Description;
                        dashboard.LastUpdatedByUserId = userId;
                        dashboard.LastUpdatedOn = DateTime.Now;
                        dashboard.PrivacyLock = request.PrivacyLock;
                        dashboard.rgborname_color = request.rgborname_color;

                        // At least one affected row counts as success; 0 means nothing was updated
                        // and the transaction rolls back.
                        if (DashBoardDAL.EditDashBoard(dashboard) >= 1) {
                            scope.Complete();
                            flag = true;
                        }

                    }
                    if (flag) {
                        // Example: renaming "Sales" to "Sales EU" records "Workspace Sales/Sales
                        // EU settings edited."; keeping the name records "Workspace Sales settings
                        // edited."
                        AuditBL.AddAudit(userContext, AuditType.DashBoardAdded, "Workspace " + ((existingName == newName) ? existingName : existingName + "/" + newName) + " settings edited.");
                        retVal.status = "Success";
                        retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(),
                                                                                                     "Workspace '" + newName + "' updated successfully.",
                                                                                                     Helper.Status.Green, string.Empty));
                    }
                    else {
                        AuditBL.AddAudit(userContext, AuditType.DashBoardAdded, "Workspace " + ((existingName == newName) ? existingName : existingName + "/" + newName) + " settings editing Failed.");
                        retVal.status = "Failed";
                        retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(),
                                                                                                    "Workspace Editing Failed",
                                                                                                    Helper.Status.Red, string.Empty));
                    }
                }
                else {
                    // On validation failure the status text is set here, while the permission and
                    // lookup failures set "Operation Not Allowed".
                    retVal.MessageResults = MessageResults.Populate(results).Values.ToList();
                    retVal.status = "Validation Failed";
                }
            }
            catch (Exception exception) {
                retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.dashboard.ToString(),
                                                                                    exception.Message,
                                                                                    Helper.Status.Red, exception.StackTrace));
                ErrorHandler.AppHandleError(exception, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return retVal;
        }


        /// <summary>
        /// Two modes: CheckAndSuggest only reports whether deletion is possible and passes the
        /// actual privacy lock back through privacylock, while any other mode performs the delete.
        /// An empty returned list means success or, in check mode, that deletion is possible.
        /// </summary>
        public static List<MessageResult> DeleteDashBoard(int dashid, Helper.DeleteMode mode, out Helper.PrivacyLock privacylock, DTO_User userContext) {
            // The out value defaults to Locked, so every early return reports the workspace as
            // locked.
            privacylock = Helper.PrivacyLock.Locked;  //1
            List<MessageResult> messages = new List<MessageResult>();
            try {
                int userId = userContext.Id;
                bool isFeatureAllowed = false;

                // Deletion is gated on the CLONE_WORKSPACE_OPERATION feature.
                isFeatureAllowed = userContext.IsFeatureAllowed(Helper.HLOperation.CLONE_WORKSPACE_OPERATION);
                if (!isFeatureAllowed) {
                    privacylock = Helper.PrivacyLock.Locked;
                    messages.Add(new MessageResult("CheckDelete", ERR_WORKSPACE_UNAUTHORISED_ACCESS, Helper.Status.Amber, string.Empty));
                    return messages;
                }
                // The results object is new and nothing is added to it, so IsValid decides nothing
                // here.
                ValidationResults results = new ValidationResults();

                if (results.IsValid) {

                    // Resolved through GetDashBoard, so ids -2, -3 and -4 return the in-memory
                    // pseudo-workspaces instead of a stored row.
                    DTO_DashBoard dashboard = GetDashBoard(dashid, "");
                    if (dashboard == null) {
                        messages.Add(new MessageResult("CheckDelete", ERR_WORKSPACE_NOT_FOUND, Helper.Status.Red, string.Empty));
                        return messages;
                    }

                    if (mode == Helper.DeleteMode.CheckAndSuggest) {
                        privacylock = dashboard.PrivacyLock;
                        // A workspace is deletable only when it is NotLocked and has no AppGUID;
                        // otherwise check mode reports it with an Amber message but still returns
                        // normally.
                        if (dashboard.PrivacyLock != Helper.PrivacyLock.NotLocked || !Helper.IsNullOrEmpty(dashboard.AppGUID))
                            messages.Add(new MessageResult("CheckDelete", ERR_WORKSPACE_UNAUTHORISED_ACCESS, Helper.Status.Amber, string.Empty));
                    }
                    else {
                        if (dashboard.PrivacyLock != Helper.PrivacyLock.NotLocked || !Helper.IsNullOrEmpty(dashboard.AppGUID)) {
                            messages.Add(new MessageResult("Delete", ERR_WORKSPACE_UNAUTHORISED_ACCESS, Helper.Status.Amber, string.Empty));
                            return messages;
                        }


                        var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                        // Rows are removed child-first: every user's link, then the detail rows,
                        // then the workspace itself, all in one transaction so a failure leaves
                        // all three intact.
                        using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) {
                            UserDashBoardDAL.DeleteDashBoardFromAllUserAccounts(dashid);
                            DashBoardDAL.DeleteDashBoardDetail(dashid);
                            DashBoardDAL.DeleteDashBoard(dashid);
                            string favWorkspaceGuid = UserPreferencesBL.GetFavWorkspace(userContext.Id);
                            // Only the calling user's favourite preference is checked; if it
                            // pointed at this workspace it is reset to "home". Other users'
                            // favourites are not touched here.
                            if (dashboard.DashBoardGuid == favWorkspaceGuid) {
                                UserPreferencesBL.SetUserPreferencex(userContext.Id, Helper.UserPreference.favouriteWorkspace, "home", userContext);
                            }
                            scope.Complete();
                        }
                        // Audited after the scope is disposed, so it runs only once the delete has
                        // committed.
                        AuditBL.AddAudit(userContext, AuditType.DashBoardAdded, "Workspace " + dashboard.Name + " deleted.");
                    }
                }
            }
            catch (System.Exception e) {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;

            }
            return messages;
        }

        /// <summary>
        /// Removes only the calling user's link to a workspace; the workspace and other users'
        /// links remain. Failures come back as Failure or AccessDeniedFailure statuses, and
        /// unexpected exceptions are rethrown.
        /// </summary>
        public static Response_DetachDashBoard DetachDashBoard(int dashBoardId, DTO_User userContext, bool v3Mode = false) {
            Response_DetachDashBoard retVal = new Response_DetachDashBoard();
            try {
                int userId = userContext.Id;
                // Read before the lookup but applied after it, so a missing workspace reports "Not
                // Found" even to a user without the feature.
                bool isFeatureAllowed = userContext.IsFeatureAllowed(Helper.HLOperation.ALLOW_DETACH_WORKSPACE);
                DTO_UserDashBoard dashboard = new DTO_UserDashBoard();
                try {
                    dashboard = UserDashBoardDAL.GetUserDashBoard(dashBoardId, userContext);

                }
                catch {
                    dashboard = null;
                }
                if (dashboard == null) {
                    retVal.Status.OperationStatus = MessageStatus.StatusType.Failure;
                    retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.workspace.ToString(), "Workspace Not Found", Helper.Status.Red, string.Empty));
                    return retVal;
                }

                // Detaching is refused when the feature is denied, the workspace has any privacy
                // lock, or it is bound to an application.
                if (!isFeatureAllowed || dashboard.PrivacyLock != Helper.PrivacyLock.NotLocked || !Helper.IsNullOrEmpty(dashboard.AppGUID)) {
                    retVal.Status.OperationStatus = MessageStatus.StatusType.AccessDeniedFailure;
                    retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.workspace.ToString(),
                                                 "Operation Not Allowed", Helper.Status.Amber, string.Empty));
                    return retVal;
                }
                bool validate = true;

                if (validate) {
                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) {
                        // Deletes the link for this user and workspace; -1 is passed as the third
                        // argument.
                        UserDashBoardDAL.DeleteUserDashBoard_DashBoard(userId, dashBoardId, -1);
                        string favWorkspaceGuid = UserPreferencesBL.GetFavWorkspace(userContext.Id);
                        // Uses the workspace's guid from the loaded link to see whether it was the
                        // user's favourite; if so the favourite is reset to "home" in the same
                        // transaction.
                        if (dashboard.db.DashBoardGuid == favWorkspaceGuid) {
                            UserPreferencesBL.SetUserPreferencex(userContext.Id, Helper.UserPreference.favouriteWorkspace, "home", userContext);
                        }
                        scope.Complete();
                        // Set after Complete but before the scope is disposed, so the commit
                        // itself happens after the status is already Success.
                        retVal.Status.OperationStatus = MessageStatus.StatusType.Success;
                        retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.workspace.ToString(),
                                                                                            "Workspace '" + dashboard.db.Name + "' detached successfully.",
                                                                                            Helper.Status.Green, string.Empty));
                    }
                }

            }
            catch (System.Exception e) {
                ErrorHandler.AppHandleError(e, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
               
                retVal.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.workspace.ToString(), e.Message, Helper.Status.Red, e.StackTrace));
                throw;
            }


            return retVal;
        }


        /// <summary>
        /// Resolves a workspace by id or guid. Three fixed pseudo-workspaces are built in memory
        /// and never read from the database: Favorites (-2), KMIs (-4) and the Notification Report
        /// (-3). The checks run in order: Favorites, KMIs, Notification Report, positive id, guid,
        /// and the first match wins. Example: (7, any guid without a pseudo match) loads id 7; (0,
        /// "abc") loads by guid with id -1; (0, null) returns null.
        /// </summary>
        public static DTO_DashBoard GetDashBoard(int dashid, string guid = null) {
            if (Helper.IsFav(dashid, guid)) {

                DTO_DashBoard fav = null;
                fav = new DTO_DashBoard();
                // Each call returns a new object, so a caller may change it without affecting
                // other callers.
                fav.DashBoardId = -2;
                fav.DashBoardGuid = "Favorites";
                fav.Name = "My Favorites";
                fav.Description = "";
                fav.PrivacyLock = Helper.PrivacyLock.NotLocked;
                return fav;
            }
            else if (Helper.IsKMI(dashid, guid)) {
                DTO_DashBoard kmi = null;
                kmi = new DTO_DashBoard();
                kmi.DashBoardId = -4;
                kmi.DashBoardGuid = "KMIs";
                kmi.Name = "My Email and KMIs";
                kmi.Description = "";
                kmi.PrivacyLock = Helper.PrivacyLock.NotLocked;
                return kmi;
            }
            else if (guid == Helper.HomePageWorkspaceType.ntr.ToString() || dashid == -3) {
                DTO_DashBoard ntr = null;
                ntr = new DTO_DashBoard();
                ntr.DashBoardId = -3;
                ntr.DashBoardGuid = Helper.HomePageWorkspaceType.ntr.ToString();
                ntr.Name = "Notification Report";
                ntr.Description = "";
                ntr.PrivacyLock = Helper.PrivacyLock.NotLocked;
                return ntr;
            }
            else if (dashid > 0) return DashBoardDAL.GetDashBoard(dashid);
            else if (guid != null) return DashBoardDAL.GetDashBoard(-1, guid);
            else return null;
        }

        /// <summary>
        /// For the Favorites pseudo-workspace the units come from the user's favourites; for any
        /// other id they come from the workspace itself and are the same for every user.
        /// </summary>
        public static List<DTO_VisualUnit> GetDashBoardVisualUnits(int dashboardId, DTO_User userContext) {
            List<DTO_VisualUnit> listDashBoardVUs = new List<DTO_VisualUnit>();

            try {
                int userId = userContext.Id;
                if (Helper.IsFav(dashboardId, null)) {
                    listDashBoardVUs = DashBoardDAL.GetFavVisualUnits(dashboardId, userId);
                }

                else {
                    listDashBoardVUs = DashBoardDAL.GetDashBoardVisualUnits(dashboardId);

                }
            }

            catch (Exception exception) { ErrorHandler.AppHandleError(exception, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : ""); throw; }
            return listDashBoardVUs;
        }

        /// <summary>
        /// Builds the full unit list for a workspace. It makes several lookups per unit: the full
        /// unit, the user's settings for it, and two name lookups. So the cost grows with the
        /// number of units.
        /// </summary>
        public static List<DTO_VisualUnit> GetDashBoardVisualUnitList(int dashboardId, DTO_User userContext, bool shallow = false) {
            List<DTO_VisualUnit> retListVisualUnits = new List<DTO_VisualUnit>();
            // Used only as a holder for the data-layer list; it is not returned.
            Response_GetDashBoardVisualUnits response = new Response_GetDashBoardVisualUnits();

            try {
                response.ListDashBoardVUs = DashBoardDAL.GetDashBoardVisualUnits(dashboardId);

                // Assumes the data layer returns a list and not null; an empty list gives an empty
                // result.
                if (response.ListDashBoardVUs.Count > 0) {
                    foreach (DTO_VisualUnit outerVU in response.ListDashBoardVUs) {
                        int VUId = Helper.ConvertToInt32(outerVU.VisualUnitId);
                        // The data-layer row only provides the id and display order; the full unit
                        // is loaded again through VisualUnitBL, and units it cannot load are
                        // skipped, so the result may be shorter than the stored list.
                        DTO_VisualUnit innerVU = VisualUnitBL.GetVisualUnit(VUId, userContext, "displaytime", shallow);
                        DTO_UserVisualUnit userVu = UserVisualUnitBL.GetUserVisualUnit(VUId, userContext);

                        if (innerVU != null) {
                            // The workspace's display order overrides whatever order the loaded
                            // unit carries.
                            innerVU.DisplayOrder = outerVU.DisplayOrder;
                            // User-specific fields, creator and updater names and formatted dates
                            // are filled only when the user has a settings row for the unit;
                            // otherwise they keep the loaded values.
                            if(userVu != null) {
                                innerVU.ViewerType = userVu.ViewerType;
                                innerVU.IncludeInEmail = userVu.IncludeInEmail;
                                // True only when MyFav equals Favourite.Added; Unconfigured and
                                // every other value give false.
                                innerVU.AddedToFavourite = !(userVu.MyFav == (int)Helper.Favourite.Unconfigured) && (userVu.MyFav == (int)Helper.Favourite.Added);
                                innerVU.CreatedByFullName = VisualUnitBL.GetVUUserByFullName(userContext, innerVU.UserId);
                                innerVU.UpdatedByFullName = VisualUnitBL.GetVUUserByFullName(userContext, innerVU.UpdatedByUserId);
                                innerVU.LastUpdatedOnString = Helper.GetDateTimeFormattedActual(innerVU.LastUpdatedOn);
                                innerVU.CreatedOnString = Helper.GetDateTimeFormattedActual(innerVU.CreatedOn);
                            }

                            retListVisualUnits.Add(innerVU);
                        }
                    }
                }
            }
            catch (Exception exception) {
            
                ErrorHandler.AppHandleError(exception, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return retListVisualUnits;
        }

        /// <summary>
        /// Reads the user's units for a pseudo-workspace: "KMIs" selects id -4 and every other type
        /// selects -2. Only the exact text "Favorites" marks the units as favourites, so
        /// "favorites" reads the same list without setting the flag. Exceptions are not caught
        /// here.
        /// </summary>
        public static List<DTO_VisualUnit> GetDashBoardVisualUnitListByType(DTO_User userContext, string type) {
            List<DTO_VisualUnit> retListVisualUnits = new List<DTO_VisualUnit>();
            List<DTO_UserVisualUnit> userVus = new List<DTO_UserVisualUnit>();

            if (type == "KMIs")
            {
                userVus = UserVisualUnitBL.GetUserVisualUnitsInfo(-4, userContext);
            }
            else
            {
                userVus = UserVisualUnitBL.GetUserVisualUnitsInfo(-2, userContext);
            }
            if (userVus != null)
            {
                foreach (DTO_UserVisualUnit uvu in userVus)
                {
                    // Units that cannot be loaded are left out, and IncludeInEmail comes from the
                    // user's row and not from the unit.
                    DTO_VisualUnit innerVU = VisualUnitBL.GetVisualUnit(uvu._internal_vuid, userContext);
                    if (innerVU != null)
                    {
                        if (type == "Favorites") { 
                            innerVU.AddedToFavourite = true; 
                        }
                        innerVU.IncludeInEmail = uvu.IncludeInEmail;
                        retListVisualUnits.Add(innerVU);
                    }
                }
            }
            return retListVisualUnits;
            
        }


        /// <summary>
        /// Both reorder lists are written in one transaction. &amp;&amp; skips the report list when
        /// the summary list fails, and either failure leaves the scope incomplete, so the first
        /// write is rolled back too.
        /// </summary>
        public static void ReorderDashBoardVUs(DTO_ReorderDashBoardVUs request, DTO_User userContext) {
            try {

                int userId = userContext.Id;
                var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) {
                    if (DashBoardDAL.ReorderDashBoardVUs(request.dashBoardId, request.summaryNormalVUIds) &&
                        DashBoardDAL.ReorderDashBoardVUs(request.dashBoardId, request.reportNormalVUIds)) {
                        scope.Complete();
                    }
                }
            }
            catch (Exception exception) { ErrorHandler.AppHandleError(exception, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : ""); throw; }
        }



        /// <summary>
        /// Returns the larger of the two shared counts. Example: 3 roles and 10 users give 10.
        /// </summary>
        public static int GetSharedUsersByRoles(int workspaceId, DTO_User user) {

            DTO_DashBoard dashBoard = DashBoardDAL.GetDashBoard(workspaceId);
            return Math.Max(dashBoard.SharedRolesCount, dashBoard.SharedUsersCount);
        }

        /// <summary>
        /// Delegates to the data layer.
        /// </summary>
        public static DTO_DashBoard GetDashBoardByName(string dashboardName)
        {
            return DashBoardDAL.GetDashBoardByName(dashboardName);
        }

        /// <summary>
        /// Renders a workspace to PDF and emails it to the user. It is an async task that never
        /// rethrows: every failure is traced and logged, then the task ends normally. The Favorites
        /// and KMIs pseudo-workspaces are matched by their guid text, case-insensitively, when no
        /// stored workspace has that guid.
        /// </summary>
        public static async Task SendDashboardInEmail(string wsid, DTO_User userObject) {
            try {
                DTO_DashBoard workspace = DashBoardDAL.GetDashBoardByGuid(wsid);
                StringBuilder issues = new StringBuilder();
                string filename = string.Empty;

                // The file name carries the date as MM-dd-yyyy. Example: the Favorites workspace
                // on 5 March 2024 gives "Foundations Notifications Favorites 03-05-2024.pdf".
                if (workspace == null && wsid.ToLower().Equals("favorites")) {
                    filename = $"Foundations Notifications {"Favorites"} {DateTime.Now.Date.ToString("MM-dd-yyyy")}.pdf";
                    workspace = GetDashBoard(-2, wsid);
                }
                else if (workspace == null && wsid.ToLower().Equals("kmis")) {
                    filename = $"Foundations Notifications {"KMIs"} {DateTime.Now.Date.ToString("MM-dd-yyyy")}.pdf";
                    workspace = GetDashBoard(-4, wsid);
                }
                else {
                    // Characters not allowed in file names are removed by splitting on them and
                    // rejoining with "_". Example: "Q1/Q2 Review" becomes "Q1_Q2 Review".
                    filename = $"Foundations Notifications {string.Join("_", workspace.Name.Split(Path.GetInvalidFileNameChars()))} {DateTime.Now.Date.ToString("MM-dd-yyyy")}.pdf";
                }

                string filePath = string.Empty;

                var uvulist = UserVisualUnitDAL.GetUserVisualUnitsInfo(userObject.Id, workspace.DashBoardId);
                // Nothing is rendered or sent when the user has no units in this workspace.
                if (uvulist.Count > 0) {
                    // A token issued for "NotificationsReport" lets the PDF renderer load the
                    // workspace page as this user; with an empty token no PDF is requested.
                    string authToken = UserBL.generateAuthToken(userObject.Id, "NotificationsReport");

                    if (!string.IsNullOrEmpty(authToken)) {
                        // The renderer opens the application's own workspace page in PDF mode,
                        // addressed by guid; the pseudo-workspaces use their text guids here.
                        string notificationWorkspaceURL = string.Format("{0}/ux/index.html#workspace/{1}/saveAs/PDF", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.applicationUrl), workspace.DashBoardGuid);

                        string function = Convert.ToString(Helper.FunctionalModule.notificationReportPDF);
                        String basePath = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.basePath);
                        // The output directory is created before the path is built, so the
                        // renderer can write into it.
                        Helper.CreateDirectoriesInPath(basePath + function);
                        filePath = Path.Combine(basePath, function, filename);

                        // Path.GetTempFileName creates an empty file and returns its path; a
                        // second name with ".js" appended is passed to the PDF processing.
                        string tempFileNameRoot = Path.GetTempFileName();
                        string tempFileName = tempFileNameRoot + ".js";

                        RequestPdfCreate request = new RequestPdfCreate();
                        request.ReportUrl = notificationWorkspaceURL;
                        request.FileName = filePath;
                        request.ApplicationURL = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.applicationUrl);
                        request.OutputAbsPath = filePath;
                        request.HeaderHtml = "<h1></h1>";
                        request.FooterHtml = "<h1></h1>";
                        request.AuthToken = authToken;
                        request.isFullWidth = true;


                        try {
                            // StartPDFProcessing returns the issues text that decides below
                            // whether the email goes out.
                            issues = await AbstractionBL.StartPDFProcessing(request, tempFileName, issues);
                        }
                        catch (Exception ex) {
                            // A thrown rendering error is traced and swallowed, leaving issues as
                            // it was before the call.
                            TracerHelper.Error($"Exception  while generating  PDF for {workspace.Name} workspace for User {userObject.EmailAddress}: {ex.StackTrace}", "Platform", "SendDashboardInEmail");
                        }
                       

                    }
                    if (issues.ToString().Contains("Error in generating the PDF"))
                        TracerHelper.Error($"Error while generating generating PDF for  {workspace.Name} workspace User : {userObject.EmailAddress} in printpack: {issues.ToString()}", "Platform", "SendDashboardInEmail");

                    // The email is sent unless the issues text contains the marker "Error in
                    // generating the PDF"; the file path and name are passed so the PDF goes with
                    // it.
                    if (!issues.ToString().Contains("Error in generating the PDF")) {
                        string subjectString = $"Your Foundations Notifications";
                        string emailSubject = subjectString;
                        string emailTitle = "<title>" + subjectString + "</title>";
                        string emailLabel = string.Format("{0} {1}", userObject.FirstName, userObject.LastName);
                        StringBuilder emailContentBody = new StringBuilder();
                        emailContentBody.Append("Dear " + userObject.FirstName + ",<br>");
                        emailContentBody.AppendFormat("This email contains your workspace from Foundations.");
                        EmailNotificationBL.SendNotifications(emailSubject, emailTitle, emailContentBody, userObject.EmailAddress,
                                                          emailLabel, filePath, filename);
                    }


                }
            }
            catch (Exception ex) {
                TracerHelper.Error($"Exception in SendDashboardInEmail task: " + ex.Message, "Platform", "SendDashboardInEmail");
                ErrorHandler.AppHandleError(ex, "SendDashboardInEmail task");

            }
        }
        /// <summary>
        /// Locks the given reports with one data-layer call; the method returns true whenever that
        /// call returns, and a failure reaches the caller only as an exception.
        /// </summary>
        public static bool LockAllReports(List<DTO_VisualUnit> listOfReports)
        {
           int rows=DashBoardDAL.LockReport(listOfReports);
           bool status=true;
            return true;
        }
        /// <summary>
        /// Delegates to the data layer for the given workspace id.
        /// </summary>
        public static void ClearDashboardCache(int dashboardId) { DashBoardDAL.ClearDashboardCache(dashboardId); }
    }
}
