/*
 * Initializes the pipeline data layer and, when the node setting for the pipeline media watcher is
 * on, starts one endless worker thread for each configured pipeline procedure. Each worker waits
 * for the critical bootstrap, then repeats forever: sleep, re-read its procedure by name and run
 * the stored procedure. Workers share only the data layer, and a failed run is logged without
 * ending the worker's loop.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Threading;


namespace ValtaTo.BusinessLayer
{
    public class PipelineProcessorBL
    {
        public static void Initialize(string initcontext)
        {
            try
            {
                // The data layer is initialized before the setting is read and before the
                // procedure list is fetched; any exception is logged and rethrown to the caller.
                PipelineDAL.Initialize(initcontext);
                bool enablePipelineMediaWatcher = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.EnablePipelineMediaWatcher));
                if (enablePipelineMediaWatcher)
                {
                    RunSyncupProcedures_thread();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in PipelineProcessorBL Initialize: ", "", "");
                throw ex;
            }
        }

        private static void RunSyncupProcedures_thread()
        {
            // A null or empty list starts no threads.
            List<DTO_PipelineProcedures> procedures = PipelineDAL.GetPipelineProcedures();
            if (procedures != null && procedures.Count > 0)
            {
                foreach (var procedure in procedures)
                {
                    // The foreach variable is scoped to each iteration, so each lambda captures
                    // its own procedure rather than the last one.
                    Thread processProcedure = new Thread(() => RunProcedure(procedure));
                    processProcedure.Start();
                }
            }
        }

        private static void RunProcedure(DTO_PipelineProcedures procedure) {
            AppSettingBL.WaitForCriticalBootStrap();
            // Null procedures, empty names and the name "please fill" in any casing are skipped,
            // so that thread ends without running anything.
            if (procedure != null && !String.IsNullOrEmpty(procedure.ProcedureName) && !procedure.ProcedureName.ToLower().ToLower().Equals("please fill"))
            {
                while (true)
                {
                    try
                    {
                        TracerHelper.Info("Going sleep - RunProcedure ProcedureName: " + procedure.ProcedureName, "Platform", "RunProcedure");
                        var sleepTime = procedure.ThreadDelay;
                        // ThreadDelay is in milliseconds and comes from the initial list, not the
                        // refreshed row; zero or negative falls back to 60000, so a delay of 0
                        // sleeps one minute.
                        Thread.Sleep(sleepTime > 0 ? sleepTime : 60000); // 1 Minute
                        TracerHelper.Info("Waking Up - RunProcedure ProcedureName: " + procedure.ProcedureName, "Platform", "RunProcedure");
                        // If the procedure is no longer in the database, the lookup gives null,
                        // and this round skips execution but the loop continues.
                        var pipelineProcedure = PipelineDAL.GetPipelineProcedure(procedure.ProcedureName); // querying database again to fetch latest pipeline.
                        if (pipelineProcedure != null)
                        {
                            PipelineDAL.RunPipelineStoredProcedure(procedure.ProcedureName);
                            TracerHelper.Info("Execution completed for RunProcedure ProcedureName: " + procedure.ProcedureName, "Platform", "RunProcedure");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching inside the loop keeps the worker alive after a failed run; the
                        // next attempt follows the next sleep.
                        TracerHelper.Error("Exception in RunProcedure while running procedure: " + procedure.ProcedureName + " " + ex.ToString(), "Platform", "RunProcedure");
                        ErrorHandler.AppHandleError(ex, "RunProcedure", "", "");
                    }
                }
            }
        }
    }
}
