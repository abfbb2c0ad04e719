/*
 * Manages edit locks on form records, kept as rows in a locks table through LocksDAL and keyed by
 * table name and row id. CheckOrGetLock looks for the caller's lock, then for any lock on the same
 * record. Read-only forms drop a lock they find, while editable forms renew the caller's lock,
 * report another holder, release it or insert a new one. AcquireNewLock resolves a lost insert
 * race by reading back the stored lock. Initialize starts a background thread that deletes expired
 * locks every five minutes, sharing the static thread field and stop flag.
 */
using System.Transactions;
using System.Data.Common;
using ValtaTo.Utilities;
using System;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer.Utils;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Linq;
using System.Threading;
using ValtaTo.DataLayer;

namespace ValtaTo.BusinessLayer
{
    public class FormsGen2LocksBL
    {
        /// <summary>
        /// Holds the single cleanup thread; Initialize creates it only while this is null, so later
        /// calls do nothing.
        /// </summary>
        private static Thread locksCleanup;
        /// <summary>
        /// Polled by the cleanup loop; only an interruption of that thread sets it, and the loop
        /// then ends after its current pass.
        /// </summary>
        static bool threadStop = false;

        /// <summary>
        /// Must be called once at startup for expired locks to be removed at all. If Start throws,
        /// the error is reported and the thread is interrupted and joined.
        /// </summary>
        public static void Initialize()
        {
            if (locksCleanup == null)
            {
                TracerHelper.Info("Locks CleanUp Thread Initialize started.", "Platform", "Initialize");
                locksCleanup = new Thread(new ThreadStart(LocksCleanupThread));
                try
                {
                    locksCleanup.Start();

                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "exception in FormEng Locks cleanup Thread: ", "", "");
                    locksCleanup.Interrupt();
                    locksCleanup.Join();
                }
            }

        }

        /// <summary>
        /// Returns the lock the caller should act on, which may be the caller's lock or another
        /// user's. A lockedStatus of false asks to release rather than hold. The lifetime comes
        /// from the FormsLockTimeOut setting, so with the default of 3 a lock taken at 10:00
        /// expires at 10:03.
        /// </summary>
        public static Response_Lock CheckOrGetLock(DTO_User user, string tableName, string dataObjectId, string lockGuid, DTO_FormsEngineFormStatus formData, bool lockedStatus = true)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            var formObject = FormsGen2BL.Forms.FirstOrDefault(x => x.TableName == tableName);
            DTO_ActivityAudit activityAudit = new DTO_ActivityAudit();
            activityAudit.Id = new List<string>();
            activityAudit.Id.Add(user.Id.ToString());

            // The setting is read with "3" as its fallback and cast to minutes; this value sets
            // both new and renewed expirations.
            int lockInMinutes = (int)AppSettingBL.GetAppSettingValue("FormsLockTimeOut", "3", true);
            string auditMessage = string.Format("{0} is requesting a lock on the FormId: {1}.", AuditBL.GetAuditStringForUser(user), formData.dataObjectId); ;
            bool isReadOnly = FormsGen2BL.isReadOnly(formData, tableName);
            activityAudit.ActivityMessage = auditMessage;
            AuditBL.AddActivity(activityAudit);
            TracerHelper.Info(auditMessage, "Platform", "CheckOrGetLock");
            // Candidate lock with a fresh guid. It is only stored if no lock exists, but it is
            // still returned on the read-only path and after the caller releases its own lock.
            DTO_Locks lockObj = new DTO_Locks();
            lockObj.Fk_TableName = tableName;
            lockObj.Fk_ObjectLocatorId = dataObjectId;
            lockObj.LockedById = user.Id;
            lockObj.LockedAt = DateTime.Now;
            lockObj.ExpirationTime = lockObj.LockedAt.AddMinutes(lockInMinutes);
            lockObj.LockGuid = Guid.NewGuid().ToString();

