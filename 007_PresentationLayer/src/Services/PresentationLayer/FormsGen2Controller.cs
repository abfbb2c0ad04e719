/*
 * Exposes the forms-engine HTTP endpoints under API/v3/FORMENGINE. Each action reads its inputs
 * from request headers, a JSON body or a multipart form. It finds the form definition by exact
 * FormName in the shared FormsGen2BL.Forms list, then hands the work to FormsGen2BL,
 * FormsGen2LocksBL, AbstractionBL, AuditBL and UserBL. Record locks link the calls: Lock and
 * GetFormData return a LockGuid, and the client sends it back in the formLockGuid header to Lock
 * and Unlock, and in the body to PostFormData. Uploaded files go to object storage, and their
 * "guid.extension" key becomes the field value. GetFormData turns that key back into file metadata
 * and a download URL.
 */
using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.PresentationLayer;

using static ValtaTo.Utilities.Helper;
using static ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper;
using ValtaTo.PresentationLayer.ControllerHelpers;


namespace ValtaTo.API.V3
{
    /// <summary>
    /// Forms Controller
    /// </summary>
    [ApiController]
    [Route("API/v3/FORMENGINE")]
    public class FormsGen2Controller : ControllerBase
    {
        /// <summary>
        /// API which acts as a preflight handler CORS request
        /// </summary>
        /// <returns>Return Options 200 response</returns>
        [Route("")]
        [HttpOptions]
        public IActionResult FormsGen2()
        {
            // Writes the CORS preflight headers straight onto the current response. EmptyResult
            // then sends the default 200 with no body.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// To get the Forms which needs to be displayed in a form controller
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpGet, Route("GetCurrentForms")]
        public FormsEngineApiDTO_CurrentForm GetCurrentForms(string location)
        {
            // The location query value goes to the business layer unchanged, so it is null when
            // the query string does not supply it.
            FormsEngineApiDTO_CurrentForm response = new FormsEngineApiDTO_CurrentForm();
            try
            {
                response.CurrentForm = FormsGen2BL.GetCurrentForms(location);
            }
            catch (Exception exp)
            {
                // The inner exception's message is copied into both text arguments. Only its
                // message text is carried into the FoundationsException.
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }
            return response;
        }

        /// <summary>
        /// To get the Forms which needs to be displayed in a form controller
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpGet, Route("GenerateFormSchemas")]
        public FormsEngineApiDTO_CurrentForm GenerateFormDefinitions()
        {
            FormsEngineApiDTO_CurrentForm response = new FormsEngineApiDTO_CurrentForm();
            try
            {
                // Uses the same response DTO as GetCurrentForms; the regenerated definitions are
                // returned in CurrentForm.
                response.CurrentForm = FormsGen2BL.GenerateFormDefinitions();
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }
            return response;
        }


