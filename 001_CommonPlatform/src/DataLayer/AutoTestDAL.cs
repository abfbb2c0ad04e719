using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Auto-test runs (RunDetail) and, for each, the reports and drill-throughs it ran with their outcome (RunReportMapping).
    /// </summary>
    public class AutoTestDAL : BaseDAL
    {
        private const string RunColumns = "[_key], [Guid], [RunName], [fk_userId], [fk_scopeId], [fk_statusId], [ts_start], [ts_end]";
        private const string MappingColumns = "[_key], [fk_runId], [fk_reportId], [fk_drillThruId], [fk_runtypeId], [fk_statusId], [fk_userId], [errormessage], [ts_start]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("RunDetail", @"CREATE TABLE [RunDetail] (
                [_key] INT IDENTITY(1,1) PRIMARY KEY,
                [Guid] NVARCHAR(64) NOT NULL,
                [RunName] NVARCHAR(256) NOT NULL,
                [fk_userId] INT NOT NULL,
                [fk_scopeId] INT NOT NULL DEFAULT (0),
                [fk_statusId] INT NOT NULL DEFAULT (0),
                [ts_start] DATETIME NOT NULL,
                [ts_end] DATETIME NULL)");
            SchemaInitHelper.check_create_table("RunReportMapping", @"CREATE TABLE [RunReportMapping] (
                [_key] INT IDENTITY(1,1) PRIMARY KEY,
                [fk_runId] INT NOT NULL,
                [fk_reportId] INT NOT NULL,
                [fk_drillThruId] INT NOT NULL DEFAULT (-1),
                [fk_runtypeId] INT NOT NULL DEFAULT (1),
                [fk_statusId] INT NOT NULL DEFAULT (1),
                [fk_userId] INT NOT NULL,
                [errormessage] NVARCHAR(MAX) NULL,
                [ts_start] DATETIME NOT NULL)");
            // the run history's fields read the runs and their reports through the metadata
            SchemaInitDAL.AddMetadataTables(("RunDetail", "_key", "qar", "Fact"), ("RunReportMapping", "_key", "rem", "Fact"));
        }

        /// <summary>
        /// Writes a new run (a new guid when it has none); its key.
        /// </summary>
        public static int InsertRun(DTO_RunDetail run)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [RunDetail] ([Guid], [RunName], [fk_userId], [fk_scopeId], [fk_statusId], [ts_start]) VALUES (@guid, @name, @userId, @scopeId, @statusId, @start)",
                new Dictionary<string, object> { { "guid", string.IsNullOrEmpty(run.Guid) ? Guid.NewGuid().ToString() : run.Guid }, { "name", run.RunName }, { "userId", run.fk_userId },
                    { "scopeId", run.fk_scopeId }, { "statusId", run.fk_statusId }, { "start", run.ts_start == default ? DateTime.Now : run.ts_start } });
        }

        /// <summary>
        /// Ends the run with the status; the rows written.
        /// </summary>
        public static int UpdateRunDetail(int runId, Helper.AutoTestStatus status)
        {
            return Execute("UPDATE [RunDetail] SET [fk_statusId] = @status, [ts_end] = @now WHERE [_key] = @runId",
                new Dictionary<string, object> { { "status", (int)status }, { "now", DateTime.Now }, { "runId", runId } });
        }

        public static DTO_RunDetail GetRunDetailById(int runId)
        {
            return Query<DTO_RunDetail>("SELECT " + RunColumns + " FROM [RunDetail] WHERE [_key] = @runId", new Dictionary<string, object> { { "runId", runId } }).FirstOrDefault();
        }

        public static DTO_RunDetail GetRunDetailByName(string runName)
        {
            return Query<DTO_RunDetail>("SELECT " + RunColumns + " FROM [RunDetail] WHERE [RunName] = @name ORDER BY [_key] DESC", new Dictionary<string, object> { { "name", runName } }).FirstOrDefault();
        }

        /// <summary>
        /// The latest runs, newest first.
        /// </summary>
        public static List<DTO_RunDetail> GetRuns(int count)
        {
            return Query<DTO_RunDetail>("SELECT TOP (" + Math.Max(count, 0) + ") " + RunColumns + " FROM [RunDetail] ORDER BY [_key] DESC");
        }

        public static int InsertRunReportMapping(DTO_RunReportMapping mapping)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [RunReportMapping] (" + MappingColumns.Replace("[_key], ", "") + ") VALUES (@runId, @reportId, @drillThruId, @runtypeId, @statusId, @userId, @error, @start)",
                MappingParameters(mapping));
        }

        public static int UpdateRunReportMapping(DTO_RunReportMapping mapping)
        {
            return Execute("UPDATE [RunReportMapping] SET [fk_statusId] = @statusId, [errormessage] = @error, [fk_drillThruId] = @drillThruId WHERE [_key] = @key", MappingParameters(mapping));
        }

        private static Dictionary<string, object> MappingParameters(DTO_RunReportMapping mapping)
        {
            return new Dictionary<string, object> { { "key", mapping._key }, { "runId", mapping.fk_runId }, { "reportId", mapping.fk_reportId }, { "drillThruId", mapping.fk_drillThruId },
                { "runtypeId", mapping.fk_runtypeId }, { "statusId", mapping.fk_statusId }, { "userId", mapping.fk_userId }, { "error", mapping.errormessage },
                { "start", mapping.ts_start == default ? DateTime.Now : mapping.ts_start } };
        }

        public static List<DTO_RunReportMapping> GetRunReportMappings(int runId)
        {
            return Query<DTO_RunReportMapping>("SELECT " + MappingColumns + " FROM [RunReportMapping] WHERE [fk_runId] = @runId ORDER BY [_key]", new Dictionary<string, object> { { "runId", runId } });
        }
    }
}
