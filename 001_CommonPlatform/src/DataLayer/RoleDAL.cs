using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Security roles (Roles), the privileges each grants (RolePrivileges) and the metadata attributes that
    /// map to each from sign-in claims (MetaDataSSOMap).
    /// </summary>
    public class RoleDAL : BaseDAL
    {
        private static readonly string[] DefaultRoles = { "CustomerAdmin", "poweruser", "User" };

        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("Roles", @"CREATE TABLE [Roles] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(128) NOT NULL,
                [Available] BIT NOT NULL DEFAULT (1),
                [Sequence] INT NOT NULL DEFAULT (10),
                [IsRestricted] BIT NOT NULL DEFAULT (0))");
            SchemaInitHelper.check_create_table("RolePrivileges", @"CREATE TABLE [RolePrivileges] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [RoleId] INT NOT NULL,
                [SecEnum] INT NOT NULL)");
            foreach (string role in DefaultRoles)
            {
                if (GetRoleInfo(role) <= 0)
                    Execute("INSERT INTO [Roles] ([Name]) VALUES (@name)", new Dictionary<string, object> { { "name", role } });
            }
        }

        public List<DTO_Role> GetRoles()
        {
            return Query<DTO_Role>("SELECT [Id], [Name], [IsRestricted], [Available] FROM [Roles] WHERE [Available] = 1 ORDER BY [Sequence], [Name]");
        }

        public static List<DTO_Role> GetAllRoles()
        {
            return Query<DTO_Role>("SELECT [Id], [Name], [IsRestricted], [Available] FROM [Roles] ORDER BY [Sequence], [Name]");
        }

        public static DTO_Role GetRole(int roleId)
        {
            return Query<DTO_Role>("SELECT [Id], [Name], [IsRestricted], [Available] FROM [Roles] WHERE [Id] = @roleId",
                new Dictionary<string, object> { { "roleId", roleId } }).FirstOrDefault();
        }

        /// <summary>
        /// The id of the role with the name; -1 when there is none.
        /// </summary>
        public static int GetRoleInfo(string roleName)
        {
            return Query<int?>("SELECT [Id] FROM [Roles] WHERE [Name] = @roleName",
                new Dictionary<string, object> { { "roleName", roleName } }).FirstOrDefault() ?? -1;
        }

        public static List<DTO_FeatureSecurity> GetRolePrivileges(int roleId)
        {
            return Query<int>("SELECT [SecEnum] FROM [RolePrivileges] WHERE [RoleId] = @roleId", new Dictionary<string, object> { { "roleId", roleId } })
                .Select(code => FeatureSecurityDAL.GetFeatureSecurityObject((HLOperation)code))
                .Where(privilege => privilege != null)
                .ToList();
        }

        public static int AddPrivilege_Role(int roleId, DTO_FeatureSecurity privilege)
        {
            return Execute(@"INSERT INTO [RolePrivileges] ([RoleId], [SecEnum])
                             SELECT @roleId, @secEnum WHERE NOT EXISTS (SELECT 1 FROM [RolePrivileges] WHERE [RoleId] = @roleId AND [SecEnum] = @secEnum)",
                new Dictionary<string, object> { { "roleId", roleId }, { "secEnum", (int)privilege.SecEnum } });
        }

        public static int AddPrivileges_Role(int roleId, List<DTO_FeatureSecurity> privileges)
        {
            return privileges.Sum(privilege => AddPrivilege_Role(roleId, privilege));
        }

        public static int DeletePrivileges_Role(List<int> privileges, int roleId)
        {
            return privileges.Sum(code => Execute("DELETE FROM [RolePrivileges] WHERE [RoleId] = @roleId AND [SecEnum] = @secEnum",
                new Dictionary<string, object> { { "roleId", roleId }, { "secEnum", code } }));
        }

        public static List<int> getRoleIDsByPrivilege(HLOperation operation)
        {
            return Query<int>("SELECT DISTINCT [RoleId] FROM [RolePrivileges] WHERE [SecEnum] = @secEnum",
                new Dictionary<string, object> { { "secEnum", (int)operation } });
        }

        public static List<DTO_RoleAttribute> GetRoleAttributes(int roleId)
        {
            return Query<DTO_RoleAttribute>("SELECT [MetadataId] AS MetaDataId, [ImplicitFilter] FROM [MetaDataSSOMap] WHERE [RoleId] = @roleId",
                new Dictionary<string, object> { { "roleId", roleId } });
        }

        public static List<int> GetRoleAttributesWithImplicitFilter(int roleId)
        {
            return Query<int>("SELECT [MetadataId] FROM [MetaDataSSOMap] WHERE [RoleId] = @roleId AND [ImplicitFilter] = 1",
                new Dictionary<string, object> { { "roleId", roleId } });
        }

        public static int AddAttribute_Role(int metaDataId, int roleId, bool implicitFilter)
        {
            return Execute(@"INSERT INTO [MetaDataSSOMap] ([Role], [MetadataId], [RoleId], [ImplicitFilter])
                             SELECT [Name], @metaDataId, [Id], @implicitFilter FROM [Roles] WHERE [Id] = @roleId",
                new Dictionary<string, object> { { "metaDataId", metaDataId }, { "roleId", roleId }, { "implicitFilter", implicitFilter } });
        }

        public static int UpdateAttribute_Role(int metaDataId, int roleId, bool implicitFilter)
        {
            return Execute("UPDATE [MetaDataSSOMap] SET [ImplicitFilter] = @implicitFilter WHERE [RoleId] = @roleId AND [MetadataId] = @metaDataId",
                new Dictionary<string, object> { { "metaDataId", metaDataId }, { "roleId", roleId }, { "implicitFilter", implicitFilter } });
        }

        public static void UpdateImplicitFilterAttribute_Role(List<int> metaDataIds, int roleId, bool implicitFilter)
        {
            foreach (int metaDataId in metaDataIds)
                UpdateAttribute_Role(metaDataId, roleId, implicitFilter);
        }

        public static int DeleteAllAttributes_Role(int roleId)
        {
            return Execute("DELETE FROM [MetaDataSSOMap] WHERE [RoleId] = @roleId", new Dictionary<string, object> { { "roleId", roleId } });
        }

        /// <summary>
        /// The metadata fields whose name or category holds the text, that a role may take as attributes.
        /// </summary>
        public static List<DTO_MetaData> GetFilteredAttributes(string searchString)
        {
            return Query<DTO_MetaData>(@"SELECT [FieldKey], LTRIM(RTRIM([CategoryName])) AS CategoryName, LTRIM(RTRIM([FieldName])) AS FieldName,
                                                LTRIM(RTRIM([FieldDesc])) AS FieldDesc, LTRIM(RTRIM([DataType])) AS DataTypeString
                                         FROM [MetaDataPaletteConfiguration]
                                         WHERE [DeletedOn] IS NULL AND [Available] = 1 AND ([FieldName] LIKE @search OR [CategoryName] LIKE @search)
                                         ORDER BY [CategoryName], [FieldName]",
                new Dictionary<string, object> { { "search", "%" + (searchString ?? string.Empty) + "%" } });
        }

        public string GetAttributeName(int metaDataId)
        {
            return Query<string>("SELECT LTRIM(RTRIM([FieldName])) FROM [MetaDataPaletteConfiguration] WHERE [FieldKey] = @fieldKey",
                new Dictionary<string, object> { { "fieldKey", metaDataId } }).FirstOrDefault();
        }

        public string GetAttributeDesc(int metaDataId)
        {
            return Query<string>("SELECT LTRIM(RTRIM([FieldDesc])) FROM [MetaDataPaletteConfiguration] WHERE [FieldKey] = @fieldKey",
                new Dictionary<string, object> { { "fieldKey", metaDataId } }).FirstOrDefault();
        }
    }
}
