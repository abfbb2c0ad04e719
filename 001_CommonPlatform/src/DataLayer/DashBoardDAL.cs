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
    /// Workspaces (DashBoard) and the visual units on them, in order (DashBoardVisualUnits).
    /// </summary>
    public class DashBoardDAL : BaseDAL
    {
        private const string DashBoardColumns = @"[Id] AS DashBoardId, [DashBoardGuid], [AppGUID], [Name], [Description], [PrivacyLock], [ShareType], [CreatedByUserId],
                                                  [LastUpdatedByUserId], [CreatedOn], [LastUpdatedOn], [rgborname_color]";

        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("DashBoard", @"CREATE TABLE [DashBoard] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DashBoardGuid] NVARCHAR(64) NOT NULL,
                [AppGUID] NVARCHAR(128) NULL,
                [Name] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(1024) NULL,
                [PrivacyLock] INT NOT NULL DEFAULT (0),
                [ShareType] INT NOT NULL DEFAULT (0),
                [CreatedByUserId] INT NOT NULL,
                [LastUpdatedByUserId] INT NOT NULL,
                [rgborname_color] NVARCHAR(64) NULL,
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("DashBoardVisualUnits", @"CREATE TABLE [DashBoardVisualUnits] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DashBoardId] INT NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0),
                [Locked] BIT NOT NULL DEFAULT (0))");
        }

        /// <summary>
        /// A workspace that is not deleted; null when there is none.
        /// </summary>
        public static DTO_DashBoard GetDashBoard(int dashBoardId)
        {
            return Query<DTO_DashBoard>("SELECT " + DashBoardColumns + " FROM [DashBoard] WHERE [Id] = @id AND [Deleted] = 'N'",
                new Dictionary<string, object> { { "id", dashBoardId } }).FirstOrDefault();
        }

        /// <summary>
        /// Puts a visual unit on a workspace at the display order given (once); the rows written.
        /// </summary>
        public static int AddVisualUnitToDashBoard(int dashBoardId, int visualUnitId, int displayOrder)
        {
            return Execute(@"INSERT INTO [DashBoardVisualUnits] ([DashBoardId], [VisualUnitId], [DisplayOrder])
                             SELECT @dashBoardId, @visualUnitId, @displayOrder
                             WHERE NOT EXISTS (SELECT 1 FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @dashBoardId AND [VisualUnitId] = @visualUnitId)",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "visualUnitId", visualUnitId }, { "displayOrder", displayOrder } });
        }

        public static int RemoveVisualUnitFromDashBoard(int dashBoardId, int visualUnitId)
        {
            return Execute("DELETE FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @dashBoardId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "visualUnitId", visualUnitId } });
        }
    }
}
