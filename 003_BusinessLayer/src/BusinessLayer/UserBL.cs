using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Transactions;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Users: registration and its confirmation, sign-in with hashed passwords and lock-out after failed tries,
    /// sign-in tokens, password changes and resets, administration of users, and proxying as another user.
    /// </summary>
    public class UserBL
    {
        public const string ERR_SIGNIN_FAILED = "Invalid e-mail address or password.";
        public const string ERR_ACCOUNT_NOT_ACTIVE = "Your account is not active yet.";
        public const string ERR_ACCOUNT_LOCKED = "Your account is locked after too many failed sign-in attempts.";
        public const string ERR_PASSWORDS_DIFFER = "The passwords do not match.";
        public const string ERR_PASSWORD_TOO_SHORT = "The password is too short.";
        public const string ERR_OLD_PASSWORD_WRONG = "The current password is not correct.";
        public const string ERR_EMAIL_TAKEN = "An account with this e-mail address exists already.";
        public const string ERR_EMAIL_INVALID = "Invalid email address format. Allowed format: name@company.domain";
        public const string ERR_NAME_REQUIRED = "First and last name are required.";
        public const string ERR_TERMS_NOT_AGREED = "Please agree to the terms of service.";
        public const string ERR_LINK_INVALID = "The link is not valid or has expired.";
        public const string ERR_USER_NOT_FOUND = "User not found.";
        public const string BootstrapUserEmail = "hlsysadmin@valtato.com";

        private static readonly Dictionary<string, UserStatus> StatusNames = new Dictionary<string, UserStatus>(StringComparer.OrdinalIgnoreCase)
        {
            { "APPROVED", UserStatus.ACTIVE }
        };

        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { " USERS NOT FOUND", "No users match the request." },
            { "BAD REQUEST.", "The request is not complete." },
            { "Error Deleting User", "The user could not be deleted." },
            { "Error Editing User", "The user could not be changed." },
            { "Error Rejecting User", "The user could not be rejected." },
            { "INCORRECT PASSWORD DETAILS", "Please check the password link." },
            { "No Users found for the role.", "The role has no users." },
            { "RESET PASSWORD FAILED", "The password could not be reset." },
            { "USER NOT SELECTED", "Please select a user." },
            { "User context is empty.", "Please sign in again." }
        };

        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            try
            {
                UserDAL.Initialize();
                UserPreferencesDAL.Initialize();
                InviteDAL.Initialize();
                if (string.IsNullOrEmpty(AppSettingDAL.AppSettingValue("PrivateEncryptionKey", string.Empty)))
                {
                    using (RSA rsa = RSA.Create(2048))
                    {
                        AppSettingDAL.CheckAndUpdateAppSetting("PrivateEncryptionKey", rsa.ExportPkcs8PrivateKeyPem());
                        AppSettingDAL.CheckAndUpdateAppSetting("PublicEncryptionKey", rsa.ExportSubjectPublicKeyInfoPem());
                    }
                }
                CreateBootstrapUser();
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in UserBL Initialize: ", "", "");
                throw;
            }
        }

        /// <summary>
        /// The bootstrap user that the platform's own workspaces and reports belong to (AutoTestBL, HelpRequestBL): a system
        /// administrator in the CustomerAdmin role (RoleBL gives that role its privileges). Its first password is the node setting
        /// BootstrapUserPassword (without it, the user can't sign in until a password is set through a reset).
        /// </summary>
        private static void CreateBootstrapUser()
        {
            if (UserDAL.GetUserInfo_Email(BootstrapUserEmail, true) != null)
                return;
            int userId = UserDAL.CreateUser(new DTO_User
            {
                FirstName = "Foundations", LastName = "Administrator", EmailAddress = BootstrapUserEmail, RoleId = RoleDAL.GetRoleInfo("CustomerAdmin"),
                UserStatusId = UserStatus.ACTIVE, UserTypeNum = UserType.SYSADMIN
            }, null, null);
            string password = GetNodeConfigurationAppSetting("BootstrapUserPassword");
            if (!string.IsNullOrEmpty(password))
                SetPassword(userId, password, true);
        }

        /// <summary>
        /// The metadata field of the users' status (dim_UserStatus, which UserDAL fills), so that reports can show and filter it.
        /// </summary>
        public static void SetupUserStatusMetaData()
        {
            MetaDataBL.InsertMetadata("System", "User Status", HLDataType.HLString, false, true,
                "ETLMatchValue", "dim_UserStatus", null, false, "UserStatusId", "Users", "Users");
        }

        #region Users

        public static DTO_User GetUserById(int userId, bool masterMode = false, bool useCache = true)
        {
            if (!useCache)
                UserDAL.ForgetCachedUser(userId);
            DTO_User user = UserDAL.GetUserInfo(userId, masterMode, true);
            if (user != null && user.userprefs == null)
                user.userprefs = UserPreferencesDAL.GetUserPreferenceObject(userId);
            return user;
        }

        /// <summary>
        /// A user's account fields alone, without privileges or preferences.
        /// </summary>
        public static DTO_User GetUserShallowById(int userId)
        {
            return UserDAL.GetUserInfo(userId, true, false);
        }

        public static DTO_User GetUserByEmail(string emailAddress, bool masterMode = false)
        {
            DTO_User user = UserDAL.GetUserInfo_Email(emailAddress, masterMode);
            return user == null ? null : GetUserById(user.Id, masterMode);
        }

        /// <summary>
        /// The users that have the role as an additional role (the role attribute), beside their own role.
        /// </summary>
        public static List<DTO_User> GetUsers_AndRole(int roleId)
        {
            int roleMetaData = ConvertToInt32(AppSettingDAL.AppSettingValue("RoleMetaData", ((int)MetaData.Role).ToString()));
            return UserDAL.GetUserFromAttributes(new Dictionary<string, object> { { "metadataId", roleMetaData }, { "userId", roleId } })
                .Select(userId => GetUserShallowById(userId)).Where(user => user != null && user.DeletedOn == null).ToList();
        }

        public static List<int> GetUsers_RoleList(int roleId)
        {
            return new UserDAL().GetUsers_Role(roleId).Select(user => user.Id).ToList();
        }

        /// <summary>
        /// Users whose role allows the operation, of a status (a status name, or APPROVED for active users).
        /// </summary>
        public static List<DTO_User> GetUsers_SecurityCode(HLOperation operation, bool activeOnly, string status, bool includeAdditionalRoles)
        {
            UserStatus wanted = ParseStatus(status);
            List<int> roleIds = RoleDAL.getRoleIDsByPrivilege(operation);
            IEnumerable<DTO_User> users = roleIds.SelectMany(roleId => new UserDAL().GetUsers_Role(roleId));
            if (includeAdditionalRoles)
                users = users.Concat(roleIds.SelectMany(GetUsers_AndRole));
            return users.Where(user => !activeOnly || user.UserStatusId == wanted)
                .GroupBy(user => user.Id).Select(group => GetUserById(group.Key)).Where(user => user != null).ToList();
        }

        public static List<DTO_User> GetApprovedUsersList()
        {
            return UserDAL.GetUserTable("[DeletedOn] IS NULL AND [UserStatusId] = @status", new Dictionary<string, object> { { "status", (int)UserStatus.ACTIVE } })
                .Select(row => GetUserById(row.Id)).Where(user => user != null).ToList();
        }

        public static List<DTO_UserTable> GetUsers_UserStatusList(Request_GetUsers_UserStatus request, DTO_User userContext)
        {
            return UserDAL.GetUserTable("[UserStatusId] = @status", new Dictionary<string, object> { { "status", (int)ParseStatus(request.UserStatus) } });
        }

        /// <summary>
        /// Users of a status, narrowed by role, location and a text in one field or in name and e-mail address.
        /// </summary>
        public static DTO_GetUsers_UserStatus GetUsers_UserStatus(DTO_GetUsersUserStatus filter, DTO_User userContext)
        {
            string where = "[UserStatusId] = @status";
            var parameters = new Dictionary<string, object> { { "status", (int)ParseStatus(filter.UserStatus) } };
            if (!string.IsNullOrEmpty(filter.UserRole) && int.TryParse(filter.UserRole, out int roleId))
            {
                where += " AND [RoleId] = @roleId";
                parameters["roleId"] = roleId;
            }
            if (!string.IsNullOrEmpty(filter.UserLocation))
            {
                where += " AND [Location] LIKE @location";
                parameters["location"] = "%" + filter.UserLocation + "%";
            }
            if (!string.IsNullOrEmpty(filter.UserSearch))
            {
                string[] searchable = { "FirstName", "LastName", "EmailAddress", "OrganizationName", "NationalProviderID" };
                string field = searchable.FirstOrDefault(name => name.Equals(filter.UserSearchField, StringComparison.OrdinalIgnoreCase));
                where += field != null ? " AND [" + field + "] LIKE @search" : " AND ([DisplayName] LIKE @search OR [EmailAddress] LIKE @search)";
                parameters["search"] = "%" + filter.UserSearch + "%";
            }
            return new DTO_GetUsers_UserStatus { Users = UserDAL.GetUserTable(where, parameters) };
        }

        /// <summary>
        /// The texts of a user's values of a metadata attribute (a location, say).
        /// </summary>
        public static List<DTO_FilterValue> GetAttributeValuesForMetadataId(int userId, int metaDataId)
        {
            DTO_UserAttribute attribute = UserDAL.GetUserAttributes(userId, metaDataId).FirstOrDefault();
            if (attribute == null)
                return new List<DTO_FilterValue>();
            return MetaDataDAL.GetMetaDataValueList(metaDataId, HLMetaDataValueType.BOTH, "", "")
                .Where(value => attribute.KeyValues.Contains(value.KeyValue))
                .Select(value => new DTO_FilterValue { MetaDataId = metaDataId, DisplayText = value.DisplayText, KeyValue = value.KeyValue.ToString() })
                .ToList();
        }

        /// <summary>
        /// The e-mail address patterns that registration accepts (setting EmailPatterns, separated by ';').
        /// </summary>
        public static List<string> GetEmailPatterns()
        {
            return AppSettingDAL.AppSettingValue("EmailPatterns", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")
                .Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        #endregion

        #region Registration

        /// <summary>
        /// Registers a user in the User role, who waits for confirmation of the e-mail address and an administrator's
        /// approval, which may give another role.
        /// </summary>
        public Response_UserRegister Register(Request_UserRegister request)
        {
            Response_UserRegister response = new Response_UserRegister { OperationStatus = MessageStatus.StatusType.Failure };
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(request.FirstName) || string.IsNullOrWhiteSpace(request.LastName))
                results.AddResult(new ValidationResult(ERR_NAME_REQUIRED, null, "Name", "Name", null));
            if (!IsEmailAllowed(request.EmailAddress))
                results.AddResult(new ValidationResult(ERR_EMAIL_INVALID, null, "EmailAddress", "EmailAddress", null));
            else if (UserDAL.GetUserInfo_Email(request.EmailAddress, true) != null)
                results.AddResult(new ValidationResult(ERR_EMAIL_TAKEN, null, "EmailAddress", "EmailAddress", null));
            if (!request.AgreeTOS)
                results.AddResult(new ValidationResult(ERR_TERMS_NOT_AGREED, null, "AgreeTOS", "AgreeTOS", null));
            if (request.authSource == Authentication.None)
                ValidateNewPassword(request.Password, request.ReenterPassword, results);
            if (!results.IsValid)
            {
                response.MessageResults = results.Select(result => new MessageResult(result.Key, result.Message, Status.Error, string.Empty)).ToList();
                return response;
            }
            DTO_User user = new DTO_User
            {
                FirstName = request.FirstName.Trim(),
                LastName = request.LastName.Trim(),
                EmailAddress = request.EmailAddress.Trim().ToLower(),
                EmailGuid = Guid.NewGuid().ToString(),
                RoleId = RoleDAL.GetRoleInfo("User"),
                UserStatusId = UserStatus.FULLY_REGISTERED,
                UserTypeNum = UserType.User,
                OrganizationName = request.OrganizationName,
                NationalProviderID = request.NationalProviderID,
                DomainSlashUserid = request.DomainSlashUserid
            };
            string salt = NewSalt();
            response.UserId = UserDAL.CreateUser(user, request.authSource == Authentication.None ? HashPassword(request.Password, salt) : null, salt);
            response.UserStatus = user.UserStatusId;
            new InviteBL().UpdateInviteeStatus(user.EmailAddress, "Registered");
            response.OperationStatus = MessageStatus.StatusType.Success;
            response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AccountFields.ToString(), "Registration received.", Status.Success, string.Empty));
            return response;
        }

        /// <summary>
        /// E-mails a registered user the link that confirms the address (the user's e-mail guid and the time).
        /// </summary>
        public static Response_UserSendConfirmRegistration SendConfirmRegistration(string emailAddress)
        {
            Response_UserSendConfirmRegistration response = new Response_UserSendConfirmRegistration();
            DTO_User user = UserDAL.GetUserInfo_Email(emailAddress);
            if (user == null)
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.InvalidEmail.ToString(), ERR_USER_NOT_FOUND, Status.FAILURE, string.Empty));
                return response;
            }
            response.UserStatus = user.UserStatusId.ToString();
            string link = GetNodeConfigurationAppSetting("ApplicationFullURL") + "/ux/index.html#confirmregistration?id="
                + Encode(user.EmailGuid, EncodeType.Url) + "&timeid=" + DateTime.Now.Ticks;
            response.Status.OperationStatus = SendUserEmail(user, "Foundations - Please confirm your e-mail address",
                "<p>Dear " + Encode(user.FullName) + ",</p><p>Please <a href=\"" + link + "\">confirm your e-mail address</a>.</p>")
                ? MessageStatus.StatusType.Success : MessageStatus.StatusType.Failure;
            return response;
        }

        /// <summary>
        /// Confirms a user's e-mail address from the link (the user's e-mail guid), within a day of its sending.
        /// </summary>
        public static Response_UserConfirmRegistration ConfirmRegistration(string id, string timeId)
        {
            Response_UserConfirmRegistration response = new Response_UserConfirmRegistration();
            DTO_UserTable user = UserDAL.GetUserTable("[EmailGuid] = @emailGuid AND [DeletedOn] IS NULL", new Dictionary<string, object> { { "emailGuid", id ?? string.Empty } }).FirstOrDefault();
            if (user == null || !IsRecent(timeId, TimeSpan.FromDays(1)))
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Forbidden.ToString(), ERR_LINK_INVALID, Status.FAILURE, string.Empty));
                return response;
            }
            UserDAL.UpdateUser(user.Id, new Dictionary<string, object> { { "ConfirmedOn", DateTime.Now } });
            response.EmailAddress = user.EmailAddress;
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        #endregion

        #region Sign-in and tokens

        /// <summary>
        /// Signs a user in: an active account, not locked, and the right password (unless an outside provider vouched
        /// for the user). Failed tries lock the account after MaxFailedSignInAttempts for AccountLockoutMinutes.
        /// </summary>
        public static Response_UserSignIn SignIn(Request_UserSignIn request, string sessionId)
        {
            Response_UserSignIn response = new Response_UserSignIn();
            response.Status.OperationStatus = MessageStatus.StatusType.Failure;
            DTO_User user = UserDAL.GetUserInfo_Email(request.EmailAddress);
            if (user == null)
                return Fail(response, ERR_SIGNIN_FAILED);
            DTO_UserCredentials credentials = UserDAL.GetUserCredentials(user.Id);
            int lockoutMinutes = ConvertToInt32(AppSettingDAL.AppSettingValue("AccountLockoutMinutes", "30"));
            if (credentials.LockedTime != null && credentials.LockedTime.Value.AddMinutes(lockoutMinutes) > DateTime.Now)
                return Fail(response, ERR_ACCOUNT_LOCKED);
            if (request.authSource == Authentication.None && !VerifyPassword(request.Password, credentials))
            {
                int failures = credentials.FailedSignInCount + 1;
                bool lockNow = failures >= ConvertToInt32(AppSettingDAL.AppSettingValue("MaxFailedSignInAttempts", "5"));
                UserDAL.UpdateUser(user.Id, new Dictionary<string, object> { { "FailedSignInCount", lockNow ? 0 : failures }, { "LockedTime", lockNow ? DateTime.Now : (object)DBNull.Value } });
                AuditBL.AddAudit(user, AuditType.SignIn, "Failed sign-in for " + user.EmailAddress, sessionId);
                return Fail(response, lockNow ? ERR_ACCOUNT_LOCKED : ERR_SIGNIN_FAILED);
            }
            if (user.UserStatusId != UserStatus.ACTIVE)
                return Fail(response, ERR_ACCOUNT_NOT_ACTIVE);
            UserDAL.UpdateUser(user.Id, new Dictionary<string, object> { { "FailedSignInCount", 0 }, { "LockedTime", DBNull.Value }, { "LastSignInOn", DateTime.Now } });
            AuditBL.AddAudit(user, AuditType.SignIn, "Signed in: " + user.EmailAddress, sessionId);
            response.Userid = user.Id;
            response.sessioncookie = sessionId;
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        public static Response_UserSignOut SignOut(string authToken, DTO_User user)
        {
            Response_UserSignOut response = new Response_UserSignOut();
            if (user != null)
            {
                UserDAL.DeleteAuthToken(authToken, user.Id);
                AuditBL.AddAudit(user, AuditType.Logout, "Signed out: " + user.EmailAddress);
            }
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        /// <summary>
        /// A new sign-in token for the user on a device; it stays valid while it is used within AuthTokenExpirationMinutes.
        /// </summary>
        public static string generateAuthToken(int userId, string deviceId)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            UserDAL.AddAuthToken(token, userId, deviceId, TokenExpiry());
            return token;
        }

        public static DTO_User GetUserByAuthToken(string authToken)
        {
            int userId = UserDAL.UseAuthToken(authToken, TokenExpiry());
            if (userId < 0)
                return null;
            DTO_User user = GetUserById(userId);
            if (user == null || user.UserStatusId != UserStatus.ACTIVE)
                return null;
            // the proxied user as stored now, not as taken at the switch
            int proxyUserId = UserDAL.GetProxy(userId);
            if (proxyUserId > 0)
                user.SetProxyUser(GetUserById(proxyUserId));
            return user;
        }

        public static bool deleteAuthToken(string authToken, int userId, bool signOutEverywhere)
        {
            return (signOutEverywhere ? UserDAL.DeleteAuthTokensByUserId(userId) : UserDAL.DeleteAuthToken(authToken, userId)) > 0;
        }

        public static bool DeleteAuthTokensByUserId(int userId, DTO_User userContext, bool audit)
        {
            bool deleted = UserDAL.DeleteAuthTokensByUserId(userId) > 0;
            if (audit)
                AuditBL.AddAudit(userContext, AuditType.SessionTerminated, "Sessions of user " + userId + " ended.");
            return deleted;
        }

        public static int CleanupAuthTokens()
        {
            return UserDAL.DeleteExpiredAuthTokens();
        }

        private static DateTime TokenExpiry()
        {
            return DateTime.Now.AddMinutes(ConvertToInt32(AppSettingDAL.AppSettingValue("AuthTokenExpirationMinutes", "60")));
        }

        #endregion

        #region Passwords

        /// <summary>
        /// Text encrypted with the platform's public key (RSA, PKCS#1), as the front end encrypts passwords; Base64.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(AppSettingDAL.AppSettingValue("PublicEncryptionKey", string.Empty));
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(plainText ?? string.Empty), RSAEncryptionPadding.Pkcs1));
            }
        }

        /// <summary>
        /// Text that Encrypt (or the front end) encrypted; null when it is not such a text.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportFromPem(AppSettingDAL.AppSettingValue("PrivateEncryptionKey", string.Empty));
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipherText), RSAEncryptionPadding.Pkcs1));
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                return null;
            }
        }

        public static DTO_GeneralPassoword UpdateUserPassword(DTO_GeneralPassoword request, DTO_User user)
        {
            ValidationResults results = new ValidationResults();
            if (!VerifyPassword(request.oldPassword, UserDAL.GetUserCredentials(user.Id)))
                results.AddResult(new ValidationResult(ERR_OLD_PASSWORD_WRONG, null, "oldPassword", "oldPassword", null));
            ValidateNewPassword(request.newPassword, request.ReenterPassword, results);
            if (results.IsValid)
            {
                SetPassword(user.Id, request.newPassword, false);
                request.ForceUserToChangePassword = false;
                AuditBL.AddAudit(user, AuditType.UserManipulation, "Password changed by " + user.EmailAddress);
                request.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AccountFields.ToString(), "Password changed.", Status.Success, string.Empty));
            }
            else
            {
                request.ForceUserToChangePassword = user.ForceUserToChangePassword;
                request.MessageResults.AddRange(results.Select(result => new MessageResult(result.Key, result.Message, Status.Fail, string.Empty)));
            }
            return request;
        }

        /// <summary>
        /// An administrator sets a user's password, and whether the user must change it at the next sign-in.
        /// </summary>
        public static bool ChangeUserPassword(DTO_ChangeUserPassword request, DTO_User userContext)
        {
            DTO_User user = UserDAL.GetUserInfo_Email(request.EmailAddress);
            ValidationResults results = new ValidationResults();
            ValidateNewPassword(request.Password, request.ReenterPassword, results);
            if (user == null || !results.IsValid)
                return false;
            SetPassword(user.Id, request.Password, request.ForceUserToChangePassword);
            AuditBL.AddAudit(userContext, AuditType.UserManipulation, "Password of " + user.EmailAddress + " changed.");
            return true;
        }

        /// <summary>
        /// E-mails a user a link to set a new password; the link holds for ResetPasswordLinkHours.
        /// </summary>
        public static Response_UserInitiateResetPassword InitiateResetPassword(string emailAddress)
        {
            Response_UserInitiateResetPassword response = new Response_UserInitiateResetPassword();
            DTO_User user = UserDAL.GetUserInfo_Email(emailAddress);
            if (user == null || user.UserStatusId != UserStatus.ACTIVE)
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.InvalidEmail.ToString(), ERR_USER_NOT_FOUND, Status.FAILURE, string.Empty));
                return response;
            }
            response.UserStatus = user.UserStatusId.ToString();
            DTO_UserPassDetails details = new DTO_UserPassDetails
            {
                AppGUID = Guid.NewGuid().ToString(),
                UserId = user.Id,
                TimeId = DateTime.Now.Ticks.ToString(),
                ExpiresOn = DateTime.Now.AddHours(ConvertToInt32(AppSettingDAL.AppSettingValue("ResetPasswordLinkHours", "24")))
            };
            UserDAL.AddUserPassDetails(details);
            string link = GetNodeConfigurationAppSetting("ApplicationFullURL") + "/ux/index.html#resetpassword?id=" + user.Id
                + "&timeid=" + details.TimeId + "&linkguid=" + details.AppGUID;
            response.Status.OperationStatus = SendUserEmail(user, "Foundations - Reset your password",
                "<p>Dear " + Encode(user.FullName) + ",</p><p>Please <a href=\"" + link + "\">set a new password</a>.</p>")
                ? MessageStatus.StatusType.Success : MessageStatus.StatusType.Failure;
            return response;
        }

        public static Response_UserVerifyResetPassword VerifyResetPassword(string id, string timeId, string linkGuid)
        {
            Response_UserVerifyResetPassword response = new Response_UserVerifyResetPassword();
            DTO_UserPassDetails details = GetUserPassDetails(new DTO_UserPassDetails { AppGUID = linkGuid }, true);
            bool valid = details != null && details.UserId.ToString() == id && details.TimeId == timeId;
            response.Status.OperationStatus = valid ? MessageStatus.StatusType.Success : MessageStatus.StatusType.Failure;
            if (!valid)
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Forbidden.ToString(), ERR_LINK_INVALID, Status.FAILURE, string.Empty));
            return response;
        }

        /// <summary>
        /// A reset link by its guid; null when there is none or it has expired (an expired one is deleted when asked).
        /// </summary>
        public static DTO_UserPassDetails GetUserPassDetails(DTO_UserPassDetails request, bool deleteIfExpired)
        {
            DTO_UserPassDetails details = UserDAL.GetUserPassDetails(request.AppGUID);
            if (details != null && details.ExpiresOn <= DateTime.Now)
            {
                if (deleteIfExpired)
                    UserDAL.DeleteUserPassDetails(details.AppGUID);
                return null;
            }
            return details;
        }

        public static void DeleteUserPassDetails(DTO_UserPassDetails details)
        {
            UserDAL.DeleteUserPassDetails(details.AppGUID);
        }

        public static Response_UserSetNewPassword SetNewPassword(Request_UserSetNewPassword request)
        {
            Response_UserSetNewPassword response = new Response_UserSetNewPassword();
            ValidationResults results = new ValidationResults();
            ValidateNewPassword(request.Password, request.ReenterPassword, results);
            // the link's user: the one it was made for, by the link's user id and time id
            DTO_User user = int.TryParse(request.Id, out int userId) && UserDAL.HasLiveUserPassDetails(userId, request.TimeId) ? UserDAL.GetUserInfo(userId) : null;
            if (user == null)
                results.AddResult(new ValidationResult(ERR_LINK_INVALID, null, "Id", "Id", null));
            if (!results.IsValid)
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                response.MessageResults.AddRange(results.Select(result => new MessageResult(result.Key, result.Message, Status.FAILURE, string.Empty)));
                return response;
            }
            SetPassword(user.Id, request.Password, false);
            AuditBL.AddAudit(user, AuditType.UserManipulation, "Password reset by " + user.EmailAddress);
            response.Status.OperationStatus = MessageStatus.StatusType.Success;
            return response;
        }

        #endregion

        #region Own settings

        public static Response_UserUpdate UpdateUserSettings(DTO_AccountInfo accountInfo, DTO_User user)
        {
            Response_UserUpdate response = new Response_UserUpdate();
            UpdateUserName(new DTO_GeneralSettings { firstName = accountInfo.firstName, lastName = accountInfo.lastName, OrganizationName = accountInfo.OrganizationName, NationalProviderID = accountInfo.NationalProviderID }, user);
            UpdateUserNotifications(new DTO_GeneralNotifications
            {
                emailSummaryReport = accountInfo.emailSummaryReport,
                emailNewNotes = accountInfo.emailNewNotes,
                emailNewDictValues = accountInfo.emailNewDictValues,
                emailListenerActivity = accountInfo.emailListenerActivity
            }, user);
            UserDAL.UpdateUser(user.Id, new Dictionary<string, object> { { "DisplayMode", (int)accountInfo.DisplayMode } });
            if (accountInfo.UserAttributes != null)
                UserDAL.SetUserAttributes(user.Id, accountInfo.UserAttributes);
            if (!string.IsNullOrEmpty(accountInfo.newPassword))
            {
                DTO_GeneralPassoword password = UpdateUserPassword(new DTO_GeneralPassoword { oldPassword = accountInfo.oldPassword, newPassword = accountInfo.newPassword, ReenterPassword = accountInfo.ReenterPassword }, user);
                response.MessageResults.AddRange(password.MessageResults);
            }
            response.Status.OperationStatus = response.MessageResults.Any(result => result.HelpMessage == Status.Fail) ? MessageStatus.StatusType.Failure : MessageStatus.StatusType.Success;
            return response;
        }

        public static bool UpdateUserName(DTO_GeneralSettings settings, DTO_User user)
        {
            var columns = new Dictionary<string, object>();
            if (!string.IsNullOrWhiteSpace(settings.firstName)) columns["FirstName"] = settings.firstName.Trim();
            if (!string.IsNullOrWhiteSpace(settings.lastName)) columns["LastName"] = settings.lastName.Trim();
            if (settings.OrganizationName != null) columns["OrganizationName"] = settings.OrganizationName;
            if (settings.NationalProviderID != null) columns["NationalProviderID"] = settings.NationalProviderID;
            return columns.Count == 0 || UserDAL.UpdateUser(user.Id, columns) > 0;
        }

        public static void UpdateUserNotifications(DTO_GeneralNotifications notifications, DTO_User user)
        {
            UserPreferencesDAL.SetUserPreference(user.Id, UserPreference.EMAIL_NOTIFICATION_OPTIONS_ON_OFF, notifications.emailSummaryReport ? "Y" : "N");
            UserPreferencesDAL.SetUserPreference(user.Id, UserPreference.EMAIL_NOTIFICATION_OF_NEW_NOTES_TO_REVIEW_INVENTORY, notifications.emailNewNotes ? "Y" : "N");
            UserPreferencesDAL.SetUserPreference(user.Id, UserPreference.EMAIL_NOTIFICATION_OF_NEW_DICT_VALUES_ON_OFF, notifications.emailNewDictValues ? "Y" : "N");
            UserPreferencesDAL.SetUserPreference(user.Id, UserPreference.EMAIL_NOTIFICATION_OF_LISTENER_ACTIVITY, notifications.emailListenerActivity ? "Y" : "N");
            user.userprefs = UserPreferencesDAL.GetUserPreferenceObject(user.Id);
        }

        public static void SetUserPreference(int userId, Type type, UserPreference preference, object value)
        {
            UserPreferencesDAL.SetUserPreference(userId, preference, type == typeof(bool) ? (ConvertToBool(value) ? "Y" : "N") : ConvertToString(value));
            DTO_User cached = UserDAL.GetUserInfo(userId);
            if (cached != null)
                cached.userprefs = UserPreferencesDAL.GetUserPreferenceObject(userId);
        }

        /// <summary>
        /// Whether to show the help expanded: once, until the user has seen it.
        /// </summary>
        public static bool GetnUpdateShowHelpPreference(DTO_User user)
        {
            return UserPreferencesDAL.GetAndClearShowHelp(user.Id);
        }

        public static void UpdateReleasePopupFlag(int userId, string authToken)
        {
            UserDAL.UpdateUser(userId, new Dictionary<string, object> { { "ReleasePopupShown", true } });
        }

        #endregion

        #region Administration

        /// <summary>
        /// An administrator changes a user's status (approving or deleting), role, provider, attributes and permissions.
        /// </summary>
        public static bool EditUser(DTO_EditUser edit, DTO_User userContext)
        {
            DTO_User user = UserDAL.GetUserInfo(edit.UserId_ToEdit, true);
            if (user == null)
                return false;
            var columns = new Dictionary<string, object>
            {
                { "UserStatusId", (int)edit.UserNewStatus },
                { "AllowDataExport", edit.AllowDataExport },
                { "AllowPatientLookup", edit.AllowPatientLookup },
                { "AllowDataFix", edit.AllowDataFix },
                { "AllowUserNote", edit.AllowUserNote },
                { "AllowActivePanel", edit.AllowActivePanel }
            };
            if (edit.RoleId > 0) columns["RoleId"] = edit.RoleId;
            if (edit.ProviderId > 0) columns["ProviderId"] = edit.ProviderId;
            if (edit.NationalProviderID != null) columns["NationalProviderID"] = edit.NationalProviderID;
            if (edit.MakePowerUser) columns["RoleId"] = RoleDAL.GetRoleInfo("poweruser");
            if (edit.UserNewStatus == UserStatus.ACTIVE && user.UserStatusId != UserStatus.ACTIVE)
            {
                columns["ApprovedOn"] = DateTime.Now;
                columns["ApprovedComment"] = edit.Comment;
            }
            if (edit.UserNewStatus == UserStatus.DELETED)
            {
                columns["DeletedOn"] = DateTime.Now;
                columns["DeletedComment"] = edit.Comment;
            }
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, CustomTransactionOptions.CreateReadCommitedTransactionOptions()))
            {
                UserDAL.UpdateUser(user.Id, columns);
                UserDAL.SetUserAttributes(user.Id, edit.Attributes);
                scope.Complete();
            }
            AuditBL.AddAudit(userContext, AuditType.UserManipulation, "User " + user.EmailAddress + " edited: status " + edit.UserNewStatus + ".");
            return true;
        }

        public static bool RejectUser(int userId, string comment, DTO_User userContext)
        {
            DTO_User user = UserDAL.GetUserInfo(userId);
            if (user == null)
                return false;
            UserDAL.UpdateUser(userId, new Dictionary<string, object> { { "UserStatusId", (int)UserStatus.DELETED }, { "RejectedOn", DateTime.Now }, { "RejectedComment", comment }, { "DeletedOn", DateTime.Now } });
            AuditBL.AddAudit(userContext, AuditType.UserManipulation, "User " + user.EmailAddress + " rejected: " + comment);
            return true;
        }

        public static bool DeleteUser(int userId, string comment, DTO_User userContext)
        {
            DTO_User user = UserDAL.GetUserInfo(userId);
            if (user == null)
                return false;
            UserDAL.UpdateUser(userId, new Dictionary<string, object> { { "UserStatusId", (int)UserStatus.DELETED }, { "DeletedOn", DateTime.Now }, { "DeletedComment", comment } });
            UserDAL.DeleteAuthTokensByUserId(userId);
            AuditBL.AddAudit(userContext, AuditType.UserManipulation, "User " + user.EmailAddress + " deleted: " + comment);
            return true;
        }

        public static bool UnlockUserAccount(DTO_User user)
        {
            AuditBL.AddAudit(user, AuditType.UserTaskUnlockAccount, "Account of " + user.EmailAddress + " unlocked.");
            return UserDAL.UpdateUser(user.Id, new Dictionary<string, object> { { "FailedSignInCount", 0 }, { "LockedTime", DBNull.Value } }) > 0;
        }

        #endregion

        #region Proxy

        /// <summary>
        /// A user with the privilege to act as others takes over another user's view.
        /// </summary>
        public static bool EnterProxyUser(DTO_User signedInUser, int proxyUserId)
        {
            DTO_User proxyUser = GetUserById(proxyUserId);
            if (proxyUser == null || proxyUser.Id == signedInUser.Id || !(signedInUser.AllowUserProxy || signedInUser.UserTypeNum == UserType.SYSADMIN))
            {
                AuditBL.AddAudit(signedInUser, AuditType.AttemptedEnterProxy, "Not allowed to proxy as user " + proxyUserId + ".");
                return false;
            }
            UserDAL.SetProxy(signedInUser.Id, proxyUser.Id);
            signedInUser.SetProxyUser(proxyUser);
            AuditBL.AddAudit(signedInUser, AuditType.AttemptedEnterProxy, signedInUser.FullName + " proxies as " + proxyUser.FullName + ".");
            return true;
        }

        public void ClearProxy(DTO_User user)
        {
            DTO_User signedInUser = user != null && !user.trueUser && !string.IsNullOrEmpty(user.proxyMasterUserName)
                ? UserDAL.GetUserTable("[DisplayName] = @name", new Dictionary<string, object> { { "name", user.proxyMasterUserName } }).Where(row => UserDAL.GetProxy(row.Id) == user.Id).Select(row => GetUserById(row.Id)).FirstOrDefault()
                : user;
            if (signedInUser == null)
                return;
            UserDAL.ClearProxy(user, signedInUser);
            signedInUser.ClearProxyUser();
        }

        #endregion

        #region Rules

        private static UserStatus ParseStatus(string status)
        {
            return status != null && StatusNames.TryGetValue(status, out UserStatus named) ? named : EnumParse<UserStatus>(status);
        }

        private static bool IsEmailAllowed(string emailAddress)
        {
            return !string.IsNullOrWhiteSpace(emailAddress)
                && GetEmailPatterns().Any(pattern => System.Text.RegularExpressions.Regex.IsMatch(emailAddress.Trim(), pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }

        private static void ValidateNewPassword(string password, string reenterPassword, ValidationResults results)
        {
            if (string.IsNullOrEmpty(password) || password.Length < ConvertToInt32(AppSettingDAL.AppSettingValue("PasswordMinimumLength", "8")))
                results.AddResult(new ValidationResult(ERR_PASSWORD_TOO_SHORT, null, "Password", "Password", null));
            else if (password != reenterPassword)
                results.AddResult(new ValidationResult(ERR_PASSWORDS_DIFFER, null, "ReenterPassword", "ReenterPassword", null));
        }

        private static void SetPassword(int userId, string password, bool forceChange)
        {
            string salt = NewSalt();
            UserDAL.UpdateUser(userId, new Dictionary<string, object>
            {
                { "PasswordHash", HashPassword(password, salt) }, { "PasswordSalt", salt }, { "ForceUserToChangePassword", forceChange },
                { "FailedSignInCount", 0 }, { "LockedTime", DBNull.Value }
            });
        }

        private static bool VerifyPassword(string password, DTO_UserCredentials credentials)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.PasswordHash) || password == null)
                return false;
            return CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(credentials.PasswordHash), Convert.FromBase64String(HashPassword(password, credentials.PasswordSalt)));
        }

        private static string NewSalt()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        }

        private static string HashPassword(string password, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256, 32));
        }

        private static bool IsRecent(string timeId, TimeSpan age)
        {
            return long.TryParse(timeId, out long ticks) && ticks > 0 && ticks <= DateTime.Now.Ticks && new DateTime(ticks) > DateTime.Now - age;
        }

        private static Response_UserSignIn Fail(Response_UserSignIn response, string message)
        {
            response.Status.OperationResult.Message = message;
            response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.AccountFields.ToString(), message, Status.Fail, string.Empty));
            return response;
        }

        private static bool SendUserEmail(DTO_User user, string subject, string body)
        {
            try
            {
                SendEmail email = new SendEmail();
                email.SmtpServerName = GetNodeConfigurationAppSetting(AppSetting.SmtpServerName);
                email.SmtpServerPort = ConvertToInt32(GetNodeConfigurationAppSetting(AppSetting.SmtpServerPort));
                email.AppSmtpClient.EnableSsl = ConvertToBool(GetNodeConfigurationAppSetting(AppSetting.SmtpServerEnableSSL));
                email.FromEmailAddress = new MailAddress(GetNodeConfigurationAppSetting(AppSetting.SmtpFromEmailAddress), GetNodeConfigurationAppSetting(AppSetting.SmtpFromEmailLabel));
                email.ToEmailAddress = new MailAddress(user.EmailAddress, user.FullName);
                email.Subject = subject;
                email.Body = body;
                email.Send();
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, user.EmailAddress, "", "");
                return false;
            }
        }

        #endregion
    }
}
