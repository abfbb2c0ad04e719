using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The programs that load a listener's files (DataLoadListenerPrograms) and the loads they ran (DataLoadProcess).
    /// </summary>
    public class ListenerDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("DataLoadListenerPrograms", @"CREATE TABLE [DataLoadListenerPrograms] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ListenerId] INT NOT NULL,
                [Guid] NVARCHAR(64) NULL,
                [IsDefault] BIT NOT NULL DEFAULT (0),
                [LoadProgramPath] NVARCHAR(512) NULL,
                [LoadFileSourcePath] NVARCHAR(512) NULL,
                [LoadFileProcessPath] NVARCHAR(512) NULL,
                [LoadLogFileSourcePath] NVARCHAR(512) NULL,
                [LoadFileDownloadPath] NVARCHAR(512) NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
            SchemaInitHelper.check_create_table("DataLoadProcess", @"CREATE TABLE [DataLoadProcess] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ListenerId] INT NOT NULL,
                [LoadNumber] BIGINT NOT NULL,
                [StartedOn] DATETIME NULL,
                [EndedOn] DATETIME NULL,
                [Status] NVARCHAR(64) NULL,
                [Message] NVARCHAR(MAX) NULL)");
        }

        public DTO_DataLoadListenerProgram GetDefaultListenerProgram(int listenerId)
        {
            return Query<DTO_DataLoadListenerProgram>(@"SELECT TOP 1 [Id], [ListenerId], [Guid], [Available], [IsDefault], [LoadFileSourcePath], [LoadFileProcessPath], [LoadLogFileSourcePath], [LoadFileDownloadPath]
                                                        FROM [DataLoadListenerPrograms] WHERE [ListenerId] = @listenerId AND [IsDefault] = 1 AND [Available] = 1",
                new Dictionary<string, object> { { "listenerId", listenerId } }).FirstOrDefault();
        }

        public DTO_DataLoadProcess GetLatestProcessInfo(int listenerId)
        {
            return Query<DTO_DataLoadProcess>(@"SELECT TOP 1 [Id], [ListenerId], [LoadNumber], [StartedOn], [EndedOn], [Status], [Message]
                                                FROM [DataLoadProcess] WHERE [ListenerId] = @listenerId ORDER BY [StartedOn] DESC, [Id] DESC",
                new Dictionary<string, object> { { "listenerId", listenerId } }).FirstOrDefault();
        }
    }
}
