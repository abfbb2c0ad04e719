/*
 * Exposes business parameters over HTTP under API/v3/BusinessParameters: listing, reading one,
 * adding, editing and deleting. Each action first resolves the caller through
 * ControllerHelper.GetLoggedInUser and passes that user to BusinessParameterBL, which does the
 * actual lookup or change. Most actions also check the "BusinessParameters" app setting and return
 * an empty response object when it is false. Rows going out are converted by
 * FillDtoBusinessParameter, and request bodies coming in are converted by
 * MapperAPIDTO_to_DTOBusinessParameter. When the business layer returns null or an empty string,
 * the action throws a FoundationsException whose message comes from
 * BusinessParameterBL.Validation_err_message_hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json.Linq;
using CommonPlatform = ValtaTo.CommonPlatform;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/BusinessParameters")]
    public class BusinessParameterController : ControllerBase
    {
        /// <summary>
        /// Returns parameters filtered by the optional dataType query value for the logged-in user.
        /// Unlike the other actions, this one does not check the BusinessParameters app setting.
        /// </summary>
        [HttpGet]
        [Route("")]
        [RequiresAuthentication()]
        public PresentationLayer.BusinessParameterApiDTO_List GetBusinessParametersList1(string dataType)
        {
            PresentationLayer.BusinessParameterApiDTO_List result = new PresentationLayer.BusinessParameterApiDTO_List();

            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            if (result.BusinessParametersList == null)
            {
                result.BusinessParametersList = BusinessParameterBL.GetBusinessParametersList(dataType, loggedinUser);

                // A null from the business layer becomes an empty list, so callers get an empty
                // collection instead of null.
                if (result.BusinessParametersList == null)
                {
                    result.BusinessParametersList = new List<DTO_BusinessParameter>();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps every parameter visible to the logged-in user into the API shape. The request body
        /// parameter is bound but not read.
        /// </summary>
        [HttpGet]
        [Route("GetBusinessParameters")]
        [RequiresAuthentication()]
        public List<PresentationLayer.BusinessParameterApiDTO_BusinessParameter> GetBusinessParameters([FromForm] PresentationLayer.BusinessParameterApiDTO_GetBusinessParameters Request)
        {
            List<PresentationLayer.BusinessParameterApiDTO_BusinessParameter> lstBP = new List<PresentationLayer.BusinessParameterApiDTO_BusinessParameter>();

            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(this.Request);

            // Feature gate: when the setting evaluates false, the empty list is returned and the
            // business layer is never queried.
            bool BusinessParameters = (bool)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false);
            if (!BusinessParameters)
            {
                return lstBP;
            }

            PresentationLayer.BusinessParameterApiDTO_BusinessParameters result = new PresentationLayer.BusinessParameterApiDTO_BusinessParameters();

            result.BusinessParameters = BusinessParameterBL.GetBusinessParameters(loggedinUser);

            if (result != null)
            {
                List<DTO_BusinessParameter> lst = result.BusinessParameters;

                // The business layer's list is enumerated directly, so a null list from
                // GetBusinessParameters would throw here.
                foreach (DTO_BusinessParameter bp in lst)
                {
                    lstBP.Add(this.FillDtoBusinessParameter(bp));
                }

                return lstBP;
            }
            else
            {
                throw new FoundationsException("UNABLE TO SHOW BUSINESS PARAMETER", BusinessParameterBL.Validation_err_message_hints["UNABLE TO SHOW BUSINESS PARAMETER"], false);
            }
        }

        /// <summary>
        /// Converts a business-layer row into the API shape and formats its values for display.
        /// CreatedBy joins the first and last name with one space, so "First" and "Last" become
        /// "First Last". The DataType string is copied as is into DataType, while _DataType holds
        /// the name of the Helper.HLDataType value parsed from it. ValidUntil is formatted twice,
        /// as a date only and as a full date-time.
        /// </summary>
        private PresentationLayer.BusinessParameterApiDTO_BusinessParameter FillDtoBusinessParameter(DTO_BusinessParameter bpRow)
        {
            PresentationLayer.BusinessParameterApiDTO_BusinessParameter dtoBP = new PresentationLayer.BusinessParameterApiDTO_BusinessParameter();

            dtoBP.Id = bpRow.Id;
            dtoBP.Guid = bpRow.Guid;
            dtoBP.Name = bpRow.Name;
            dtoBP.Description = bpRow.Description;
            dtoBP.CreatedBy = string.Format("{0} {1}", bpRow.FirstName, bpRow.LastName);
            dtoBP.CreatedOn = Helper.GetDateTimeFormatted(Helper.ConvertToDateTime(bpRow.CreatedOn));
            dtoBP.LastUpdatedOn = Helper.GetDateTimeFormatted(Helper.ConvertToDateTime(bpRow.LastUpdatedOn));
            dtoBP.Scope = bpRow.Scope;
            dtoBP.SourceId = bpRow.SourceId;
            dtoBP.SourceName = bpRow.SourceName;
            dtoBP.ScopeName = bpRow.ScopeName;
            dtoBP._DataType = ((Helper.HLDataType)Helper.EnumParse<Helper.HLDataType>(bpRow.DataType, false)).ToString();
            dtoBP.DataType = bpRow.DataType;
            dtoBP.BPValue = bpRow.BPValue;
            dtoBP.ValidUntilString = Helper.GetDateTimeFormattedJustDate(bpRow.ValidUntil);
            dtoBP.ValidUntilFormatted = Helper.GetDateTimeFormatted(bpRow.ValidUntil);
            dtoBP.UsedIn = bpRow.UsedIn;
            dtoBP.IsSecured = bpRow.IsSecured;

            return dtoBP;
        }

        /// <summary>
        /// Creates a parameter and needs the ManageBusinessParameters operation. The value is the
        /// string BusinessParameterBL.AddNewBusinessParameter returns. A null or empty result makes
        /// the action throw "PARAMETER NOT ADDED" instead of returning.
        /// </summary>
        [HttpPost]
        [Route("")]
        [RequiresAuthentication()]
        [RequiresAuthorizationFor(new Helper.HLOperation[] { Helper.HLOperation.ManageBusinessParameters }, true)]
        public PresentationLayer.ApiDTO_String AddNewBusinessParameter([FromForm] PresentationLayer.BusinessParameterApiDTO_BusinessParameter DTO_Request)
        {
            PresentationLayer.ApiDTO_String obj = new PresentationLayer.ApiDTO_String();

            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            bool BusinessParameters = (bool)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false);
            if (!BusinessParameters)
            {
                return obj;
            }

            // An empty or missing ValidUntilString gives null. Any other text must parse as a
            // date, or Convert.ToDateTime throws a FormatException before the business layer is
            // called.
            DTO_Request.ValidUntil = string.IsNullOrEmpty(DTO_Request.ValidUntilString) ? (DateTime?)null : Convert.ToDateTime(DTO_Request.ValidUntilString);

            string result = BusinessParameterBL.AddNewBusinessParameter(MapperAPIDTO_to_DTOBusinessParameter(DTO_Request), loggedinUser);

            if (!string.IsNullOrEmpty(result))
            {
                obj.Value = result;
            }
            else
            {
                Dictionary<string, string> errors = BusinessParameterBL.Validation_err_message_hints;
                // The error key is looked up by its exact text, so it must exist in
                // Validation_err_message_hints or a KeyNotFoundException replaces this error.
                throw new FoundationsException("PARAMETER NOT ADDED", errors["PARAMETER NOT ADDED"], false);
            }

            return obj;
        }

        /// <summary>
        /// Updates a parameter under the same ManageBusinessParameters check. It returns the
        /// business layer's non-empty result string, or throws "UNABLE TO EDIT BUSINESS PARAMETER"
        /// when that string is null or empty.
        /// </summary>
        [HttpPut]
        [Route("")]
        [RequiresAuthentication()]
        [RequiresAuthorizationFor(new Helper.HLOperation[] { Helper.HLOperation.ManageBusinessParameters }, true)]
        public PresentationLayer.ApiDTO_String EditBusinessParameter([FromForm] PresentationLayer.BusinessParameterApiDTO_BusinessParameter DTO_Request)
        {
            PresentationLayer.ApiDTO_String obj = new PresentationLayer.ApiDTO_String();

            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            bool BusinessParameters = (bool)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false);
            if (!BusinessParameters)
            {
                return obj;
            }

            string result = BusinessParameterBL.EditBusinessParameter(MapperAPIDTO_to_DTOBusinessParameter(DTO_Request), loggedinUser);

            if (!string.IsNullOrEmpty(result))
            {
                obj.Value = result;
            }
            else
            {
                Dictionary<string, string> errors = BusinessParameterBL.Validation_err_message_hints;
                throw new FoundationsException("UNABLE TO EDIT BUSINESS PARAMETER", errors["UNABLE TO EDIT BUSINESS PARAMETER"], false);
            }
            return obj;
        }

        /// <summary>
        /// Builds the business-layer DTO from request fields. Scope goes through
        /// Helper.ConvertToInt32 into _Scope, and ForDepartmentId and ForUserId are passed on as
        /// given. The Id and audit fields stay at their defaults.
        /// </summary>
        private DTO_BusinessParameter MapperAPIDTO_to_DTOBusinessParameter(PresentationLayer.BusinessParameterApiDTO_BusinessParameter BParams)
        {

            DTO_BusinessParameter obj = new DTO_BusinessParameter();

            obj.Guid = BParams.Guid;
            obj.Name = BParams.Name;
            obj.Description = BParams.Description;
            obj.SourceId = BParams.SourceId;
            obj._Scope = Helper.ConvertToInt32(BParams.Scope);
            obj.ScopeName = BParams.ScopeName;
            obj.ForDepartmentId = BParams.ForDepartmentId;
            obj.ForUserId = BParams.ForUserId;
            obj.DataType = BParams.DataType;
            obj.BPValue = BParams.BPValue;
            // The same empty-to-null date rule as in AddNewBusinessParameter applies, so the edit
            // action gets its ValidUntil only from this mapping.
            obj.ValidUntil = string.IsNullOrEmpty(BParams.ValidUntilString) ? (DateTime?)null : Convert.ToDateTime(BParams.ValidUntilString);
            obj.IsSecured = BParams.IsSecured;

            return obj;
        }

        /// <summary>
        /// Deletes the parameter identified by BusinessParameterGuid. The response copies the
        /// referenced and deleted flags from the business layer, and a null result throws "UNABLE
        /// TO DELETE BUSINESS PARAMETER".
        /// </summary>
        [HttpDelete]
        [Route("")]
        [RequiresAuthentication()]
        [RequiresAuthorizationFor(new Helper.HLOperation[] { Helper.HLOperation.ManageBusinessParameters }, true)]
        public PresentationLayer.BusinessParameterApiDTO_DeleteBusinessParameter DeleteBusinessParameter([FromForm] PresentationLayer.BusinessParameterApiDTO_AddNewBusinessParameterGuid Request)
        {
            PresentationLayer.BusinessParameterApiDTO_DeleteBusinessParameter obj = new PresentationLayer.BusinessParameterApiDTO_DeleteBusinessParameter();

            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(this.Request);

            bool BusinessParameters = (bool)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false);

            if (!BusinessParameters)
            {
                return obj;
            }

            DTO_DeleteBusinessParameter DelBP = BusinessParameterBL.DeleteBusinessParameter(Request.BusinessParameterGuid, loggedinUser);

            if (DelBP != null)
            {
                obj.referenced = DelBP.referenced;
                obj.deleted = DelBP.deleted;
            }
            else
            {
                throw new FoundationsException("UNABLE TO DELETE BUSINESS PARAMETER", BusinessParameterBL.Validation_err_message_hints["UNABLE TO DELETE BUSINESS PARAMETER"], false);
            }

            return obj;
        }

        /// <summary>
        /// Fetches one parameter by Guid from the query string. A null Guid throws at once, before
        /// the feature setting is read. A null or empty result list returns a blank DTO, and only
        /// the first row of a non-empty list is mapped.
        /// </summary>
        [Route("GetParameter")]
        [HttpGet]
        [RequiresAuthentication()]
        public PresentationLayer.BusinessParameterApiDTO_BusinessParameter GetBusinessParameter([FromQuery] PresentationLayer.BusinessParameterApiDTO_AddNewBusinessParameter BusinessParameter)
        {

            PresentationLayer.BusinessParameterApiDTO_BusinessParameter obj = new PresentationLayer.BusinessParameterApiDTO_BusinessParameter();
            DTO_User loggedinUser = ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);

            if ((BusinessParameter.Guid != null))
            {
                bool BusinessParameters = (bool)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false);
                if (!BusinessParameters)
                {
                    return obj;
                }
                List<DTO_BusinessParameter> listBP = BusinessParameterBL.GetBusinessParameter(BusinessParameter.Guid, loggedinUser);

                if (listBP != null)
                {
                    if ((listBP.Count() > 0))
                    {
                        obj = this.FillDtoBusinessParameter(listBP[0]);
                    }
                }
            }
            else
            {
                throw new FoundationsException("UNABLE TO SHOW BUSINESS PARAMETER", BusinessParameterBL.Validation_err_message_hints["UNABLE TO SHOW BUSINESS PARAMETER"], false);
            }
            return obj;
        }
    }
}
