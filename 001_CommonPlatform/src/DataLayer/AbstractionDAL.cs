using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The record of each stored object (ObjectStorageAbstraction): its file name in the local cache, its functional module
    /// (the cache's folder), whether it is encrypted and on the cloud, the file it came from and its size. A deleted object
    /// keeps its record until the cleanup removes its files.
    /// </summary>
    public class AbstractionDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("ObjectStorageAbstraction", @"CREATE TABLE [ObjectStorageAbstraction] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [FileName] NVARCHAR(256) NOT NULL,
                [OnCloud] NVARCHAR(8) NOT NULL,
                [Region] NVARCHAR(128) NOT NULL,
                [Encrypted] BIT NOT NULL,
                [EncryptionKey] NVARCHAR(256) NULL,
                [FromFile] NVARCHAR(1024) NULL,
                [OriginalFileSize] BIGINT NOT NULL DEFAULT (0),
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CreatedOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Records a new object; its id.
        /// </summary>
        public static int CreateObject(string fileName, string onCloud, string region, bool encrypted, string encryptionKey, string fromFile, long originalFileSize)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [ObjectStorageAbstraction] ([FileName], [OnCloud], [Region], [Encrypted], [EncryptionKey], [FromFile], [OriginalFileSize], [CreatedOn])
                                              VALUES (@fileName, @onCloud, @region, @encrypted, @encryptionKey, @fromFile, @originalFileSize, @now)",
                new Dictionary<string, object> { { "fileName", fileName }, { "onCloud", onCloud }, { "region", region }, { "encrypted", encrypted },
                    { "encryptionKey", encryptionKey }, { "fromFile", fromFile }, { "originalFileSize", originalFileSize }, { "now", DateTime.Now } });
        }

        public static int UpdateOnCloudStatus(string fileName, string onCloud)
        {
            return Execute("UPDATE [ObjectStorageAbstraction] SET [OnCloud] = @onCloud WHERE [FileName] = @fileName",
                new Dictionary<string, object> { { "fileName", fileName }, { "onCloud", onCloud } });
        }

        /// <summary>
        /// The record of an object that is not deleted (its guid and functional module read from its file name and folder); null when there is none.
        /// </summary>
        public static DTO_ObjectStorageAbstraction ReadALObjectFromDBUsingFileName(string fileName)
        {
            return Read("[FileName] = @value", fileName);
        }

        public static DTO_ObjectStorageAbstraction ReadALObjectFromDBUsingId(int id)
        {
            return Read("[Id] = @value", id);
        }

        private static DTO_ObjectStorageAbstraction Read(string condition, object value)
        {
            DTO_ObjectStorageAbstraction stored = Query<DTO_ObjectStorageAbstraction>(@"SELECT [Id], [FileName], [Encrypted] AS encrypt, [FromFile], [OriginalFileSize], [Region] AS functionalmodule
                                                         FROM [ObjectStorageAbstraction] WHERE " + condition + " AND [Deleted] = 'N'", new Dictionary<string, object> { { "value", value } }).FirstOrDefault();
            if (stored != null && Guid.TryParse(stored.filename.Split('.')[0], out Guid guid))
                stored.guid = guid;
            return stored;
        }

        public static int DeleteObject(string fileName)
        {
            return Execute("UPDATE [ObjectStorageAbstraction] SET [Deleted] = 'Y' WHERE [FileName] = @fileName", new Dictionary<string, object> { { "fileName", fileName } });
        }

        public static int DeleteObjectsBySourceFilename(string fromFile)
        {
            return Execute("UPDATE [ObjectStorageAbstraction] SET [Deleted] = 'Y' WHERE [FromFile] = @fromFile", new Dictionary<string, object> { { "fromFile", fromFile } });
        }

        /// <summary>
        /// Removes the records of the deleted objects; their file names by functional module, for their files to be removed.
        /// </summary>
        public static Dictionary<string, ArrayList> Cleanup()
        {
            var deleted = Query(@"SELECT [Id], [Region], [FileName] FROM [ObjectStorageAbstraction] WHERE [Deleted] = 'Y'");
            var files = new Dictionary<string, ArrayList>();
            foreach (System.Data.DataRow row in Helper.GetDataSetRows(deleted))
            {
                string region = Helper.GetDataRowFieldValue(row, "Region");
                if (!files.ContainsKey(region))
                    files[region] = new ArrayList();
                files[region].Add(Helper.GetDataRowFieldValue(row, "FileName"));
                Execute("DELETE FROM [ObjectStorageAbstraction] WHERE [Id] = @id", new Dictionary<string, object> { { "id", row["Id"] } });
            }
            return files;
        }
    }
}
