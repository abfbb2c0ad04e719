/*
 * Exposes HTTP endpoints that resolve the signed-in user from the request, call static
 * business-layer classes for dashboards, visual units, stat cases, patient procedures, financial
 * transactions and case notes, and map the results into API response DTOs. Most of the older POST
 * actions fill a FoundationsResponse object and then wrap it in an API DTO, catching exceptions,
 * logging them through ErrorHandler.UIHandleError and reporting a status code instead of
 * rethrowing. The case endpoints guarded by READ_CASE or WRITE_CASE check case ids and throw
 * FoundationsException on bad input, or catch it and report it in a Success/Message response. The
 * controller keeps no fields, so actions share no state and need no call order.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using PresentationLayer.APIDTOs;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using System.Text.Json;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Collections.Generic;
using System;
using System.Linq;
using IdentityModel.Client;
using System.Net.Http.Headers;
using System.Text;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
namespace ValtaTo.API.V3
{
    /// <summary>
    /// The route prefix applies to every action below, and each action adds its own segment, so
    /// RunActivePanel is reached at API/v3/ActivePanel/RunActivePanel.
    /// </summary>
    [ApiController]
    [Route("API/v3/ActivePanel")]
    public class ActivePanelController : ControllerBase
    {
        /// <summary>
        /// Returns the UI element list for one form field name, built by DimensionBL for the
        /// signed-in user. Only the try path replaces the empty DTO created first, so a failure
        /// returns that empty DTO.
        /// </summary>
        [Route("UIList")]
        [HttpPost]
        [RequiresAuthentication]
        public ApiDto_UI_ElementList GetUIList([FromForm] FoundationsRequest.GetFieldValueList clientDtoRequest)
        {
            ApiDto_UI_ElementList ApiDtoResponse = new ApiDto_UI_ElementList();
            FoundationsResponse.UI_ElementList clientDtoResponse = new FoundationsResponse.UI_ElementList();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;
                // The field name comes from the form-bound request. The signed-in user is passed
                // so the business layer can scope the list to that user.
                clientDtoResponse.elementList = BusinessLayer.DimensionBL.GetDimensionList_UI(clientDtoRequest.fieldname, signedInUser);
                ApiDtoResponse = new ApiDto_UI_ElementList(clientDtoResponse);
            }
            catch (Exception exc)
            {
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;
                clientDtoResponse.status.OperationStatus = DataTransferObjects.MessageStatus.StatusType.ERROR;

                // Errors are logged against the user's last name here, while most other actions in
                // this controller pass FullName.
                ErrorHandler.UIHandleError(exc, signedInUser.LastName);
            }
            return ApiDtoResponse;
        }
        /// <summary>
        /// Runs one visual unit as a stat-case form and returns its data together with the HTML for
        /// its actions section. A Forbidden status carried in an exception's Data is turned into a
        /// token error; any other failure still returns an actions section plus a generic message.
        /// </summary>
        [Route("RunActivePanel")]
        [HttpPost]
        [RequiresAuthentication]
        public ApiDtoRunActivePanel RunActivePanel([Microsoft.AspNetCore.Mvc.FromBody] FoundationsRequest.RunActivePanelWithId reqRunVUData)
        {
            FoundationsResponse.RunActivePanel clientDtoResponse = new FoundationsResponse.RunActivePanel();
            ApiDtoRunActivePanel ApiDtoResponse = new ApiDtoRunActivePanel();
            // These stay null until loaded, so the catch block can tell how far the try block got
            // and can still pass visualUnit and the dashboard's privacy settings on.
            DTO_DashBoard websiteDTO = null;
            DTO_VisualUnit visualUnit = null;
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            StringBuilder sbUIActions = new StringBuilder();
            //Visualunit UIActions
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;
                clientDtoResponse.userContext = signedInUser;

                // A dashboard id of -1 means no dashboard. websiteDTO then stays null, and the
                // actions section falls back to PrivacyLock.None and a null AppGUID.
                if (reqRunVUData.dashBoardId != -1)
                    websiteDTO = BusinessLayer.DashBoardBL.GetDashBoard(reqRunVUData.dashBoardId, "");

                visualUnit = VisualUnitBL.GetVisualUnit(reqRunVUData.visualUnitId, signedInUser);
                clientDtoResponse = AP_StatCaseManagerBL.RunStatCase_Form(visualUnit, signedInUser, reqRunVUData);
                clientDtoResponse.vuDetails = visualUnit;
                clientDtoResponse.viewerType = VisualUnitViewerType.STAT_PORTAL;
                // The null-conditional chain lets a missing dashboard give PrivacyLock.None and a
                // null AppGUID instead of a NullReferenceException.
                clientDtoResponse.actionsDisplayAsHtml = AP_StatCaseManagerBL.GetActionsDisplaySection_ActivePanel(visualUnit, clientDtoResponse.userContext, VisualUnitViewerType.STAT_PORTAL, null, 0, null, "No", websiteDTO?.PrivacyLock ?? Utilities.Helper.PrivacyLock.None, websiteDTO?.AppGUID);

                clientDtoResponse.statusCode = OperationStatusCode.Success;
                ApiDtoResponse = new ApiDtoRunActivePanel(clientDtoResponse);
            }
            catch (Exception exc)
            {
                // A Forbidden HttpStatusCode stored under the "HttpStatusCode" key of the
                // exception's Data gets an early return with LMS_InvalidOrMissingToken and no
                // error logging. Any other exception falls through to the generic handling below.
                if (exc.Data != null && exc.Data["HttpStatusCode"] != null
                && (HttpStatusCode)exc.Data["HttpStatusCode"] == HttpStatusCode.Forbidden)
                {
                    clientDtoResponse.displayMessage = "Unauthorized access. Please connect with Foundations Admin to get portal access";
                    clientDtoResponse.statusCode = OperationStatusCode.LMS_InvalidOrMissingToken;
                    ApiDtoResponse = new ApiDtoRunActivePanel(clientDtoResponse);
                    return ApiDtoResponse;
                }

                // The actions section is rebuilt even on failure so the panel still shows its
                // actions. visualUnit may be null here if GetVisualUnit threw, and
                // clientDtoResponse is still the original object if RunStatCase_Form threw.
                clientDtoResponse.actionsDisplayAsHtml = AP_StatCaseManagerBL.GetActionsDisplaySection_ActivePanel(visualUnit, clientDtoResponse.userContext, VisualUnitViewerType.STAT_PORTAL, null, 0, null, "No", websiteDTO?.PrivacyLock ?? Utilities.Helper.PrivacyLock.None, websiteDTO?.AppGUID);
                clientDtoResponse.displayMessage = "Something went wrong. We have informed the support team. Please try the operation again.";
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;

                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
                ApiDtoResponse = new ApiDtoRunActivePanel(clientDtoResponse);
            }

            return ApiDtoResponse;
        }
        /// <summary>
        /// Lists stat cases for a worklist visual unit, filtered by state, accession number and
        /// optionally the claiming user, and adds the actions HTML and a STAT_PORTAL feature flag.
        /// </summary>
        [Route("RunWorklistManager")]
        [HttpPost]
        [RequiresAuthentication]
        public ApoDtoRunGetStatCaseList RunWorklistManager([Microsoft.AspNetCore.Mvc.FromBody] FoundationsRequest.RunActivePanelWithId reqRunVUData)
        {
            FoundationsResponse.RunGetStatCaseList clientDtoResponse = new FoundationsResponse.RunGetStatCaseList();
            // The privacy lock is fixed at PATIENT_TITLE for this action, whatever the dashboard's
            // own PrivacyLock is. Only the dashboard's AppGUID is used.
            Utilities.Helper.PrivacyLock privacyLock = Utilities.Helper.PrivacyLock.PATIENT_TITLE;
            ApoDtoRunGetStatCaseList ApiDtoResponse = new ApoDtoRunGetStatCaseList();
            StringBuilder sbUIActions = new StringBuilder();

            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            // The user and dashboard are loaded outside the try block, so a failure in either
            // escapes this action instead of giving a RecordNotFound response.
            DTO_DashBoard websiteDTO = BusinessLayer.DashBoardBL.GetDashBoard(reqRunVUData.dashBoardId, null);
            string AppGUID = websiteDTO?.AppGUID;
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;
                DTO_VisualUnit visualUnit = BusinessLayer.VisualUnitBL.GetVisualUnit(reqRunVUData.visualUnitId, signedInUser);

                clientDtoResponse.viewerType = VisualUnitViewerType.STAT_PORTAL;
                clientDtoResponse.vuDetails = visualUnit;
                DataTransferObjects.DTO_AP_StatCase caseDTO = new DataTransferObjects.DTO_AP_StatCase();
                caseDTO.state = reqRunVUData.state;
                caseDTO.accessionnumber = reqRunVUData.accessionnumber;
                // The caseDTO works as a filter. When userpersonalized is 0, claimedbyuserid is 0,
                // otherwise it becomes the signed-in user's id, so userpersonalized 1 with user Id
                // 42 gives claimedbyuserid 42.
                caseDTO.claimedbyuserid = reqRunVUData.userpersonalized == 0 ? 0 : signedInUser.Id;
                clientDtoResponse.caselist = AP_StatCaseManagerBL.GetStatCaseList(caseDTO, signedInUser);
                clientDtoResponse.viewerType = VisualUnitViewerType.STAT_PORTAL;
                clientDtoResponse.AllowStatPortal = signedInUser.IsFeatureAllowed(Utilities.Helper.HLOperation.STAT_PORTAL);
                clientDtoResponse.actionsDisplayAsHtml = AP_StatCaseManagerBL.GetActionsDisplaySection_ActivePanel(clientDtoResponse.vuDetails, signedInUser, VisualUnitViewerType.STAT_PORTAL, null, 0, null, "No", privacyLock, AppGUID);
                clientDtoResponse.statusCode = OperationStatusCode.Success;
                clientDtoResponse.status.OperationStatus = DataTransferObjects.MessageStatus.StatusType.SUCCESS;
                ApiDtoResponse = new ApoDtoRunGetStatCaseList(clientDtoResponse);
            }
            catch (Exception exc)
            {
                // If GetVisualUnit threw, vuDetails is still unset when the actions section is
                // rebuilt here.
                clientDtoResponse.actionsDisplayAsHtml = AP_StatCaseManagerBL.GetActionsDisplaySection_ActivePanel(clientDtoResponse.vuDetails, signedInUser, VisualUnitViewerType.STAT_PORTAL, null, 0, null, "No", privacyLock, AppGUID);
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;

                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
                ApiDtoResponse = new ApoDtoRunGetStatCaseList(clientDtoResponse);
            }

            clientDtoResponse.userContext = signedInUser;

            return ApiDtoResponse;
        }

        /// <summary>
        /// Looks up a single stat case by accession number and returns it as a one-item case list,
        /// plus a script that highlights the requesting visual unit's element.
        /// </summary>
        [Route("RunGetStatCase")]
        [HttpPost]
        [RequiresAuthentication]
        public APIDtoRunGetStatCaseList RunGetStatCase([FromBody] FoundationsRequest.RunActivePanelWithId clientDtoRequest)
        {
            APIDtoRunGetStatCaseList ApiDtoResponse = new APIDtoRunGetStatCaseList();
            FoundationsResponse.RunGetStatCaseList clientDtoResponse = new FoundationsResponse.RunGetStatCaseList();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            // The feature check runs before the try block, so an exception from it is not caught
            // here.
            clientDtoResponse.AllowStatPortal = signedInUser.IsFeatureAllowed(Utilities.Helper.HLOperation.STAT_PORTAL);
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;
                StringBuilder sbActions = new StringBuilder();
                DataTransferObjects.DTO_AP_StatCase caseDTO = new DataTransferObjects.DTO_AP_StatCase();
                caseDTO.accessionnumber = clientDtoRequest.accessionnumber;
                // Only the accession number is set on the lookup DTO. All other filter fields keep
                // their defaults.
                DataTransferObjects.DTO_AP_StatCase dto = AP_StatCaseManagerBL.GetStatCase(caseDTO, signedInUser);
                if (dto != null)
                {
                    if (clientDtoResponse.caselist == null)
                        clientDtoResponse.caselist = new List<DTO_AP_StatCase>();
                    clientDtoResponse.caselist.Add(dto);
                    // The visual unit id is joined directly into the script text. visualUnitId 7,
                    // for example, yields a script that calls applyHighlight on the element with
                    // id dashboard_vu_data_7.
                    sbActions.Append("<script>$('#dashboard_vu_data_" + clientDtoRequest.visualUnitId + "').applyHighlight();</script>");
                }
                // When no case is found the builder is empty, so dataDisplayAsHtml becomes an
                // empty string and no highlight script is sent.
                clientDtoResponse.dataDisplayAsHtml = sbActions.ToString();
            }
            catch (Exception exc)
            {
                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;
            }
            clientDtoResponse.userContext = signedInUser;
            ApiDtoResponse = new APIDtoRunGetStatCaseList(clientDtoResponse);
            return ApiDtoResponse;
        }
        /// <summary>
        /// Adds a financial transaction for a patient procedure through PatientBL and returns the
        /// resulting transaction list. A failure instead appends one Fail message result to an
        /// otherwise empty DTO.
        /// </summary>
        [Route("AddFinancialTransactions")]
        [HttpPost]
        [RequiresAuthentication]
        public ApiDto_AddFinancialTransaction AddFinancialTransactions([Microsoft.AspNetCore.Mvc.FromForm] FoundationsRequest.AddFinancialTransaction clientDtoRequest)
        {
            ApiDto_AddFinancialTransaction ApiDtoResponse = new ApiDto_AddFinancialTransaction();
            FoundationsResponse.FinancialTransactions clientDtoResponse = new FoundationsResponse.FinancialTransactions();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;
                Response_AddFinancialTransaction response = BusinessLayer.PatientBL.ProcedureAddFinancialTransaction(clientDtoRequest.ft, signedInUser);
                // Only response.ftlist reaches the API DTO. The status fields set on
                // clientDtoResponse are not part of what is returned.
                ApiDtoResponse = new ApiDto_AddFinancialTransaction(response.ftlist);
            }
            catch (Exception exc)
            {
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;
                clientDtoResponse.status.OperationStatus = DataTransferObjects.MessageStatus.StatusType.ERROR;
                // The client sees the failure through this MessageResult entry. The statusCode and
                // OperationStatus set just above stay on clientDtoResponse.
                ApiDtoResponse.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Miscellaneous.ToString(), "FINANCIAL TRANSACTION NOT ADDED", Status.Fail, string.Empty));

                ErrorHandler.UIHandleError(exc, signedInUser.LastName);
            }
            return ApiDtoResponse;
        }
        /// <summary>
        /// Adds a case note through PatientBL and returns the updated note list, or an empty DTO
        /// carrying a "CASE NOTE NOT ADDED" Fail message if anything throws.
        /// </summary>
        [Route("AddCaseNote")]
        [HttpPost]
        [RequiresAuthentication]
        public Api_CaseNotes AddCaseNote([Microsoft.AspNetCore.Mvc.FromForm] FoundationsRequest.AddCaseNote clientDtoRequest)
        {
            Api_CaseNotes ApiDtoResponse = new Api_CaseNotes();
            FoundationsResponse.CaseNotes clientDtoResponse = new FoundationsResponse.CaseNotes();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            List<DTO_CaseNote> caseNotes = null;
            try
            {
                // The note list is taken from cnlist on the AddCaseNote result, and SignedInUserId
                // is set on the API DTO only after it is constructed.
                caseNotes = BusinessLayer.PatientBL.AddCaseNote(clientDtoRequest.cn, signedInUser).cnlist;
                ApiDtoResponse = new Api_CaseNotes(caseNotes);
                ApiDtoResponse.SignedInUserId = signedInUser.Id;
            }
            catch (Exception exc)
            {
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;
                clientDtoResponse.status.OperationStatus = DataTransferObjects.MessageStatus.StatusType.ERROR;
                ApiDtoResponse.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Miscellaneous.ToString(), "CASE NOTE NOT ADDED", Status.Fail, string.Empty));

                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
            }
            return ApiDtoResponse;
        }
        /// <summary>
        /// Changes one keyed field of a patient procedure and returns a boolean that is true only
        /// when the business layer reports SUCCESS.
        /// </summary>
        [Route("UpdatePatientProcedure")]
        [HttpPut]
        [RequiresAuthentication]
        public PresentationLayer.ApiDTO_Bool UpdatePatientProcedure([Microsoft.AspNetCore.Mvc.FromForm] FoundationsRequest.UpdatePatientProcedure clientDtoRequest)
        {
            PresentationLayer.ApiDTO_Bool ApiDtoResponse = new PresentationLayer.ApiDTO_Bool();
            FoundationsResponse.PatientLookup clientDtoResponse = new FoundationsResponse.PatientLookup();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            try
            {
                clientDtoResponse.SignedInUserId = signedInUser.Id;

                // Only fieldname, newkey, patientkey and procedureid are copied from the form
                // request. The business layer gets the signed-in user separately.
                DTO_Procedure dto = new DataTransferObjects.DTO_Procedure();
                dto.fieldname = clientDtoRequest.fieldname;
                dto.newkey = clientDtoRequest.newkey;
                dto.patientkey = clientDtoRequest.patientkey;
                dto.procedureid = clientDtoRequest.procedureid;

                // The trace line records the patient key and procedure id, so the log shows which
                // record was targeted before the update runs.
                TracerHelper.Info("Updating PatientProcedure P=" + dto.patientkey + " PR=" + dto.procedureid, "Platform", "UpdatePatientProcedure");
                DataTransferObjects.Response_UpdatePatientProcedure response = BusinessLayer.PatientBL.UpdatePatientProcedure(dto, signedInUser);
                // Any status other than SUCCESS, including ERROR, maps to false. If
                // UpdatePatientProcedure throws, Value keeps whatever the freshly constructed DTO
                // holds.
                if (response.Status.OperationStatus == ValtaTo.DataTransferObjects.MessageStatus.StatusType.SUCCESS)
                {
                    ApiDtoResponse.Value = true;
                }
                else
                {
                    ApiDtoResponse.Value = false;
                }
            }
            catch (Exception exc)
            {
                clientDtoResponse.statusCode = OperationStatusCode.RecordNotFound;
                clientDtoResponse.status.OperationStatus = DataTransferObjects.MessageStatus.StatusType.ERROR;

                ErrorHandler.UIHandleError(exc, signedInUser.LastName);
            }
            return ApiDtoResponse;
        }

        /// <summary>
        /// Needs WRITE_CASE authorization. It returns a new case id from the business layer without
        /// touching the request or user, and has no local error handling.
        /// </summary>
        [Route("GenerateCaseGuid")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.WRITE_CASE }, true)]
        public ApiDTO_NTSpCaseGuid GenerateCaseGuid()
        {
            ApiDTO_NTSpCaseGuid apiResponse = new ApiDTO_NTSpCaseGuid();
            apiResponse.CaseId = AP_StatCaseManagerBL.GenerateCaseId();
            return apiResponse;
        }

        /// <summary>
        /// Gathers every lookup list the NTSP case form needs in one response, plus three
        /// configuration values resolved at request time. Needs READ_CASE authorization.
        /// </summary>
        [Route("NTSPElements")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.READ_CASE }, true)]
        public ApiDTO_NTSPUI_ElementList GetNTSPUIElements()
        {
            ApiDTO_NTSPUI_ElementList dtoResponse = new ApiDTO_NTSPUI_ElementList();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_NTSPUI_ElementList response = AP_StatCaseManagerBL.GetNTSPUI_ElementList();

            dtoResponse.Thrombolytic = response.Thrombolytic;
            dtoResponse.ConsultServices = response.ConsultServices;
            dtoResponse.Diagnosis = response.Diagnosis;
            dtoResponse.Facilities = response.Facilities;
            dtoResponse.PatientLocations = response.PatientLocations;
            dtoResponse.Outcome = response.Outcome;
            dtoResponse.Consultants = response.Consultants;
            dtoResponse.Symptoms = response.Symptoms;
            dtoResponse.CallerPosition = response.CallerPosition;
            dtoResponse.Sex = response.Sex;
            dtoResponse.HandOffCriteria = response.HandOffCriteria;
            dtoResponse.FollowUp = response.FollowUp;
            dtoResponse.EEGType = response.EEGType;
            dtoResponse.Contact = response.Contact;
            dtoResponse.ServiceTitleMapping = response.ServiceTitleMapping;
            dtoResponse.ConsultantTypes = response.ConsultantTypes;
            dtoResponse.ASDGiven = response.ASDGiven;
            dtoResponse.Consultants24Hr = response.Consultants24Hr;

            dtoResponse.SymptomServiceMapping = response.SymptomServiceMapping;
            // The two fetcher ids are looked up by OCV setting name on every call, so changes to
            // those settings show up without a restart of this controller.
            dtoResponse.PatientFetcherProcId = OCVSettingsBL.GetOCVIdByName("NTSPPatientObjectFetcher");
            // The setting falls back to "-1", so a missing ConsultServiceMetadata gives -1. A
            // value that is not an integer makes int.Parse throw FormatException, and nothing here
            // catches it.
            dtoResponse.ConsultServiceMetadataId = int.Parse(AppSettingBL.GetAppSetting("ConsultServiceMetadata", "-1", false));
            dtoResponse.FacilityFetcherProcId = OCVSettingsBL.GetOCVIdByName("NTSPFacilityObjectFetcher");

            dtoResponse.MRSStatus = response.MRSStatus;
            dtoResponse.CallAttempts = response.CallAttempts;
            dtoResponse.Impacts = response.Impacts;
            dtoResponse.TypeOfIssue = response.TypeOfIssue;
            dtoResponse.IssueStatus = response.IssueStatus;

            return dtoResponse;
        }

        /// <summary>
        /// Builds the full detail payload for one case: its form key-values, nurse notes newest
        /// first, provider notes grouped by provider case, and its symptoms. Needs READ_CASE
        /// authorization.
        /// </summary>
        [HttpGet]
        [RequiresAuthentication]
        [Route("GetCaseDetails")]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.READ_CASE }, true)]
        public HLResponse GetNTSPCase(string caseId) {

            // A null or empty id is rejected with BadRequest before any lookup. The hint text
            // comes from the business layer's validation-hint dictionary under the "Invalid Case
            // ID" key.
            if (string.IsNullOrEmpty(caseId)) {
                throw new FoundationsException(HttpStatusCode.BadRequest
                    , "Invalid Case ID"
                    , AP_StatCaseManagerBL.Validation_err_message_hints["Invalid Case ID"]);
            }

            HLResponse apiResponse = new HLResponse() ;
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            List<KeyValueItem> apiResponseData = AP_StatCaseManagerBL.GetCaseDetails(caseId);

            ApiDTO_NTSPformKV formData = new ApiDTO_NTSPformKV();
            formData.FormData = apiResponseData;

            // Only notes of type "NurseNote" are fetched. They are then ordered by creation time,
            // newest first.
            List<DTO_NTSPCaseNote> nurseNotes = AP_StatCaseManagerBL.GetCaseNotes(caseId, new List<string> { "NurseNote" });
            //Sort nurse notes in descending order based on timestamp
            List<DTO_NTSPCaseNote> notes = nurseNotes.OrderByDescending(x => x.ts_CreationDateTime).ToList(); ;
            List<ApiDTO_CaseComments> responseProviderCaseNotes = new List<ApiDTO_CaseComments>();
            if (notes != null && notes.Count() > 0)
            {
                foreach (var itm in notes)
                {
                    // Each note makes its own UserBL.GetUserById call to get the poster's full
                    // name, so N notes cost N user lookups.
                    ApiDTO_CaseComments note = new ApiDTO_CaseComments
                    {
                        CaseId = itm.CaseId,
                        Note = itm.Note,
                        PostedByUserId = itm.PostedByUserId,
                        PosterByUserFullName = UserBL.GetUserById(itm.PostedByUserId, false).FullName,
                        ts_CreationDateTime = itm.ts_CreationDateTime,
                        Id = itm.Id,
                        NoteType = itm.NoteType,
                        ExamCompleted = itm.ExamCompleted,
                    };
                    responseProviderCaseNotes.Add(note);
                }
            }
            // The nurse notes are added as one key-value entry whose Value is the whole comment
            // list.
            formData.FormData.Add(new KeyValueItem { key = "Notes", Value = responseProviderCaseNotes });

            // Provider notes come back as case objects, each with its own ProviderCaseNotes
            // collection, fetched with the "ProviderNote" type.
            List<DTO_NTSPCase> providerNotes = AP_StatCaseManagerBL.GetProviderNotes(caseId, new List<string> { "ProviderNote" });
            List<ApiDTO_NTSPCase> responseCases = new List<ApiDTO_NTSPCase>();
            if (providerNotes != null)
            {
                foreach (var itm in providerNotes)
                {
                    // A new list is assigned instead of clearing the old one, because the old list
                    // is already the Value of the "Notes" entry and clearing it would empty the
                    // nurse notes.
                    responseProviderCaseNotes = new List<ApiDTO_CaseComments>();
                    ApiDTO_NTSPCase responseCase = new ApiDTO_NTSPCase();
                    responseCase.CaseId = itm.CaseId;
                    responseCase.ParentCaseId = itm.ParentCaseId;
                    responseCase.fk_ConsultService = itm.fk_ConsultService;
                    responseCase.fk_FollowUp = itm.fk_FollowUp;
                    if (itm.ProviderCaseNotes != null && itm.ProviderCaseNotes.Count() > 0)
                    {
                        foreach (var pItm in itm.ProviderCaseNotes)
                        {
                            ApiDTO_CaseComments note = new ApiDTO_CaseComments
                            {
                                CaseId = pItm.CaseId,
                                Note = pItm.Note,
                                PostedByUserId = pItm.PostedByUserId,
                                PosterByUserFullName = UserBL.GetUserById(pItm.PostedByUserId, false).FullName,
                                ts_CreationDateTime = pItm.ts_CreationDateTime,
                                Id = pItm.Id,
                                NoteType = pItm.NoteType,
                                ExamCompleted = pItm.ExamCompleted
                            };
                            responseProviderCaseNotes.Add(note);
                        }
                    }
                    // Each provider case's notes are sorted newest first on their own, not across
                    // cases.
                    responseCase.ProviderCaseNotes = responseProviderCaseNotes.OrderByDescending(x => x.ts_CreationDateTime).ToList();
                    // The check is case-insensitive through ToLower, and the first occurrence
                    // wins. If "ab1" is already in the list, a later case with id "AB1" is dropped
                    // along with its notes.
                    bool exists = responseCases.Where(x => x.CaseId.ToLower().Equals(responseCase.CaseId.ToLower())).Count() > 0;
                    if (!exists)
                        responseCases.Add(responseCase);
                }
            }
            formData.FormData.Add(new KeyValueItem { key = "ProviderNotes", Value = responseCases });
            // Symptoms go on a separate property of the form DTO, not into the FormData key-value
            // list.
            formData.Symptoms = AP_StatCaseManagerBL.GetCaseSymptoms(caseId);

            apiResponse.data = formData;
            return apiResponse;
        }


        /// <summary>
        /// Saves the posted case form key-values for the signed-in user. Needs WRITE_CASE
        /// authorization.
        /// </summary>
        [Route("SaveNTSPCase")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.WRITE_CASE }, true)]
        public HLResponse SaveNTSPCase([FromBody] ApiDTO_NTSPformKV request)
        {
            HLResponse apiResponse = new HLResponse();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);
            int response = -1;

            try
            {
                response = AP_StatCaseManagerBL.SaveCase( request.FormData, signedInUser);
                // SaveCase's integer result decides the message: any value above 0 counts as
                // saved, and 0 or a negative value gives the failure message with the status code
                // left unset.
                apiResponse.statusMessage = response > 0 ? "Case saved successfully." : "Failed to save case.";
            }
            catch(Exception ex)
            {
                // Exceptions are not rethrown. The client gets BadRequest plus the exception's own
                // message appended to the text.
                apiResponse.statusCode = HttpStatusCode.BadRequest;
                apiResponse.statusMessage = "Failed to save a case. API Error : " + ex.Message;
            }
            return apiResponse;
        }

        /// <summary>
        /// The controller declares no fields, so this constructor only has to exist and sets
        /// nothing up.
        /// </summary>
        public ActivePanelController() { }

        /// <summary>
        /// Stores a comment on a case and returns it with the poster's full name. Needs WRITE_CASE
        /// authorization.
        /// </summary>
        [Route("SaveComments")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.WRITE_CASE }, true)]
        public ApiDTO_CaseComments SaveComments([FromBody] ApiDTO_CaseComments request)
        {
            ApiDTO_CaseComments apiResponse = new ApiDTO_CaseComments();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            DTO_NTSPCaseNote note = new DTO_NTSPCaseNote();
            note.CaseId = request.CaseId;
            // The poster, timestamp and note type are set on the server. From the request only
            // CaseId, tzCode and Note are used.
            note.PostedByUserId = signedInUser.Id;
            // DateTime.Now is the server's local time. tzCode from the request is stored beside it
            // and not applied to the time here.
            note.ts_CreationDateTime = DateTime.Now;
            note.tzCode = request.tzCode;
            note.NoteType = "Comment";
            note.Note = request.Note;
            DTO_NTSPCaseNote response = AP_StatCaseManagerBL.SaveCaseNote(note);
            // When SaveCaseNote returns null, the caller gets an ApiDTO_CaseComments with no
            // fields filled in and no error status.
            if (response != null)
            {
                apiResponse.CaseId = response.CaseId;
                apiResponse.PostedByUserId = response.PostedByUserId;
                apiResponse.ts_CreationDateTime = response.ts_CreationDateTime;
                apiResponse.Id = response.Id;
                apiResponse.PosterByUserFullName = UserBL.GetUserById(response.PostedByUserId, false).FullName;
                apiResponse.NoteType = "Comment";
                apiResponse.Note = response.Note;
            }
            return apiResponse;
        }

        /// <summary>
        /// Returns all "Comment" notes for a case in the order GetCaseNotes gives them; unlike the
        /// nurse notes in GetNTSPCase, they are not re-sorted here. Needs READ_CASE authorization.
        /// </summary>
        [HttpGet]
        [RequiresAuthentication]
        [Route("GetCaseComments")]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.READ_CASE }, true)]
        public List<ApiDTO_CaseComments> GetCaseComments(string caseId)
        {
            // 1) Validate
            if (string.IsNullOrEmpty(caseId))
            {
                throw new FoundationsException(HttpStatusCode.BadRequest,
                    "Invalid Case ID",
                    AP_StatCaseManagerBL.Validation_err_message_hints["Invalid Case ID"]);
            }

            List<ApiDTO_CaseComments> apiResponse = new List<ApiDTO_CaseComments>();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            // Only the "Comment" type is requested, so nurse and provider notes on the same case
            // are left out.
            List<DTO_NTSPCaseNote> notes = AP_StatCaseManagerBL.GetCaseNotes(caseId, new List<string> { "Comment" });
            if (notes != null && notes.Count() > 0)
            {
                foreach (var itm in notes)
                {
                    // ExamCompleted is not copied here, unlike the note mapping in GetNTSPCase.
                    // Each note still costs one user lookup for the poster's name.
                    ApiDTO_CaseComments note = new ApiDTO_CaseComments();
                    note.CaseId = itm.CaseId;
                    note.Note = itm.Note;
                    note.PostedByUserId = itm.PostedByUserId;
                    note.PosterByUserFullName = UserBL.GetUserById(itm.PostedByUserId, false).FullName;
                    note.ts_CreationDateTime = itm.ts_CreationDateTime;
                    note.Id = itm.Id;
                    note.NoteType = "Comment";
                    apiResponse.Add(note);
                }
            }
            return apiResponse;
        }

        /// <summary>
        /// Sets or clears a case's parent link. A null or empty ParentCaseId means unlink, and
        /// linking a case to itself is refused.
        /// </summary>
        [Route("LinkCaseToParent")]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.WRITE_CASE }, true)]
        public ApiDTO_LinkCaseResponse LinkCaseToParent([FromBody] ApiDTO_LinkCaseRequest request)
        {
            ApiDTO_LinkCaseResponse apiResponse = new ApiDTO_LinkCaseResponse();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            try
            {
                // Validate case IDs
                if (string.IsNullOrEmpty(request.CaseId))
                {
                    throw new FoundationsException(HttpStatusCode.BadRequest,
                        "Invalid Case ID",
                        AP_StatCaseManagerBL.Validation_err_message_hints["Invalid Case ID"]);
                }

                bool unlinking = string.IsNullOrEmpty(request.ParentCaseId);
                // The comparison ignores case, so CaseId "A1" with ParentCaseId "a1" is rejected
                // as a self-link.
                if (!unlinking && request.CaseId.Equals(request.ParentCaseId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FoundationsException(HttpStatusCode.BadRequest,
                        "SELF_LINK_NOT_ALLOWED",
                        "A case cannot be linked to itself");
                }

                // Update the ParentCaseID in the database
                // Empty string = unlink, non-empty = link
                bool success = AP_StatCaseManagerBL.LinkCaseToParent(request.CaseId, request.ParentCaseId ?? string.Empty, signedInUser);

                // CaseId and ParentCaseId are echoed back in both branches, with a null parent
                // normalized to an empty string. Only Success and Message differ.
                if (success)
                {
                    apiResponse.Success = true;
                    apiResponse.CaseId = request.CaseId;
                    apiResponse.ParentCaseId = request.ParentCaseId ?? string.Empty;
                    apiResponse.Message = unlinking ? "Case successfully unlinked from parent" : "Case successfully linked to parent case";
                }
                else
                {
                    apiResponse.Success = false;
                    apiResponse.CaseId = request.CaseId;
                    apiResponse.ParentCaseId = request.ParentCaseId ?? string.Empty;
                    apiResponse.Message = unlinking ? "Failed to unlink case" : "Failed to link case to parent";
                }
            }
            catch (FoundationsException fEx)
            {
                // Validation failures thrown above land here, so the client gets the
                // FoundationsException message in a normal response instead of an HTTP error, and
                // the failure is still logged.
                apiResponse.Success = false;
                apiResponse.Message = fEx.Message;
                ErrorHandler.UIHandleError(fEx, signedInUser.FullName);
            }
            catch (Exception exc)
            {
                apiResponse.Success = false;
                apiResponse.Message = "An error occurred while linking the case. Please try again.";
                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
            }

            return apiResponse;
        }

        /// <summary>
        /// Merges one case into another. Needs WRITE_CASE authorization, non-empty source and
        /// target ids that differ ignoring case, and a business-layer result of true.
        /// </summary>
        [Route("MergeCases")]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { Utilities.Helper.HLOperation.WRITE_CASE }, true)]
        public ApiDTO_MergeCaseResponse MergeCases([FromBody] ApiDTO_MergeCaseRequest request)
        {
            ApiDTO_MergeCaseResponse apiResponse = new ApiDTO_MergeCaseResponse();
            DataTransferObjects.DTO_User signedInUser = ControllerHelper.GetLoggedInUser(Request);

            try
            {
                // Validate inputs
                if (string.IsNullOrEmpty(request.SourceCaseId))
                {
                    // The checks run in order (source, target, then self-merge), so a request
                    // missing both ids reports only the missing source.
                    throw new FoundationsException(HttpStatusCode.BadRequest,
                        "INVALID_SOURCE_CASEID",
                        "Source case ID is required");
                }

                if (string.IsNullOrEmpty(request.TargetCaseId))
                {
                    throw new FoundationsException(HttpStatusCode.BadRequest,
                        "INVALID_TARGET_CASEID",
                        "Target case ID is required");
                }

                // The comparison ignores case, so "C9" and "c9" count as the same case and the
                // merge is refused.
                if (request.SourceCaseId.Equals(request.TargetCaseId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FoundationsException(HttpStatusCode.BadRequest,
                        "SELF_MERGE_NOT_ALLOWED",
                        "A case cannot be merged with itself");
                }

                // Perform merge operation
                bool success = AP_StatCaseManagerBL.MergeCases(request.SourceCaseId, request.TargetCaseId, signedInUser);

                // On success the target id is reported as the surviving case. On failure
                // MergedIntoCaseId is set to an empty string.
                if (success)
                {
                    apiResponse.Success = true;
                    apiResponse.SourceCaseId = request.SourceCaseId;
                    apiResponse.TargetCaseId = request.TargetCaseId;
                    apiResponse.MergedIntoCaseId = request.TargetCaseId;
                    apiResponse.Message = $"Case {request.SourceCaseId} successfully merged into {request.TargetCaseId}";
                }
                else
                {
                    apiResponse.Success = false;
                    apiResponse.SourceCaseId = request.SourceCaseId;
                    apiResponse.TargetCaseId = request.TargetCaseId;
                    apiResponse.MergedIntoCaseId = string.Empty;
                    apiResponse.Message = "Failed to merge cases";
                }
            }
            catch (FoundationsException fEx)
            {
                // Any validation failure above lands here, so SourceCaseId and TargetCaseId stay
                // unset and only Success and Message tell the client what happened.
                apiResponse.Success = false;
                apiResponse.Message = fEx.Message;
                ErrorHandler.UIHandleError(fEx, signedInUser.FullName);
            }
            catch (Exception exc)
            {
                apiResponse.Success = false;
                apiResponse.Message = "An error occurred while merging the cases. Please try again.";
                ErrorHandler.UIHandleError(exc, signedInUser.FullName);
            }

            return apiResponse;
        }
    }
}
