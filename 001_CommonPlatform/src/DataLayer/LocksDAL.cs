using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The locks users hold on forms' rows while they edit them (z_Form_Locks: one per table and row), until they expire.
    /// </summary>
    public class LocksDAL : BaseDAL
    {
        private const string LockColumns = "[Fk_TableName], [Fk_ObjectLocatorId], [LockedById], [LockedAt], [ExpirationTime], [LockGuid]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("z_Form_Locks", @"CREATE TABLE [z_Form_Locks] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Fk_TableName] NVARCHAR(256) NOT NULL,
                [Fk_ObjectLocatorId] NVARCHAR(128) NOT NULL,
                [LockedById] INT NOT NULL,
                [LockedAt] DATETIME NOT NULL,
                [ExpirationTime] DATETIME NOT NULL,
                [LockGuid] NVARCHAR(64) NOT NULL,
                CONSTRAINT [UK_z_Form_Locks] UNIQUE ([Fk_TableName], [Fk_ObjectLocatorId]))");
        }

        /// <summary>
        /// The lock that matches the conditions given (formLockGuid, tableName, rowId, userId: those present); null when there is none.
        /// </summary>
        public static DTO_Locks GetLockDetails(Dictionary<string, object> conditions)
        {
            var columns = new Dictionary<string, string> { { "formLockGuid", "LockGuid" }, { "tableName", "Fk_TableName" }, { "rowId", "Fk_ObjectLocatorId" }, { "userId", "LockedById" } };
            List<string> where = conditions.Keys.Where(columns.ContainsKey).Select(key => "[" + columns[key] + "] = @" + key).ToList();
            return Query<DTO_Locks>("SELECT " + LockColumns + " FROM [z_Form_Locks] WHERE " + string.Join(" AND ", where.DefaultIfEmpty("1 = 1")),
                conditions.Where(c => columns.ContainsKey(c.Key)).ToDictionary(c => c.Key, c => c.Value)).FirstOrDefault();
        }

        /// <summary>
        /// Writes the lock; fails on the unique key when the row is locked already.
        /// </summary>
        public static int AcquireNewLock(DTO_Locks lockObject, DTO_FormsEngineForm form)
        {
            return Execute("INSERT INTO [z_Form_Locks] (" + LockColumns + ") VALUES (@tableName, @rowId, @lockedBy, @lockedAt, @expiration, @lockGuid)",
                new Dictionary<string, object> { { "tableName", lockObject.Fk_TableName }, { "rowId", lockObject.Fk_ObjectLocatorId }, { "lockedBy", lockObject.LockedById },
                    { "lockedAt", lockObject.LockedAt }, { "expiration", lockObject.ExpirationTime }, { "lockGuid", lockObject.LockGuid } });
        }

        /// <summary>
        /// Renews the lock (its locked and expiration times).
        /// </summary>
        public static int UpdateLockDetails(DTO_Locks lockObject)
        {
            return Execute("UPDATE [z_Form_Locks] SET [LockedAt] = @lockedAt, [ExpirationTime] = @expiration WHERE [LockGuid] = @lockGuid",
                new Dictionary<string, object> { { "lockedAt", lockObject.LockedAt }, { "expiration", lockObject.ExpirationTime }, { "lockGuid", lockObject.LockGuid } });
        }

        public static int DeleteLocksByformLockGuid(string lockGuid)
        {
            return Execute("DELETE FROM [z_Form_Locks] WHERE [LockGuid] = @lockGuid", new Dictionary<string, object> { { "lockGuid", lockGuid } });
        }

        /// <summary>
        /// Removes the locks taken more than the minutes given ago, or past their expiration.
        /// </summary>
        public static int DeleteExpiredLocks(int lockTimeOutMinutes)
        {
            return Execute("DELETE FROM [z_Form_Locks] WHERE [LockedAt] < @cutoff OR [ExpirationTime] < @now",
                new Dictionary<string, object> { { "cutoff", DateTime.Now.AddMinutes(-lockTimeOutMinutes) }, { "now", DateTime.Now } });
        }
    }
}
