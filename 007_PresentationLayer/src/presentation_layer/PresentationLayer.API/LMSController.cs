/*
 * Exposes the leave management HTTP endpoints under API/v3/LeaveManager: settings lookup,
 * creating, updating and reading leave requests, shift availability and the requester list. Each
 * action resolves the logged-in user from the request through ControllerHelper. It then maps
 * between the LeaveManagerApiDTO types sent over the API and the DTO_ types passed to
 * LeaveManagerBL and the other business and data classes. Create and update find provider records
 * from user attributes whose metadata ids come from the ProviderId and ProviderLocationId app
 * settings. They check the input step by step and stop at the first failure, returning the DTO
 * with a MessageResult attached rather than an HTTP error status. After a successful write they
 * add an audit entry and may start notification or shift-update work on background tasks that the
 * response does not wait for.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Foundations.CommonPlatform.DataLayer;
using System.Threading.Tasks;
using ValtaTo.PresentationLayer;

namespace ValtaTo.API.V3
{
    /// <summary>
    /// This class represent the leave management api functions.
    /// </summary>
    [ApiController]
    [Route("API/v3/LeaveManager")]
    public class LeaveManagementController : ControllerBase
    {
        /// <summary>
        /// This api function returns the leave request settings
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        [Route("Settings")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        [HttpGet]
        public LeaveManagerApiDTO_Settings GetLMSSettings()
        {
            // Builds the settings payload in two parts: the leave status list, whose display rules
            // are stored as JSON text, and the vacation type list, which maps straight across.
            LeaveManagerApiDTO_Settings settings = new LeaveManagerApiDTO_Settings();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);

            settings.LeaveStatusList = new List<LeaveManagerApiDTO_LeaveStatus>();
            // Each status row stores two JSON strings. ShowOnFormType holds an array under the key
            // "showOnFormType", and Showifinstate holds an array under the key "showIfInState".
            // Both are parsed into typed lists for the client.
            LeaveManagerBL.getLeaveStatusList().ForEach(x =>
            {
                List<string> types = new List<string>();
                // Each element of the "showOnFormType" array is converted with ToString. A stored
                // value of {"showOnFormType":["create","edit"]} therefore yields the list
                // ["create","edit"].
                types = ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(x.ShowOnFormType)).Value<Newtonsoft.Json.Linq.JArray>("showOnFormType").Values().Select(y => y.ToString()).ToList();
                List<int> states = new List<int>();
                // Each element of the "showIfInState" array goes through int.Parse.
                // {"showIfInState":[1,2]} yields [1,2], and an element that is not an integer
                // makes int.Parse throw, which fails the whole settings call.
                states = ((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JObject.Parse(x.Showifinstate)).Value<Newtonsoft.Json.Linq.JArray>("showIfInState").Values().Select(z => int.Parse(z.ToString())).ToList();
                // The row's _key becomes the id and its FriendlyName becomes Status, so clients
                // match statuses by key.
                settings.LeaveStatusList.Add(new LeaveManagerApiDTO_LeaveStatus()
                {
                    id = x._key,
                    ShowOnFormType = types,
                    Label = x.Label,
                    Showifinstate = states,
                    Status = x.FriendlyName
                });
            });

            // Vacation types need no parsing: only the key and the friendly name are sent.
            settings.VacationTypes = LeaveManagerBL.getVacationTypesList().Select(x => new LeaveManagerApiDTO_VacationType()
            {
                id = x._key,
                Label = x.FriendlyName
            }).ToList();
            return settings;
        }

        /// <summary>
        /// This api function will submit a leave request
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        /// <param name="LeaveRequest">This is a leavemanagerApiDTO LeaveApplication</param>
        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public LeaveManagerApiDTO_LeaveApplication CreateLeaveRequest([FromBody] LeaveManagerApiDTO_LeaveApplication LeaveRequest)
        {
            // Set to true later when the requester named in the body is not the caller's own
            // provider record. This flag decides the permission check, how the target user account
            // is found, and the wording of the audit entry and notifications.
            Boolean RequestForOtherUser = false;
            DTO_User CurrentUser = ControllerHelper.GetLoggedInUser(Request);
            // One MessageResult is shared by every exit from this method. It starts as a generic
            // "Invalid Leave Details" error, and each branch changes its Message or HelpMessage
            // before returning.
            MessageResult ValidationMessageResult = new MessageResult(MessageResultFieldTypes.ModelValidationMessage.ToString(), "Invalid Leave Details", Status.ERROR, string.Empty);
            if (LeaveRequest != null)
            {
                // Both timestamps are set on the server, so any creation or modification times
                // sent by the client are replaced.
                LeaveRequest.ts_creationDateTime = DateTime.Now; LeaveRequest.ts_modificationDateTime = DateTime.Now;
                // RequesterProvider is filled from the caller's own provider attribute, while
                // LoggedInProvider is filled from the requester given in the body.
                DTO_ProviderDetails LoggedInProvider = null; DTO_ProviderDetails RequesterProvider = null; DTO_UserAttribute ProviderAttribute = null; DTO_User RequesterUser = null;
                // A request with no requester is rejected before any lookup, returning the body
                // with the default error message.
                if (LeaveRequest.requester == null)
                {
                    LeaveRequest.MessageResults.Add(ValidationMessageResult);
                    ValidationMessageResult.HelpMessage = Status.ERROR;
                    return LeaveRequest;
                }
                // The caller's provider key is the first key value of the first user attribute
                // whose metadata id equals the ProviderId app setting.
                if (CurrentUser != null)
                {
                    ProviderAttribute = CurrentUser.GetUserAttributes(Helper.ConvertToInt32(BusinessLayer.AppSettingBL.GetAppSetting(TableKey.ProviderId.ToString())))
                                                                        .FirstOrDefault();
                    if (ProviderAttribute != null)
                    {
                        // If the attribute exists but its key does not resolve to a provider, the
                        // request stops here. If the attribute is missing, or there is no current
                        // user, RequesterProvider stays null, and the null check below rejects the
                        // request.
                        RequesterProvider = BusinessLayer.LeaveManagerBL.GetProviderDetails(ProviderAttribute.KeyValues.FirstOrDefault());
                        if (RequesterProvider == null)
                        {
                            LeaveRequest.MessageResults.Add(ValidationMessageResult);
                            ValidationMessageResult.HelpMessage = Status.ERROR;
                            return LeaveRequest;
                        }
                    }
                }
                // The earlier return for a missing requester means this block always runs when
                // execution reaches it.
                if (LeaveRequest.requester != null)
                {
                    // Looks up the provider named in the body. An unknown provider key ends the
                    // request with the generic error.
                    LoggedInProvider = BusinessLayer.LeaveManagerBL.GetProviderDetails((int)LeaveRequest.requester.jsonSafeId);
                    if (LoggedInProvider == null)
                    {
                        LeaveRequest.MessageResults.Add(ValidationMessageResult);
                        ValidationMessageResult.HelpMessage = Status.ERROR;
                        return LeaveRequest;
                    }
                    if (RequesterProvider == null)
                    {
                        LeaveRequest.MessageResults.Add(ValidationMessageResult);
                        ValidationMessageResult.HelpMessage = Status.ERROR;
                        return LeaveRequest;
                    }
                    // The two provider keys are compared. For example, a caller whose provider key
                    // is 42 submitting for requester 57 is treated as filing on behalf of someone
                    // else.
                    if (RequesterProvider.ProviderKey != LeaveRequest.requester.jsonSafeId)
                        RequestForOtherUser = true;
                    // Filing for another provider requires the LEAVE_MANAGE feature. Without it,
                    // the message is changed to an access-denied error.
                    if (RequestForOtherUser && !CurrentUser.IsFeatureAllowed(HLOperation.LEAVE_MANAGE))
                    {
                        ValidationMessageResult.Message = "Leave request access denied";
                        ValidationMessageResult.HelpMessage = Status.ERROR;
                        LeaveRequest.MessageResults.Add(ValidationMessageResult);
                        return LeaveRequest;
                    }
                    if (RequestForOtherUser)
                    { 
                        // Searches for user accounts holding a provider attribute (metadata id
                        // from the ProviderId app setting) whose value is the requester's provider
                        // key. This maps the requester back to login accounts.
                        Dictionary<string, object> usersCondition = new Dictionary<string, object>
                        {
                            { "metadataId", Helper.ConvertToInt32(AppSettingDAL.AppSettingValue(TableKey.ProviderId.ToString())) },
                            { "userId", LoggedInProvider.ProviderKey }
                        };
                        List<int> requesterUserIds = UserDAL.GetUserFromAttributes(usersCondition);
                        // A requester provider with no linked user account cannot own a leave
                        // request, so creation stops.
                        if (requesterUserIds == null || requesterUserIds.Count == 0) 
                        {
                            LeaveRequest.MessageResults.Add(ValidationMessageResult);
                            ValidationMessageResult.HelpMessage = Status.ERROR;
                            return LeaveRequest;
                        }
                        // When several accounts share the provider, the one returned by
                        // GetUserWithDutyLocation is used; if it returns nothing, the first id
                        // found is used. ProviderAttribute is reused here and later supplies the
                        // duty location for on-behalf requests.
                        ProviderAttribute = BusinessLayer.LeaveManagerBL.GetUserWithDutyLocation(requesterUserIds);
                        RequesterUser = BusinessLayer.UserBL.GetUserById(ProviderAttribute == null ? requesterUserIds.First() : ProviderAttribute.userId);
                        if (RequesterUser == null)
                        {
                            LeaveRequest.MessageResults.Add(ValidationMessageResult);
                            ValidationMessageResult.HelpMessage = Status.ERROR;
                            return LeaveRequest;
                        }
                    }
                }
                // The body's requester is the provider recorded as the modifier.
                LeaveRequest.modifiedByUser = new ApiDTO_MinimalProvider(LoggedInProvider);
                // RequesterId and ModifiedByUserId both take the requester provider's key, and
                // ApproverUserId -1 marks "no approver yet" (GetLeaveDetails maps -1 to an empty
                // provider). UserId is the target account for on-behalf requests and the caller's
                // account otherwise. DateTime.Parse with AssumeUniversal treats a date string
                // without an offset as UTC and returns it in local time. A null or malformed date
                // string throws.
                DTO_LeaveApplication request = new DTO_LeaveApplication()
                {
                    Id = LeaveRequest.id,
                    RequesterId = LoggedInProvider.ProviderKey,
                    fk_VacationType = LeaveRequest.vacationType,
                    fk_RequestStatus = LeaveRequest.requestStatus,
                    ts_StartingDateTime = DateTime.Parse(LeaveRequest.startingDateTime, null, DateTimeStyles.AssumeUniversal),
                    ts_EndingDateTime = DateTime.Parse(LeaveRequest.endingDateTime, null, DateTimeStyles.AssumeUniversal),
                    ts_CreationDateTime = LeaveRequest.ts_creationDateTime,
                    ts_ModificationDateTime = LeaveRequest.ts_modificationDateTime,
                    ModifiedByUserId = LoggedInProvider.ProviderKey,
                    ApproverUserId = -1,
                    UserId = RequesterUser != null ? RequesterUser.Id : CurrentUser.Id
                };

                // For a request filed for oneself, the duty location comes from the caller's
                // attribute under the ProviderLocationId app setting. For an on-behalf request, it
                // comes from the attribute chosen by GetUserWithDutyLocation.
                if (!RequestForOtherUser)
                    ProviderAttribute = CurrentUser.GetUserAttributes(Helper.ConvertToInt32(BusinessLayer.AppSettingBL.GetAppSetting(TableKey.ProviderLocationId.ToString())))
                                                                      .FirstOrDefault();

                // When no such attribute is found, fk_DutyLocation is simply left unset.
                if (ProviderAttribute != null)
                    request.fk_DutyLocation = ProviderAttribute.KeyValues.FirstOrDefault();

                // Only the first comment in the body is stored. It is attributed to the requester
                // provider and to the same target account as the leave itself.
                request.Comments = new List<DTO_LeaveComments>();
                if (LeaveRequest.comments != null && LeaveRequest.comments.Count > 0)
                {
                    DTO_LeaveComments leaveComment = new DTO_LeaveComments();
                    LeaveManagerApiDTO_LeaveComments apicomment = LeaveRequest.comments.FirstOrDefault();
                    leaveComment.Id = apicomment.id;
                    leaveComment.fk_RequestId = apicomment.requestId;
                    leaveComment.ts_CreationDateTime = apicomment.ts_creationDateTime;
                    leaveComment.PostedById = LoggedInProvider.ProviderKey;
                    leaveComment.UserId = RequesterUser != null ? RequesterUser.Id : CurrentUser.Id;
                    leaveComment.Comment = apicomment.Comment;
                    request.Comments.Add(leaveComment);

                }

                // A request that CheckifLeaveExists reports as already present is refused before
                // anything is written.
                Boolean isRequestExists = BusinessLayer.LeaveManagerBL.CheckifLeaveExists(request);
                if (isRequestExists)
                {
                    ValidationMessageResult.Message = "Leave request already exists.";
                    ValidationMessageResult.HelpMessage = Status.ERROR;
                    LeaveRequest.MessageResults.Add(ValidationMessageResult);
                    return LeaveRequest;
                }
                // A returned Id of zero or less is treated as a failed insert.
                DTO_LeaveApplication applicationResponse = BusinessLayer.LeaveManagerBL.CreateLeaveRequest(request);
                if (applicationResponse.Id <= 0)
                {
                    ValidationMessageResult.Message = "Leave request not created";
                    ValidationMessageResult.HelpMessage = Status.ERROR;
                    LeaveRequest.MessageResults.Add(ValidationMessageResult);
                    return LeaveRequest;
                }
                #region Success message
                // On success, the same body object is returned, now carrying the new id and
                // provider summaries built from the requester provider.
                ValidationMessageResult.Message = "Leave request has been successfully submitted.";
                ValidationMessageResult.HelpMessage = Status.SUCCESS;
                LeaveRequest.MessageResults.Add(ValidationMessageResult);
                LeaveRequest.id = applicationResponse.Id;
                LeaveRequest.requester = new ApiDTO_MinimalProvider(LoggedInProvider);
                LeaveRequest.modifiedByUser = new ApiDTO_MinimalProvider(LoggedInProvider);
                // The response comment list is rebuilt with a single entry. Its text and Id are
                // read from the comment object that was passed to CreateLeaveRequest, and its
                // poster account is looked up again by id.
                if (LeaveRequest.comments != null && LeaveRequest.comments.Count > 0)
                {
                    LeaveManagerApiDTO_LeaveComments apicomment = new LeaveManagerApiDTO_LeaveComments();
                    apicomment.postedBy = new ApiDTO_MinimalProvider(LoggedInProvider);
                    apicomment.postedByUser = new ApiDTO_MinimalUser(RequesterUser != null ? BusinessLayer.UserBL.GetUserById(RequesterUser.Id) : BusinessLayer.UserBL.GetUserById(CurrentUser.Id));
                    apicomment.ts_creationDateTime = DateTime.Now;
                    apicomment.Comment = request.Comments.Last().Comment;
                    apicomment.id = request.Comments.Last().Id;
                    LeaveRequest.comments = new List<LeaveManagerApiDTO_LeaveComments>();
                    LeaveRequest.comments.Add(apicomment);
                }
                // The audit text names only the caller, or, for on-behalf requests, both the
                // caller and the target user.
                string auditAction = string.Format("Leave request Id:{0} has been created  by {1}.", LeaveRequest.id, CurrentUser.FullName);
                if (RequestForOtherUser)
                {
                    auditAction = string.Format("Leave request Id:{0} has been created  by {1} for user {2}.", LeaveRequest.id, BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName, BusinessLayer.UserBL.GetUserById(RequesterUser.Id).FullName);
                }
                BusinessLayer.AuditBL.AddAudit(CurrentUser, AuditType.UserAccessLeaveManagerPage, auditAction);
                NotificationBL_New businesslayer_notification = new NotificationBL_New();
                DTO_NewNotification notification = new DTO_NewNotification();
                List<int> userIds = new List<int>();
                // Notifications are built only when the new request is in PENDING status. Requests
                // created in any other status skip straight to the final response fields.
                if (LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.PENDING)
                {
                    notification.ObjectType = NotificationObjectType.LeaveRequest;
                    notification.RecipientId = -1;
                    notification.RecipientType = NotificationRecipientType.ToLeaveManager;
                    // Finds the friendly name of the chosen vacation type. If no type matches, the
                    // value is null and appears as empty text in the message.
                    var type = BusinessLayer.UtilityBL.GetDimensionAsObjectList<DTO_VacationType>(TableKey.LMS_dim_vacationtype.ToString())
                              .Where(x=> x._key == LeaveRequest.vacationType)
                              .Select(y=> y.FriendlyName)
                              .FirstOrDefault();
                    // The start and end dates are inserted exactly as the client sent them, not as
                    // the parsed DateTime values.
                    notification.Message = string.Format("{0} has submitted a {1} leave request ID: {2} from {3} to {4}."
                                                    , BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName
                                                    , type
                                                    , LeaveRequest.id
                                                    , LeaveRequest.startingDateTime
                                                    , LeaveRequest.endingDateTime);
                    if (RequestForOtherUser)
                    {
                        notification.Message = string.Format("{0} has submitted a {1} leave request ID: {2} from {3} to {4} on behalf of user {5}."
                                                         , BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName
                                                         , type
                                                         , LeaveRequest.id
                                                         , LeaveRequest.startingDateTime
                                                         , LeaveRequest.endingDateTime
                                                         , RequesterUser.FullName);
                    }
                    // In the on-behalf subject, placeholder {4} (the target user) appears before
                    // {2} and {3}, giving "submitted by caller for target from start to end".
                    string subject = string.Format("New Leave Request {0} submitted by {1} from {2} to {3}", LeaveRequest.id, BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName, LeaveRequest.startingDateTime, LeaveRequest.endingDateTime);
                    if (RequestForOtherUser)
                    {
                        subject = string.Format("New Leave Request {0} submitted by {1} for {4} from {2} to {3}", LeaveRequest.id, BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName, LeaveRequest.startingDateTime, LeaveRequest.endingDateTime, RequesterUser.FullName);
                    }

                    if (LeaveRequest.comments != null && LeaveRequest.comments.Count > 0)
                    {
                        notification.Message = notification.Message + " and added a Comment: " + LeaveRequest.comments[0].Comment;
                    }
                    // All recipient selection and sending is gated by the EnableLMSNotifications
                    // app setting, which is read with "No" as its default value.
                    Boolean ShowLMSPagenotification = (Boolean)BusinessLayer.AppSettingBL.GetAppSettingValue("EnableLMSNotifications", "No");
                    if (ShowLMSPagenotification)
                    {
                        // Recipients start as the distinct ids of users returned for the
                        // LEAVE_MANAGE security code. The list is then passed by ref to
                        // GetSupervisorList, and its return value replaces it.
                        List<DTO_User> LeaveManagers = UserBL.GetUsers_SecurityCode(HLOperation.LEAVE_MANAGE,  true, LMS_LeaveRequestStatus.APPROVED.ToString(),true);
                        userIds = LeaveManagers != null ? LeaveManagers.Select(x => x.Id).Distinct().ToList() : new List<int>();
                        userIds = BusinessLayer.LeaveManagerBL.GetSupervisorList(RequesterUser != null ? RequesterUser.Id : CurrentUser.Id, ref userIds);
                        // The submitter is removed from the recipients unless the session is in
                        // proxy mode. List.Remove drops only the first matching id, so a duplicate
                        // added by GetSupervisorList would remain.
                        if(!CurrentUser.IsProxyMode())
                            userIds.Remove(CurrentUser.Id);
                        // On-behalf requests also notify the user the leave was filed for.
                        if(RequestForOtherUser)
                        {
                            userIds.Add(RequesterUser.Id);
                        }
                        notification.ObjectId = LeaveRequest.id;
                        notification.Action = NotificationAction.None;        //Action - NONE
                        notification.CreatedOn = System.DateTime.Now;
                        notification.UpdatedOn = notification.CreatedOn;
                        // The in-app notification expires seven days after creation and is marked
                        // 'N' for email inclusion. The email itself is sent separately below.
                        notification.ExpiredBy = notification.CreatedOn.AddDays(7);
                        notification.IssuerId = -1;
                        notification.IncludeInEmail = Helper.ConvertToString('N');
                        // The notification is stored before the email is started, so the in-app
                        // entry exists even if sending fails.
                        businesslayer_notification.CreateNotification(notification);
                        string appfullurl = Helper.GetNodeConfigurationAppSetting(AppSetting.ApplicationUrl);
                        // The email links to the AllLeaveRequests workspace with the new request
                        // id as the LMS_applicationId query value.
                        appfullurl += string.Format("/ux/index.html#workspace/{0}?LMS_applicationId={1}", "AllLeaveRequests", LeaveRequest.id);
                        // The email is sent on a started Task that is never awaited. The response
                        // returns at once, and any exception inside the task is not seen by this
                        // request.
                        Task sendEmail = new Task(() => BusinessLayer.LeaveManagerBL.SendLMSNotification(notification.Message,userIds,subject,appfullurl,applicationResponse));
                        sendEmail.Start();
                    }
                }
                // The caller has just written the request, so it is marked as read by them now.
                LeaveRequest.lastReadByCurrentUser = DateTime.Now;
                LeaveRequest.user = new ApiDTO_MinimalUser(CurrentUser);
                #endregion Success message
                 return LeaveRequest;
            }
            else
            {
                // A missing body gets a new, empty DTO carrying only the error message.
                LeaveManagerApiDTO_LeaveApplication response = new LeaveManagerApiDTO_LeaveApplication();
                ValidationMessageResult.Message = "Leave request not created";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                response.MessageResults.Add(ValidationMessageResult);
                return response;
            }
        }

        /// <summary>
        /// This api function will update a leave request
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        /// <param name="LeaveRequest">This is a leavemanagerApiDTO LeaveApplication</param>
        [Route("{requestId}")]
        [HttpPut]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public LeaveManagerApiDTO_LeaveApplication UpdateLeaveRequest([FromBody] LeaveManagerApiDTO_LeaveApplication LeaveRequest, int requestId)
        {
            // The route value always overrides any id in the body.
            LeaveRequest.id = requestId;
            DTO_User CurrentUser = ControllerHelper.GetLoggedInUser(Request);
            MessageResult ValidationMessageResult = new MessageResult(MessageResultFieldTypes.ModelValidationMessage.ToString(), "Invalid Leave Details", Status.ERROR, string.Empty);
            // Ids of zero or less are refused before any lookup.
            if (LeaveRequest == null || LeaveRequest.id <= 0)
            {
                LeaveManagerApiDTO_LeaveApplication response = new LeaveManagerApiDTO_LeaveApplication();
                ValidationMessageResult.HelpMessage = Status.ERROR;
                response.MessageResults.Add(ValidationMessageResult);
                return response;
            }
            LeaveRequest.ts_modificationDateTime = DateTime.Now;
            DTO_ProviderDetails LoggedInProvider = null;
            // The editor's provider record comes from their ProviderId attribute. Unlike creation,
            // update never uses the requester named in the body to find the editor.
            DTO_UserAttribute ProviderAttribute = CurrentUser.GetUserAttributes(Helper.ConvertToInt32(BusinessLayer.AppSettingBL.GetAppSetting(TableKey.ProviderId.ToString())))
                                                                             .FirstOrDefault();
            if (ProviderAttribute == null)
            {
                ValidationMessageResult.Message = "Invalid Provider details";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                LeaveRequest.MessageResults.Add(ValidationMessageResult);
                return LeaveRequest;
            }
            LoggedInProvider = BusinessLayer.LeaveManagerBL.GetProviderDetails(ProviderAttribute.KeyValues.FirstOrDefault());
            if (LoggedInProvider == null)
            {
                ValidationMessageResult.Message = "Invalid Provider details";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                LeaveRequest.MessageResults.Add(ValidationMessageResult);
                return LeaveRequest;
            }
            // The stored request is loaded both to confirm it exists and to compare old and new
            // values in validation, auditing and notifications.
            DTO_LeaveApplication requestOldDetails = BusinessLayer.LeaveManagerBL.GetLeaveDetails(LeaveRequest.id);
            if (requestOldDetails == null)
            {
                ValidationMessageResult.Message = "Leave request not found";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                LeaveRequest.MessageResults.Add(ValidationMessageResult);
                return LeaveRequest;
            }
            LeaveRequest.modifiedByUser = new ApiDTO_MinimalProvider(LoggedInProvider);
            // The editor becomes the approver only when the stored request has no approver (-1) or
            // already has this editor, and the new status is APPROVED or UNAPPROVED. For example,
            // approver 7 approving a request held by approver 9 gets an empty provider, and the
            // old approver 9 is kept.
            LeaveRequest.approvedByUser = (requestOldDetails.ApproverUserId == -1 || requestOldDetails.ApproverUserId == LoggedInProvider.ProviderKey)
                                            && (LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.APPROVED || LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.UNAPPROVED)
                                          ? new ApiDTO_MinimalProvider(LoggedInProvider) : new ApiDTO_MinimalProvider();

            // RequesterId uses requester.id when present and jsonSafeId otherwise. ApproverUserId
            // keeps the stored approver whenever approvedByUser has no id. UserId and the creation
            // time are taken from the body as sent.
            DTO_LeaveApplication requestNewDetails = new DTO_LeaveApplication()
            {
                Id = LeaveRequest.id,
                RequesterId = LeaveRequest.requester.id.HasValue ? LeaveRequest.requester.id.Value : LeaveRequest.requester.jsonSafeId,
                fk_VacationType = LeaveRequest.vacationType,
                fk_RequestStatus = LeaveRequest.requestStatus,
                ts_StartingDateTime = DateTime.Parse(LeaveRequest.startingDateTime, null, DateTimeStyles.AssumeUniversal),
                ts_EndingDateTime = DateTime.Parse(LeaveRequest.endingDateTime, null, DateTimeStyles.AssumeUniversal),
                ts_ModificationDateTime = LeaveRequest.ts_modificationDateTime,
                ModifiedByUserId = LeaveRequest.modifiedByUser.jsonSafeId,
                ApproverUserId = LeaveRequest.approvedByUser.id.HasValue ? LeaveRequest.approvedByUser.jsonSafeId : requestOldDetails.ApproverUserId,
                ts_CreationDateTime = LeaveRequest.ts_creationDateTime,
                UserId = LeaveRequest.user.jsonSafeId,
                lastReadByCurrentUser = LeaveRequest.lastReadByCurrentUser,
                Comments = new List<DTO_LeaveComments>()
            };

            // Only a comment with id -1 counts as new, and only the first such comment is stored.
            // Existing comments in the body are not written again.
            if (LeaveRequest.comments != null && LeaveRequest.comments.Count > 0)
            {
                DTO_LeaveComments leaveComment = new DTO_LeaveComments();
                var comment = LeaveRequest.comments.Where(x => x.id == -1).FirstOrDefault();
                if (comment != null)
                {
                    leaveComment.Id = comment.id;
                    leaveComment.fk_RequestId = comment.requestId;
                    leaveComment.ts_CreationDateTime = comment.ts_creationDateTime;
                    leaveComment.PostedById = LoggedInProvider.ProviderKey;
                    leaveComment.UserId = CurrentUser.Id;
                    leaveComment.Comment = comment.Comment;
                    requestNewDetails.Comments.Add(leaveComment);
                    // The response copy of the new comment is stamped with the current time and
                    // the editor as poster.
                    comment.ts_creationDateTime = DateTime.Now;
                    comment.postedBy = LeaveRequest.modifiedByUser;
                }

            }

            // Business validation compares the new and old records. Its returned MessageResult
            // replaces the local one, and its HelpMessage alone decides whether the update goes
            // ahead.
            ValidationMessageResult = BusinessLayer.LeaveManagerBL.ValidateRequestBeforeUpdation(requestNewDetails, requestOldDetails);
            if (ValidationMessageResult.HelpMessage == Status.SUCCESS)
            {
                // A result greater than zero counts as a successful update.
                Int32 intResponse = BusinessLayer.LeaveManagerBL.UpdateLeaveRequest(requestNewDetails);
                if(intResponse > 0)
                {
                    // The new comment in the response gets the id and request id now held by the
                    // last comment sent for storage.
                    var comment = LeaveRequest.comments != null ? LeaveRequest.comments.Where(x => x.id == -1).FirstOrDefault() : null;
                    if (comment != null)
                    {
                        comment.id = requestNewDetails.Comments.Last().Id;
                        comment.requestId = requestNewDetails.Comments.Last().fk_RequestId;
                    }
                    // An audit entry is written only when the status actually changed and the new
                    // status is APPROVED or UNAPPROVED. For example, a change from PENDING to
                    // APPROVED produces "Leave request approved by ...".
                    if (requestNewDetails.fk_RequestStatus != requestOldDetails.fk_RequestStatus && (LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.UNAPPROVED
                                                                             || LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.APPROVED))
                    {
                        string auditAction = string.Format("Leave request {0} by {1} {2} for {3} {4} on {5} with Leave Request ID {6}"
                                                            ,Helper.EnumParse<LMS_LeaveRequestStatus>(LeaveRequest.requestStatus.ToString()).ToString().ToLower()
                                                            ,BusinessLayer.UserBL.GetUserById(CurrentUser.Id).FullName
                                                            ,CurrentUser.Id
                                                            ,LeaveRequest.requester.displayName
                                                            ,LeaveRequest.requester.id
                                                            ,System.DateTime.Now
                                                            ,LeaveRequest.id);
                        BusinessLayer.AuditBL.AddAudit(CurrentUser, AuditType.UserAccessLeaveManagerPage, auditAction);
                    }
                    LeaveRequest.lastReadByCurrentUser = DateTime.Now;
                    // Moving to VACATION_APPROVED or APPROVED starts a background shift update for
                    // the requester over the request dates. It is not awaited, so the response
                    // does not reflect its outcome.
                    if (LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.VACATION_APPROVED 
                                                     || LeaveRequest.requestStatus == (int)LMS_LeaveRequestStatus.APPROVED)
                    { 
                        DTO_ShiftUpdate updateDetails = new DTO_ShiftUpdate();
                        updateDetails.startDateTime = LeaveRequest.startingDateTime.ToString();
                        updateDetails.endDateTime = LeaveRequest.endingDateTime.ToString();
                        // The requester id prefers requester.id and falls back to jsonSafeId, the
                        // same rule used for RequesterId above.
                        updateDetails.requesterId = LeaveRequest.requester.id.HasValue
                                                    ? (int)LeaveRequest.requester.id : LeaveRequest.requester.jsonSafeId;

                        updateDetails.lmsaction = LeaveRequest.requestStatus;
                        Task background_task = new Task(() => BusinessLayer.LeaveManagerBL.UpdateShiftsFlag(CurrentUser, updateDetails ));
                        background_task.Start();
                        
                    }

                    // Cancelled requests send no notification. Before sending, UserId is reset to
                    // the stored owner, and the final argument is true only when the status
                    // changed.
                    Boolean ShowLMSPagenotification = (Boolean)BusinessLayer.AppSettingBL.GetAppSettingValue("EnableLMSNotifications", "No");
                    if (ShowLMSPagenotification && LeaveRequest.requestStatus != (int)LMS_LeaveRequestStatus.CANCELLED)
                    {
                        requestNewDetails.UserId = requestOldDetails.UserId;
                        BusinessLayer.LeaveManagerBL.SendLeaveNotifications(requestNewDetails, CurrentUser, requestNewDetails.fk_RequestStatus == requestOldDetails.fk_RequestStatus ? false : true);
                    }
                    ValidationMessageResult.Message = "Leave request has been updated successfully";
                    ValidationMessageResult.HelpMessage = Status.SUCCESS;
                    LeaveRequest.MessageResults.Add(ValidationMessageResult);
                    // The update response is the client's own body with the success message,
                    // timestamps and comment ids applied.
                    LeaveRequest.user = LeaveRequest.user;

                    return LeaveRequest;
                }
                else
                {
                    ValidationMessageResult.Message = "Unable to Update Leave Request";
                    ValidationMessageResult.HelpMessage = Status.ERROR;
                    LeaveRequest.MessageResults.Add(ValidationMessageResult);
                    return LeaveRequest;
                }
            }
            else
            {
                LeaveRequest.MessageResults.Add(ValidationMessageResult);
                return LeaveRequest;
            }
            
        }

        /// <summary>
        /// This api function returns the leave details
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        /// <param name="requestId">This is request id.</param>
        [Route("{requestId}")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public LeaveManagerApiDTO_LeaveApplication GetLeaveDetails(int requestId)
        {
            // An empty DTO is returned with an error message for a bad id, an unknown request, a
            // caller without a provider record, or a caller who lacks access.
            LeaveManagerApiDTO_LeaveApplication leaveRequest = new LeaveManagerApiDTO_LeaveApplication();
            MessageResult ValidationMessageResult = new MessageResult(MessageResultFieldTypes.ModelValidationMessage.ToString(), "Invalid Leave Details", Status.ERROR, string.Empty);
            // Non-positive ids are refused before the caller is resolved or any database read is
            // made.
            if (requestId <= 0)
            {
                leaveRequest.MessageResults.Add(ValidationMessageResult);
                return leaveRequest;
            }
            DTO_User CurrentUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_LeaveApplication leaveDetails = BusinessLayer.LeaveManagerBL.GetLeaveDetails(requestId);
            if (leaveDetails == null)
            {
                ValidationMessageResult.Message = "Leave request not found";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                leaveRequest.MessageResults.Add(ValidationMessageResult);
                return leaveRequest;
            }

            // Even a read requires the caller to have a resolvable provider record under the
            // ProviderId attribute.
            DTO_UserAttribute ProviderAttribute = CurrentUser.GetUserAttributes(Helper.ConvertToInt32(BusinessLayer.AppSettingBL.GetAppSetting(TableKey.ProviderId.ToString())))
                                                                             .FirstOrDefault();
            if (ProviderAttribute == null)
            {
                ValidationMessageResult.Message = "Invalid Provider details";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                leaveRequest.MessageResults.Add(ValidationMessageResult);
                return leaveRequest;
            }

            DTO_ProviderDetails LoggedInProvider = BusinessLayer.LeaveManagerBL.GetProviderDetails(ProviderAttribute.KeyValues.FirstOrDefault());
            if (LoggedInProvider == null)
            {
                ValidationMessageResult.Message = "Invalid Provider details";
                ValidationMessageResult.HelpMessage = Status.ERROR;
                leaveRequest.MessageResults.Add(ValidationMessageResult);
                return leaveRequest;
            }
            // Users without LEAVE_MANAGE may read only leave requests whose UserId is their own
            // account id.
            if (!CurrentUser.IsFeatureAllowed(HLOperation.LEAVE_MANAGE))
            {
                if(CurrentUser.Id != leaveDetails.UserId)
                {
                    ValidationMessageResult.Message = "Leave request access denied";
                    ValidationMessageResult.HelpMessage = Status.ERROR;
                    leaveRequest.MessageResults.Add(ValidationMessageResult);
                    return leaveRequest;
                }
            }
            leaveRequest.id = leaveDetails.Id;
            // Each provider field is filled by a separate provider lookup: the requester here, and
            // the modifier and approver below.
            leaveRequest.requester = new ApiDTO_MinimalProvider(BusinessLayer.LeaveManagerBL.GetProviderDetails(leaveDetails.RequesterId));
            leaveRequest.vacationType = leaveDetails.fk_VacationType;
            leaveRequest.requestStatus = leaveDetails.fk_RequestStatus;
            // Dates are returned with DateTime.ToString, which uses the server's current culture,
            // not the string format the client originally sent.
            leaveRequest.startingDateTime = leaveDetails.ts_StartingDateTime.ToString();
            leaveRequest.endingDateTime = leaveDetails.ts_EndingDateTime.ToString();
            leaveRequest.ts_creationDateTime = leaveDetails.ts_CreationDateTime;
            leaveRequest.ts_modificationDateTime = leaveDetails.ts_ModificationDateTime;
            // A stored id of -1 means "none" and becomes an empty provider summary instead of a
            // lookup.
            leaveRequest.modifiedByUser = leaveDetails.ModifiedByUserId == -1 ? new ApiDTO_MinimalProvider()
                                          :new ApiDTO_MinimalProvider(BusinessLayer.LeaveManagerBL.GetProviderDetails(leaveDetails.ModifiedByUserId));
            leaveRequest.approvedByUser = leaveDetails.ApproverUserId == -1 ? new ApiDTO_MinimalProvider() 
                                          : new ApiDTO_MinimalProvider(BusinessLayer.LeaveManagerBL.GetProviderDetails(leaveDetails.ApproverUserId));
            leaveRequest.comments = new List<LeaveManagerApiDTO_LeaveComments>();
            if (leaveDetails.Comments != null && leaveDetails.Comments.Count > 0)
            {
                LeaveManagerApiDTO_LeaveComments leaveComment = new LeaveManagerApiDTO_LeaveComments();
                // Every stored comment is returned with its poster provider and user account.
                // These are looked up one by one, so a request with n comments makes 2n extra
                // lookups.
                leaveRequest.comments.AddRange(leaveDetails.Comments
                                               .Select(x => new LeaveManagerApiDTO_LeaveComments()
                                                            {
                                                                id = x.Id,
                                                                requestId = x.fk_RequestId,
                                                                ts_creationDateTime = x.ts_CreationDateTime,
                                                                postedBy = new ApiDTO_MinimalProvider(BusinessLayer.LeaveManagerBL.GetProviderDetails(x.PostedById)),
                                                                postedByUser = new ApiDTO_MinimalUser(BusinessLayer.UserBL.GetUserById(x.UserId)),
                                                                Comment = x.Comment
                                                            }));
            }
            // lastReadByCurrentUser is set to the time of this read.
            leaveRequest.lastReadByCurrentUser = DateTime.Now;
            leaveRequest.user = new ApiDTO_MinimalUser(BusinessLayer.UserBL.GetUserById(leaveDetails.UserId));
            ValidationMessageResult.HelpMessage = Status.SUCCESS;
            ValidationMessageResult.Message = "Leave details fetched successfully";
            leaveRequest.MessageResults.Add(ValidationMessageResult); 
            return leaveRequest;
        }

        /// <summary>
        /// This api function returns the shifts, recommendations for the given dates
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        /// <param name="shiftsInput">This is shift details input.</param>
        [Route("Availability")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public LeaveManagerApiDTO_ShiftDetails GetAvailability([FromForm] LeaveManagerApiDTO_ShiftDetails shiftsInput)
        {
            // The response is the form input object, with shift details, recommendations and a
            // message added.
            DTO_User CurrentUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_ShiftDetails shiftDetails = new DTO_ShiftDetails();
            DTO_DataMapperBlob dataMapperBlob = new DTO_DataMapperBlob();
            // Dates are sent to the business layer as strings in the fixed "yyyy-MM-dd
            // HH:mm:ss.fff" format, for example 2020-01-31 08:00:00.000.
            shiftDetails.startDateTime = shiftsInput.startDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            shiftDetails.endDateTime = shiftsInput.endDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            DTO_ProviderDetails provider = null;
            // An unknown requester id stops the call before either query runs.
            provider = BusinessLayer.LeaveManagerBL.GetProviderDetails(shiftsInput.requesterId);
            if (provider == null)
            {
                shiftsInput.MessageResults.Add(new MessageResult(MessageResultFieldTypes.ModelValidationMessage.ToString(), "Invalid Leave Details", Status.ERROR, string.Empty));
                return shiftsInput;
            }
            shiftDetails.requesterId = provider.ProviderKey;
            // Shift details and recommendations are both computed from the same shiftDetails
            // input. Only each blob's Value is copied into the response.
            dataMapperBlob = BusinessLayer.LeaveManagerBL.GetShiftDetails(CurrentUser, shiftDetails);
            shiftsInput.shiftDetails = new DataMapperApiDTO_DataMapperBlob();
            shiftsInput.shiftDetails.Value = dataMapperBlob.Value;
            dataMapperBlob = BusinessLayer.LeaveManagerBL.GetRecommendations(CurrentUser, shiftDetails);
            shiftsInput.recommendations = new DataMapperApiDTO_DataMapperBlob();
            shiftsInput.recommendations.Value = dataMapperBlob.Value;
            shiftsInput.MessageResults.Add(new MessageResult(MessageResultFieldTypes.ModelValidationMessage.ToString(), "Details fetched successfully", Status.SUCCESS, string.Empty));
            return shiftsInput;
        }

        /// <summary>
        /// This method returns the requester list created for the requester selection menu
        /// <response code="500">Error Occured</response>
        /// <response code="400">Bad Request</response>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="404">Not Found</response>
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Requesters")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public LeaveManagerApiDTO_Requesters BuildRequestersMenu()
        {
            // Returns the requester list from LeaveManagerBL unchanged, wrapped in the response
            // DTO.
            LeaveManagerApiDTO_Requesters requesters = new LeaveManagerApiDTO_Requesters();
            requesters.Requesters = BusinessLayer.LeaveManagerBL.GetRequesters();
            return requesters;
        }
    }
}
