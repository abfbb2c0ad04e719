/*
 * Exposes the workspace (dashboard) endpoints under API/v3/Workspace: listing, searching, reading,
 * creating, editing, deleting, detaching, reordering and emailing workspaces, and attaching or
 * removing visual units on them. Each action resolves the calling user from the request and passes
 * it to the business-layer classes (DashBoardBL, UserDashBoardBL, VisualUnitBL,
 * DashBoardDetailBL), which do the actual work. Failures reach the client in one of two ways: as a
 * thrown FoundationsException carrying a hint from DashBoardBL.Validation_err_message_hints, or as
 * MessageResult entries added to the returned DTO. The pseudo workspaces "Favorites" and "KMIs"
 * that GetWorkspaces builds are recognised again by the access check used in GetWorkspace.
 * Deleting or detaching a workspace resets the user's current-dashboard preference to -1, so
 * GetWorkspaces no longer flags any workspace as last visited.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Http;
using static ValtaTo.Utilities.Helper;
using RunVUBL = ValtaTo.BusinessLayer.RunVUBL;


namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/Workspace")]
    public class Workspacev3Controller : ControllerBase
    {
        [Route("My")]
        [HttpOptions]
        public IActionResult GetWorkspacesOptions()
        {
            // Every HttpOptions action in this controller follows this same pattern. It writes the
            // shared OPTIONS headers onto the current response and returns an empty body.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        [Route("CheckDelete")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public WorkspaceApiDTO_CheckDeleteDashBoard CheckDeleteDashBoard([FromForm] WorkspaceApiDTO_MinimalWorkspace workspace)
        {
            // The response starts with default values. If the business layer reports any problem,
            // allowDelete stays false and the share count and lock status are left unset.
            WorkspaceApiDTO_CheckDeleteDashBoard clientDtoRespose = new WorkspaceApiDTO_CheckDeleteDashBoard();
            // Zero and negative ids are rejected with a 404-style exception before any business
            // call is made.
            if (workspace.dashBoardId > 0)
            {
                DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
                PrivacyLock privacyLock;
                // CheckAndSuggest asks the delete routine only to validate and report. The
                // returned messages explain why a delete would fail, and privacyLock receives the
                // workspace's current lock.
                clientDtoRespose.MessageResults = DashBoardBL.DeleteDashBoard(workspace.dashBoardId, DeleteMode.CheckAndSuggest, out privacyLock, currentUser);
                // An empty message list is the only signal that deletion is allowed. For example,
                // one returned message makes Count 1, so allowDelete becomes false.
                clientDtoRespose.allowDelete = (clientDtoRespose.MessageResults.Count == 0);
                if (clientDtoRespose.allowDelete)
                {
                    // This value is computed only when deletion is allowed, so the client can tell
                    // the user how many shared copies a delete would affect.
                    clientDtoRespose.deleteUserDashBoardsCount = DashBoardBL.GetSharedUsersByRoles(workspace.dashBoardId, currentUser);
                    // The PrivacyLock enum is sent as its integer value.
                    clientDtoRespose.lockStatus = (int)privacyLock;
                }
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "WORKSPACE NOT FOUND", DashBoardBL.Validation_err_message_hints["WORKSPACE NOT FOUND"], false);

            }
            return clientDtoRespose;
        }

        [Route("ReorderDashBoardVUs")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_Bool ReorderDashBoardVUs([FromForm] WorkspaceApiDTO_ReorderDashBoardVUs DtoRequest)
        {
            // The reply is a simple boolean. It is set to true only after the business call
            // returns without throwing.
            ApiDTO_Bool clientDto = new ApiDTO_Bool();
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            if (DtoRequest.dashBoardId > 0)
            {
                // The two id lists are copied as they are, so their order is the new display order
                // the client asked for. Any validation of the ids is left to
                // DashBoardBL.ReorderDashBoardVUs.
                DTO_ReorderDashBoardVUs dto = new DTO_ReorderDashBoardVUs();
                dto.dashBoardId = DtoRequest.dashBoardId;
                dto.summaryNormalVUIds = DtoRequest.summaryNormalVUIds;
                dto.reportNormalVUIds = DtoRequest.reportNormalVUIds;
                DashBoardBL.ReorderDashBoardVUs(dto, userContext);
                clientDto.Value = true;
            }
            else
            {
                // A non-positive id gets the same not-found error as CheckDeleteDashBoard.
                throw new FoundationsException(HttpStatusCode.NotFound, "WORKSPACE NOT FOUND", DashBoardBL.Validation_err_message_hints["WORKSPACE NOT FOUND"], false);
            }
            return clientDto;
        }

        [Route("ReorderDashBoardVUs")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public WorkspaceApiDTO_GetReorderDashBoardVUs GetDashBoardVisualUnitsForReordering(int dashBoardId)
        {
            WorkspaceApiDTO_GetReorderDashBoardVUs clientDto = new WorkspaceApiDTO_GetReorderDashBoardVUs();
            // These counters are filled in only when the visual-unit list is not null, so a null
            // list leaves both counts at 0 and both HTML fields unset.
            Int32 reportCount = 0, summaryCount = 0;
            if (dashBoardId > 0)
            {
                DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
                // This returns the dashboard's visual units as the current user sees them. Each
                // one is loaded again below to learn its viewer type.
                var vuList = DashBoardBL.GetDashBoardVisualUnits(dashBoardId, currentUser);
                if (vuList != null)
                {
                    List<DTO_VisualUnit> _vuList = vuList;
                    StringBuilder vuDataSummaries = new StringBuilder();
                    StringBuilder vuDataReports = new StringBuilder();

                    if (_vuList.Count > 0)
                    {
                        foreach (DTO_VisualUnit visualUnit in _vuList)
                        {
                            var visualUnitId = visualUnit.VisualUnitId;
                            // The full visual unit is loaded so its ViewerType can be read. Every
                            // type other than Summary counts as a report. For example, three units
                            // with types Summary, Report and Report give summaryCount 1 and
                            // reportCount 2.
                            var dbInfo = VisualUnitBL.GetVisualUnit(visualUnitId, currentUser, "displaytime", true, false);
                            if (dbInfo.ViewerType == VisualUnitViewerType.Summary)
                            {
                                // Each unit's HTML fragment is appended in list order, so the
                                // reorder screen shows units in the order GetDashBoardVisualUnits
                                // returned them.
                                vuDataSummaries.Append(ControllerHelperUtils.BuildVisualUnitReorderInfo(dbInfo, currentUser));
                                summaryCount++;
                            }
                            else
                            {
                                vuDataReports.Append(ControllerHelperUtils.BuildVisualUnitReorderInfo(dbInfo, currentUser));
                                reportCount++;
                            }
                        }
                    }
                    // If a category has no fragments, a placeholder message naming the category is
                    // returned instead. The client therefore always receives displayable HTML for
                    // both lists.
                    if (vuDataSummaries.Length > 0)
                        clientDto.vuDataSummariesAsHtml = vuDataSummaries.ToString();
                    else
                    {
                        string visual_unit_viewer_type = "summary";
                        clientDto.vuDataSummariesAsHtml = string.Format("<div class='padding-top-large'>No {0} are present in this workspace.</div>", visual_unit_viewer_type);
                    }
                    if (vuDataReports.Length > 0)
                        clientDto.vuDataReportsAsHtml = vuDataReports.ToString();
                    else
                    {
                        string visual_unit_viewer_type = "reports";
                        clientDto.vuDataReportsAsHtml = string.Format("<div class='padding-top-large'>No {0} are present in this workspace.</div>", visual_unit_viewer_type);
                    }
                    // The counts are set separately from the HTML because the placeholder text
                    // makes an HTML field non-empty even when its count is 0.
                    clientDto.vuSummaryCount = summaryCount;
                    clientDto.vuReportCount = reportCount;
                }
            }
            else
            {
                // Unlike the POST variant, a non-positive id here raises the
                // invalid-workspace-details validation error rather than a 404.
                throw new FoundationsException(DashBoardBL.VALIDATION_FAILED_WORKSPACE_ACCESS_LEVEL_INVALID_VAL, DashBoardBL.Validation_err_message_hints["Invalid Workspace Details"], false);
            }
            return clientDto;
        }

        [Route("My")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<WorkspaceApiDTO_My> GetWorkspaces()
        {
            // searchText starts empty here, so the name and description filter below runs only if
            // this value is changed.
            String searchText = "";
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            TracerHelper.Info("GetWorkspaces called by: " + userContext.Id.ToString() + " " + userContext.FullName, "Platform", "GetWorkspaces");
            // Distinct compares the user-dashboard DTOs by their own equality. A second Distinct
            // on the dashboard objects follows below, because several user rows can point to the
            // same dashboard.
            var dashBoardDetails_1 = UserDashBoardBL.GetSpecificUserDashBoards(userContext).Distinct();
            List<DTO_UserDashBoard> userDashBoardDetails_list = dashBoardDetails_1.ToList<DTO_UserDashBoard>();
            if (userDashBoardDetails_list == null)
            {
                userDashBoardDetails_list = new List<DTO_UserDashBoard>();
            }
            List<DTO_DashBoard> dashBoards = new List<DTO_DashBoard>();
            List<DTO_Workspace> workspaceL = new List<DTO_Workspace>();
            if (!String.IsNullOrEmpty(searchText))
            {
                // When the filter runs, it matches case-insensitively on the name or description
                // containing the search text.
                userDashBoardDetails_list = userDashBoardDetails_list.Where(x => (x.db.Name.ToLower().Contains(searchText.ToLower()) || x.db.Description.ToLower().Contains(searchText.ToLower()))).ToList();
            }
            if (userDashBoardDetails_list != null && userDashBoardDetails_list.Count > 0)
            {
                // The user-dashboard rows are reduced to their dashboards. The mapped workspaces
                // then follow the order in which those rows were returned.
                dashBoards = userDashBoardDetails_list.Select(x => x.db).Distinct().ToList();

                if (dashBoards != null && dashBoards.Count > 0)
                {
                    // vus is set to null, so this listing never carries visual units.
                    // LastUpdatedByUser holds only an id, and ApiDTO_MinimalUser is built from
                    // that id further down.
                    workspaceL = dashBoards.Select(dashBoard => new DTO_Workspace
                    {
                        WorkspaceId = dashBoard.DashBoardId,
                        Name = dashBoard.Name,
                        Description = dashBoard.Description,
                        NumberOfVUs = dashBoard.numberofVU,
                        LastUpdatedOn = dashBoard.LastUpdatedOn,
                        CreatedOn = dashBoard.CreatedOn,
                        Privacy = (int)dashBoard.PrivacyLock,
                        vus = null,
                        wsid = dashBoard.DashBoardGuid,
                        type = dashBoard.dashboardType.ToString(),
                        SharedRolesCount = dashBoard.SharedRolesCount,
                        SharedUsersCount = dashBoard.SharedUsersCount,
                        additionalData = dashBoard.addtionalData,
                        profilePic = dashBoard.profilePic,
                        rgborname_color = dashBoard.rgborname_color,
                        LastUpdatedByUser = new DTO_User() { Id = dashBoard.LastUpdatedByUserId },
                        ShareType = dashBoard.ShareType,
                        CreatedByUserId = dashBoard.CreatedByUserId,
                        AppGUID = dashBoard.AppGUID
                    }).ToList();
                }


            }
            // favourites is a list of visual-unit ids. A Favorites pseudo workspace is added only
            // if this list is non-empty and the user has at least one real workspace to copy
            // display settings from.
            List<int> favourites = UserVisualUnitBL.GetBriefUVUIdList(-2, userContext);
            if (favourites != null && favourites.Count > 0)
            {
                // The pseudo workspace copies its privacy, picture, type, colour and AppGUID from
                // the first entry in the list, so it looks like the user's other workspaces.
                DTO_Workspace workspace = workspaceL.FirstOrDefault();
                if (workspace != null)
                {
                    // The pseudo workspace has WorkspaceId 0 and wsid "Favorites".
                    // CheckIfWorkSpacesIsAccessible recognises that wsid when the client opens it.
                    // Both timestamps are set to the current UTC time on every call.
                    workspaceL.Insert(0, new DTO_Workspace
                    {
                        WorkspaceId = 0,
                        Name = userContext.FirstName + "'s Favorites",
                        Description = "Collection of your Favorite Reports",
                        wsid = "Favorites",
                        LastUpdatedOn = DateTime.UtcNow,
                        CreatedOn = DateTime.UtcNow,
                        Privacy = workspace.Privacy,
                        profilePic = workspace.profilePic,
                        type = workspace.type,
                        NumberOfVUs = favourites.Count,
                        rgborname_color = workspace.rgborname_color,
                        AppGUID = workspace.AppGUID

                    });
                }
            }
            // The KMI pseudo workspace is built the same way. Because it is inserted at index 0
            // after Favorites, the final order is KMIs, then Favorites, then the real workspaces.
            List<int> kmiList = UserVisualUnitBL.GetBriefUVUIdList(-4, userContext);
            if (kmiList != null && kmiList.Count > 0)
            {
                // If Favorites was inserted, FirstOrDefault now returns it. Favorites copied the
                // same fields from the first real workspace, so the copied values are the same
                // either way.
                DTO_Workspace workspace = workspaceL.FirstOrDefault();
                if (workspace != null)
                {
                    workspaceL.Insert(0, new DTO_Workspace
                    {
                        WorkspaceId = 0,
                        Name = userContext.FirstName + "'s Emails & KMI's",
                        Description = "Collection of your Email / Keep me informed reports",
                        wsid = "KMIs",
                        LastUpdatedOn = DateTime.UtcNow,
                        CreatedOn = DateTime.UtcNow,
                        Privacy = workspace.Privacy,
                        profilePic = workspace.profilePic,
                        type = workspace.type,
                        NumberOfVUs = kmiList.Count,
                        rgborname_color = workspace.rgborname_color,
                        AppGUID = workspace.AppGUID
                    });
                }
            }
            // This converts the internal workspace list into the API shape, keeping the order
            // built above.
            List<WorkspaceApiDTO_My> apiDtoWorkspaceIteml = workspaceL.Select(x => new WorkspaceApiDTO_My()
            {
                WorkspaceId = x.WorkspaceId,
                Name = x.Name,
                Description = x.Description,
                NumberOfVUs = x.NumberOfVUs,
                LastUpdatedOn = x.LastUpdatedOn,
                CreatedOn = x.CreatedOn,
                Privacy = x.Privacy,
                SharedRolesCount = x.SharedRolesCount,
                SharedUsersCount = x.SharedUsersCount,
                VUs = x.vus,
                wsid = x.wsid,
                Type = x.type,
                AdditionalData = x.additionalData,
                ProfilePic = x.profilePic,
                LatestVisited = x.WorkspaceId == (userContext != null ? userContext.userprefs.CurrentDashBoardId : -1) ? 1 : 0,
                rgborname_color = x.rgborname_color,
                LastUpdatedByUser = (x.LastUpdatedByUser == null ? new ApiDTO_MinimalUser() : new ApiDTO_MinimalUser(x.LastUpdatedByUser)),
                ShareType = x.ShareType,
                CreatedByUserId = x.CreatedByUserId,
                AppGUID = x.AppGUID
            }).ToList();

            return apiDtoWorkspaceIteml;
        }

        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Add_workspaces }, true)]
        [AuditThisAPICall]
        public WorkspaceApiDTO_MinimalWorkspace CreateWorkspace([FromForm] WorkspaceApiDTO_Workspace workspace)
        {
            // This initial instance is replaced by the result of AddNewDashBoard on the next
            // lines.
            WorkspaceApiDTO_MinimalWorkspace clientDto = new WorkspaceApiDTO_MinimalWorkspace();
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            // The authorization attribute requires the Add_workspaces operation before this runs.
            // Creation status and validation messages come back inside the DTO rather than as an
            // exception.
            clientDto = AddNewDashBoard(workspace, userContext);
            if (clientDto != null)
            {
                return clientDto;
            }
            clientDto.MessageResults.Add(new MessageResult(MessageResultFieldTypes.KBUName.ToString(), "WORKSPACE NOT CREATED", Status.Error));
            return clientDto;

        }
        WorkspaceApiDTO_MinimalWorkspace AddNewDashBoard(WorkspaceApiDTO_Workspace workspace, DTO_User userContext)
        {
            WorkspaceApiDTO_MinimalWorkspace clientDtoRespose = new WorkspaceApiDTO_MinimalWorkspace();
            // The business layer receives the name, description and integer privacy lock from the
            // form, plus an empty string as the final argument. Its reply supplies the new id and
            // GUID.
            var response = DashBoardBL.AddNewDashBoard(workspace.Name, workspace.Description, workspace.PrivacyLock, userContext, "");
            clientDtoRespose.Guid = response.DashBoardGuid;
            clientDtoRespose.Status = new ApiDTO_Status();
            // The business status and messages are copied through unchanged, so a rejected name or
            // description reaches the client as MessageResults on an otherwise empty DTO.
            clientDtoRespose.Status.status = response._status;
            clientDtoRespose.MessageResults = response.MessageResults;
            clientDtoRespose.dashBoardId = response.DashBoardId;
            return clientDtoRespose;

        }

        /// <summary>
        /// This converts the detailed workspace DTO from UserDashBoardBL into the API workspace. A
        /// null input gives a null result, and GetWorkspace relies on that to detect a missing
        /// workspace.
        /// </summary>
        public WorkspaceApiDTO_Workspace MapperDataWorkspace_ApiWorkspace(DTO_DataWorkspace workspace)
        {
            if (workspace == null)
            {
                return null;
            }
            var apiWorkspace = new WorkspaceApiDTO_Workspace();
            apiWorkspace.WorkspaceId = workspace.WorkspaceId;
            apiWorkspace.Name = workspace.Name;
            apiWorkspace.Description = workspace.Description;
            apiWorkspace.NumberOfVUs = workspace.NumberOfVUs;
            apiWorkspace.LastUpdatedOn = workspace.LastUpdatedOn;
            apiWorkspace.CreatedOn = workspace.CreatedOn;
            // Privacy is sent in two forms: as a label and value pair, and as the plain integer
            // PrivacyLock. Both are taken from the same Privacy.Value, so they always agree.
            apiWorkspace.Privacy = new WorkspaceApiDTO_PrivacyLock { Label = workspace.Privacy.Label, Value = workspace.Privacy.Value };
            apiWorkspace.PrivacyLock = apiWorkspace.Privacy.Value;
            // The visual-unit list is assigned, not copied. GetWorkspace later updates each item
            // in place through apiWorkspace.VisualUnits.
            apiWorkspace.VisualUnits = workspace.VUs;
            apiWorkspace.wsid = workspace.wsid;
            apiWorkspace.Type = workspace.Type;
            apiWorkspace.AdditionalData = workspace.AdditionalData;
            apiWorkspace.ProfilePic = workspace.ProfilePic;
            // A missing creator or last editor stays null. When present, id and jsonSafeId both
            // take the user's Id.
            apiWorkspace.CreatedBy = workspace.CreatedBy == null ? null : new ApiDTO_MinimalUser { id = workspace.CreatedBy.Id, displayName = workspace.CreatedBy.FullName, jsonSafeId = workspace.CreatedBy.Id };
            apiWorkspace.LastUpdatedByUser = workspace.LastUpdatedByUser == null ? null : new ApiDTO_MinimalUser { id = workspace.LastUpdatedByUser.Id, displayName = workspace.LastUpdatedByUser.FullName, jsonSafeId = workspace.LastUpdatedByUser.Id }; ;
            apiWorkspace.SharedRolesCount = workspace.SharedRolesCount;
            apiWorkspace.SharedUsersCount = workspace.SharedUsersCount;
            apiWorkspace.rgborname_color = workspace.rgborname_color;
            apiWorkspace.SharedUsersInfo = workspace.SharedUsersInfo;
            apiWorkspace.ShareType = workspace.ShareType;
            apiWorkspace.UserTypeNum = workspace.UserTypeNum;
            apiWorkspace.RolesForWorkSpace = workspace.RolesForWorkSpace;
            apiWorkspace.AppGUID = workspace.AppGUID;
            return apiWorkspace;
        }


        [Route("")]
        [HttpOptions]
        public IActionResult ListAllWorkspacesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("search")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Open_any_workspace }, true)]
        [AuditThisAPICall]
        public List<WorkspaceApiDTO_Workspace> ListAllWorkspaces([FromForm] ApiDTO_Search search)
        {
            // The workspaces are looked up for the caller's own id. The search value filtering is
            // done inside UserDashBoardBL.GetFilteredDashBoardsList.
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);

            // Grouping by DashBoardId and keeping the first row in each group removes duplicate
            // dashboards. For example, rows for dashboards 5, 5 and 7 become one row for 5 and one
            // for 7, with 5 first.
            var workspaces = UserDashBoardBL.GetFilteredDashBoardsList(userContext.Id, userContext, search.searchValue)
            .GroupBy(x => x.db.DashBoardId)
                .Select(g => g.First())
                .ToList();
            return workspaces.Select(workspaceL =>
            {
                var apiWorkspace = new WorkspaceApiDTO_Workspace
                {
                    WorkspaceId = workspaceL.db.DashBoardId,
                    Name = workspaceL.db.Name,
                    Description = workspaceL.db.Description,
                    LastUpdatedOn = workspaceL.db.LastUpdatedOn,
                    CreatedOn = workspaceL.db.CreatedOn,
                    Privacy = new WorkspaceApiDTO_PrivacyLock
                    {
                        Label = Helper.EnumParse<PrivacyLock>(workspaceL.db.PrivacyLock, false).ToString(),
                        Value = Helper.ConvertToInt32(workspaceL.db.PrivacyLock)
                    },
                    wsid = workspaceL.db.DashBoardGuid,
                    Type = workspaceL.db.dashboardType.ToString(),
                    ProfilePic = workspaceL.db.profilePic,
                    SharedRolesCount = workspaceL.db.SharedRolesCount,
                    SharedUsersCount = workspaceL.db.SharedUsersCount,
                    SharedUsersInfo = workspaceL.db.GetUserShare_List(DashBoardShareType.ByUser),
                };
                return apiWorkspace;
            }).ToList();
        }

        [Route("{wsid}")]
        [HttpOptions]
        public IActionResult GetWorkspaceOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("{wsid}")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall("User called API: http://{basePath}/api/v3/workspace/{wsid}")]
        [AuditThisAPICall]
        public WorkspaceApiDTO_Workspace GetWorkspace(string wsid)
        {
            List<Conditions> lsCond = new List<Conditions>();
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            // The access check must run before any workspace details are loaded. If it fails, the
            // caller gets an unauthorized exception instead of data.
            if (CheckIfWorkSpacesIsAccessible(wsid, userContext))
            {
                // This single variable is passed by ref to every GetAvailableChartTypes call in
                // the loop below, so any value written for one visual unit is what the next call
                // receives.
                ChartVariationType chartVariationType = ChartVariationType.None;
                // The favourite ids are loaded once before the loop, so each visual unit can be
                // marked with a list lookup instead of a separate call.
                List<int> favourites = UserVisualUnitBL.GetBriefUVUIdList(-2, userContext);
                var apiWorkspace = MapperDataWorkspace_ApiWorkspace(UserDashBoardBL.GetUserWorkspaceDetails(wsid, userContext));
                // When access is allowed but no details come back, the caller gets an empty
                // workspace with a not-found message instead of an exception.
                if(apiWorkspace == null)
                {
                    apiWorkspace = new WorkspaceApiDTO_Workspace();
                    apiWorkspace.MessageResults.Add(new MessageResult("WorkspaceGuid", "WORKSPACE NOT FOUND", Status.Error));
                    return apiWorkspace;
                }
                apiWorkspace.VisualUnits.ForEach(vu =>
                {
                    // A visual unit that cannot be loaded is replaced by an empty DTO_VisualUnit,
                    // so GetAvailableChartTypes still runs and the loop does not fail on null.
                    DTO_VisualUnit visualunit = VisualUnitBL.GetVisualUnit(vu.VisualUnitId, userContext, "displaytime", false, false) ?? new DTO_VisualUnit();
                    vu.AvailableViewerTypes = RunVUBL.RunVisualUnitBase.GetAvailableChartTypes(visualunit, ref chartVariationType);
                    vu.AddedToFavourite = favourites.Contains(vu.VisualUnitId);
                });
                return apiWorkspace;
            }
            else
            {
                // The exception carries the workspace's name in its Data collection. If no
                // dashboard matches the wsid, the wsid itself is used instead.
                FoundationsException fe = new FoundationsException(HttpStatusCode.Unauthorized, "UNAUTHORISED ACCESS", DashBoardBL.Validation_err_message_hints["UNAUTHORISED ACCESS"], false);
                // This call and the other GetDashBoard(-1, wsid) calls in this controller pass -1
                // as the id together with the GUID.
                var dbDetails = DashBoardBL.GetDashBoard(-1, wsid);
                fe.Data["workspaceName"] = dbDetails == null ? wsid : dbDetails.Name; 
                throw fe;
            }

        }
        [Route("GetDashBoard")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public WorkspaceApiDTO_GetDashBoardresp GetDashBoard(int dashBoardId)
        {
                // fetching logged in user.
                DTO_User userContext = ControllerHelperUtils.getUserFromRequest(Request);

                // fetching dashboard information.
                DTO_UserDashBoard dto = UserDashBoardBL.GetUserDashBoard(dashBoardId, userContext);

                // preparing response object.
                WorkspaceApiDTO_GetDashBoardresp apiDto = new WorkspaceApiDTO_GetDashBoardresp();

                if (dto != null)
                {
                    apiDto.allowEdit = false;
                    apiDto.dashBoardName = dto.db.Name;
                    apiDto.UserFavWorkspace = userContext.userprefs.UserFavWorkspace;
                    apiDto.dashBoardDescription = dto.db.Description;
                    apiDto.lockStatus = (Int32)dto.db.PrivacyLock;
                    // The lock is compared as an integer: any value below ProhibitOwnerFromEdit
                    // allows editing. At or above that level, editing depends on whether the user
                    // has the Worksheet feature.
                    if (apiDto.lockStatus < (Int32)PrivacyLock.ProhibitOwnerFromEdit) apiDto.allowEdit = true;
                    else
                    {
                        apiDto.allowEdit = false;
                        if (userContext.IsFeatureAllowed(HLOperation.Worksheet))
                            apiDto.allowEdit = true;
                        if (userContext.IsFeatureAllowed(HLOperation.Worksheet) && dto.db.LastUpdatedByUserId == userContext.Id)
                        {
                            apiDto.allowEdit = true;
                        }

                    }
                }
                else
                {
                    // A dashboard the user cannot see, or one that does not exist, ends here with
                    // an exception.
                    throw new FoundationsException("DELETING WORKSPACE FAILED.", DashBoardBL.Validation_err_message_hints["DELETING WORKSPACE FAILED."], false);
                }
                return apiDto;
            }

        /// <summary>
        /// The checks run in order and stop at the first that passes: users with Open_any_workspace
        /// can open anything, then the two pseudo workspaces from GetWorkspaces are always allowed,
        /// and only after that does UserDashBoardBL check the user's id against the wsid.
        /// </summary>
        private Boolean CheckIfWorkSpacesIsAccessible(string wsid, DTO_User userContext)
        {
            if (userContext.IsFeatureAllowed(HLOperation.Open_any_workspace))
                return true;
            if (wsid == "Favorites" || wsid == "KMIs")
                return true;
            return UserDashBoardBL.CheckIfWorkSpacesIsAccessible(wsid, userContext.Id);

        }
        [Route("DeleteWorkspace")]
        [HttpDelete]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_Bool DeleteDashBoard([FromForm] WorkspaceApiDTO_MinimalWorkspace request)
        {
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            ApiDTO_Bool apidTO = new ApiDTO_Bool();
            if (userContext != null)
            {
                PrivacyLock privacyLock;
                // HardDelete asks for the dashboard to be removed, not just checked. An empty
                // message list is the only sign of success, just as in CheckDeleteDashBoard.
                apidTO.MessageResults = DashBoardBL.DeleteDashBoard(request.dashBoardId, DeleteMode.HardDelete, out privacyLock, userContext);
                apidTO.Value = apidTO.MessageResults.Count == 0;
                if (apidTO.Value) {
                    // After a successful delete, the current-dashboard preference is reset to -1
                    // so that no workspace is marked as last visited for the deleted id.
                    UserPreferencesBL.SetUserPreferencex(userContext.Id, UserPreference.UserPref_CurrentDashBoardId, -1, userContext);
                }
                return apidTO;
            }

            else
            {
                throw new FoundationsException("DELETING WORKSPACE FAILED.", DashBoardBL.Validation_err_message_hints["DELETING WORKSPACE FAILED."], false);
            }
        }

        [Route("sortorder")]
        [HttpOptions]
        public IActionResult reorderOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("sortorder")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public WorkspaceApiDTO_SortOrder reorder([FromForm] WorkspaceApiDTO_ReorderDashBoards clientDtoRequest)
        {
            WorkspaceApiDTO_SortOrder clientDtoResponse = new WorkspaceApiDTO_SortOrder();
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            // The id list is passed as sent, so its order is the new workspace order for this
            // user.
            var response = UserDashBoardBL.ReorderUserDashBoards(clientDtoRequest.dashBoardIds, userContext);
            // Anything other than Success, including a warning, is turned into a 500-style error.
            if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                clientDtoResponse.Value = true;
                return clientDtoResponse;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "ERR CANNOT SORT", DashBoardBL.Validation_err_message_hints["ERR CANNOT SORT"], false);
            }
            
        }

        [Route("SendReport")]
        [HttpPost]
        [RequiresAuthentication]
        public IActionResult SendSummaryReport()
        {
            // The task is started and not awaited. The reply is sent before the notification
            // finishes, and its success text is the same whatever happens to the send.
            Task myTask = new Task(() => EmailNotificationBL.SendSummaryReportNotification());

            myTask.Start();
            ApiDTO_String message = new ApiDTO_String();
            message.Value = "Workspace emailed successfully.";
            return Ok(message);
        }

        [Route("Detach/{wsid}")]
        [HttpOptions]
        public IActionResult DetachDashBoardOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [HttpPost]
        [Route("Detach")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public WorkspaceApiDTO_Detach DetachDashBoard([FromForm] WorkspaceApiDTO_DetachDashBoard request)
        {
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            WorkspaceApiDTO_Detach response = new WorkspaceApiDTO_Detach();

            // v3Mode is passed as true. The business layer's own messages are copied into the
            // reply before any status message is added.
            var responseDto = UserDashBoardBL.DetachUserDashBoard(request.dashBoardId, userContext, v3Mode: true);
            response.MessageResults = responseDto.MessageResults;
            if (responseDto.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                 // On success the current-dashboard preference is reset to -1, as after a delete.
                 UserPreferencesBL.SetUserPreferencex(userContext.Id, UserPreference.UserPref_CurrentDashBoardId, -1, userContext);
            }
            else
            {
                // response.MessageResults and responseDto.MessageResults are the same list
                // reference, so this message is appended after the business messages. A Fail
                // status becomes an Error message, and any other non-success status becomes a
                // Warning.
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.WorkspaceGuid.ToString(), "DETACH WORKSPACE FAILED", responseDto.Status.OperationStatus == MessageStatus.StatusType.Fail ? Status.Error : Status.Warning));
            }
            return response;
        }

        [Route("{wsid}/Email/pdf")]
        [HttpOptions]
        public IActionResult SendWorkspaceInEmail()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("{wsid}/Email/pdf")]
        [HttpPost]
        [Consumes("application/json")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_String SendWorkspaceInEmail1(string wsid)
        {
            // The user is read from the request before the task starts, so the background work
            // never touches the request itself.
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            // Like SendSummaryReport, the email is sent on an unawaited task, so the returned text
            // does not depend on whether it was delivered.
            Task myTask = new Task(() => DashBoardBL.SendDashboardInEmail( wsid, currentUser));
            myTask.Start();
            ApiDTO_String outputDTO = new ApiDTO_String();
            outputDTO.Value = "Workspace emailed successfully.";
            return outputDTO;
        }

        /// <summary>
        /// This returns "FirstName LastName" for a positive user id that resolves to a user. An id
        /// of zero or below, or an unknown user, gives an empty string.
        /// </summary>
        string GetVUUserByFullName(DTO_User currentUser, int UserId)
        {
            string UserOwnerName = string.Empty;
            if(UserId > 0)
            {
                var userData = UserBL.GetUserShallowById(UserId);
                if (userData != null)
                {
                    UserOwnerName = string.Format("{0} {1}", userData.FirstName,userData.LastName);
                    return UserOwnerName;
                }
            }
            return UserOwnerName;
        }

        /// <summary>
        /// Each measure object is updated in place with its drill-through flag, then vu.MeasureList
        /// is replaced by a new list holding the same objects in the same order. A null MeasureList
        /// is returned as null without any calls.
        /// </summary>
        List<DTO_VisualUnitDetail> GetUpdatedMeasureList(DTO_VisualUnit vu, DTO_User userContext)
        {
            if (vu.MeasureList != null)
            {
                List<DTO_VisualUnitDetail> detailList = new List<DTO_VisualUnitDetail>();
                foreach (DTO_VisualUnitDetail measure in vu.MeasureList)
                {
                    measure.AllowDrillThru = VisualUnitBL.GetAllowDrillThru(vu, measure.FactTableName, measure, userContext);
                    detailList.Add(measure);
                }
                vu.MeasureList = detailList;
                return vu.MeasureList;
            }
            return vu.MeasureList;
        }

        [Route("Lock/{wsid}")]
        [HttpOptions]
        public IActionResult LockAllReports()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("Lock/{wsid}")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_Bool LockAllReports(string wsid)
        {
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            // The workspace is resolved by its GUID, and all of its visual units are then locked
            // in one business call.
            DTO_DashBoard db = DashBoardBL.GetDashBoard(-1, wsid);
            List<DTO_VisualUnit> vuList = DashBoardBL.GetDashBoardVisualUnitList(db.DashBoardId, currentUser, true);
            ApiDTO_Bool apiDto = new ApiDTO_Bool();
            apiDto.Value = DashBoardBL.LockAllReports(vuList);
            if (apiDto.Value == true)
            {
                // On success a hint message is stored in HttpContext.Items under "hints" for later
                // processing in the request to pick up. Failure is reported as an exception
                // instead.
                Request.HttpContext.Items["hints"] = "Locked all reports successfully.";
                return apiDto;
            }
            else
            {
                throw new FoundationsException("LOCKING ALL REPORTS FAILED.", DashBoardBL.Validation_err_message_hints["LOCKING ALL REPORTS FAILED."], false);
            }
        }

        [Route("EditDashBoard")]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Worksheet }, true)]
        [AuditThisAPICall]
        public ApiDTO_Status EditDashBoard([FromBody] WorkspaceApiDTO_Workspace reqEditDashBoard)
        {
            // preparing response object and returning it.
            ApiDTO_Status apiDto = new ApiDTO_Status();

            // fetching logged in user.
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);

            // preparing request object for business layer service.
            DTO_DashBoard editDashboardRequest = new DTO_DashBoard();
            // Only the id, name, description, privacy lock and colour are sent for editing. Other
            // fields posted in the body are ignored.
            editDashboardRequest.DashBoardId = reqEditDashBoard.WorkspaceId;
            editDashboardRequest.Name = reqEditDashBoard.Name;
            editDashboardRequest.Description = reqEditDashBoard.Description;
            // The integer from the request is cast straight to PrivacyLock. No range check happens
            // at this layer, so any integer passes through to EditDashBoard.
            editDashboardRequest.PrivacyLock = (PrivacyLock)reqEditDashBoard.PrivacyLock;
            editDashboardRequest.rgborname_color = reqEditDashBoard.rgborname_color;

            // calling  business layer service.
            DTO_Status businessLayerResponse = DashBoardBL.EditDashBoard(editDashboardRequest, userContext);

            apiDto.MessageResults = businessLayerResponse.MessageResults;
            apiDto.status = businessLayerResponse.status;

            return apiDto;
        }

        [Route("GetFilteredUsers_Share")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Share_Workspace }, false)]
        public List<ApiDTO_ShareUserInfo> GetFilteredUsers_Share([FromForm] ApiDTO_DashboardId request)
        {
            // preparing response object.
            List<ApiDTO_ShareUserInfo> filteredUsersList = new List<ApiDTO_ShareUserInfo>();
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);
            // The dashboard id only decides whether the search runs. The user search itself uses
            // just the search string and the current user.
            if (request.dashBoardId > 0)
            {
                // fetch the dto object from business layer.
                List<DTO_User> ls = UserDashBoardBL.GetFilteredUsers_Share(request.searchstring, userContext);

                // mapping the dto class into the response object. 
                if (ls.Count > 0)
                {
                    // Each user is reduced to id, first name, last name and email address for the
                    // share picker.
                    foreach (DTO_User item in ls)
                    {
                        ApiDTO_ShareUserInfo filteredUsers = new ApiDTO_ShareUserInfo();
                        filteredUsers.UserId = item.Id;
                        filteredUsers.FirstName = item.FirstName;
                        filteredUsers.LastName = item.LastName;
                        filteredUsers.EmailAddress = item.EmailAddress;
                        filteredUsersList.Add(filteredUsers);
                    }
                }
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "WORKSPACE NOT FOUND", DashBoardBL.Validation_err_message_hints["WORKSPACE NOT FOUND"], false);

            }
            return filteredUsersList;
          }

        [Route("{wsid}/visualunits")]
        [HttpGet]
        [RequiresAuthentication]
        public List<VisualUnitApiDTO_minimalVisualUnit> getDashboardVisualUnits(string wsid)
        {
            // The GUID is turned into a numeric dashboard id, because the visual-unit lookup works
            // by id.
            DTO_DashBoard db = DashBoardBL.GetDashBoard(-1, wsid);
            int dbId = db.DashBoardId;
            // Each visual unit is mapped to a minimal DTO. Both name and description take x.Name.
            var lst = UserDashBoardBL.GetDashBoardVisualUnits(dbId, ControllerHelper.GetLoggedInUser(Request)).Select(x => new VisualUnitApiDTO_minimalVisualUnit
            {
                id = x.vuId,
                name = x.Name,
                description = x.Name,
                dashboardAppGuid = x.DashboardAppGuid,
                visualUnitAppGuid = x.VisualUnitAppGuid,
            }).ToList();

            return lst;
        }


        [Route("{wsid}/visualunits")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Drasalor_Admin }, false)]
        [AuditThisAPICall]
        public List<VisualUnitApiDTO_UserVU> AddExistingVisualUnit([FromForm] WorkspaceApiDTO_Workspace workspace)
        {
            DTO_User userContext = ControllerHelper.GetLoggedInUser(Request);

            List<VisualUnitApiDTO_UserVU> vuReturnList = new List<VisualUnitApiDTO_UserVU>();
            List<DTO_UserVisualUnit> attachedVUList = new List<DTO_UserVisualUnit>();
            List<DTO_UserVisualUnit> detachedVUList = new List<DTO_UserVisualUnit>();
            List<MessageResult> errList = new List<MessageResult>();

            if (workspace.WorkspaceId > 0)
            {
                // Besides the authorization attribute, the Drasalor_Admin feature is checked again
                // here. A user without it gets a one-item list with a warning instead of an
                // exception.
                Boolean isAnyEditAllowed;
                isAnyEditAllowed = false;
                isAnyEditAllowed = userContext.IsFeatureAllowed(HLOperation.Drasalor_Admin);
                if (!isAnyEditAllowed)
                {
                    errList.Add(new MessageResult(MessageResultFieldTypes.operationMessage.ToString(),"Operation not allowed.", Status.Warning));
                    vuReturnList.Add(new VisualUnitApiDTO_UserVU { MessageResults = errList });
                    return vuReturnList;
                }

                // The workspace first detaches every attached visual unit that is missing from the
                // request, then attaches the requested ones. For example, if the dashboard holds
                // 1, 2 and 3 and the request lists 2 and 4, units 1 and 3 are detached, and 2 and
                // 4 are passed to AddVisualUnitToDashBoard.
                detachedVUList = DetachVisualUnit(workspace, userContext); ;

                if (workspace.VisualUnits != null)
                {
                    foreach (var vu in workspace.VisualUnits)
                    {
                        var visualUnitId = vu.VisualUnitId;
                        // Each requested unit is passed to AddVisualUnitToDashBoard, including
                        // units that are already attached. The result messages from that call are
                        // kept with the unit in the reply.
                        var resp = DashBoardDetailBL.AddVisualUnitToDashBoard(visualUnitId, workspace.WorkspaceId, userContext);
                        var vubase = VisualUnitBL.GetVisualUnit(visualUnitId, userContext, "displaytime", false, false);
                        // A unit that cannot be loaded after the add call is left out of the
                        // reply, even though the add call was still made.
                        if (vubase != null)
                        {
                            DTO_UserVisualUnit newVu = new DTO_UserVisualUnit(vubase);
                            newVu.MessageResults = resp.MessageResults;
                            attachedVUList.Add(newVu);
                        }

                    }
                }
            }
            else
            {
                // A non-positive workspace id returns a one-item list with an error message and
                // makes no changes.
                errList.Add(new MessageResult(MessageResultFieldTypes.WorkspaceGuid.ToString(),"WORKSPACE DETAILS NOT VALID", Status.Error));
                vuReturnList.Add(new VisualUnitApiDTO_UserVU { MessageResults = errList });
                return vuReturnList;
            }
            // The reply lists attached units first, with detached false, then removed units, with
            // detached true. Each carries its own business messages.
            vuReturnList.AddRange(
            attachedVUList.Select(x => new VisualUnitApiDTO_UserVU { basevu = x.basevu, detached = false, MessageResults = x.MessageResults }).ToList());
            vuReturnList.AddRange
                (detachedVUList.Select(y => new VisualUnitApiDTO_UserVU { basevu = y.basevu, detached = true, MessageResults = y.MessageResults })
            );

            return vuReturnList;

        }

        /// <summary>
        /// This computes which attached units are missing from the request and removes them one at
        /// a time. A null visual-unit list in the request means every attached unit is removed.
        /// </summary>
        private List<DTO_UserVisualUnit> DetachVisualUnit(WorkspaceApiDTO_Workspace clientDtoRequest, DTO_User userContext)
        {
            var dbVisualUnits = UserDashBoardBL.GetDashBoardVisualUnits(clientDtoRequest.WorkspaceId, userContext);
            var vuList = clientDtoRequest.VisualUnits;
            List<DTO_UserVisualUnit> detachedList = new List<DTO_UserVisualUnit>();
            if (dbVisualUnits != null && dbVisualUnits.Count > 0)
            {
                var dbVisualUnitIds = dbVisualUnits.Select(i => i.vuId).ToList();
                var vuIds = vuList != null ? vuList.Select(v => v.VisualUnitId).ToList() : new List<int>();
                // Except works as a set difference, so each id appears at most once. For example,
                // attached ids 1, 2, 3 minus requested ids 2 and 4 gives 1 and 3.
                var excessVuIds = dbVisualUnitIds.Except(vuIds).ToList();
                foreach (var vuId in excessVuIds)
                {
                    // Only units that can still be loaded are removed and reported. Ids whose
                    // visual unit comes back null are skipped.
                    var visualUnitDetails = VisualUnitBL.GetVisualUnit(vuId, userContext, "displaytime", false, false);
                    if (visualUnitDetails != null)
                    {
                        var resp = DashBoardDetailBL.RemoveVisualUnitFromDashBoard(vuId, clientDtoRequest.WorkspaceId, userContext, false);
                        DTO_UserVisualUnit temp = new DTO_UserVisualUnit(visualUnitDetails);
                        temp.MessageResults = resp.MessageResults;
                        detachedList.Add(temp);
                    }
                }
            }
            return detachedList;
        }

        [Route("{wsid}/visualunits")]
        [HttpDelete]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.Remove_repot_from_a_worksapce }, false)]
        [AuditThisAPICall]
        public ApiDTO_Bool RemoveVisualUnitFromDashBoard(string wsid, [FromForm] WorkspaceApiDTO_Workspace workspace)
        {
            Response_RemoveVisualUnitFromDashBoard response = new Response_RemoveVisualUnitFromDashBoard();
            var db = DashBoardBL.GetDashBoard(-1, wsid);
            // visualUnitId is nullable. Without it, no removal is tried and the reply carries an
            // error message instead.
            int? vId = workspace.visualUnitId;
            if (vId != null)
            {
                response = DashBoardDetailBL.RemoveVisualUnitFromDashBoard(vId.Value, db.DashBoardId, ControllerHelper.GetLoggedInUser(Request), true);
            }
            else
            {
                response.MessageResults.Add(new MessageResult(MessageResultFieldTypes.operationMessage.ToString(),"Invalid Detach Request", Status.Error));
            }
            // Value is true only when the business status is exactly Success, and the business
            // messages are returned alongside it.
            return new ApiDTO_Bool { Value = response.Status.OperationStatus == MessageStatus.StatusType.Success, MessageResults = response.MessageResults };
        }
    }

}
