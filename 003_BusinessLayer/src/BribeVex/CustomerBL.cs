/*
 * Provides static business operations over the customer and listener data-access classes.
 * ValidateClientGuids asks CustomerDAL whether the request's customer and listener GUIDs are valid
 * and returns the answers as strings, logging and rethrowing any error. GetListeners loads the
 * listeners for the configured current node, then enriches each with its default program and
 * latest load process. It reports failure through the response status rather than by throwing.
 */
using System;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
    public class CustomerBL
    {
        public static DTO_ValidateClientGuids ValidateClientGuids(DTO_ValidateClientGuids request)
        {
            var ret = new DTO_ValidateClientGuids();
            try
            {
                var customerDal = new CustomerDAL();
                // Convert.ToString stores the DAL result in text form, so the returned DTO holds
                // validation answers, not the original GUIDs.
                ret.CustomerGuid = Convert.ToString(customerDal.IsValidCustomer(request.CustomerGuid));
                ret.ListenerGuid = Convert.ToString(customerDal.IsValidListener(request.ListenerGuid, -1, request.CustomerGuid));
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "guidcheck");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            return ret;
        }

        public static Response_GetListeners GetListeners(DTO_User userContext)
        {
            var ret = new Response_GetListeners();
            try
            {
                TracerHelper.Info("Call initialized for get listeners");
                var customerId = userContext.Id;
                var customerDal = new CustomerDAL();
                var listenerDal = new ListenerDAL();
                // Listeners are selected by the current node's app setting, not by the user
                // context.
                ret.ListenerInfoList = customerDal.GetListeners(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.CurrentNode));

                foreach (var li in ret.ListenerInfoList)
                {
                    var listenerId = li.Id;
                    TracerHelper.Info("Call success for getting datalisteners");
                    var defaultProgram = listenerDal.GetDefaultListenerProgram(listenerId);
                    // A null result leaves the listener's program list unchanged.
                    if (defaultProgram != null)
                    {
                        TracerHelper.Info("Call success for GetDefaultListenerProgram");
                        defaultProgram.ListenerId = listenerId;
                        li.ListenerProgramList.Add(defaultProgram);
                    }

                    var lastLoadInfo = listenerDal.GetLatestProcessInfo(listenerId);
                    if (lastLoadInfo != null)
                    {
                        TracerHelper.Info("call success for GetDataSetRowCount");
                        lastLoadInfo.ListenerId = listenerId;
                        li.LastDataLoadProcess = lastLoadInfo;
                    }
                        
                }

                ret.Status.OperationStatus = MessageStatus.StatusType.Success;
            }
            catch (Exception)
            {
                // Any exception yields Failure, and the response may still hold the partly
                // enriched listener list.
                ret.Status.OperationStatus = MessageStatus.StatusType.Failure;
            }

            return ret;
        }

    }
}
