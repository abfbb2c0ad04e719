/*
 * Starts automated test runs over a chosen set of users, lists stored runs, returns one run by id,
 * and finds the visual unit and dashboard that show run history. Starting a run validates the
 * request, works out the target user ids from the scope, and maps the API DTO to the business DTO.
 * It then stores the run through AutoTestBL.LogRunDetails and launches AutoTestBL.RunQATool on a
 * background task. Every read path maps business DTOs back through the private Map helpers.
 * AutoTestBL.GlobalRunId is the shared state that stops a second run from starting while one is
 * active.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ValtaTo.PresentationLayer.Controllers.API.V3
{
    [ApiController]
    [Route("API/v3/AutoTest")]
    public class AutoTestController : ControllerBase
    {
        /// <summary>
        /// Answers OPTIONS on the base route with the headers set by OptionsHeaderProvider and an
        /// empty body, and carries no RequiresAuthentication attribute, unlike the POST on the same
        /// route.
        /// </summary>
        [Route("")]
        [HttpOptions]
        public IActionResult RunAutoTest1()
        {
            ValtaTo.PresentationLayer.ControllerHelpers.OptionsHeaderProvider
                .addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        /// <summary>
        /// Checks run in a fixed order: logged-in user, no active run, a non-empty and unused run
        /// name, then roles present for ROLE scope. It then fills SelectedUsers from the scope,
        /// stores the run, starts the test in the background and returns the run as read back from
        /// storage.
        /// </summary>
        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        public AutoTestApiDTO_AutoTest RunAutoTest([FromBody] AutoTestApiDTO_AutoTest clientDtoRequest)
        {
            var currentUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            if (currentUser == null)
            {
                // Each hint is looked up in a Validation_err_message_hints dictionary by the exact
                // message text, so the message string and the dictionary key must stay identical
                // or the lookup itself throws.
                throw new FoundationsException("User context is empty.",
                    UserBL.Validation_err_message_hints["User context is empty."]);
            }

            // A GlobalRunId above -1 marks a run as active; while it is set, a new POST is refused
            // with 403 Forbidden.
            if (AutoTestBL.GlobalRunId > -1)
            {
                throw new FoundationsException(HttpStatusCode.Forbidden, "Run is already initiated.",
                    AutoTestBL.Validation_err_message_hints["Run is already initiated."]);
            }

            if (string.IsNullOrEmpty(clientDtoRequest.RunName))
            {
                throw new FoundationsException("Run name cannot be empty.",
                    AutoTestBL.Validation_err_message_hints["Run name cannot be empty."]);

            }

            // Run names must be unique among stored runs, so the name is checked before anything
            // is written.
            if (AutoTestBL.IsExistRunName(clientDtoRequest.RunName))
            {
                throw new FoundationsException("Run name already exists.",
                  AutoTestBL.Validation_err_message_hints["Run name already exists."]);

            }
            // Only ROLE scope requires at least one role id; other scopes may send an empty
            // RoleIds list.
            if (clientDtoRequest.RoleIds.Count <= 0 && clientDtoRequest.ScopeId == Helper.ScopeType.ROLE)
            {
                throw new FoundationsException("Invalid Roles.",RoleBL.Validation_err_message_hints["Invalid Roles."]);

            }
            // For WHOLE_ENVIRONMENT, any user ids sent by the client are replaced by the ids of
            // the FULLY_REGISTERED users that UserBL returns for the current user.
            if (clientDtoRequest.ScopeId == Helper.ScopeType.WHOLE_ENVIRONMENT)
            {
                Request_GetUsers_UserStatus request = new Request_GetUsers_UserStatus();
                request.UserStatus = Helper.UserStatus.FULLY_REGISTERED.ToString();
                List<DTO_UserTable> dtoList = UserBL.GetUsers_UserStatusList(request, currentUser);
                clientDtoRequest.SelectedUsers = dtoList.Select(x => x.Id).ToList();
                if (clientDtoRequest.SelectedUsers == null || clientDtoRequest.SelectedUsers.Count < 0)
                {
                    throw new FoundationsException(HttpStatusCode.NotFound, " USERS NOT FOUND", UserBL.Validation_err_message_hints[" USERS NOT FOUND"]);

                }
            }
            // For ROLE scope, the users of each role are appended to whatever ids the client
            // already sent, so hand-picked users and role members are combined.
            if (clientDtoRequest.RoleIds.Count > 0 && clientDtoRequest.ScopeId == Helper.ScopeType.ROLE)
            {
                foreach (int roleid in clientDtoRequest.RoleIds)
                {
                    clientDtoRequest.SelectedUsers.AddRange(UserBL.GetUsers_RoleList(roleid));

                }
                // Distinct drops users who sit in several roles or were also picked by hand; for
                // example, roles 3 and 7 both holding user 12 leave 12 in the list once.
                clientDtoRequest.SelectedUsers = clientDtoRequest.SelectedUsers.Distinct().ToList();
                if (clientDtoRequest.SelectedUsers == null || clientDtoRequest.SelectedUsers.Count < 0)
                {
                    throw new FoundationsException(HttpStatusCode.NotFound, "No Users found for the role.", UserBL.Validation_err_message_hints["No Users found for the role."]);

                }
            }

            // Check selected users for the run
            if (clientDtoRequest.SelectedUsers == null || clientDtoRequest.SelectedUsers.Count < 0)
            {
                throw new FoundationsException("USER NOT SELECTED", UserBL.Validation_err_message_hints["USER NOT SELECTED"]);

            }
            // The mapping also converts RunDetail and every report entry, so a body without
            // RunDetail ends here in a 404 from the mapping helpers.
            DTO_AutoTest dtoRequest = MapAutoTestApiDTOtoDTO(clientDtoRequest);
            // INSERT is passed with -1 as the run id for a new record and INACTIVE as the starting
            // status; the returned value is used as the new run id, and a negative value is
            // treated as a failed insert.
            var runId = AutoTestBL.LogRunDetails(currentUser.Id, Helper.OperationType.INSERT, -1, Helper.AutoTestStatus.INACTIVE, dtoRequest);
            if (runId < 0)
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "New run creation failed.", AutoTestBL.Validation_err_message_hints["New run creation failed."]);
            }
            // Only a positive id is audited, traced and launched; a result of exactly 0 skips this
            // block but still reaches the lookup below.
            if (runId > 0)
            {
                var scopeName = Enum.GetName(typeof(Helper.ScopeType), clientDtoRequest.ScopeId);
                // For example, run 42 named Nightly with WHOLE_ENVIRONMENT scope gives "AutoTest
                // RunId: 42 | Run Name: Nightly for Scope: WHOLE_ENVIRONMENT executed by "
                // followed by the user's full name.
                string runAuditString = string.Format("AutoTest RunId: {0} | Run Name: {1} for Scope: {2} executed by {3}", runId, clientDtoRequest.RunName, scopeName, currentUser.FullName.ToString());
                AuditBL.AddAudit(currentUser, AuditType.MENU,runAuditString);
                TracerHelper.Info(runAuditString, "Platform", "RunAutoTest");
                // The task is started and never awaited, so the HTTP response returns while
                // RunQATool is still working, and exceptions thrown inside it do not reach this
                // request.
                var task = new Task(() => AutoTestBL.RunQATool(dtoRequest, runId, currentUser.Id));
                task.Start();
            }

            // The response is read back from storage with run details, so its counters and report
            // lists show whatever is stored at the moment of this read, which happens right after
            // the task starts.
            AutoTestApiDTO_AutoTest responseDto = MapDTOAutoTesttoAPIDTO(AutoTestBL.GetRunDetailsWithId(runId, isRunDetails: true));
            return responseDto;


        }
        /// <summary>
        /// Converts a stored run to its API shape. Null SuccessReports, FailedReports or
        /// InCompleteReports become empty lists, while a null run, null RunDetail or null report
        /// entry throws a 404.
        /// </summary>
        private AutoTestApiDTO_AutoTest MapDTOAutoTesttoAPIDTO(DTO_AutoTest autotest)
        {
            if (autotest != null)
            {
                AutoTestApiDTO_AutoTest responseDto = new AutoTestApiDTO_AutoTest
                {

                    RunId = autotest.RunId,
                    RunName = autotest.RunName,
                    TotalReports = autotest.TotalReports,
                    IsForceLogging = autotest.IsForceLogging,
                    IsRunDrillThru = autotest.IsRunDrillThru,
                    RoleIds = autotest.RoleIds,
                    ScopeId = autotest.ScopeId,
                    SelectedUsers = autotest.SelectedUsers,
                    TotalReportsFailed = autotest.TotalReportsFailed,
                    TotalReportsInProgress = autotest.TotalReportsInProgress,
                    TotalReportsSuccess = autotest.TotalReportsSuccess,
                    RunDetail = MapRunDetailsDTOtoApiDTO(autotest.RunDetail),
                    SuccessReports = autotest.SuccessReports == null ? new List<AutoTestApiDTO_Report>() : autotest.SuccessReports.Select(r => MapReportDTOtoApiDTO(r)).ToList(),
                    FailedReports = autotest.FailedReports == null ? new List<AutoTestApiDTO_Report>() : autotest.FailedReports.Select(r => MapReportDTOtoApiDTO(r)).ToList(),
                    InCompleteReports = autotest.InCompleteReports == null ? new List<AutoTestApiDTO_Report>() : autotest.InCompleteReports.Select(r => MapReportDTOtoApiDTO(r)).ToList(),
                };
                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }



        }
        /// <summary>
        /// Copies the four report fields; it is called once for each entry of the three report
        /// lists.
        /// </summary>
        private AutoTestApiDTO_Report MapReportDTOtoApiDTO(DTO_Report report)
        {
            if (report != null)
            {
                AutoTestApiDTO_Report responseDto = new AutoTestApiDTO_Report
                {
                    VisualUnitId = report.VisualUnitId,
                    ErrorMessage = report.ErrorMessage,
                    VisualUnitName = report.VisualUnitName,

                    WorkspaceId = report.WorkspaceId,


                };
                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }

        }
        /// <summary>
        /// Copies the stored run record field by field, including its key, foreign ids, Guid and
        /// start and end timestamps; a null record fails the whole mapping with 404.
        /// </summary>
        private AutoTestApiDTO_RunDetail MapRunDetailsDTOtoApiDTO(DTO_RunDetail runDetail)
        {
            if (runDetail != null)
            {

                AutoTestApiDTO_RunDetail responseDto = new AutoTestApiDTO_RunDetail
                {
                    _key = runDetail._key,
                    fk_scopeId = runDetail.fk_scopeId,
                    fk_statusId = runDetail.fk_statusId,
                    fk_userId = runDetail.fk_userId,
                    Guid = runDetail.Guid,
                    RunName = runDetail.RunName,
                    ts_end = runDetail.ts_end,
                    ts_start = runDetail.ts_start,
                };
                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }
        }
        /// <summary>
        /// Maps the incoming request the other way. RoleIds and SelectedUsers are assigned as the
        /// same list objects, so the business DTO carries the SelectedUsers built in RunAutoTest.
        /// Absent report lists become empty lists.
        /// </summary>
        private DTO_AutoTest MapAutoTestApiDTOtoDTO(AutoTestApiDTO_AutoTest clientDtoRequest)
        {
            if (clientDtoRequest != null)
            {
                DTO_AutoTest responseDto = new DTO_AutoTest
                {
                    RunId = clientDtoRequest.RunId,
                    RunName = clientDtoRequest.RunName,
                    TotalReports = clientDtoRequest.TotalReports,
                    IsForceLogging = clientDtoRequest.IsForceLogging,
                    IsRunDrillThru = clientDtoRequest.IsRunDrillThru,
                    RoleIds = clientDtoRequest.RoleIds,
                    ScopeId = clientDtoRequest.ScopeId,
                    SelectedUsers = clientDtoRequest.SelectedUsers,
                    TotalReportsFailed = clientDtoRequest.TotalReportsFailed,
                    TotalReportsInProgress = clientDtoRequest.TotalReportsInProgress,
                    TotalReportsSuccess = clientDtoRequest.TotalReportsSuccess,

                };

                // RunDetail is mapped after the initializer; a null RunDetail in the request
                // throws 404 from MapRunDetailsApiDTOtoDTO.
                responseDto.RunDetail = MapRunDetailsApiDTOtoDTO(clientDtoRequest.RunDetail);
                responseDto.SuccessReports = clientDtoRequest.SuccessReports != null ? clientDtoRequest.SuccessReports.AsEnumerable().Select(r => MapReportApiDTOtoDTO(r)).ToList() : new List<DTO_Report>();
                responseDto.FailedReports = clientDtoRequest.FailedReports != null ? clientDtoRequest.FailedReports.AsEnumerable().Select(r => MapReportApiDTOtoDTO(r)).ToList() : new List<DTO_Report>();
                responseDto.InCompleteReports = clientDtoRequest.InCompleteReports != null ? clientDtoRequest.InCompleteReports.AsEnumerable().Select(r => MapReportApiDTOtoDTO(r)).ToList() : new List<DTO_Report>();

                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }

        }
        /// <summary>
        /// The same field copy as MapRunDetailsDTOtoApiDTO, in the opposite direction.
        /// </summary>
        private DTO_RunDetail MapRunDetailsApiDTOtoDTO(AutoTestApiDTO_RunDetail runDetail)
        {
            if (runDetail != null)
            {

                DTO_RunDetail responseDto = new DTO_RunDetail
                {
                    _key = runDetail._key,
                    fk_scopeId = runDetail.fk_scopeId,
                    fk_statusId = runDetail.fk_statusId,
                    fk_userId = runDetail.fk_userId,
                    Guid = runDetail.Guid,
                    RunName = runDetail.RunName,
                    ts_end = runDetail.ts_end,
                    ts_start = runDetail.ts_start,
                };
                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }
        }
        private DTO_Report MapReportApiDTOtoDTO(AutoTestApiDTO_Report report)
        {
            if (report != null)
            {
                DTO_Report responseDto = new DTO_Report
                {
                    VisualUnitId = report.VisualUnitId,
                    ErrorMessage = report.ErrorMessage,
                    VisualUnitName = report.VisualUnitName,

                    WorkspaceId = report.WorkspaceId,


                };
                return responseDto;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Autotest object not found.", AutoTestBL.Validation_err_message_hints["Autotest object not found."]);
            }

        }

        /// <summary>
        /// Reads the RunCount app setting, with "10" passed as its default, casts it to int and
        /// hands it to AutoTestBL.GetAllRunDetails; if any returned run lacks RunDetail, the whole
        /// list fails with 404.
        /// </summary>
        [Route("Runs")]
        [HttpGet]
        [RequiresAuthentication]
        public List<AutoTestApiDTO_AutoTest> GetAllRunDetails()
        {

            List<AutoTestApiDTO_AutoTest> result = new List<AutoTestApiDTO_AutoTest>();
            List<DTO_AutoTest> dtoList = new List<DTO_AutoTest>();
            var runCount = (int)AppSettingBL.GetAppSettingValue("RunCount", "10", false);
            dtoList = AutoTestBL.GetAllRunDetails(runCount);
            result = dtoList.Select(r => MapDTOAutoTesttoAPIDTO(r)).ToList();
            return result;
        }

        /// <summary>
        /// Ids of 0 or below are rejected before any lookup; otherwise the full run with its report
        /// lists is returned, or a 404 comes from the mapper when the lookup gives null.
        /// </summary>
        [Route("Run/Details/{runId}")]
        [HttpGet]
        [RequiresAuthentication]
        public AutoTestApiDTO_AutoTest GetRunDetailsWithId(int runId)
        {
            if (runId <= 0)
            {
                throw new FoundationsException("Invalid RunId", "Please try again after sometime");
            }
            AutoTestApiDTO_AutoTest dto = MapDTOAutoTesttoAPIDTO(AutoTestBL.GetRunDetailsWithId(runId, isRunDetails: true));

            return dto;
        }
        /// <summary>
        /// Looks up the visual unit named "AutoTest Run History" and the dashboard named "System"
        /// and returns both ids; a missing visual unit gives 404 Not Available.
        /// </summary>
        [Route("AutoTestVu")]
        [HttpGet]
        [RequiresAuthentication]
        public AutoTestApiDTO_autoTestVU GetAutoTestVu()
        {
            var vuId = VisualUnitBL.GetVisualUnit("AutoTest Run History");
            var dashboardId = DashBoardBL.GetDashBoardByName("System");
            if (vuId != null)
            {
                AutoTestApiDTO_autoTestVU autotestVu = new AutoTestApiDTO_autoTestVU
                {
                    vuId = vuId.VisualUnitId,
                    dashboardId = dashboardId.DashBoardId
                };
                return autotestVu;
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "Not Available", "AutoTest Not available");
            }
        }
    }
}
