using System;
using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The nightly database maintenance (statistics brought up to date), logged in HLMaintenanceLog.
    /// </summary>
    public class CleanUpDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("HLMaintenanceLog", @"CREATE TABLE [HLMaintenanceLog] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [StartedOn] DATETIME NOT NULL,
                [EndedOn] DATETIME NULL,
                [Result] NVARCHAR(MAX) NULL)");
        }

        public static void ExecuteHLMaintenance()
        {
            int id = ExecuteAndReturnIdentity("INSERT INTO [HLMaintenanceLog] ([StartedOn]) VALUES (@now)", new Dictionary<string, object> { { "now", DateTime.Now } });
            string result = "Done";
            try
            {
                Execute("EXEC sp_updatestats", null, 3600);
            }
            catch (Exception e)
            {
                result = e.Message;
                TracerHelper.Error("HLMaintenance failed: " + e.Message, "Platform", "ExecuteHLMaintenance");
            }
            Execute("UPDATE [HLMaintenanceLog] SET [EndedOn] = @now, [Result] = @result WHERE [Id] = @id", new Dictionary<string, object> { { "now", DateTime.Now }, { "result", result }, { "id", id } });
        }
    }
}
