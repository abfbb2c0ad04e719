/*
 * Manages roles for the business layer: it reads roles, changes which privileges (security codes)
 * and metadata attributes a role holds, and seeds default privileges into two built-in roles.
 * Initialize must run first, because it prepares RoleDAL and then, once per process, fills the
 * CustomerAdmin and poweruser roles through AssignSecToRole and AddPrivilegesToRole. The privilege
 * and attribute update methods make their data changes inside a read-committed TransactionScope.
 * They write the audit entry only after that scope is disposed, so auditing is never part of the
 * transaction. Most public methods log failures through ErrorHandler, using the caller's name, and
 * then rethrow.
 */
namespace ValtaTo.BusinessLayer
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Transactions;
    using System.Threading.Tasks;
    using ValtaTo.DataLayer;
    using Nest;
    using ValtaTo.DataTransferObjects;
    using ValtaTo.Utilities;
    using ValtaTo.BusinessLayer.Utils;
    using ValtaTo.CommonPlatform;
    using System.Net.Http;

    /// <summary>
    /// All members are static, so the seeding flag and default database are shared by every caller
    /// in the process.
    /// </summary>
    public class RoleBL
    {
        public const string INVALID_ROLES = "Invalid Roles.";
        public const string UNABLE_TO_FETCH_ROLES = "Unable to fetch Roles.";

        private static string defaultDatabase = null;
        private static bool IsAssignTaskComplete = false;

        /// <summary>
        /// Maps the two error constants above to the hint text shown to users; the constants serve
        /// as the lookup keys.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { INVALID_ROLES, "Please select atleast one role." },
            { UNABLE_TO_FETCH_ROLES, "Sorry, Unable to fetch Roles." }
        };

        /// <summary>
        /// RoleDAL.Initialize runs before the seeding step because seeding reads role privileges
        /// through RoleDAL. Any failure is logged and thrown back to the caller.
        /// </summary>
        public static void Initialize(string moreinfo, string _defaultDatabase)
        {
            try
            {
                TracerHelper.Info("RoleBL Initialize started.", "Platform", "Initialize");
                RoleDAL.Initialize(moreinfo);
                defaultDatabase = _defaultDatabase;
                // The flag is set only after AssignSecToRole returns without throwing, so a failed
                // seed runs again on the next Initialize call.
                if (IsAssignTaskComplete == false)
                {
                    AssignSecToRole();
                    IsAssignTaskComplete = true;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in RoleBL Initialize: ", string.Empty, string.Empty);
                throw ex;
            }
        }

        /// <summary>
        /// This method is used to create new app dimension.
        /// </summary>
        /// <returns></returns>
        public static Task CreateRoleDimension()
        {
            // Describes the five columns of the Roles dimension. Id is a hidden primary key, and
            // Name is the visible role name, which may not be empty or duplicated. Available and
            // IsRestricted are check boxes with defaults 1 and 0, and Sequence is hidden with
            // default 10.
            List<DTO_AppDimensionField> appDimensionFields = new List<DTO_AppDimensionField>();

            appDimensionFields.Add(new DTO_AppDimensionField() { FieldName = "Id", FieldDescription = "Dimension Key", FieldOrder = 0, FieldType = Helper.AppDimensionFieldType.primaryKey, Available = "Y", PrimaryKey = "Y", ViewableInUI = "N", Editable = "N", Sortable = "N", AllowEmptyOrNullValue = "N", AllowDuplicates = "N" , Computed="N"});
            appDimensionFields.Add(new DTO_AppDimensionField() { FieldName = "Name", FieldDescription = "Role", FieldOrder = 20, FieldType = Helper.AppDimensionFieldType.characteristic, Available = "Y", PrimaryKey = "N", ViewableInUI = "Y", Editable = "Y", Sortable = "N", AllowEmptyOrNullValue = "N", AllowDuplicates = "N", Computed="N" });
            appDimensionFields.Add(new DTO_AppDimensionField() { FieldName = "Available", FieldDescription = "Available", FieldOrder = 40, FieldType = Helper.AppDimensionFieldType.checkBox, Available = "Y", PrimaryKey = "N", ViewableInUI = "Y", Editable = "Y", Sortable = "N", DefaultValue = "1", AllowEmptyOrNullValue = "N", AllowDuplicates = "Y", Computed="Y" });
            appDimensionFields.Add(new DTO_AppDimensionField() { FieldName = "Sequence", FieldDescription = "Sequence", FieldOrder = 40, FieldType = Helper.AppDimensionFieldType.primaryKey, Available = "Y", PrimaryKey = "N", ViewableInUI = "N", Editable = "N", Sortable = "N", DefaultValue = "10", AllowEmptyOrNullValue = "N", AllowDuplicates = "Y", Computed = "Y" });
            appDimensionFields.Add(new DTO_AppDimensionField() { FieldName = "IsRestricted", FieldDescription = "IsRestricted", FieldOrder = 40, FieldType = Helper.AppDimensionFieldType.checkBox, Available = "Y", PrimaryKey = "N", ViewableInUI = "Y", Editable = "Y", Sortable = "N", DefaultValue = "0", AllowEmptyOrNullValue = "N", AllowDuplicates = "Y", Computed = "N" });

            DTO_AppDimension dtoAppDimension;

            // The fixed Guid identifies this dimension, and FilterSQL limits the rows it exposes
            // to roles whose Available column is 1.
            dtoAppDimension = new DTO_AppDimension {

                Guid = "E5237AA8-8B8D-40E7-94F9-E60A8D263C67",
                Name = "Roles",
                Description = "All the Roles",
                TableName = "Roles",
                Available = true,
                AccessType = 3,
                FilterSQL = "(Available = 1)",
                AppDimensionFields = appDimensionFields
            };
            // The dimension is created synchronously, so the task returned below is already
            // completed when the caller gets it.
            int status = AppDimensionDAL.CreateAppDimension(dtoAppDimension);
            return Task.FromResult("created");
        }


        /// <summary>
        /// Goes through a RoleDAL instance, whereas GetAllRoles uses a static RoleDAL member; which
        /// roles each one returns is decided inside RoleDAL.
        /// </summary>
        public static List<DTO_Role> GetRoles()
        {
            RoleDAL roleDAL = new RoleDAL();
            return roleDAL.GetRoles();

        } 

        public static List<DTO_Role> GetAllRoles()
        {
            return RoleDAL.GetAllRoles();
        }

        public static DTO_Role GetRole(int RoleId)
        {
            DTO_Role roleInfoList = RoleDAL.GetRole(RoleId);
            return roleInfoList;
        }

        /// <summary>
        /// This method is used to delete a specified(pID) privilege for the specified (RoleId) role.
        /// </summary>
        /// <param name="RoleId">Role ID</param>
        /// <param name="pID">MetaData ID which needs to be deleted from RoleId</param>
        /// <returns></returns>
        public static DTO_Status DeleteRolePrivilege(int RoleId, int pID, DTO_User userContext)
        {
            DTO_Status status = new DTO_Status();

            try
            {
                int loginID = userContext.Id;
                TransactionOptions tOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                {
                    RoleDashBoardDAL roleDashBoardDAL = new RoleDashBoardDAL();
                    roleDashBoardDAL.DeleteRolePrivilege(RoleId, pID);

                    // pID is cast straight to Helper.HLOperation, so it must be the numeric value
                    // of a security code for the feature object lookup to match.
                    DTO_FeatureSecurity secFeature = UserOperationsBL.GetFeatureSecurityObject((Helper.HLOperation)pID);
                    List<DTO_FeatureSecurity> featureSecList = new List<DTO_FeatureSecurity>();
                    featureSecList.Add(secFeature);

                    // The false flag marks this as a removal of the listed feature from cached
                    // privileges of users holding RoleId, in contrast to the true passed when
                    // privileges are added.
                    UserDAL.UpdateUserCachePrivileges_ByRoleId(RoleId, featureSecList, false);

                    // Complete is the last step in the scope: if the delete or the cache update
                    // throws first, disposing the scope rolls both back.
                    scope.Complete();

                    status.status = "Success";
                }

                // Runs after the commit, so an audit failure leaves the deletion in place while
                // the exception is still logged and rethrown.
                if (status.status == "Success")
                    AuditBL.AddAudit(userContext, AuditType.UserManipulation, GetRole(RoleId).Name + " and " + UserOperationsBL.GetFeatureSecurityObject((Helper.HLOperation)pID).SecCode + " delinked.", null);

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return status;
        }

        /// <summary>
        /// Makes the role's unrestricted privileges equal to the given list, removing extra ones
        /// and adding missing ones. It returns true after commit and otherwise throws, so callers
        /// never receive false.
        /// </summary>
        public static bool UpdateRolePrivileges(List<int> privileges, int roleId, DTO_User userContext)
        {
            bool returnStatus = false;

            try
            {
                int loginId = userContext.Id;
                string auditMessage = string.Empty;

                TransactionOptions tOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                {
                    // list of previously assign privileges to the role.
                    List<DTO_FeatureSecurity> dbPrivilegeIds = RoleDAL.GetRolePrivileges(roleId);
                    // Restricted privileges are dropped here, so they are never deleted and stay
                    // on the role. A restricted code sent in the request is therefore not in
                    // dbPrivIds, lands in addPrivilege, and is rejected below as Unauthorized.
                    dbPrivilegeIds.RemoveAll(fs => fs.Restricted == true);

                    // Example: the role has {1,2,3} and the request is {2,4}; this gives
                    // deletePrivileges {1,3}, and addPrivilege below becomes {4}.
                    List<int> deletePrivileges = dbPrivilegeIds.Select(x => (int)x.SecEnum).Except(privileges).ToList<int>();

                    // ToList never yields null, so only the count decides whether the delete call
                    // runs.
                    if (deletePrivileges != null && deletePrivileges.Count > 0)
                    {
                        RoleDAL.DeletePrivileges_Role(deletePrivileges, roleId);
                    }

                    List<int> dbPrivIds = dbPrivilegeIds.Select(x => (int)x.SecEnum).ToList<int>();
                    List<int> addPrivilege = privileges.Except(dbPrivIds).ToList();

                    //check that all the privileges to be added are valid and collect their DTO_FeatureSecurity objects.
                    List<DTO_FeatureSecurity> featurePrivileges = new List<DTO_FeatureSecurity>();

                    // Each new code is checked before anything is inserted. An unknown code throws
                    // BadRequest and a restricted one throws Unauthorized; either throw happens
                    // inside the scope and undoes the deletions already made.
                    foreach (int secCode in addPrivilege)
                    {
                        DTO_FeatureSecurity featureSec = UserOperationsBL.GetFeatureSecurityObject((Helper.HLOperation)secCode);
                        if (featureSec == null)
                        {
                            throw new FoundationsException(HttpStatusCode.BadRequest, "Failed to update privilege", "Failed to update privilege", false);
                        }
                        if (featureSec.Restricted)
                        {
                            throw new FoundationsException(HttpStatusCode.Unauthorized, "Failed to update privilege", "Cannot add restricted code", false);
                        }

                        featurePrivileges.Add(featureSec);
                    }

                    if (featurePrivileges.Count > 0)
                    {
                        // A result below 1 is treated as a failed insert and raises
                        // InternalServerError, which rolls back the whole update.
                        int nPrivilegesAdded = RoleDAL.AddPrivileges_Role(roleId, featurePrivileges);
                        if (nPrivilegesAdded >= 1)
                        {
                            foreach (DTO_FeatureSecurity sfObj in featurePrivileges)
                            {
                                // The audit text lists only the codes that were added. An update
                                // that only removes privileges leaves it empty, so no audit entry
                                // is written for it.
                                auditMessage = auditMessage + " " + sfObj.SecCode.ToString();
                            }
                        }
                        else
                        {
                            throw new FoundationsException(HttpStatusCode.InternalServerError, "Failed to update privilege", "Failed to update privilege", false);
                        }
                    }

                    if (deletePrivileges.Count > 0 || addPrivilege.Count > 0)
                    {
                        // This also runs when only deletions happened, in which case
                        // featurePrivileges is empty and only the added-privilege list with the
                        // true flag is passed.
                        UserDAL.UpdateUserCachePrivileges_ByRoleId(roleId, featurePrivileges, true);
                    }

                    scope.Complete();
                    returnStatus = true;
                }

                if (string.IsNullOrEmpty(auditMessage) == false)
                    AuditBL.AddAudit(userContext, AuditType.UserManipulation, GetRole(roleId).Name + " was updated. New privilege set: " + auditMessage, null);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return returnStatus;
        }

        /// <summary>
        /// Looks up a role id by role name; the seeding methods use it to find CustomerAdmin and
        /// poweruser.
        /// </summary>
        public static int GetRoleInfo(string RoleName)
        {
            int RoleId = RoleDAL.GetRoleInfo(RoleName);
            return RoleId;
        }

        /// <summary>
        /// Role__c keyvalue (attribute) contains role names separated by ';'
        /// Multi role logged in user has a list of values configured in metadata that
        /// needs to be cross checked with user role dimension key values
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static List<int> GetAdditionalRolesByUserId(int userId, DTO_User userContext)
        {
            List<int> roleIds = new List<int>();
            try
            {
                string roleMetaData = (string)AppSettingBL.GetAppSettingValue("RoleMetaData", Convert.ToString(Convert.ToInt32(Helper.MetaData.Role)), false);
                string multiRoleWorkSpace = (string)AppSettingBL.GetAppSettingValue("MultiRoleWorkspace", "True", false);
                DTO_User user = UserBL.GetUserById(userId, false, false);
                var attributes = user.GetUserAttributes(0);
                // Keeps only the user's attributes whose metadata id matches the configured role
                // metadata id.
                var roleAttribute = attributes.Where(attribute => attribute.MetaDataId == Helper.ConvertToInt32(roleMetaData) );
                
                // Returns the key values of the first matching attribute only when multi-role
                // workspaces are on. With no match or the setting off, the result is null rather
                // than an empty list, so callers must check for null.
                roleIds = roleAttribute.Any() && Helper.ConvertToBool(multiRoleWorkSpace) ? roleAttribute.First().KeyValues : null;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return roleIds;
        }

        /// <summary>
        /// Builds a DTO_Role carrying only the role id and, for each stored attribute, its metadata
        /// id and field name. The field name comes from a separate GetAttributeName call per
        /// attribute.
        /// </summary>
        public static DTO_Role GetRoleAttributes(int roleId, DTO_User uo)
        {
            Response_DataSet ro = new Response_DataSet();
            DTO_Role dr = new DTO_Role();
            RoleDAL roleDAL = new RoleDAL();
            // ro is only a holder for the raw attribute list; the method returns dr, not ro.
            ro.data = RoleDAL.GetRoleAttributes(roleId);

            dr.Id = roleId;

            foreach (DTO_RoleAttribute da in ro.data)
            {
                DTO_RoleAttribute a = new DTO_RoleAttribute();
                a.MetaDataId = Helper.ConvertToInt32(da.MetaDataId);
                a.FieldName = GetAttributeName(a.MetaDataId,uo);
                dr.RoleAttributes.Add(a);
            }
            ro.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.info;
            return dr;
        }

        /// <summary>
        /// Resolves a metadata id to its field name through RoleDAL. Failures are logged under the
        /// user's full name and rethrown.
        /// </summary>
        public static string GetAttributeName(int metadataId,DTO_User uo)
        {
            RoleDAL roleDAL = new RoleDAL();
            try
            {
                string fieldname = roleDAL.GetAttributeName(metadataId);
                return fieldname;

            }
            catch(Exception ex)
            {
                ErrorHandler.AppHandleError(ex, uo.FullName, "", "");
                throw;
            }
        }

        /// <summary>
        /// Same pattern as GetAttributeName, but returns the metadata description.
        /// </summary>
        public static string GetAttributeDesc(int metadataId, DTO_User uo)
        {
            RoleDAL roleDAL = new RoleDAL();
            try
            {
                string desc = roleDAL.GetAttributeDesc(metadataId);
                return desc;

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, uo.FullName, "", "");
                throw;
            }
        }

        /// <summary>
        /// Returns the ids of roles that hold the given security code, as RoleDAL reports them.
        /// </summary>
        public static List<int> getRoleIDsByPrivilege(Helper.HLOperation operation)
        {
            try
            {
                return (RoleDAL.getRoleIDsByPrivilege(operation));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the metadata matching searchstring in a DTO_FilteredAttributes so it can be
        /// returned as one object.
        /// </summary>
        public static DTO_FilteredAttributes GetFilteredAttributes(string searchstring,DTO_User userContext)
        {
            DTO_FilteredAttributes fitlerAttr = new DTO_FilteredAttributes();

            try
            {
                List<DTO_MetaData> filteredAttributes = RoleDAL.GetFilteredAttributes(searchstring);
                fitlerAttr.data = filteredAttributes;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw ;
            }

            return fitlerAttr;
        }

        /// <summary>
        /// Replaces the role's whole attribute (SSO map) list with the given one, inside one
        /// transaction. Only the earlier implicit-filter markings are carried over.
        /// </summary>
        public static bool UpdateRoleAttributes(List<int> attributes, int roleId, DTO_User userContext)
        {
            bool returnStatus = false;

            try
            {
                int loginId = userContext.Id;
                string auditMessage = string.Empty;

                TransactionOptions tOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                {
                    // Implicit-filter attributes must be read before DeleteAllAttributes_Role
                    // removes them, or their markings would be lost.
                    List<int> previousAttributes = RoleDAL.GetRoleAttributesWithImplicitFilter(roleId);
                    RoleDAL.DeleteAllAttributes_Role(roleId);
                    foreach(int attribute in attributes)
                    {
                        // Every attribute is re-added with the implicit-filter flag false, and
                        // only ones that were actually inserted are named in the audit text.
                        if(RoleDAL.AddAttribute_Role(attribute, roleId, false) >= 1)
                        {
                            auditMessage += " " + MetaDataBL.GetMetaData(attribute).FieldName;
                        }
                    }
                    // Example: earlier implicit filter {5} and new list {5,7}. Both rows are
                    // deleted, 5 and 7 are inserted unflagged, and then {5} is passed back with
                    // true. If either list is empty, this step is skipped.
                    if(previousAttributes.Count > 0 && attributes.Count > 0)
                    {
                        RoleDAL.UpdateImplicitFilterAttribute_Role(previousAttributes, roleId, true);
                    }

                    scope.Complete();
                    returnStatus = true;
                }

                if (string.IsNullOrEmpty(auditMessage) == false)
                    AuditBL.AddAudit(userContext, AuditType.UserManipulation, GetRole(roleId).Name + " updated with new SSO Map:" + auditMessage, null);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return returnStatus;
        }

        /// <summary>
        /// Removes a single attribute from a role. Success is reported only when at least one row
        /// was deleted.
        /// </summary>
        public static DTO_Status DeleteRoleAttribute(int RoleId, int fieldkey, DTO_User userContext)
        {
            DTO_Status status = new DTO_Status();

            try
            {
                int loginID = userContext.Id;
                TransactionOptions tOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                {
                    RoleDashBoardDAL roleDashBoardDAL = new RoleDashBoardDAL();
                    // When no row is deleted, Complete is never called. The scope is disposed
                    // without a commit, status stays unset, and no audit entry is written.
                    if (roleDashBoardDAL.DeleteRoleAttribute(RoleId, fieldkey) >= 1)
                    {
                        scope.Complete();
                        status.status = "Success";
                    }
                }

                // The audit reads the metadata field name and role name after the commit, so a
                // failed lookup here throws without undoing the deletion.
                if (status.status == "Success")
                    AuditBL.AddAudit(userContext, AuditType.UserManipulation, MetaDataBL.GetMetaData(fieldkey).FieldName + " removed from  " + GetRole(RoleId).Name, null);

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return status;
        }

        /// <summary>
        /// CustomerAdmin is seeded first; if it throws, the poweruser role is not seeded in that
        /// Initialize call.
        /// </summary>
        private static void AssignSecToRole()
        {
            AssignSecToCustomerAdminRole();
            AssignSecToPowerRole();
        }

        /// <summary>
        /// Gives CustomerAdmin its default privileges. A role with no privileges receives every
        /// unrestricted runtime code except RemoteZipUpload and CreateSSOUser. New codes are also
        /// added, and MANAGE_PRIVILEGE and ADD_USERADDITIONROLE are ensured.
        /// </summary>
        private static void AssignSecToCustomerAdminRole()
        {
            try
            {
                int customerAdmin_RoleId = GetRoleInfo("CustomerAdmin");
                List<Helper.HLOperation> customerAdminSecCodes = new List<Helper.HLOperation>();
                List<DTO_FeatureSecurity> secFeaturesForRole = RoleDAL.GetRolePrivileges(customerAdmin_RoleId);

                // The bulk grant happens only for a role with no privileges yet. A role that
                // already has privileges starts with an empty list, so it only picks up new codes
                // and the two ensured privileges.
                if (secFeaturesForRole == null || secFeaturesForRole.Count <= 0)
                {   
                    // If the role doesnt have any privileges adding all app security codes except remote zip upload and SSO user creation
                    foreach (DTO_FeatureSecurity fs in FeatureSecurityDAL.RuntimeSecurityList.Values)
                    {
                        if (customerAdminSecCodes.Contains(fs.SecEnum) == false && fs.Restricted == false && fs.SecEnum.Equals(Helper.HLOperation.RemoteZipUpload) == false && fs.SecEnum.Equals(Helper.HLOperation.CreateSSOUser) == false)
                            customerAdminSecCodes.Add(fs.SecEnum);
                    }
                }
                //When new code introduced, assign code to role but not as restricted
                if (FeatureSecurityDAL.newSecCodes != null && FeatureSecurityDAL.newSecCodes.Count > 0)
                {
                    // Newly introduced codes are added right away in their own call, using the
                    // same exclusions as the bulk grant. Codes already collected for the bulk
                    // grant are skipped so they are not processed twice.
                    List<Helper.HLOperation> addCodes = FeatureSecurityDAL.newSecCodes.Where(x => customerAdminSecCodes.All(x1 => x1 != x.SecEnum) && x.Restricted == false && x.SecEnum.Equals(Helper.HLOperation.RemoteZipUpload) == false && x.SecEnum.Equals(Helper.HLOperation.CreateSSOUser) == false).Select(x => x.SecEnum).ToList();
                    if (addCodes != null && addCodes.Count > 0)
                    {
                        AddPrivilegesToRole(addCodes, customerAdmin_RoleId);
                    }
                }

                // Add custopmerAdmin privilege if it doenot exist in table. This can be altered based on the application need.
                if (secFeaturesForRole == null || (secFeaturesForRole != null && !(secFeaturesForRole.Select(x => x.SecEnum).ToList().Contains(Helper.HLOperation.MANAGE_PRIVILEGE))))
                    customerAdminSecCodes.Add(Helper.HLOperation.MANAGE_PRIVILEGE);

                if (secFeaturesForRole == null || (secFeaturesForRole != null && !(secFeaturesForRole.Select(x => x.SecEnum).ToList().Contains(Helper.HLOperation.ADD_USERADDITIONROLE))))
                    customerAdminSecCodes.Add(Helper.HLOperation.ADD_USERADDITIONROLE);
                // This call receives the bulk grant plus any of the two ensured privileges; when
                // the list is empty, nothing is inserted.
                AddPrivilegesToRole(customerAdminSecCodes, customerAdmin_RoleId);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in AssignSecToCustomerAdminRole method: ", "", "");
                TracerHelper.Info("Exception in AssignSecToCustomerAdminRole method: " + ex.Message, "Platform", "AssignSecToCustomerAdminRole");
                throw ex;
            }
        }

        /// <summary>
        /// Gives the poweruser role a fixed set of 16 codes, but only when the role has no
        /// privileges yet. Unlike CustomerAdmin, codes introduced later are not added to this role
        /// here.
        /// </summary>
        private static void AssignSecToPowerRole()
        {
            try
            {
                int powerUser_RoleId = GetRoleInfo("poweruser");
                List<DTO_FeatureSecurity> secFeaturesForPowerRole = RoleDAL.GetRolePrivileges(powerUser_RoleId);
                if (secFeaturesForPowerRole == null || secFeaturesForPowerRole.Count <= 0)
                {
                    List<Helper.HLOperation> powerUserSecCodes = new List<Helper.HLOperation>();
                    #region power user sec codes
                    powerUserSecCodes.Add(Helper.HLOperation.Summary);
                    powerUserSecCodes.Add(Helper.HLOperation.Filter);
                    powerUserSecCodes.Add(Helper.HLOperation.Export);
                    powerUserSecCodes.Add(Helper.HLOperation.DataManipulation);
                    powerUserSecCodes.Add(Helper.HLOperation.DataSetManipulation);
                    powerUserSecCodes.Add(Helper.HLOperation.DimensionManipulation);
                    powerUserSecCodes.Add(Helper.HLOperation.DownloadTemplate);
                    powerUserSecCodes.Add(Helper.HLOperation.UploadTemplate);
                    powerUserSecCodes.Add(Helper.HLOperation.Upload);
                    powerUserSecCodes.Add(Helper.HLOperation.Forms);
                    powerUserSecCodes.Add(Helper.HLOperation.FormManipulation);
                    powerUserSecCodes.Add(Helper.HLOperation.DimensionSetBrowser);
                    powerUserSecCodes.Add(Helper.HLOperation.ManageSequences);
                    powerUserSecCodes.Add(Helper.HLOperation.DataRequest);
                    powerUserSecCodes.Add(Helper.HLOperation.MetaDataManipulation);
                    powerUserSecCodes.Add(Helper.HLOperation.TaxPayerMerge); 
                    #endregion
                    AddPrivilegesToRole(powerUserSecCodes, powerUser_RoleId);
                    TracerHelper.Info("Assigned Security codes to Power User role.", "Platform", "AssignSecToPowerRole");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in AssignSecToPowerRole method: ", "", "");
                TracerHelper.Info("Exception in AssignSecToPowerRole method: " + ex.Message, "Platform", "AssignSecToPowerRole");
                throw ex;
            }
        }

        /// <summary>
        /// Duplicates are removed first so no code is inserted twice in one call. Codes with no
        /// feature security object are skipped without error.
        /// </summary>
        private static void AddPrivilegesToRole(List<Helper.HLOperation> userSecCodes, int roleId)
        {
            userSecCodes = userSecCodes.Distinct().ToList();
            foreach (Helper.HLOperation hlo in userSecCodes)
            {   //Get DTO_FeatureSecurity object for each secCode.
                DTO_FeatureSecurity fs = UserOperationsBL.GetFeatureSecurityObject(hlo);
                // Each insert is made separately with no TransactionScope here, so inserts done
                // before a failing one remain in place.
                if (fs != null) RoleDAL.AddPrivilege_Role(roleId, fs);
            }
            TracerHelper.Info("Assigned Security codes to " + roleId.ToString() + " role id.", "Platform", "AddPrivilegesToRole");
        }

        /// <summary>
        /// Sets the implicit-filter flag of one role attribute. It returns true only when at least
        /// one row was updated; otherwise it returns false and writes no audit entry.
        /// </summary>
        public static bool UpdateRoleAttribute(int attribute, int roleId, DTO_User userContext, bool isImplicitFilter)
        {
            bool returnStatus = false;

            try
            {
                int loginId = userContext.Id;
                string auditMessage = string.Empty;

                TransactionOptions tOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, tOptions))
                {
                    if (RoleDAL.UpdateAttribute_Role(attribute, roleId, isImplicitFilter) >= 1)
                    {
                        returnStatus = true;
                        auditMessage += " " + MetaDataBL.GetMetaData(attribute).FieldName;
                    }
                    // The scope is completed even when no row changed, because a zero-row update
                    // has nothing to undo and is not treated as an error.
                    scope.Complete();
                }

                if (string.IsNullOrEmpty(auditMessage) == false)
                    AuditBL.AddAudit(userContext, AuditType.UserManipulation, GetRole(roleId).Name + " updated SSO Map for implicit filter:" + auditMessage, null);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return returnStatus;
        }
	}
}