            // Runs the exact lookup first: this guid, table, row and user must all match.
            DTO_Locks dto_Locks = new DTO_Locks();
            var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                //getting the lock details from locks table based on passed lock guid, rowId, factTable, userid
                dict = new Dictionary<string, object> { { "formLockGuid", lockGuid }, { "tableName", tableName }, { "rowId", dataObjectId }, { "userId", user.Id } };
                dto_Locks = LocksDAL.GetLockDetails(dict);
                transactionScope.Complete();
            }

            DTO_Locks dto_LocksReadOnly = null;
            if (dto_Locks != null)
            {
                dto_LocksReadOnly = dto_Locks;
            }

            // The fallback ignores guid and user, so it finds a lock held by someone else or by
            // this user under another guid.
            if (dto_LocksReadOnly == null)
            {
                transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    //getting the lock details again from locks table based on rowId and factTable only
                    dict = new Dictionary<string, object> { { "tableName", tableName }, { "rowId", dataObjectId } };
                    dto_Locks = LocksDAL.GetLockDetails(dict);
                    transactionScope.Complete();
                }
            }

            if (dto_Locks != null)
            {
                dto_LocksReadOnly = dto_Locks;
            }

            // Opening a read-only form deletes whatever lock was found on the record, whoever
            // holds it, and the unsaved candidate is returned.
            if (dto_LocksReadOnly != null && isReadOnly)
            {
                LocksDAL.DeleteLocksByformLockGuid(dto_LocksReadOnly.LockGuid);
            }
            else if (!isReadOnly)
            {
                //check if lock exist or not
                if (dto_LocksReadOnly != null)
                {
                    //if lock exist based on passed lockguid, rowId, table, userid
                    if (!lockedStatus)
                    {
                        // Only the holder's own lock is deleted; a lock held by another user is
                        // returned untouched so the caller can see who has it.
                        if (dto_LocksReadOnly.LockedById == user.Id)
                        {
                            // delete lock by passed table, rowId, user and lockguid
                            LocksDAL.DeleteLocksByformLockGuid(dto_LocksReadOnly.LockGuid);
                        }
                        else
                        {
                            // lock object will be returned without deletion of lock
                            lockObj = dto_LocksReadOnly;
                            TracerHelper.Info($"A lock exist on dataObjectId: {formData.dataObjectId} by UserId: {dto_LocksReadOnly.LockedById} ", "Platform", "CheckOrGetLock");
                        }
                    }
                    else
                    {
                        //if lock exist by same user and id then just update locked at and expiration date to a fresh one
                        if (dto_LocksReadOnly.LockedById == user.Id)
                        {
                            // Renewal slides the window from now; a renewal at 10:05 with 3
                            // minutes moves expiration to 10:08 and keeps the same guid.
                            dto_LocksReadOnly.LockedAt = DateTime.Now;
                            dto_LocksReadOnly.ExpirationTime = dto_LocksReadOnly.LockedAt.AddMinutes(lockInMinutes);
                            LocksDAL.UpdateLockDetails(dto_LocksReadOnly);
                            auditMessage = string.Format("{0} renewed lock for the report with FormId: {1}", AuditBL.GetAuditStringForUser(user), formData.dataObjectId);
                            activityAudit.ActivityMessage = auditMessage;
                            AuditBL.AddActivity(activityAudit);
                            TracerHelper.Info(auditMessage, "Platform", "CheckOrGetLock");
                        }
                        // Returned whether it belongs to this user or another, so the caller
                        // compares LockedById to learn if it holds the record.
                        lockObj = dto_LocksReadOnly;
                        TracerHelper.Info($"A lock exist on dataObjectId: {formData.dataObjectId} by UserId: {dto_LocksReadOnly.LockedById} ", "Platform", "CheckOrGetLock");
                    }
                }
                else
                {
                    //if lock doesn't existed
                    //acquire a new lock for the user and return lock details.
                    AcquireNewLock(user, tableName, dataObjectId, formObject, ref lockObj);
                    // Written after AcquireNewLock returns, including when a unique-key conflict
                    // replaced lockObj with a lock that already existed.
                    auditMessage = string.Format("{0} has locked the report with FormId: {1}", AuditBL.GetAuditStringForUser(user), formData.dataObjectId);
                    activityAudit.ActivityMessage = auditMessage;
                    AuditBL.AddActivity(activityAudit);
                    TracerHelper.Info(auditMessage, "Platform", "CheckOrGetLock");
                }
            }
            // Copies the chosen lock into the response shape; nothing else about the decision is
            // carried over.
            Response_Lock response_Lock = new Response_Lock();
            response_Lock.RowId = lockObj.Fk_ObjectLocatorId;
            response_Lock.FactTable = lockObj.Fk_TableName;
            response_Lock.ExpirationTime = lockObj.ExpirationTime;
            response_Lock.LockedAt = lockObj.LockedAt;
            response_Lock.LockGuid = lockObj.LockGuid;
            response_Lock.LockedById = lockObj.LockedById;
            return response_Lock;
        }

        /// <summary>
        /// Inserts lockObj, which is passed by ref so a concurrent winner can replace it. Only an
        /// exception whose message contains "unique key" (any case) is absorbed; every other
        /// failure is rethrown.
        /// </summary>
        public static void AcquireNewLock(DTO_User user, string tableName, string dataObjectId, DTO_FormsEngineForm formObject, ref DTO_Locks lockObj)
        {
            var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            try
            {
                using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                {
                    //if lock doesn't exist insert into lock table
                    LocksDAL.AcquireNewLock(lockObj, formObject);
                    transactionScope.Complete();
                }
            }
            catch (Exception ex)
            {
                // Separates the duplicate-insert race from real failures, which propagate to the
                // caller of CheckOrGetLock.
                if (string.IsNullOrEmpty(ex.Message) || !ex.Message.ToLower().Contains("unique key"))
                    throw;
                if (!string.IsNullOrEmpty(ex.Message) && ex.Message.ToLower().Contains("unique key"))
                {
                    transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        Dictionary<string, object> dict = new Dictionary<string, object> { { "tableName", tableName }, { "rowId", dataObjectId } };
                        // Reads back whichever lock won the race on this table and row; if none is
                        // found, for example because it was already deleted, the caller keeps its
                        // own unsaved candidate.
                        var dto_locks = LocksDAL.GetLockDetails(dict);
                        //send the lock object that exist in database
                        if (dto_locks != null)
                        {
                            lockObj = dto_locks;
                        }
                        transactionScope.Complete();
                    }
                    TracerHelper.Info("UniqueKey Constraint Voilation while inserting row into z_Form_Locks table Tablename " + tableName + " Fk_ObjectLocatorId " + dataObjectId + " " + "for user " + user.Id, "Platform", "AcquireNewLock");

                }
            }
        }

        /// <summary>
        /// Releases a lock only when guid, table, row and user all match, and returns true only in
        /// that case. A lock held by another user, or one with a stale guid, leaves the table
        /// unchanged and returns false.
        /// </summary>
        public static bool DeleteLock(DTO_User user, string lockGuid, string tableName, string rowId, DTO_FormsEngineFormStatus formData)
        {
            DTO_ActivityAudit activityAudit = new DTO_ActivityAudit();
            activityAudit.Id = new List<string>();
            activityAudit.Id.Add(user.Id.ToString());
            string auditMessage;
            bool unLockStatus = false;
            Dictionary<string, object> dict = new Dictionary<string, object> { { "formLockGuid", lockGuid }, { "tableName", tableName }, { "rowId", rowId }, { "userId", user.Id } };
            var existingLock = LocksDAL.GetLockDetails(dict);
            if (existingLock != null)
            {
                // Looks up the holder's full name for the trace message before the row is deleted.
                string userName = UserBL.GetUserById(existingLock.LockedById, false, false).FullName;
                LocksDAL.DeleteLocksByformLockGuid(lockGuid);
                TracerHelper.Info("A Lock was released by UserName " + userName + " on Table " + existingLock.Fk_TableName + "with RowId " + existingLock.Fk_ObjectLocatorId + " successfully.", "Platform", "DeleteLock");
                // The audit names the button used: buttonClickAudit true gives "Unlock & Close",
                // false gives "Status Button".
                auditMessage = string.Format("{0} has released lock on the report {1}. Clicked Button : {2}", AuditBL.GetAuditStringForUser(user), formData.dataObjectId, formData.buttonClickAudit ? "Unlock & Close" : "Status Button");
                activityAudit.ActivityMessage = auditMessage;
                AuditBL.AddActivity(activityAudit);
                TracerHelper.Info(auditMessage, "Platform", "DeleteLock");
                unLockStatus = true;
            }
            return unLockStatus;

        }

        /// <summary>
        /// Runs for the life of the process unless interrupted. It reads the timeout each pass, so
        /// a changed setting applies on the next cycle.
        /// </summary>
        private static void LocksCleanupThread()
        {
            //unused locks will be deleted by Locks cleanup Thread
            while (!threadStop)
            {
                try
                {
                    int lockInMinutes = (int)AppSettingBL.GetAppSettingValue("FormsLockTimeOut", "3", true);
                    // Removal of stale rows is left to the data layer, which receives the timeout
                    // in minutes.
                    LocksDAL.DeleteExpiredLocks(lockInMinutes);
                    //threads cannot audit as Guest User as userId column is int and the guest user id is not an int
                    //so, adding userId instead of GuestUserID.
                    string auditMessage = $"Locks Cleanup Thread deleted the lock";
                    DTO_ActivityAudit activityAudit = new DTO_ActivityAudit();
                    activityAudit.Id = new List<string>();
                    activityAudit.Id.Add(1.ToString());
                    activityAudit.ActivityMessage = auditMessage;
                    AuditBL.AddActivity(activityAudit);
                    TracerHelper.Info(auditMessage, "Platform", "LocksCleanupThread");
                    // Waits 5 × 60 × 1000 = 300,000 ms, so expired locks can linger up to five
                    // minutes past their expiration time.
                    Thread.Sleep(5 * (60 * 1000));
                }
                catch (ThreadInterruptedException te)
                {
                    threadStop = true;
                    ErrorHandler.AppHandleError(te, "Interruption: exception in Lock cleanup Thread: ", "", "");
                    // Even after an interruption the thread sleeps once more; the loop then sees
                    // threadStop and ends.
                    Thread.Sleep(5 * (60 * 1000));
                }
                catch (Exception e)
                {
                    ErrorHandler.AppHandleError(e, "exception in Lock cleanup Thread: ", "", "");
                    // Other errors are reported and the loop keeps running after the usual
                    // five-minute wait, so one failed pass does not stop cleanup.
                    Thread.Sleep(5 * (60 * 1000));
                }
            }
        }

        /// <summary>
        /// Looks up a lock by table and row only, ignoring guid and user. The formName argument is
        /// passed as the table name, and unlike CheckOrGetLock no transaction scope is opened here.
        /// </summary>
        public static DTO_Locks GetLockDetails(string formName, string dataObjectId)
        {
            Dictionary<string, object> dict = new Dictionary<string, object> { { "tableName", formName }, { "rowId", dataObjectId } };
            return LocksDAL.GetLockDetails(dict);
        }
    }
}
