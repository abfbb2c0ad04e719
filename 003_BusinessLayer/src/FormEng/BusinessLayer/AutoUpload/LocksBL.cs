/*
 * Removes expired form locks in the background. Initialize prepares LocksDAL and starts one
 * background thread, kept in a static field so later calls do not start another. The thread waits
 * for the critical bootstrap, then on each pass deletes locks older than the FormsLockTimeOut
 * setting and records an activity entry.
 */
using System.Threading;
using System;
using ValtaTo.Utilities;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.BusinessLayer
{
    public class LocksBL
    {        
        private static Thread locksCleanup;
        private static Boolean threadStop;

        public static void Initialize()
        {
            LocksDAL.Initialize();

            if (locksCleanup == null)
            {
                locksCleanup = new Thread(new ThreadStart(LocksCleanupThread));
                locksCleanup.IsBackground = true;
                try
                {
                    locksCleanup.Start();
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, @"exception in FormEng Locks cleanup Thread: ", "", "");
                    locksCleanup.Interrupt();
                    locksCleanup.Join();
                }
            }

        }

        private static void LocksCleanupThread()
        {
            AppSettingBL.WaitForCriticalBootStrap();

            Thread.Sleep(300);

            while (!threadStop)
            {
                try
                {
                    // The timeout is read on every pass, so a changed setting takes effect on the
                    // next run; the default is 3.
                    Int32 lockTimeOut = (Int32)(AppSettingBL.GetAppSettingValue("FormsLockTimeOut", "3",true)); ;

                    LocksDAL.DeleteExpiredLocks(lockTimeOut);

                    var messgae = String.Format("Locks Cleanup Thread deleted the lock");
                    DTO_ActivityAudit activity = new DTO_ActivityAudit();
                    activity.Id = new List<string>();
                    activity.Id.Add(1.ToString());
                    activity.ActivityMessage = messgae;
                    AuditBL.AddActivity(activity);

                    // 300000 ms puts five minutes between passes.
                    Thread.Sleep(300000);

                }
                catch (ThreadInterruptedException tiex)
                {
                    // An interrupt sets threadStop, so the loop ends after the following
                    // five-minute sleep. Any other exception is logged, and the loop retries after
                    // five minutes.
                    threadStop = true;
                    ErrorHandler.AppHandleError(tiex, @"Interruption: exception in Lock cleanup Thread: ", "", "");
                    Thread.Sleep(300000);
                }
                catch (Exception antiex)
                {
                    ErrorHandler.AppHandleError(antiex, @"exception in Lock cleanup Thread: ", "", "");
                    Thread.Sleep(300000);
                }
            }
        }

    }
}
