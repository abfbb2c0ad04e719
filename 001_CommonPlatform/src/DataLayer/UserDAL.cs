using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Users and what goes with them: their attributes, sign-in tokens, password reset links and the user they
    /// proxy as. Users read with their role's privileges are cached; a role's privilege change updates the cache.
    /// </summary>
    public class UserDAL : BaseDAL
    {
        private static readonly ConcurrentDictionary<int, DTO_User> UserCache = new ConcurrentDictionary<int, DTO_User>();

        private const string UserColumns = @"[Id], [FirstName], [LastName], [DisplayName] AS FullName, [EmailAddress], [EmailGuid],
            [UserTypeNum], [UserStatusId], [RoleId], [OrganizationName], [NationalProviderID], [ProviderId], [Location], [DomainSlashUserid],
            [ExternalUserEmail], [ExternalUserId], [secId], [samAccountName], [ForceUserToChangePassword], [DisplayMode], [AllowUserProxy],
            [AllowDataExport], [AllowPatientLookup], [AllowDataFix], [AllowUserNote], [AllowActivePanel], [ReleasePopupShown], [engineversion],
            [CreatedOn], [ConfirmedOn], [ApprovedOn], [ApprovedComment], [RejectedOn], [RejectedComment], [DeletedOn], [DeletedComment],
            [LastUpdatedOn], [LastSignInOn], [LastNotificationVisitOn], [LockedTime]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Users", @"CREATE TABLE [Users] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [FirstName] NVARCHAR(64) NULL,
                [LastName] NVARCHAR(64) NULL,
                [DisplayName] NVARCHAR(130) NULL,
                [EmailAddress] NVARCHAR(256) NOT NULL,
                [EmailGuid] NVARCHAR(64) NULL,
                [PasswordHash] NVARCHAR(256) NULL,
                [PasswordSalt] NVARCHAR(64) NULL,
                [FailedSignInCount] INT NOT NULL DEFAULT (0),
                [UserTypeNum] INT NOT NULL DEFAULT (0),
                [UserStatusId] INT NOT NULL DEFAULT (0),
                [RoleId] INT NOT NULL DEFAULT (-1),
                [OrganizationName] NVARCHAR(256) NULL,
                [NationalProviderID] NVARCHAR(64) NULL,
                [ProviderId] INT NOT NULL DEFAULT (-1),
                [Location] NVARCHAR(256) NULL,
                [DomainSlashUserid] NVARCHAR(256) NULL,
                [ExternalUserEmail] NVARCHAR(256) NULL,
                [ExternalUserId] NVARCHAR(256) NULL,
                [secId] NVARCHAR(256) NULL,
                [samAccountName] NVARCHAR(256) NULL,
                [ForceUserToChangePassword] BIT NOT NULL DEFAULT (0),
                [DisplayMode] INT NOT NULL DEFAULT (0),
                [AllowUserProxy] BIT NOT NULL DEFAULT (0),
                [AllowDataExport] BIT NOT NULL DEFAULT (0),
                [AllowPatientLookup] BIT NOT NULL DEFAULT (0),
                [AllowDataFix] BIT NOT NULL DEFAULT (0),
                [AllowUserNote] BIT NOT NULL DEFAULT (0),
                [AllowActivePanel] BIT NOT NULL DEFAULT (0),
                [ReleasePopupShown] BIT NOT NULL DEFAULT (0),
                [engineversion] NVARCHAR(32) NULL,
                [CreatedOn] DATETIME NOT NULL DEFAULT (GETDATE()),
                [ConfirmedOn] DATETIME NULL,
                [ApprovedOn] DATETIME NULL,
                [ApprovedComment] NVARCHAR(1024) NULL,
                [RejectedOn] DATETIME NULL,
                [RejectedComment] NVARCHAR(1024) NULL,
                [DeletedOn] DATETIME NULL,
                [DeletedComment] NVARCHAR(1024) NULL,
                [LastUpdatedOn] DATETIME NULL,
                [LastSignInOn] DATETIME NULL,
                [LastNotificationVisitOn] DATETIME NULL,
                [LockedTime] DATETIME NULL)");
            SchemaInitHelper.check_create_table("UserAttributes", @"CREATE TABLE [UserAttributes] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [MetaDataId] INT NOT NULL,
                [KeyValue] INT NOT NULL)");
            SchemaInitHelper.check_create_table("UserAuthTokens", @"CREATE TABLE [UserAuthTokens] (
                [Token] NVARCHAR(128) NOT NULL PRIMARY KEY,
                [UserId] INT NOT NULL,
                [DeviceId] NVARCHAR(256) NULL,
                [CreatedOn] DATETIME NOT NULL,
                [ExpiresOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("UserPassDetails", @"CREATE TABLE [UserPassDetails] (
                [AppGUID] NVARCHAR(64) NOT NULL PRIMARY KEY,
                [UserId] INT NOT NULL,
                [TimeId] NVARCHAR(64) NOT NULL,
                [ExpiresOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("UserProxy", @"CREATE TABLE [UserProxy] (
                [UserId] INT NOT NULL PRIMARY KEY,
                [ProxyUserId] INT NOT NULL)");
            SchemaInitHelper.check_create_table("dim_UserStatus", @"CREATE TABLE [dim_UserStatus] (
                [_key] INT PRIMARY KEY,
                [ETLMatchValue] NVARCHAR(64) NOT NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
            foreach (UserStatus status in Enum.GetValues(typeof(UserStatus)))
            {
                Execute(@"INSERT INTO [dim_UserStatus] ([_key], [ETLMatchValue])
                          SELECT @key, @name WHERE NOT EXISTS (SELECT 1 FROM [dim_UserStatus] WHERE [_key] = @key)",
                    new Dictionary<string, object> { { "key", (int)status }, { "name", status.ToString() } });
            }
        }

        /// <summary>
        /// A user with the role's privileges and the attributes; null when there is none (or the user is deleted
        /// and deleted users are not asked for). Without application roles the user comes without privileges.
        /// </summary>
        public static DTO_User GetUserInfo(int userId, bool includeDeleted = false, bool includeApplicationRoles = true)
        {
            if (includeApplicationRoles && UserCache.TryGetValue(userId, out DTO_User cached) && (includeDeleted || cached.DeletedOn == null))
                return cached;
            DTO_User user = Query<DTO_User>("SELECT " + UserColumns + " FROM [Users] WHERE [Id] = @userId" + (includeDeleted ? "" : " AND [DeletedOn] IS NULL"),
                new Dictionary<string, object> { { "userId", userId } }).FirstOrDefault();
            if (user == null)
                return null;
            user.PrimaryRole = RoleDAL.GetRole(user.RoleId) ?? new DTO_Role { Id = user.RoleId, Name = string.Empty };
            user.UserAttributes = GetUserAttributes(user.Id, -1);
            if (includeApplicationRoles)
            {
                user.Privileges = RoleDAL.GetRolePrivileges(user.RoleId).Select(privilege => privilege.SecEnum).ToList();
                UserCache[user.Id] = user;
            }
            return user;
        }

        public static DTO_User GetUserInfo_Email(string emailAddress, bool includeDeleted = false)
        {
            int? userId = Query<int?>("SELECT [Id] FROM [Users] WHERE [EmailAddress] = @emailAddress" + (includeDeleted ? "" : " AND [DeletedOn] IS NULL"),
                new Dictionary<string, object> { { "emailAddress", (emailAddress ?? string.Empty).Trim() } }).FirstOrDefault();
            return userId == null ? null : GetUserInfo(userId.Value, includeDeleted);
        }

        public static DTO_User GetUserInfo_ExternalSSO(string externalUserId, bool includeDeleted)
        {
            int? userId = Query<int?>("SELECT [Id] FROM [Users] WHERE [ExternalUserId] = @externalUserId" + (includeDeleted ? "" : " AND [DeletedOn] IS NULL"),
                new Dictionary<string, object> { { "externalUserId", externalUserId } }).FirstOrDefault();
            return userId == null ? null : GetUserInfo(userId.Value, includeDeleted);
        }

        public static void ForgetCachedUser(int userId)
        {
            UserCache.TryRemove(userId, out _);
        }

        /// <summary>
        /// Gives the cached users of a role the privileges added, or takes away those removed.
        /// </summary>
        public static void UpdateUserCachePrivileges_ByRoleId(int roleId, List<DTO_FeatureSecurity> privileges, bool add)
        {
            foreach (DTO_User user in UserCache.Values.Where(user => user.RoleId == roleId))
            {
                if (add)
                    user.Privileges = RoleDAL.GetRolePrivileges(roleId).Select(privilege => privilege.SecEnum).ToList();
                else
                    user.Privileges.RemoveAll(privilege => privileges.Any(removed => removed != null && removed.SecEnum == privilege));
            }
        }

        /// <summary>
        /// Active users whose name or e-mail address holds every word of the search (words split by | or spaces).
        /// </summary>
        public static List<DTO_User> GetSimpleFilteredUserList(string searchString)
        {
            string[] words = (searchString ?? string.Empty).Split(new[] { '|', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string sql = "SELECT " + UserColumns + " FROM [Users] WHERE [DeletedOn] IS NULL AND [UserStatusId] = @active";
            var parameters = new Dictionary<string, object> { { "active", (int)UserStatus.ACTIVE } };
            for (int i = 0; i < words.Length; i++)
            {
                sql += " AND ([DisplayName] LIKE @word" + i + " OR [EmailAddress] LIKE @word" + i + ")";
                parameters["word" + i] = "%" + words[i] + "%";
            }
            return Query<DTO_User>(sql + " ORDER BY [DisplayName]", parameters);
        }

        public static List<DTO_UserTable> GetUserTable(string whereClause, Dictionary<string, object> parameters)
        {
            return Query<DTO_UserTable>("SELECT " + UserColumns.Replace("[UserTypeNum]", "[UserTypeNum] AS UserTypeId").Replace("[UserStatusId]", "[UserStatusId] AS UserStatus")
                + " FROM [Users] WHERE " + whereClause + " ORDER BY [DisplayName]", parameters);
        }

        public List<DTO_User> GetUsers_Role(int roleId)
        {
            return Query<DTO_User>("SELECT " + UserColumns + " FROM [Users] WHERE [RoleId] = @roleId AND [DeletedOn] IS NULL",
                new Dictionary<string, object> { { "roleId", roleId } });
        }

        /// <summary>
        /// A user's attributes, one per metadata field with its key values; all fields when metaDataId is negative.
        /// </summary>
        public static List<DTO_UserAttribute> GetUserAttributes(int userId, int metaDataId)
        {
            var rows = Query<DTO_UserAttributeRow>(@"SELECT UA.[MetaDataId], UA.[KeyValue], LTRIM(RTRIM(M.[FieldName])) AS FieldName
                                                     FROM [UserAttributes] UA LEFT JOIN [MetaDataPaletteConfiguration] M ON M.[FieldKey] = UA.[MetaDataId] AND M.[DeletedOn] IS NULL
                                                     WHERE UA.[UserId] = @userId AND (@metaDataId < 0 OR UA.[MetaDataId] = @metaDataId) ORDER BY UA.[Id]",
                new Dictionary<string, object> { { "userId", userId }, { "metaDataId", metaDataId } });
            return rows.GroupBy(row => row.MetaDataId)
                .Select(group => new DTO_UserAttribute { userId = userId, MetaDataId = group.Key, FieldName = group.First().FieldName, KeyValues = group.Select(row => row.KeyValue).ToList() })
                .ToList();
        }

        public static void SetUserAttributes(int userId, List<DTO_UserAttribute> attributes)
        {
            foreach (DTO_UserAttribute attribute in attributes ?? new List<DTO_UserAttribute>())
            {
                Execute("DELETE FROM [UserAttributes] WHERE [UserId] = @userId AND [MetaDataId] = @metaDataId",
                    new Dictionary<string, object> { { "userId", userId }, { "metaDataId", attribute.MetaDataId } });
                foreach (int keyValue in attribute.KeyValues ?? new List<int>())
                    Execute("INSERT INTO [UserAttributes] ([UserId], [MetaDataId], [KeyValue]) VALUES (@userId, @metaDataId, @keyValue)",
                        new Dictionary<string, object> { { "userId", userId }, { "metaDataId", attribute.MetaDataId }, { "keyValue", keyValue } });
            }
            ForgetCachedUser(userId);
        }

        /// <summary>
        /// The users that have the key value (userId) in the attribute (metadataId).
        /// </summary>
        public static List<int> GetUserFromAttributes(Dictionary<string, object> conditions)
        {
            return Query<int>("SELECT DISTINCT [UserId] FROM [UserAttributes] WHERE [MetaDataId] = @metadataId AND [KeyValue] = @userId",
                new Dictionary<string, object> { { "metadataId", conditions["metadataId"] }, { "userId", conditions["userId"] } });
        }

        public static int CreateUser(DTO_User user, string passwordHash, string passwordSalt)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Users] ([FirstName], [LastName], [DisplayName], [EmailAddress], [EmailGuid], [PasswordHash], [PasswordSalt],
                                                  [UserTypeNum], [UserStatusId], [RoleId], [OrganizationName], [NationalProviderID], [DomainSlashUserid], [ExternalUserEmail],
                                                  [ExternalUserId], [secId], [samAccountName], [ForceUserToChangePassword], [CreatedOn])
                                              VALUES (@firstName, @lastName, @displayName, @emailAddress, @emailGuid, @passwordHash, @passwordSalt, @userType, @userStatus,
                                                  @roleId, @organizationName, @nationalProviderId, @domainSlashUserid, @externalUserEmail, @externalUserId, @secId,
                                                  @samAccountName, @forceChange, GETDATE())",
                new Dictionary<string, object>
                {
                    { "firstName", user.FirstName }, { "lastName", user.LastName }, { "displayName", (user.FirstName + " " + user.LastName).Trim() },
                    { "emailAddress", user.EmailAddress.Trim() }, { "emailGuid", user.EmailGuid ?? Guid.NewGuid().ToString() }, { "passwordHash", passwordHash },
                    { "passwordSalt", passwordSalt }, { "userType", (int)user.UserTypeNum }, { "userStatus", (int)user.UserStatusId }, { "roleId", user.RoleId },
                    { "organizationName", user.OrganizationName }, { "nationalProviderId", user.NationalProviderID }, { "domainSlashUserid", user.DomainSlashUserid },
                    { "externalUserEmail", user.ExternalUserEmail }, { "externalUserId", user.ExternalUserId }, { "secId", user.secId },
                    { "samAccountName", user.samAccountName }, { "forceChange", user.ForceUserToChangePassword }
                });
        }

        /// <summary>
        /// Writes columns of a user (name to value); the display name follows the first and last names.
        /// </summary>
        public static int UpdateUser(int userId, Dictionary<string, object> columns)
        {
            var parameters = new Dictionary<string, object>(columns) { { "userId", userId } };
            string assignments = string.Join(", ", columns.Keys.Select(column => "[" + column + "] = @" + column));
            int rows = Execute("UPDATE [Users] SET " + assignments + ", [LastUpdatedOn] = GETDATE() WHERE [Id] = @userId", parameters);
            // the display name from the names just written (a SET reads the row as it was before the update)
            Execute("UPDATE [Users] SET [DisplayName] = LTRIM(RTRIM(CONCAT([FirstName], ' ', [LastName]))) WHERE [Id] = @userId", new Dictionary<string, object> { { "userId", userId } });
            ForgetCachedUser(userId);
            return rows;
        }

        public static DTO_UserCredentials GetUserCredentials(int userId)
        {
            return Query<DTO_UserCredentials>("SELECT [Id] AS UserId, [PasswordHash], [PasswordSalt], [FailedSignInCount], [LockedTime] FROM [Users] WHERE [Id] = @userId",
                new Dictionary<string, object> { { "userId", userId } }).FirstOrDefault();
        }

        public static void AddAuthToken(string token, int userId, string deviceId, DateTime expiresOn)
        {
            Execute("INSERT INTO [UserAuthTokens] ([Token], [UserId], [DeviceId], [CreatedOn], [ExpiresOn]) VALUES (@token, @userId, @deviceId, GETDATE(), @expiresOn)",
                new Dictionary<string, object> { { "token", token }, { "userId", userId }, { "deviceId", deviceId }, { "expiresOn", expiresOn } });
        }

        /// <summary>
        /// The user of a token that has not expired, moving its expiry on to the new time; -1 when there is none.
        /// </summary>
        public static int UseAuthToken(string token, DateTime newExpiresOn)
        {
            var parameters = new Dictionary<string, object> { { "token", token ?? string.Empty }, { "now", DateTime.Now }, { "expiresOn", newExpiresOn } };
            int? userId = Query<int?>("SELECT [UserId] FROM [UserAuthTokens] WHERE [Token] = @token AND [ExpiresOn] > @now", parameters).FirstOrDefault();
            if (userId == null)
                return -1;
            Execute("UPDATE [UserAuthTokens] SET [ExpiresOn] = @expiresOn WHERE [Token] = @token", parameters);
            return userId.Value;
        }

        public static int DeleteAuthToken(string token, int userId)
        {
            return Execute("DELETE FROM [UserAuthTokens] WHERE [Token] = @token AND [UserId] = @userId",
                new Dictionary<string, object> { { "token", token ?? string.Empty }, { "userId", userId } });
        }

        public static int DeleteAuthTokensByUserId(int userId)
        {
            return Execute("DELETE FROM [UserAuthTokens] WHERE [UserId] = @userId", new Dictionary<string, object> { { "userId", userId } });
        }

        public static int DeleteExpiredAuthTokens()
        {
            return Execute("DELETE FROM [UserAuthTokens] WHERE [ExpiresOn] <= @now", new Dictionary<string, object> { { "now", DateTime.Now } });
        }

        /// <summary>
        /// Signs every user out.
        /// </summary>
        public static int RemoveAllToken()
        {
            return Execute("DELETE FROM [UserAuthTokens]");
        }

        /// <summary>
        /// Marks as signed in today the users whose sign-in token is still in use.
        /// </summary>
        public static int UpdateLastSignedIn()
        {
            return Execute(@"UPDATE [Users] SET [LastSignInOn] = @now
                             WHERE [Id] IN (SELECT [UserId] FROM [UserAuthTokens] WHERE [ExpiresOn] > @now)
                               AND ([LastSignInOn] IS NULL OR [LastSignInOn] < @today)",
                new Dictionary<string, object> { { "now", DateTime.Now }, { "today", DateTime.Today } });
        }

        public static void AddUserPassDetails(DTO_UserPassDetails details)
        {
            Execute("INSERT INTO [UserPassDetails] ([AppGUID], [UserId], [TimeId], [ExpiresOn]) VALUES (@appGuid, @userId, @timeId, @expiresOn)",
                new Dictionary<string, object> { { "appGuid", details.AppGUID }, { "userId", details.UserId }, { "timeId", details.TimeId }, { "expiresOn", details.ExpiresOn } });
        }

        public static DTO_UserPassDetails GetUserPassDetails(string appGuid)
        {
            return Query<DTO_UserPassDetails>("SELECT [AppGUID], [UserId], [TimeId], [ExpiresOn] FROM [UserPassDetails] WHERE [AppGUID] = @appGuid",
                new Dictionary<string, object> { { "appGuid", appGuid ?? string.Empty } }).FirstOrDefault();
        }

        /// <summary>
        /// Whether a reset link that has not expired was made for the user at the time id.
        /// </summary>
        public static bool HasLiveUserPassDetails(int userId, string timeId)
        {
            return Query<int>("SELECT COUNT(*) FROM [UserPassDetails] WHERE [UserId] = @userId AND [TimeId] = @timeId AND [ExpiresOn] > @now",
                new Dictionary<string, object> { { "userId", userId }, { "timeId", timeId ?? string.Empty }, { "now", DateTime.Now } }).Single() > 0;
        }

        public static int DeleteUserPassDetails(string appGuid)
        {
            return Execute("DELETE FROM [UserPassDetails] WHERE [AppGUID] = @appGuid", new Dictionary<string, object> { { "appGuid", appGuid ?? string.Empty } });
        }

        public static void SetProxy(int userId, int proxyUserId)
        {
            var parameters = new Dictionary<string, object> { { "userId", userId }, { "proxyUserId", proxyUserId } };
            if (Execute("UPDATE [UserProxy] SET [ProxyUserId] = @proxyUserId WHERE [UserId] = @userId", parameters) == 0)
                Execute("INSERT INTO [UserProxy] ([UserId], [ProxyUserId]) VALUES (@userId, @proxyUserId)", parameters);
        }

        /// <summary>
        /// The user that a user proxies as; -1 when none.
        /// </summary>
        public static int GetProxy(int userId)
        {
            return Query<int?>("SELECT [ProxyUserId] FROM [UserProxy] WHERE [UserId] = @userId", new Dictionary<string, object> { { "userId", userId } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// Ends the proxying of the signed-in user (the one that proxies as currentUser).
        /// </summary>
        public static void ClearProxy(DTO_User currentUser, DTO_User signedInUser)
        {
            Execute("DELETE FROM [UserProxy] WHERE [UserId] = @userId", new Dictionary<string, object> { { "userId", signedInUser.Id } });
        }

        private class DTO_UserAttributeRow
        {
            public int MetaDataId { get; set; }
            public int KeyValue { get; set; }
            public string FieldName { get; set; }
        }
    }
}
