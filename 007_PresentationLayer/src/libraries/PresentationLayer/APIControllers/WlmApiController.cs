using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using PresentationLayer.APIDTOs;

namespace ValtaTo.API
{
    [ApiController]
    [Route("API/v3/wlm")]
    public class WlmV2ApiController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        [Microsoft.AspNetCore.Mvc.HttpOptions("sites")]
        public IActionResult GetPermittedSites1()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("sites")]
        [RequiresAuthentication]
        public List<WlmAPIDTO_PermittedSite> GetPermittedSites()
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            var listOfHLOperation = new List<HLOperation>();
            listOfHLOperation.Add(HLOperation.WORKLOAD_MANAGER_READ);
            listOfHLOperation.Add(HLOperation.WORKLOAD_MANAGER_WRITE);

            var authStatus = UserOperationsBL.AssertContext(user, listOfHLOperation, false);
            if (authStatus != MessageStatus.StatusType.VALID)
            {
                throw new FoundationsException("Authorization Failed.", "WLM Operation is not permitted", false);
            }
            List<DTO_PermittedSite> dto_PermittedSites = WorkloadManagerBL.GetPermittedSites(user);

            var WlmSites = dto_PermittedSites.Select(x => new WlmAPIDTO_PermittedSite(x)).ToList();
            if (WlmSites != null)
            {
                return WlmSites;
            }
            else
            {
                throw new FoundationsException("Failed to get permitted sites.", "WorkLoad Manager : Failed to get sitecodes", false);
            }

        }


        [Microsoft.AspNetCore.Mvc.HttpGet("account-id")]
        [RequiresAuthentication]
        public WlmApiDTO_AccountInfo  GetAccountId()
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            WlmApiDTO_AccountInfo accountInfo = new WlmApiDTO_AccountInfo
            {
                Id = user.Id
            };

            return accountInfo;

        }

        private static void AssertWlmPermission(DataTransferObjects.DTO_User user)
        {
            var listOfHLOperation = new List<HLOperation> { HLOperation.WORKLOAD_MANAGER_READ, HLOperation.WORKLOAD_MANAGER_WRITE };
            if (UserOperationsBL.AssertContext(user, listOfHLOperation, false) != MessageStatus.StatusType.VALID)
            {
                throw new FoundationsException("Authorization Failed.", "WLM Operation is not permitted", false);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("perms")]
        [RequiresAuthentication]
        public WlmAPIDTO_WlmPermissions GetPermissions()
        {
            WlmAPIDTO_WlmPermissions permissions = new WlmAPIDTO_WlmPermissions();
            bool canUserPerformAction = false;

            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            if (user != null)
            {
                canUserPerformAction = user.IsFeatureAllowed(HLOperation.WORKLOAD_MANAGER_READ);
                if (canUserPerformAction)
                {
                    permissions.CanAccept = true;
                    permissions.CanDecline = true;
                }
            }
            else
            {
                
                throw new FoundationsException("Workload Manager", "Authentication Failed,Could not authenticate user", false);
            }

            return permissions;

        }


        [Microsoft.AspNetCore.Mvc.HttpGet("config")]
        [RequiresAuthentication]
    
        public WlmApiDTO_ConfigInfo GetConfig()
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            WlmApiDTO_ConfigInfo getConfig = new WlmApiDTO_ConfigInfo();
            DTO_WorkLoadManagerConfigList lCv = WorkloadManagerBL.getWorkloadManagerList();
            getConfig.Config.Add("status", lCv.StatusList.ToDictionary(st => st.id, st => st.status));
            getConfig.Config.Add("modalities", lCv.Modalities.ToDictionary(m => m.id, m => m.modality));
            getConfig.Config.Add("priorities", lCv.Priorities.ToDictionary(i => i.id, i => i.priorityName));
            getConfig.Config.Add("requestTypes", lCv.RequestTypes.ToDictionary(i => i.id, i => i.requestType));
            getConfig.Config.Add("examTypes", lCv.EaxmTypes.ToDictionary(i => i.id, i => i.examTypeName));
            return getConfig;
        }

        [Microsoft.AspNetCore.Mvc.HttpGet("list/{statusCode}")]
        [RequiresAuthentication]
        public HLResponse GetList([Microsoft.AspNetCore.Mvc.FromBody] List<int> siteIds, [Microsoft.AspNetCore.Mvc.FromRoute] int statusCode)
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            AssertWlmPermission(user);

            HLResponse response = new HLResponse();

            List<DTO_WorkloadRequest> WlmList = WorkloadManagerBL.GetWlmList(siteIds, statusCode);

            if (WlmList != null)
            {
                response.data = WlmList;

                return response;
            }
            else
            {
                throw new FoundationsException("WLM : Failed to get WLMList.", "Workload Manager getList", false);
            }

        }


        [RequiresAuthentication]
        [Microsoft.AspNetCore.Mvc.HttpPost("workloadlist")]
        public List<DTO_WorkloadRequest> GetWorkloadList([Microsoft.AspNetCore.Mvc.FromBody] int statusCode)
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            List<int> siteIds = new List<int> { };
            List<DTO_WorkloadRequest> WlmList = WorkloadManagerBL.GetWlmList(siteIds, statusCode);
            if (WlmList != null)
            {
                return WlmList;
            }
            else
            {
                throw new FoundationsException("Failed to get Workload List", "Failed to get Workload List", false);
            }

        }


        [Microsoft.AspNetCore.Mvc.HttpPost("list/{statusCode}")]
        [RequiresAuthentication]
        public List<ApiDTO_WorkloadRequest> GetList(int statusCode, [Microsoft.AspNetCore.Mvc.FromBody] List<int> siteIds)
        {

            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            List<ApiDTO_WorkloadRequest> apiDTO_WorkloadRequests = new List<ApiDTO_WorkloadRequest>();
            List<HLOperation> listOfHLOperation = new List<HLOperation>();
            listOfHLOperation.Add(HLOperation.WORKLOAD_MANAGER_READ);
            listOfHLOperation.Add(HLOperation.WORKLOAD_MANAGER_WRITE);

            if (UserOperationsBL.AssertContext(user, listOfHLOperation, false) != MessageStatus.StatusType.VALID)
            {
                throw new FoundationsException("Authorization Failed.", "WLM Operation is not permitted", false);
            }
            List<DTO_WorkloadRequest> WlmList = WorkloadManagerBL.GetWlmList(siteIds, statusCode);

            if (WlmList != null)
            {
                apiDTO_WorkloadRequests.AddRange(WlmList.Select(f => new ApiDTO_WorkloadRequest(f)).ToList());
                return apiDTO_WorkloadRequests;
            }
            else
            {
                throw new FoundationsException("Failed to get List based on StatusCode", "Workload Manager", false);
            }
        }

        [RequiresAuthentication]
        [Microsoft.AspNetCore.Mvc.HttpPost("newlist")]
        public List<DTO_WorkloadRequest> __GetList([Microsoft.AspNetCore.Mvc.FromBody] int statusCode)
        {
            List<DTO_WorkloadRequest> wlmList = WorkloadManagerBL.GetWlmList(new List<int> { }.ToList(), statusCode);
            if (wlmList != null)
            {
                return wlmList;
            }
            else
            {
                throw new FoundationsException("Failed to get Worklaod manager List", "Workload Manager", false);
            }
        }


        [Microsoft.AspNetCore.Mvc.HttpGet("wlmrecord/{recordid}")]
        [RequiresAuthentication]
        public ApiDTO_WorkloadRequest GetWlmRecord(int recordid)
        {
            AssertWlmPermission(ControllerHelper.GetLoggedInUser(Request));
            DTO_WorkloadRequest dTO_WorkloadRequest = WorkloadManagerBL.GetWlmRecord(recordid);
            ApiDTO_WorkloadRequest apiDTO_WorkloadRequest = new ApiDTO_WorkloadRequest(dTO_WorkloadRequest);
            if (apiDTO_WorkloadRequest != null)
            {
                return apiDTO_WorkloadRequest;
            }
            else
            {
                throw new FoundationsException("Failed to get WLM Record", "Workload Manager", false);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost("save")]
        [RequiresAuthentication]
        public Api_DTO_WorkloadRequest Save([Microsoft.AspNetCore.Mvc.FromBody] DTO_WorkloadRequest p)
        {
            Api_DTO_WorkloadRequest output = new Api_DTO_WorkloadRequest { };

            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            bool canUserPerformAction = false;

            int id = -1;
            if (user != null)
                id = user.Id;

            string sessionId = "";
            canUserPerformAction = user.IsFeatureAllowed(HLOperation.WORKLOAD_MANAGER_READ);
            if (canUserPerformAction == false)
            {
                if (p.requestStatus == 3 || p.requestStatus == 4)
                {
                    TracerHelper.Info("Exception while trying to accept/decline WLM request without authorization:user:" + user.LastName + ", " + user.FirstName, "Platform", "Save");
                    throw new FoundationsException("Trying to accept WLM request without authorization:user:" + user.LastName + ", " + user.FirstName, "WLM Save Operation failed", false);
                }
            }

            DTO_WorkloadRequest record = WorkloadManagerBL.UpdateWlmRecord(p, user);
            output = new Api_DTO_WorkloadRequest(record);
            if (p.requestStatus == 3)
            {
                Task task = new Task(() => WorkloadManagerBL.SendWLMNotificationTask("Accepted", p, user));
                task.Start();

            }
            if (p.requestStatus == 4)
            {
                Task task = new Task(() => WorkloadManagerBL.SendWLMNotificationTask("Declined", p, user));
                task.Start();
            }
            return output;
        }

        [Microsoft.AspNetCore.Mvc.HttpDelete("request/{requestId}")]
        [RequiresAuthentication]
        public WlmApiDTO_AccountInfo DeleteRequest(int requestId)
        {
            DataTransferObjects.DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            WlmApiDTO_AccountInfo accountInfo = new WlmApiDTO_AccountInfo();
            accountInfo.Id = requestId;
            WorkloadManagerBL.DeleteWorkloadRecord(accountInfo.Id, user);

            return accountInfo;

        }

        [Microsoft.AspNetCore.Mvc.HttpGet("comments/{requestId}")]
        [RequiresAuthentication]
        public HLResponse GetComments(int requestId)
        {

            HLResponse response = new HLResponse();
            AssertWlmPermission(ControllerHelper.GetLoggedInUser(Request));
            List<DTO_wlmComment> WlmList = WorkloadManagerBL.GetWlmComments(requestId);
            if (WlmList != null)
            {
                response.data = WlmList;
                return response;
            }
            else
            {
                throw new FoundationsException("Failed to get workload manager comment", "Workload manager", false);
            }
        }

    }
}
