using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The programs that load a listener's files (DataLoadListenerPrograms), the loads they ran (DataLoadProcess) and the files
    /// users uploaded for them (DataLoadUploadFiles).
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
            SchemaInitHelper.check_create_table("DataLoadUploadFiles", @"CREATE TABLE [DataLoadUploadFiles] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ListenerId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [OriginalFileName] NVARCHAR(512) NOT NULL,
                [OriginalFileModifiedDate] DATETIME NULL,
                [LoadFileName] NVARCHAR(512) NOT NULL,
                [UploadedOn] DATETIME NOT NULL)");
        }

        public DTO_DataLoadListener GetListener(int listenerId)
        {
            return Query<DTO_DataLoadListener>("SELECT [Id], [Name], [Guid], [Available], [Type] FROM [DataLoadListeners] WHERE [Id] = @listenerId",
                new Dictionary<string, object> { { "listenerId", listenerId } }).FirstOrDefault();
        }

        /// <summary>
        /// The listener's program that loads its files: its default one, else its first available one; null when it has none.
        /// </summary>
        public DTO_DataLoadListenerProgram GetListenerPrograms(int listenerId)
        {
            return Query<DTO_DataLoadListenerProgram>(@"SELECT TOP 1 [Id], [ListenerId], [Guid], [Available], [IsDefault], [LoadProgramPath], [LoadFileSourcePath], [LoadFileProcessPath],
                                                               [LoadLogFileSourcePath], [LoadFileDownloadPath]
                                                        FROM [DataLoadListenerPrograms] WHERE [ListenerId] = @listenerId AND [Available] = 1 ORDER BY [IsDefault] DESC, [Id]",
                new Dictionary<string, object> { { "listenerId", listenerId } }).FirstOrDefault();
        }

        public int AddNewUploadFile(DTO_UploadFile file)
        {
            return Execute(@"INSERT INTO [DataLoadUploadFiles] ([ListenerId], [UserId], [OriginalFileName], [OriginalFileModifiedDate], [LoadFileName], [UploadedOn])
                             VALUES (@listenerId, @userId, @originalFileName, @modifiedDate, @loadFileName, @now)",
                new Dictionary<string, object> { { "listenerId", file.ListenerId }, { "userId", file.UserId }, { "originalFileName", file.OriginalFileName },
                    { "modifiedDate", file.OriginalFileModifiedDate }, { "loadFileName", file.LoadFileName }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The files uploaded for the listener, newest first.
        /// </summary>
        public List<DTO_UploadedFile> GetUploadedFiles(int listenerId)
        {
            return Query<DTO_UploadedFile>(@"SELECT [Id] AS UploadFileId, [Id] AS FileNumber, [UserId], [OriginalFileName], [LoadFileName], [UploadedOn]
                                             FROM [DataLoadUploadFiles] WHERE [ListenerId] = @listenerId ORDER BY [UploadedOn] DESC, [Id] DESC",
                new Dictionary<string, object> { { "listenerId", listenerId } });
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
