using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// What a role is given: its workspaces (RoleDashBoard), and its privileges (RolePrivileges) and attributes (MetaDataSSOMap),
    /// as RoleDAL keeps them. An instance is one role's link to one workspace.
    /// </summary>
    public class RoleDashBoardDAL : BaseDAL
    {
        public int RoleId { get; set; }
        public int DashBoardId { get; set; }

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("RoleDashBoard", @"CREATE TABLE [RoleDashBoard] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [RoleId] INT NOT NULL,
                [DashBoardId] INT NOT NULL)");
        }

        public int AddRoleDashBoard()
        {
            return Execute(@"INSERT INTO [RoleDashBoard] ([RoleId], [DashBoardId]) SELECT @roleId, @dashBoardId
                             WHERE NOT EXISTS (SELECT 1 FROM [RoleDashBoard] WHERE [RoleId] = @roleId AND [DashBoardId] = @dashBoardId)",
                new Dictionary<string, object> { { "roleId", RoleId }, { "dashBoardId", DashBoardId } });
        }

        public int DeleteRoleDashBoard()
        {
            return Execute("DELETE FROM [RoleDashBoard] WHERE [RoleId] = @roleId AND [DashBoardId] = @dashBoardId",
                new Dictionary<string, object> { { "roleId", RoleId }, { "dashBoardId", DashBoardId } });
        }

        public static List<int> GetRoleDashBoards(int roleId)
        {
            return Query<int>("SELECT [DashBoardId] FROM [RoleDashBoard] WHERE [RoleId] = @roleId ORDER BY [Id]", new Dictionary<string, object> { { "roleId", roleId } });
        }

        public List<DTO_Role> GetRolesForDashBoard(int dashBoardId)
        {
            return Query<DTO_Role>("SELECT r.[Id], r.[Name] FROM [RoleDashBoard] rd INNER JOIN [Roles] r ON r.[Id] = rd.[RoleId] WHERE rd.[DashBoardId] = @dashBoardId ORDER BY r.[Name]",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId } });
        }

        /// <summary>
        /// The names of the role's workspaces, comma separated.
        /// </summary>
        public string GetRoleDashBoards_Details(int roleId)
        {
            return string.Join(", ", Query<string>(@"SELECT d.[Name] FROM [RoleDashBoard] rd INNER JOIN [DashBoard] d ON d.[Id] = rd.[DashBoardId]
                                                     WHERE rd.[RoleId] = @roleId AND d.[Deleted] = 'N' ORDER BY d.[Name]", new Dictionary<string, object> { { "roleId", roleId } }));
        }

        /// <summary>
        /// The workspaces the role does not have yet.
        /// </summary>
        public List<int> GetRoleDashBoardsToAdd(int roleId)
        {
            return Query<int>("SELECT [Id] FROM [DashBoard] WHERE [Deleted] = 'N' AND [Id] NOT IN (SELECT [DashBoardId] FROM [RoleDashBoard] WHERE [RoleId] = @roleId) ORDER BY [Name]",
                new Dictionary<string, object> { { "roleId", roleId } });
        }

        /// <summary>
        /// The names of the attributes mapped to the role, comma separated.
        /// </summary>
        public string GetRoleAttribute(int roleId)
        {
            return string.Join(", ", Query<string>(@"SELECT LTRIM(RTRIM(m.[FieldName])) FROM [MetaDataSSOMap] s INNER JOIN [MetaDataPaletteConfiguration] m ON m.[FieldKey] = s.[MetadataId]
                                                     WHERE s.[RoleId] = @roleId AND m.[DeletedOn] IS NULL ORDER BY m.[FieldName]", new Dictionary<string, object> { { "roleId", roleId } }));
        }

        public int DeleteRolePrivilege(int roleId, int privilege)
        {
            return RoleDAL.DeletePrivileges_Role(new List<int> { privilege }, roleId);
        }

        public int DeleteRoleAttribute(int roleId, int metaDataId)
        {
            return Execute("DELETE FROM [MetaDataSSOMap] WHERE [RoleId] = @roleId AND [MetadataId] = @metaDataId",
                new Dictionary<string, object> { { "roleId", roleId }, { "metaDataId", metaDataId } });
        }
    }
}