        /// <summary>
        /// To get the checkbox audit messages
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpGet, Route("AuditMessages")]
        public List<ResponseCheckboxAuditMessage> GetAuditMessages()
        {
            try
            {
                // Copies the values of the shared auditMessages collection into a new list. The
                // response is a snapshot of the messages present when this line runs.
                return FormsGen2BL.auditMessages.Values.ToList();
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }
        }


        /// <summary>
        /// Gets a  form status
        /// </summary>
        /// <returns>object containing the Form Status and Pdf name </returns>
        [HttpGet, RequiresAuthentication]
        [Route("Status")]
        public FormsEngineApiDTOResponse_Status GetFormStatus()
        {
            // Takes its inputs from the formName and dataObjectId request headers, not from the
            // query string or body.
            FormsEngineApiDTOResponse_Status response = new FormsEngineApiDTOResponse_Status();
            string formName = string.Empty;
            DTO_FormsEngineFormStatus formData = new DTO_FormsEngineFormStatus();
            DTO_FormsEngineForm formObject = new DTO_FormsEngineForm();
            var httpContext = Request.HttpContext;

            if (httpContext != null)
            {
                // Both headers are optional at this point. Only dataObjectId is checked
                // afterwards, so formName may stay empty.
                if (httpContext.Request.Headers.ContainsKey("formName"))
                    formName = (string)httpContext.Request.Headers["formName"];
                if (httpContext.Request.Headers.ContainsKey("dataObjectId"))
                    formData.dataObjectId = (string)httpContext.Request.Headers["dataObjectId"];
            }
            // An absent or empty dataObjectId header stops the request before any lookup. It
            // raises the same missing-parameters exception used by the other endpoints.
            if (string.IsNullOrEmpty(formData.dataObjectId))
            {
                throw new FoundationsException("Authentication Failed: ", $"Authentication Failed: Missing Parameters", false);
            }

                DTO_FormsEngineResponse_Status resp;
            try {
                // Form definitions are matched by exact, case-sensitive FormName. FirstOrDefault
                // yields null when no definition has that name.
                formObject = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == formName);
                resp = FormsGen2BL.getReportStatus(formData, formObject);
                // Copies each status field by hand from the business DTO to the API DTO. A new
                // status field must be added here to reach the client.
                response.ReportStatus = resp.ReportStatus;
                response.PDFName = resp.PDFName;
                response.StatusId = resp.StatusId;
                response.LastUpdatedOn = resp.LastUpdatedOn;
                response.LastUpdatedBy = resp.LastUpdatedBy;
                response.IsReadOnly = resp.IsReadOnly;
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }


            return response;
        }


        /// <summary>
        /// To toogle form read only status
        /// If the status is locked by a different use, still use is able to toogle our read only
        /// </summary>
        /// <returns>IActionResult </returns>
        [HttpPost]
        [RequiresAuthentication]
        [Route("ToogleReadOnly")]
        public async Task<HLResponse> ToogleReadOnly([FromBody] FormsEngineApiDTO_FormStatus postFormObj)
        {
            // Unlike the header-driven endpoints, this action takes dataObjectId, formName and the
            // requested isReadOnly value from the JSON body.
            HLResponse response = new HLResponse();
            string dataObjectId = string.Empty;
            string formName = string.Empty;
            string formFields = string.Empty;
            string lockGuid = string.Empty;

            // The logged-in user is resolved from the request before any validation. It is
            // attached to formData below for both the toggle and the audit entry.
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            DTO_FormsEngineFormStatus formData = new DTO_FormsEngineFormStatus();
            DTO_FormsEngineForm formObject = new DTO_FormsEngineForm();
            FormsEngineApiDTO_FormStatus responseObj = new FormsEngineApiDTO_FormStatus();
 

            formData.dataObjectId = postFormObj.dataObjectId;
            dataObjectId = postFormObj.dataObjectId;
            formData.isReadOnly = postFormObj.isReadOnly;
            // Looks up the form definition by the posted formName. The result is passed to
            // ToggleReadOnly together with the status object.
            formObject = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == postFormObj.formName);

            // Rejects the call when the body has no dataObjectId, before the business layer is
            // touched.
            if (string.IsNullOrEmpty(formData.dataObjectId))
            {
                throw new FoundationsException("Authentication Failed: ", $"Authentication Failed: Missing Parameters", false);
            }
            try
            {

                formData.formUser = user;
            
                // ToggleReadOnly reports success as a bool. True leads to an audit record and an
                // OK status; false is turned into an exception.
                if (FormsGen2BL.ToggleReadOnly(formData, formObject))
                {
                    string auditMessage = string.Empty;
                    // The audit wording follows the requested flag. With isReadOnly true the
                    // message says the user "has marked" the record; with false it says "has
                    // un-marked".
                    if (formData.isReadOnly)
                    {
                        auditMessage = string.Format("{0} has marked the dataObjectId: {1} as readonly", AuditBL.GetAuditStringForUser(formData.formUser), formData.dataObjectId);
                    }
                    else
                    {
                        auditMessage = string.Format("{0} has un-marked the dataObjectId: {1} as readonly", AuditBL.GetAuditStringForUser(formData.formUser), formData.dataObjectId);
                    }
                    // The audit entry is stored under the PlatformFormView type with no extra
                    // payload.
                    AuditBL.AddAudit(formData.formUser, AuditType.PlatformFormView, auditMessage, null);
                    // The OK status is set only on this success path.
                    response.statusCode = HttpStatusCode.OK;
                }
                else
                {
                    throw new FoundationsException("Internal server error:", "Error to Toggle Forms ReadOnly Section:", false);
                }
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Authentication Failed: ", $"Authentication Failed: Missing Parameters", false);
            }
            return response;
        }



        /// <summary>
        /// To get the forms locked status
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [RequiresAuthentication]
        [Route("Lock")]
        public FormsEngineApiDTO_LockedForm CheckOrGetFormLock()
        {
            HttpContext httpContext = Request.HttpContext;
            string lockGuid = string.Empty;
            string formName = string.Empty;
            string dataObjectId = string.Empty;
            // formLocked defaults to true when no LockedStatus header is sent. When the header is
            // present, Helper.ConvertToBool parses it. The value is passed unchanged as the last
            // argument of CheckOrGetLock.
            bool formLocked = true;
            DTO_FormsEngineFormStatus formData = new DTO_FormsEngineFormStatus();
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            FormsEngineApiDTO_LockedForm response = new FormsEngineApiDTO_LockedForm();


                if (httpContext != null)
                {
                    if (httpContext.Request.Headers.ContainsKey("formName"))
                        formName = (string)httpContext.Request.Headers["formName"];
                    if (httpContext.Request.Headers.ContainsKey("dataObjectId"))
                        dataObjectId = (string)httpContext.Request.Headers["dataObjectId"];
                    // formLockGuid is the guid the client got from an earlier lock call. It lets
                    // the lock layer recognise an existing lock held by this caller.
                    if (httpContext.Request.Headers.ContainsKey("formLockGuid"))
                        lockGuid = (string)httpContext.Request.Headers["formLockGuid"];
                    if (httpContext.Request.Headers.ContainsKey("LockedStatus"))
                        formLocked = Helper.ConvertToBool(httpContext.Request.Headers["LockedStatus"]);
                }

                // The request is refused only when both formName and dataObjectId are empty.
                // Either one alone passes this check.
                if (string.IsNullOrEmpty(formName) && string.IsNullOrEmpty(dataObjectId))
                {
                    throw new FoundationsException("Authentication Failed: ", $"Authentication Failed: Missing Parameters", false);
                }


                Response_Lock lockedData;
                try
                {
                    DTO_FormsEngineForm formObject;
                    // The definition is needed for its TableName, which together with dataObjectId
                    // identifies the record to lock.
                    formObject = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == formName);
                    formData.dataObjectId = dataObjectId;

                    // Returns the current lock holder's id, the lock guid and the expiration time
                    // for the record. The caller's guid, formData and the requested locked state
                    // are passed along.
                    lockedData = FormsGen2LocksBL.CheckOrGetLock(user, formObject.TableName, dataObjectId, lockGuid, formData,  formLocked);


                    // In the response, formLocked means the caller holds the lock. For example,
                    // user 7 asking while user 12 holds it gets false, and LockedByUser shows user
                    // 12's full name.
                    if (lockedData.LockedById == user.Id)
                        response.formLocked = true;
                    else
                        response.formLocked = false;

                    // A second lookup turns the holder's id into the full name shown to the
                    // client.
                    response.LockedByUser = UserBL.GetUserById(lockedData.LockedById).FullName;
                    response.LockGuid = lockedData.LockGuid;
                    response.ExpirationTime = lockedData.ExpirationTime;
                }
                catch (Exception exp)
                {
                    // The error is logged with the user's name before it is wrapped and rethrown.
                    ErrorHandler.UIHandleError(exp, user.FullName);
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
                }

                return response;
            
        }

    



        /// <summary>
        /// Post to DB to Delete Lock
        /// </summary>
        /// <returns>IActionResult </returns>
        [HttpPost]
        [RequiresAuthentication]
        [Route("Unlock")]
        public async Task<HLResponse> UnlockForm()
        {
            HLResponse response = new HLResponse();
            DTO_FormsEngineFormStatus formData = new DTO_FormsEngineFormStatus();
            string lockGuid = string.Empty;
            string formName = string.Empty;
            string dataObjectId = string.Empty;


            // Like Lock, reads formName, dataObjectId and formLockGuid from headers. It also reads
            // an optional buttonClickAudit flag and a comment.
            HttpContext currHTTPContext = Request.HttpContext;
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);

            if (currHTTPContext != null)
            {
                if (currHTTPContext.Request.Headers.ContainsKey("formName"))
                    formName = (string)currHTTPContext.Request.Headers["formName"];
                if (currHTTPContext.Request.Headers.ContainsKey("dataObjectId"))
                    formData.dataObjectId = (string)currHTTPContext.Request.Headers["dataObjectId"];
                if (currHTTPContext.Request.Headers.ContainsKey("formLockGuid"))
                    lockGuid = (string)currHTTPContext.Request.Headers["formLockGuid"];
                // buttonClickAudit and the comment travel on formData into DeleteLock together
                // with the record id.
                if (currHTTPContext.Request.Headers.ContainsKey("buttonClickAudit"))
                    formData.buttonClickAudit = Helper.ConvertToBool(currHTTPContext.Request.Headers["buttonClickAudit"]);
                if (currHTTPContext.Request.Headers.ContainsKey("comment"))
                    formData.formComment = (string)currHTTPContext.Request.Headers["comment"];
            }


            if (string.IsNullOrEmpty(formName) && string.IsNullOrEmpty(dataObjectId))
            {
                throw new FoundationsException("Authentication Failed: ", $"Authentication Failed: Missing Parameters", false);
            }
            else
            {
                try
                {
                    // The definition supplies the TableName under which the lock was taken, so
                    // formName must match the name used when locking.
                    DTO_FormsEngineForm formObject = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == formName);
                    // DeleteLock runs on a thread-pool thread. Awaiting it means its exceptions
                    // surface in the catch below.
                    await Task.Run(() => FormsGen2LocksBL.DeleteLock(user, lockGuid, formObject.TableName, formData.dataObjectId, formData));
                }
                catch (Exception exp)
                {
                    // Failures are not thrown here. They go back in the HLResponse body as an
                    // InternalServerError statusCode and message, and the error is logged.
                    response.statusCode = HttpStatusCode.InternalServerError;
                    response.statusMessage = "Internal server error: " + exp.Message;
                    ErrorHandler.UIHandleError(exp, user.FullName);
                }
            }
            return response;
        }


        /// <summary>
        /// To check whether a form exists and get its definition
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpPost]
        [Route("CheckOrGetForm")]
        public FormsEngineApiDTO_Form CheckOrGetForm([FromBody] FormsEngineApiDTO_CheckForm formData)
        {
            string path = string.Empty;
            string fileContent = string.Empty;
            // The schema file path is the schema folder plus FormName plus ".js". For example,
            // FormName "Intake" gives <folder>/Intake.js.
            path = System.IO.Path.Combine(FormsGen2BL.FormSchemaFolder(), formData.FormName + ".js");


            FormsEngineApiDTO_Form formEngineFormObj = new FormsEngineApiDTO_Form();

            // Builds the response from the matching definition in FormsGen2BL.Forms. The
            // constructor receives null when no name matches.
            formEngineFormObj = new FormsEngineApiDTO_Form(FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == formData.FormName));

            // formExists is the string "true" or "false", not a bool. It reflects only whether the
            // schema file exists on disk.
            formEngineFormObj.formExists = "true";

            if (!System.IO.File.Exists(path))
            {
                formEngineFormObj.formExists = "false";
            }
            // Raises the missing-parameters exception only when both FormName and dataObjectId are
            // empty.
            if (string.IsNullOrEmpty(formData.FormName) && string.IsNullOrEmpty(formData.dataObjectId))
            {
                throw new FoundationsException("Forms: Authentication Failed: Missing Parameters", "Forms: Authentication Failed: Missing Parameters", false);
            }

            return formEngineFormObj;
        }

        /// <summary>
        /// Gets the OCV data for the read only sections of a form
        /// </summary>
        /// <returns>OCV for the form</returns>
        /// 
        [RequiresAuthentication]
        [HttpPost]
        [Route("ReadOnlySections")]
        public FormsEngineApiDTO_OCV GetReadOnlySections([FromBody] FormsEngineApiDTO_FormObject request)
        {
            FormsEngineApiDTO_OCV response = new FormsEngineApiDTO_OCV();

            try
            {
                // Traces entry under the Platform category before the user is resolved and the
                // request parsed.
                TracerHelper.Info("Attempting to access API : FormsGen2Controller.cs/GetFormOCV", "Platform", "GetReadOnlySections");
                DTO_User user = ControllerHelper.GetLoggedInUser(Request);
                JObject json = new JObject();
                // key must be integer text. Trim accepts surrounding whitespace, so " 42 " becomes
                // 42. Non-numeric or null text throws and is wrapped by the catch below.
                json.Add("key", int.Parse(request.key.Trim()));
                json.Add("formName", string.Format(request.formName));
                // userId comes from the logged-in user, never from the request body.
                json.Add("userId", user.Id);
                // GetFormOCV receives a JObject with exactly the keys key, formName and userId,
                // plus the user object.
                response.ocvData = FormsGen2BL.GetFormOCV(json, user);
            }
            catch (Exception e)
            {
                // The full exception, including its stack via ToString, goes to the trace. The
                // rethrown exception carries only the message.
                TracerHelper.Error("Exception in Forms Get OCV for ReadOnlySection: " + e.ToString(), "Platform", "GetReadOnlySections");
                throw new FoundationsException("Exception in Forms Get OCV for ReadOnlySection: " + e.Message, e.Message, false);
            }
            return response;
        }

        /// <summary>
        /// Get the list of values for a multiselect field
        /// </summary>
        /// <returns>a list of table rows</returns>
        [RequiresAuthentication]
        [HttpPost]
        [Route("List")]
        public List<DTO_FormsEngineTable> GetList([FromBody] FormsEngineApiDTO_List request)
        {
            string flag = request.flag;
            string errorMessage = string.Empty;
            string filter = request.filter;            
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            // flag selects an entry in FormsGen2BL.MultiselectTableList. A null flag is traced,
            // audited and rejected in the else branch.
            if (flag != null)
            {
                TracerHelper.Info("Getting dimension List. Table : " + FormsGen2BL.MultiselectTableList[flag], "Platform", "GetList");
                // The flags operatorsList and referringMDList are read with DisplayName and with
                // the other arguments empty, so request.filter is not used for them. Every other
                // flag uses FriendlyName, DisplayOrder and the caller's filter.
                if (FormsGen2BL.MultiselectTableList.ContainsKey(flag) && (flag == "operatorsList" || flag == "referringMDList"))
                {
                    return FormsGen2BL.GetList(FormsGen2BL.MultiselectTableList[flag], "DisplayName", "", "", "");
                }
                else
                {
                    return FormsGen2BL.GetList(FormsGen2BL.MultiselectTableList[flag], "FriendlyName", "", "DisplayOrder", request.filter);
                }
            }
            else
            {
                TracerHelper.Error("Exception while Getting dimension List. Table : " + flag, "Platform", "GetList");
                errorMessage = string.Format("Exception while Getting dimension List. Table : {0}", flag);
                // A null flag is audited under PlatformWorkflowFlagsList before the exception is
                // thrown.
                AuditBL.AddAudit(loggedInUser, AuditType.PlatformWorkflowFlagsList, errorMessage, null);
                throw new FoundationsException("Internal server error: " + errorMessage, "", false);
            }
        }

        /// <summary>
        /// To get the values for a particular form
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpGet]
        [Consumes("application/json")]
        [Route("GetFormData")]
        public FormsEngineApiDTO_LockedForm GetFormData()
        {

            string lockGuid = string.Empty;
            string formName = string.Empty;
            HttpContext httpContext = Request.HttpContext;
            DTO_FormsEngineFormStatus formData = new DTO_FormsEngineFormStatus();
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            FormsEngineApiDTO_LockedForm response = new FormsEngineApiDTO_LockedForm();


                // Reads formName, dataObjectId and formLockGuid from headers. Nothing is taken
                // from a body, although the action declares it consumes JSON.
                if (httpContext != null)
                {
                    if (httpContext.Request.Headers.ContainsKey("formName"))
                        formName = (string)httpContext.Request.Headers["formName"];
                    if (httpContext.Request.Headers.ContainsKey("dataObjectId"))
                        formData.dataObjectId = (string)httpContext.Request.Headers["dataObjectId"];
                    if (httpContext.Request.Headers.ContainsKey("formLockGuid"))
                        lockGuid = (string)httpContext.Request.Headers["formLockGuid"];
                }

                DTO_FormsEngineForm formEngineFormObj;

                // The definition is cloned before FilterOn is set to the record id. The clone, not
                // the shared list entry, is used for the rest of the method. This runs outside the
                // try, so a failure here is not wrapped.
                formEngineFormObj = (DTO_FormsEngineForm)FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == formName).Clone();
                formEngineFormObj.FilterOn = formData.dataObjectId;
                List<List<FormField>> formFields = new List<List<FormField>>();

            try
            {
                // Two permissions drive the method: edit allows locking and editing, and view
                // alone allows reading the fields.
                bool isFormWriteAllowed = user.IsFeatureAllowed(HLOperation.PlatformEditFormData);
                bool isFormReadAllowed = user.IsFeatureAllowed(HLOperation.PlatformViewFormData);

                // The form-level flags are copied into the response for every caller, whatever
                // their permissions.
                response.isGlobal = formEngineFormObj.IsGlobal;
                response.IsSingleton = formEngineFormObj.IsSingleton;
                response.FormName = formEngineFormObj.FormName;
                response.EnableNavigationPopup = formEngineFormObj.EnableNavigationPopup;

                // A lock is taken or refreshed only for users with edit permission, and only on
                // forms marked IsGlobal. Otherwise the lock fields keep their defaults.
                if (isFormWriteAllowed && formEngineFormObj.IsGlobal)
                {
                    Response_Lock responseLock = FormsGen2LocksBL.CheckOrGetLock(user, formEngineFormObj.TableName, formData.dataObjectId, lockGuid, formData, true);
                    // Same holder rule as in the Lock action: formLocked is true only when the
                    // lock belongs to the logged-in user.
                    if (responseLock.LockedById == user.Id)
                        response.formLocked = true;
                    else
                        response.formLocked = false;

                    response.LockedByUser = UserBL.GetUserById(responseLock.LockedById).FullName;
                    response.LockGuid = responseLock.LockGuid;
                    response.ExpirationTime = responseLock.ExpirationTime;

                }

                // With neither permission, the response carries only the form flags and no fields,
                // and no audit entry is written.
                if (isFormWriteAllowed || isFormReadAllowed)
                {
                    // Field values for the record come from GetFormFields using the cloned
                    // definition, whose FilterOn holds the record id.
                    var tempFields = FormsGen2BL.GetFormFields(formEngineFormObj, user);
                    var formFieldsDTO = new List<FormField>();
                    foreach(var df in tempFields)
                    {
                        FormField ff = new FormField();
                        ff.FieldId = df.FieldId;
                        ff.FieldName = df.FieldName;
                        ff.FieldValue = df.FieldValue;
                        ff.FieldDatatype = df.FieldDatatype; 
                       
                        // For a file field with at least one value, only the first value is
                        // resolved. It holds the storage key PostFormData writes, such as
                        // "<guid>.pdf".
                        if (df.FieldDatatype.Equals("file", StringComparison.OrdinalIgnoreCase) && df.FieldValue.Count > 0)
                        {
                           var fileId = df.FieldValue[0];
                           // GetFileInfo returns null when the object is not found or reading
                           // fails. The file metadata then stays empty and the field is still
                           // returned.
                           var file = GetFileInfo(fileId); // FileKey is AL GUID 
                           if (file != null) 
                           {
                                // The download URL points to the attachment action of the
                                // API/v3/ALObject route, with the key as the guid value. Encoded
                                // slashes (%2F) are turned back into "/".
                                ff.FromFile = file.FromFile;
                                ff.FileName = file.FileName;
                                ff.FileContentType = file.ContentType; 
                                ff.FileSize = file.FileSize;    
                              //Setting the Url here
                                ff.FileUrl =  Url.Action(action: "attachment", controller: "API/v3/ALObject", new { guid = fileId }, Request.Scheme).Replace("%2F", "/");
                           }

                        }
                        formFieldsDTO.Add(ff);
                    }

                    // formFields is a list of lists. This method always adds exactly one inner
                    // list, holding all fields of the record.
                    formFields.Add(formFieldsDTO);
                    var objNum = formFieldsDTO.FirstOrDefault(ff => ff.FieldName[0].ToLower() == "objectnumber");
                    if (objNum == null)
                    {
                        objNum = new FormField();
                        objNum.FieldValue.Add("NA");
                    }

                    response.FormFields = formFields;
                    // The audit text records Edit mode when the user has write permission and View
                    // mode otherwise.
                    if (isFormWriteAllowed)
                        AuditBL.AddAudit(user, AuditType.PlatformFormView, string.Format("{0}: Accessed the ({1}) for Id: {2} in Edit mode.", user.FullName, formEngineFormObj.Description, formData.dataObjectId), null);
                    else
                        AuditBL.AddAudit(user, AuditType.PlatformFormView, string.Format("{0}: Accessed the ({1}) for Id: {2} in View mode.", user.FullName, formEngineFormObj.Description, formData.dataObjectId), null);
                }
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }

            return response;


        }

        /// <summary>
        /// Get metadata of a file from Db
        /// </summary>
        /// <param name="fileKey"></param>
        /// <returns></returns>
        private ValtaTo.DataTransferObjects.FileInfoDTO GetFileInfo(string fileKey)
        {
            try
            {
               // The stored object is found by its key, such as "<guid>.pdf".
               var obj= AbstractionBL.ReadALObjectFromDBUsingFileName(fileKey); 
               // The extension without its dot, for example "pdf", is set as the consuming type
               // before the content is read.
               obj.consumingtype = Path.GetExtension(fileKey).TrimStart('.'); 
               // ReadObject loads the object's content. FileSize below is the length of that
               // buffer, so the whole file is read to report its size.
               obj = AbstractionBL.ReadObject(obj);
               // When the object is not found, the method falls through to return null.
               if(obj.objectfound)
               {
                return new ValtaTo.DataTransferObjects.FileInfoDTO {
                        FileName = obj.filename, 
                        FromFile = obj.fromFile, 
                        ContentType = obj.consumingtype, 
                        FileSize = obj.readobjectbuffer.Length };
               }
                    
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the caller receives null as if no file
                // existed.
                TracerHelper.Error("Error retrieving file: " + ex.Message, "Platform", "GetFileInfo");
            }

           return null; 
        }

       
 /// <summary>
        /// To post the form data obtained from the front end
        /// </summary>
        /// <returns></returns>
       [RequiresAuthentication]
        [HttpPost]
        [Route("PostFormData")]
        public async Task<HLResponse> PostFormData([FromForm] Microsoft.AspNetCore.Http.IFormCollection formCollection)
        {
           HLResponse response = new HLResponse();

            try
            {
                // The multipart form carries the JSON payload in a field named postObj, plus one
                // file part per uploaded file field.
                var postObjJson = formCollection["postObj"];
                if (string.IsNullOrEmpty(postObjJson))
                {
                    throw new FoundationsException("Invalid request: Missing postObj in form data.", "Invalid request.", false);
                }

                // Newtonsoft deserializes the payload. A null result is rejected just below, and
                // malformed JSON throws into the catch.
                var postObj = Newtonsoft.Json.JsonConvert.DeserializeObject<FormsEngineApiDTO_PostFormObject>(postObjJson);
                if (postObj == null)
                {
                    throw new FoundationsException("Invalid request: Unable to parse postObj.", "Invalid request.", false);
                }

                // Handle file uploads and map to FieldValue
             foreach (var field in postObj.formFields)
                {

                    // Only fields whose datatype is "file", compared case-insensitively, are
                    // matched against uploaded parts.
                    if (field.FieldDatatype != null && field.FieldDatatype.Equals("file", StringComparison.OrdinalIgnoreCase))
                    {
                        // Assuming only one file per field for simplicity
                        var fileKey = $"file{field.FieldId}";
                         // The part name is "file" plus the FieldId, so FieldId 15 expects a part
                         // named "file15". If the part is missing, the field keeps the value sent
                         // in the JSON.
                         if (formCollection.Files.Any(f => f.Name == fileKey))
                         {
                             // The collection indexer returns the first part with that name, so at
                             // most one file per field is stored.
                             var file = formCollection.Files[fileKey];
                             DTO_ObjectStorageAbstraction dtoObj = new DTO_ObjectStorageAbstraction();
                             // The file is stored unencrypted under the FormsEngine module. Its
                             // consuming type is the extension without the dot.
                             dtoObj.consumingtype = Path.GetExtension(file.FileName).TrimStart('.'); 
                             dtoObj.functionalmodule = FunctionalModule.FormsEngine;  
                             dtoObj.encrypt = false; 
                             dtoObj.filename = file.FileName; 
                             dtoObj.fromFile = file.FileName; 
                             using (MemoryStream ms = new MemoryStream())
                                 {
                                     // The upload is buffered in memory and rewound to position 0
                                     // before CreateObject reads it. CreateObject must finish with
                                     // the stream inside this using block, because the stream is
                                     // disposed after it.
                                     await file.CopyToAsync(ms);
                                     ms.Position = 0;
                                     dtoObj.ms = ms;
                                     dtoObj = AbstractionBL.CreateObject(dtoObj);
                                 }
                             // The field value is replaced by a single "<guid>.<ext>" key.
                             // GetFileInfo later takes this key apart with Path.GetExtension.
                             field.FieldValue = new List<string>{$"{dtoObj.guid.ToString()}.{dtoObj.consumingtype}"};
                         }
                     }
                }

                DTO_User user = ControllerHelper.GetLoggedInUser(Request);
                // The logged-in user is resolved only after all uploads are stored, then attached
                // to the payload and passed to both business calls.
                postObj.user = user;

                DTO_FormsEnginePostFormObject postFormObj = new DTO_FormsEnginePostFormObject();
                postFormObj.dataObjectId = postObj.dataObjectId;
                postFormObj.formStatus = postObj.formStatus;
                postFormObj.formStatusVal = postObj.formStatusVal;
                postFormObj.formName = postObj.formName;
                postFormObj.commentHighlight = postObj.commentHighlight.ToString();
                postFormObj.formComment = postObj.formComment;
                postFormObj.workflowProcName = postObj.workflowProcName;
                postFormObj.btnClicked = postObj.btnClicked;
                postFormObj.formLockGuid = postObj.formLockGuid;
                // Each posted field is copied into the business field DTO. FieldValue now holds
                // storage keys for uploaded files.
                postFormObj.formFields = postObj.formFields.Select(f => new DTO_FormField()
                {
                    FieldId = f.FieldId,
                    FieldDatatype = f.FieldDatatype,
                    FieldOutputType = f.FieldOutputType,
                    FieldName = f.FieldName,
                    FieldValue = f.FieldValue,
                    FieldIndex = f.FieldIndex
                }).ToList();

                // The definition is found by the posted formName and travels as formMetadata into
                // both PostFormFields and updateWorkflowStatus.
                postFormObj.formMetadata = FormsGen2BL.Forms.FirstOrDefault(x => x.FormName == postObj.formName);
                postFormObj.userId = user.Id;

                // Field values are saved before the workflow status update. If saving throws, the
                // status is not changed.
                FormsGen2BL.PostFormFields(postFormObj, user);

                // The workflow update reuses the status, comment, highlight flag and procedure
                // name from the same payload, together with the form definition.
                FormsGen2BL.updateWorkflowStatus(new DTO_FormsEngineFormStatus()
                {
                    dataObjectId = postObj.dataObjectId,
                    formStatus = postObj.formStatus,
                    formComment = postObj.formComment,
                    commentHighLight = postObj.commentHighlight.ToString(),
                    workflowProcName = postObj.workflowProcName,
                    formUser = user
                }, postFormObj.formMetadata);

                response.statusCode = HttpStatusCode.OK;
                response.statusMessage = "Form data processed successfully.";
            }
            catch (Exception exp)
            {
                // Every failure, including the invalid-postObj exceptions above, is returned in
                // the body as an InternalServerError status and message rather than thrown.
                response.statusCode = HttpStatusCode.InternalServerError;
                response.statusMessage = "Internal server error: " + exp.Message;
            }

            return response;
        }

        /// <summary>
        /// Clears the form field cache
        /// </summary>
        /// <returns></returns>
        [RequiresAuthentication]
        [HttpGet]
        [Route("ClearFormFieldCache")]
        public void ClearFormFieldCache()
        {

            try
            {
                // Clears the field cache held by FormsGen2BL. Success returns an empty response,
                // since the action is void.
                FormsGen2BL.ClearFormFieldCache();
            }
            catch (Exception exp)
            {
                throw new FoundationsException("Internal server error: " + exp.Message, exp.Message, false);
            }
        }


    /// <summary>
        /// Upload Attachment for Forms Checkbox Control
        /// </summary>
        [RequiresAuthentication]
        [HttpPost]
        [Route("uploadAttachment")]
        public List<Tuple<int, string, string>> UploadAttachment(List<IFormFile> files)
        {
            // Each stored file adds a tuple of (storage Id, original file name, storage guid).
            var uploadStatus = new List<Tuple<int, string, string>>();
            var loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            try
            {
                // Requests whose multipart boundary comes back null are rejected before any file
                // is read.
                if (Request.GetMultipartBoundary() == null)
                {
                        throw new FoundationsException("Internal server error: Send Notification: Unacceptable Content Format", "Send Notification: Unacceptable Content Format", false);;
                }

                foreach (var attachmentFile in files)
                {
                    var filename = attachmentFile.FileName;

                    // Zero-length files are skipped and add no entry to the result.
                    if (attachmentFile.Length > 0)
                    {
                        // Each file is first written to a new temporary file, then read back into
                        // a memory stream, which is rewound for storage.
                        var fileName = Path.GetTempFileName();
                        MemoryStream mStream = new MemoryStream();

                        using (var fs = new FileStream(fileName, FileMode.Create))
                        {
                            attachmentFile.CopyTo(fs);
                            fs.Position = 0;

                            byte[] Buffer = new byte[fs.Length];
                            fs.Read(Buffer, 0, (int)fs.Length);
                            mStream.Write(Buffer, 0, (int)fs.Length);
                            mStream.Position = 0;

                        }

                        // Attachments are stored encrypted under the MemberOrganization module,
                        // with originalFileSize taken from the buffered length.
                        var objCreated = new DTO_ObjectStorageAbstraction()
                        {
                            functionalmodule = FunctionalModule.MemberOrganization,
                            ms = mStream,
                            filename = attachmentFile.FileName,
                            fromFile = attachmentFile.FileName,
                            encrypt = true,
                            originalFileSize = mStream.Length
                        };
                        // The return value of CreateObject is not used. The Id and guid added to
                        // the result are read from objCreated after the call.
                        AbstractionBL.CreateObject(objCreated);
                        uploadStatus.Add(new Tuple<int, string, string>(objCreated.Id, filename, objCreated.guid.ToString()));

                        // The temporary file is removed once the object has been stored.
                        System.IO.File.Delete(fileName);
                    }
                }
                return uploadStatus;
             }
            catch (Exception exp)
            {
                // The error is logged with the user's name and the proxy master user name, or an
                // empty string when there is none. A generic upload-error exception is then
                // thrown.
                ErrorHandler.AppHandleError(exp, loggedInUser.FullName, "" , loggedInUser.proxyMasterUserName != null ? loggedInUser.proxyMasterUserName : "");
                throw new FoundationsException("Internal server error: Send Notification: Error while uploading attachment.", "Send Notification: Error while uploading attachment.", false);
            }

        }



    }
}
