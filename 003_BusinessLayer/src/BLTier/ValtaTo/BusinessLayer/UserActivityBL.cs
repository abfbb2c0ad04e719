/*
 * Collects user browser details in a static in-memory queue and writes them to storage in batches
 * from one background thread. Initialize prepares the schema and starts the thread.
 * CreateBrowserDetails only enqueues, so a record is stored only on the thread's next cycle. The
 * other methods pass straight through to metadata, audit and data-layer calls.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ValtaTo.BusinessLayer
{
    public class UserActivityBL
    {
        protected static ConcurrentQueue<DTO_UserBrowserDetails> BrowserDetails_queue = new ConcurrentQueue<DTO_UserBrowserDetails>();
        protected static List<DTO_UserBrowserDetails> BrowserDetailsList = new List<DTO_UserBrowserDetails>();
        private static Thread BrowserDetailsLogger;

        public static void Initialize()
        {
            UserActivityDAL.Initialize_UserBrowserDetailsSchema();
            // Repeat calls still re-run schema setup but start no second thread.
            if (BrowserDetailsLogger == null)
            {
                BrowserDetailsLogger = new Thread(BrowserDetailsLogger_Thread);
                BrowserDetailsLogger.Start();
            }
        }

        private static void BrowserDetailsLogger_Thread()
        {
            AppSettingBL.WaitForCriticalBootStrap();

            while (true)
            {
                try
                {
                    // Cycles every 300000 ms (five minutes). Records enqueued in between wait in
                    // the queue.
                    Thread.Sleep(300000);
                    DTO_UserBrowserDetails user = new DTO_UserBrowserDetails();
                    // The batch limit comes from an app setting with a default of "5".
                    int readCount = Helper.ConvertToInt32(Foundations.CommonPlatform.DataLayer.AppSettingDAL.AppSettingValue("BulkInsertionDequeueCountForBrowserDetails", "5", false));
                    // Count is checked before dequeuing, so no record is taken and then left out.
                    // With a limit of 5, items are added while Count is 0 through 5, giving up to
                    // 6 per cycle. A dequeued null ends the batch and is dropped.
                    while (BrowserDetailsList.Count <= readCount && BrowserDetails_queue.TryDequeue(out user) && user != null)
                    {
                        BrowserDetailsList.Add(user);
                    }
                    // Runs even when the list is empty.
                    UserActivityDAL.CreateBrowserDetails(BrowserDetailsList);
                    BrowserDetailsList.Clear();
                }
                catch (Exception exc)
                {
                    ErrorHandler.AppHandleError(exc, "exception in browser details processor thread: ", "", "");
                    // After an error the thread pauses 18000000 ms (five hours). The list is not
                    // cleared, so if it already exceeds the limit, the next cycle sends the same
                    // records again without dequeuing.
                    Thread.Sleep(18000000);
                }
            }
        }
        /// <summary>
        /// insert MetaData table data for browserdetails
        /// </summary>
        public static void InsertMetadataTableForBrowserDetails()
        {
            DTO_MetaDataTable obj_MetaDataTable = new DTO_MetaDataTable();
            MetaDataBL objMetaDataBL = new MetaDataBL();
            string tableName = "UserBrowserDetails";
            bool exists = SchemaInitDAL.check_row_exist("MetaDataTable", "TableName", tableName);
            // Registers the metadata row only when MetaDataTable has no entry for this table name.
            if (!exists)
            {
                obj_MetaDataTable.TableName = "UserBrowserDetails";
                obj_MetaDataTable.PrimaryKeyName = "Id";
                obj_MetaDataTable.AliasName = "ubd";
                obj_MetaDataTable.TableType = "Fact";
                DTO_MetaDataTable result_InsertMetaDataTable = MetaDataBL.GetMetaDataTableWithTableName(obj_MetaDataTable);
            }
            // Runs on every call, whether or not the metadata row existed.
            AuditBL.CreateBrowserDetailsDrillthruSet("BrowserDetails", "BrowserDetails", "BrowserDetails", "BrowserDetails", "UserBrowserDetails", 1, 1);
        }

        public static bool CheckUserDetailsExistsInUserBrowserDetails(int userId, long fingerPrint)
        {
            bool exits = UserActivityDAL.CheckUserDetailsExistsInUserBrowserDetails(userId, fingerPrint);
            return exits;
        }

        /// <summary>
        /// create userbrowser details
        /// </summary>
        public static async Task CreateBrowserDetails(DTO_UserBrowserDetails user)
        {
            // Contains no await, so it completes synchronously once the record is queued.
            BrowserDetails_queue.Enqueue(user);
        }

        public static async Task UpdateBrowserDetailsCreatedOn(DTO_UserBrowserDetails user)
        {
            try
            {
                int exits = await UserActivityDAL.UpdateCreatedOnBrowserDetails(user);
            }
            catch (FoundationsException ex)
            {
                throw ex;
            }
        }

    }
}
