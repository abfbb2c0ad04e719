/*
 * Serves the API/v3/Object routes: object context viewer (OCV) setting lists, stored-procedure
 * searches run with caller-supplied parameters, generic object lookup by column id and key, and
 * patient lookup. Each data action first resolves the caller with
 * ControllerHelper.GetLoggedInUser. It then hands the work to static business-layer classes and
 * copies the results into API DTOs. The OPTIONS actions only add the shared option headers and
 * send no body. GetOCVData passes its parameters through ProcessSpecialParams before it audits the
 * search and runs the procedure. Failures surface as FoundationsException, which can carry a
 * status code and a hint text.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using System.Web;

using System.Net;
using System.Security;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/Object")]
    public class ObjectController : ControllerBase
    {
        [HttpOptions]
        [Route("")]
        public IActionResult GetAllOCVOptions()
        {
            // Adds the shared option headers to the response; the action itself returns an empty
            // body.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Get the list of object context viewer config
        /// </summary>
        /// <returns>List of all object context viewers available to the user.</returns>
        [HttpGet]
        [Route("")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<OCVApiDTO_Settings> GetAllOCV()
        {
            var user = ControllerHelper.GetLoggedInUser(Request);
            
            // The flag is false here and true in GetSearchableList, which is the only difference
            // between the two queries.
            var response = OCVSettingsBL.GetSearchableOCVS(user, false);
            List<OCVApiDTO_Settings> apiResponse = new List<OCVApiDTO_Settings>();
            foreach(var ocvObj in response)
            {
                // Only four fields are copied here, and StoredProcParams is passed on as is;
                // GetSearchableList also copies the validation message, hint, pattern and label.
                OCVApiDTO_Settings settingsApiDTO = new OCVApiDTO_Settings();
                settingsApiDTO.Name = ocvObj.Name;
                settingsApiDTO.Description = ocvObj.Description;
                settingsApiDTO.Id = ocvObj.Id;
                settingsApiDTO.StoredProcParams = ocvObj.StoredProcParams;
                apiResponse.Add(settingsApiDTO);
            }

            return apiResponse;
        }


        [HttpOptions]
        [Route("Searchables")]
        public IActionResult GetSearchableOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Get the list of searchable object config
        /// </summary>
        /// <returns>List of all searchable objects.</returns>
        [HttpGet]
        [Route("Searchables")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<OCVApiDTO_Settings> GetSearchableList()
        {
            var user = ControllerHelper.GetLoggedInUser(Request);

            var response = OCVSettingsBL.GetSearchableOCVS(user, true);
            List<OCVApiDTO_Settings> apiResponse = new List<OCVApiDTO_Settings>();
            foreach (var ocvObj in response)
            {
                OCVApiDTO_Settings settingsApiDTO = new OCVApiDTO_Settings();
                settingsApiDTO.Name = ocvObj.Name;
                settingsApiDTO.Description = ocvObj.Description;
                settingsApiDTO.Id = ocvObj.Id;
                // An empty parameter string is sent as null, not as an empty value.
                settingsApiDTO.StoredProcParams = Helper.IsNullOrEmpty(ocvObj.StoredProcParams) ? null : ocvObj.StoredProcParams;
                settingsApiDTO.ValidationMessage = ocvObj.ValidationMessage;
                settingsApiDTO.Hint = ocvObj.Hint;
                settingsApiDTO.Pattern = ocvObj.Pattern;
                settingsApiDTO.Label = ocvObj.Label;
                apiResponse.Add(settingsApiDTO);
            }

            return apiResponse;
        }


        [HttpOptions]
        [Route("{id}")]
        public IActionResult GetOCVDataOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Gets the Searchable table data
        /// </summary>
        /// <param name="ocvId">Object Context Viewer id</param>
        /// <param name="data">Stored procedure parameters</param>
        [HttpPost]
        [Route("{ocvId}")]
        [RequiresAuthentication]
        public OCVApiDTO_SearchableObjects GetOCVData(int ocvId, [FromBody] Object data)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_OCVSettings ocvSetting = OCVSettingsBL.GetOCVSettingFromId(ocvId, loggedInUser);

            // The body binds as a plain Object, and its JSON text is parsed again into a JObject
            // so properties can be replaced; a body that is not a JSON object fails here.
            JObject storedProcParamsJObject = JsonConvert.DeserializeObject<JObject>(data.ToString());

            // Runs before the audit and the procedure call, so both see the substituted values and
            // not the placeholders.
            ProcessSpecialParams(storedProcParamsJObject, loggedInUser.Id);

            // GetValue returns null when there is no "key" property, and string.Format then writes
            // nothing for it.
            AuditBL.AddAudit(loggedInUser, ValtaTo.CommonPlatform.AuditType.OCV_ACCESSED, string.Format("{0} Searched for {1}: {2}", 
                loggedInUser.FullName, ocvSetting.Name, storedProcParamsJObject.GetValue("key")));

            // The search runs only when the setting names a stored procedure; otherwise the caller
            // gets a FoundationsException.
            if (storedProcParamsJObject != null && !string.IsNullOrEmpty(ocvSetting.StoredProcedure))
            {                
                // Default
                OCVApiDTO_SearchableObjects apiDTO = new OCVApiDTO_SearchableObjects();
                // The whole parameter object, after substitution, goes to the business layer
                // together with the procedure name.
                apiDTO.Objects = GenericObjectViewerBL.getSearchableObject(ocvSetting.StoredProcedure, storedProcParamsJObject);
                return apiDTO;
            }
            else
                throw new FoundationsException("Incorrect Stored Procedure Params.", "Please contact IT admin for assistance.");
        }

        [HttpPost]
        [Route("Generic")]
        [RequiresAuthentication]
        public HLResponse GetObject([FromBody] ApiDTO_GenericOCV data)
        {
            var response = new HLResponse();
            DTO_User user = new DTO_User();
            string userEmail = String.Empty;

            user = ControllerHelper.GetLoggedInUser(Request);

            if (user == null)
            {
                ValtaTo.Utilities.TracerHelper.Error("Generic Object Context viewer error-User context cannot be empty.","Platform","GetObject");
                throw new FoundationsException("User context is empty.", UserBL.Validation_err_message_hints["User context is empty."]);
            }

            // EmailAddress is used when it has a value, and ExternalUserEmail otherwise; the
            // result only appears in the trace and audit texts.
            userEmail = Helper.IsNullOrEmpty(user.EmailAddress) ? user.ExternalUserEmail : user.EmailAddress;

            if (data == null)
            {
                TracerHelper.Error("Generic Object Context Viewer key not found.Details: requestDataJObject: "  + data?.ToString(), "Platform", "GetObject");
                throw new FoundationsException("Object Context Viewer key not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer key not found."]);
            }

            // Get Data (RetrieveData)
            response.data = (Dictionary<string, Tuple<List<string>, List<List<object>>, List<int>,List<int>>>)GenericObjectViewerBL.getObject(data.mdsColumnID, data.key);

            // When no viewer matches the column id and key, the caller gets a NotFound status and
            // no audit is written.
            if (response.data == null)
            {
                TracerHelper.Error("Generic Object Context Viewer not found for mdscolumnid: " + data.mdsColumnID.ToString() + " and key: " + data.key?.ToString(), "Platform", "GetObject");
                throw new FoundationsException(System.Net.HttpStatusCode.NotFound, "Object Context Viewer not found.", GenericObjectViewerBL.Validation_err_message_hints["Object Context Viewer not found."]);
            }

            // The trace and the audit are written only after a successful lookup.
            TracerHelper.Info(string.Format("{0} accessed Generic Object for MDSC {1} with key {2}", userEmail, data.mdsColumnID, data.key), "Platform", "GetObject");

            AuditBL.AddAudit(user, ValtaTo.CommonPlatform.AuditType.GENERIC_OBJECT_ACCESSED, string.Format("{0} accessed Generic Object for MDSC {1} with key {2}", userEmail, data.mdsColumnID, data.key));

            return response;
        }

        /// <summary>
        /// Replaces the "$userId" and "$baseurl" placeholders in the top-level property values, one
        /// property per pass, and loops until a pass finds no placeholder. Each value is tested
        /// through its string form. With userId 42, {"id":"$userId"} becomes the number 42, and
        /// {"q":"u-$userId"} becomes the string "u-42". In a value that holds both placeholders,
        /// "$userId" is replaced first and "$baseurl" on a later pass.
        /// </summary>
        private void ProcessSpecialParams(JObject storedProcParamsJObject, int userId)
        {
            bool replacementPerformed;
            string keyWithSpecialParamValue = string.Empty;

            do
            {
                string replacedValue = string.Empty;
                replacementPerformed = false;

                foreach (var keyValue in storedProcParamsJObject)
                {
                    if (keyValue.Value.ToString().Contains("$userId"))
                    {
                        replacementPerformed = true;
                        keyWithSpecialParamValue = keyValue.Key;
                        // A value that is exactly "$userId" becomes a bare number; any other text
                        // is wrapped in quotes so it parses back as a string.
                        replacedValue = keyValue.Value.ToString() == "$userId" ? userId.ToString() : $"\"{keyValue.Value.ToString().Replace("$userId", userId.ToString())}\"";
                        // Only the first match is taken in each pass, and the change is made after
                        // the foreach ends, because a JObject cannot be modified while it is being
                        // enumerated.
                        break;
                    }
                    else if (keyValue.Value.ToString().Contains("$baseurl"))
                    {
                        replacementPerformed = true;
                        keyWithSpecialParamValue = keyValue.Key;
                        // "$baseurl" is replaced with the node's SAMLAssertionConsumerServiceURL
                        // setting, and the result is always quoted as a string.
                        replacedValue = $"\"{keyValue.Value.ToString().Replace("$baseurl", Helper.GetNodeConfigurationAppSetting(AppSetting.SAMLAssertionConsumerServiceURL))}\"";
                        break;
                    }
                }

                if (replacementPerformed)
                {
                    // Removing and adding again moves the changed property to the end of the
                    // object.
                    storedProcParamsJObject.Remove(keyWithSpecialParamValue);

                    // JToken.Parse turns unquoted digits into a numeric token and quoted text into
                    // a string token.
                    var newValueToken = JToken.Parse(replacedValue);

                    storedProcParamsJObject.Add(keyWithSpecialParamValue, newValueToken);
                }
            } while (replacementPerformed);
        }

        /// <summary>
        /// Patient Lookup
        /// </summary>
        [Route("PatientLookup")]
        [HttpPost]
        [RequiresAuthentication]
        public PatientApiDTO_PatientLookup PatientLookup([FromForm] PatientApiDTO_PatientLookupReq request)
        {
            // When the form binds to null, an empty lookup object is returned without any checks.
            var query = new PatientApiDTO_PatientLookup();
            if (request != null)
            {
                DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
                List<HLOperation> allowed = new List<HLOperation> { HLOperation.APPFUNCTION_VPL_ACCESS };

                // The caller is checked against the single allowed operation,
                // APPFUNCTION_VPL_ACCESS, before any patient data is read.
                UserOperationsBL.AssertContext(loggedInUser, allowed, false);

                DTO_PatientLookupReq req = new DTO_PatientLookupReq();
                req.PatientMRN = request.patientMRN;
                req.AccessionNumber = request.accessionNumber;
                req.PatientKey = Helper.ConvertToInt32(request.patientKey);
                req.ContextKey = Helper.ConvertToInt32(request.contextKey);
                req.lookupType = request.lookupType;

                DTO_PatientLookupResponse serviceResponse = new DTO_PatientLookupResponse();
                // The result of this call replaces the instance created on the line above.
                serviceResponse = PatientBL.ResponsePatientLookup(req, loggedInUser);

                query.patientkey = serviceResponse.patientkey;
                query.contextkey = serviceResponse.contextkey;
                query.patientDataAsHtml = serviceResponse.patientDataAsHtml;
                query.pt = serviceResponse.pt;
                // DataTable results become lists of dictionaries for serialization, while the
                // other fields are copied unchanged.
                query.procedurelist = Helper.ConvertDataTableToDictionarylist(serviceResponse.procedurelist);
                query.procedures = serviceResponse.procedures;
                query.workflow = Helper.ConvertDataTableToDictionarylist(serviceResponse.workflow);
                query.clinical = Helper.ConvertDataTableToDictionarylist(serviceResponse.clinical);
                query.staff = Helper.ConvertDataTableToDictionarylist(serviceResponse.staff);
                query.inventory = Helper.ConvertDataTableToDictionarylist(serviceResponse.inventory);
                query.vitalsigns = Helper.ConvertDataTableToDictionarylist(serviceResponse.vitalsigns);
                query.allowedtransactiontypes = serviceResponse.allowedtransactiontypes;
                query.ft = serviceResponse.ft;
                query.allowednotetypes = serviceResponse.allowednotetypes;
                query.notes = serviceResponse.notes;
            }
            return query;
        }        
    }   
}
