/*
 * Exposes metadata field endpoints under API/v3/MetaDataField: fetch one field, list fields by
 * filter or by table, list drill-through types, search filter values, create or update a field,
 * and delete one. Requests are copied into business-layer DTOs and passed either to the
 * controller's own MetaDataBL instance or to static MetaDataBL and MetadataDrillThruBL members.
 * Results are wrapped in API DTOs. A null result or bad input becomes a FoundationsException whose
 * hint text is looked up in MetaDataBL.Validation_err_message_hints under the same key as its
 * message. Create and update run the body through ValidateMetaDataField and then
 * MapApiDtoToDtoMetadataField, which trims values and qualifies table names through the business
 * layer before anything is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using static ValtaTo.Utilities.Helper;
using ControllerHelpers = ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API.V3
{
    /// <summary>
    /// Each action's Route attribute is appended to the API/v3/MetaDataField prefix, so "all" maps
    /// to API/v3/MetaDataField/all.
    /// </summary>
    [ApiController]
    [Route("API/v3/MetaDataField")]

    public class MetaDataFieldController : ControllerBase
    {
        /// <summary>
        /// Assigned once in the constructor, so each controller instance works with its own
        /// MetaDataBL; several endpoints call static MetaDataBL members instead and do not touch
        /// this field.
        /// </summary>
        private MetaDataBL _metaDataBL;
        public MetaDataFieldController()
        {
            _metaDataBL = new MetaDataBL();
        }
        /// <summary>
        /// Answers OPTIONS on a single-segment path by adding headers from OptionsHeaderProvider
        /// and returning an empty body; unlike the GET and DELETE handlers, it carries no
        /// authentication attribute.
        /// </summary>
        [Route("{fieldId}")]
        [HttpOptions]
        public IActionResult GetMetaDataFieldOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Gets Filter Search List for Custom Filter Type metadata
        /// </summary>
        /// <param name="reqGetFilterValueList"></param>
        /// <returns></returns>
        [Route("GetFilterSearchListMetaDataValue")]
        [HttpPost]
        [ControllerHelpers.RequiresAuthentication]
        public MetaDataApiDTO_FilterListMetaDataValue GetFilterSearchListMetaDataValue([FromBody] MetaDataApiDTO_FilterSearchListMetaDataValue reqGetFilterValueList)
        {
            // Starts as an empty API DTO, so a null business result still returns an empty object
            // rather than an error.
            MetaDataApiDTO_FilterListMetaDataValue metaDataFilterValueeAPI = new MetaDataApiDTO_FilterListMetaDataValue();
            // The user is read before the try block so the catch can include the user's name in
            // the logged error.
            var loggedInUser = ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            try
            {
                DTO_FilterSearchListMetaDataValue reqFilter = new DTO_FilterSearchListMetaDataValue();
                reqFilter.metaDataId = reqGetFilterValueList.metaDataId;
                reqFilter.filterValueText = reqGetFilterValueList.filterValueText;
                reqFilter.filterValues = reqGetFilterValueList.filterValues;
                // Static call: this endpoint does not use the _metaDataBL instance.
                DTO_FilterListMetaDataValue metaDataFilterValue = MetaDataBL.GetFilterSearchListMetaDataValue(reqFilter, loggedInUser);
                if (metaDataFilterValue != null)
                {
                    metaDataFilterValueeAPI = new MetaDataApiDTO_FilterListMetaDataValue(metaDataFilterValue);
                }
            }
            catch (Exception err)
            {
                // Logs the user's FullName, or "null service client" when no user was found,
                // followed directly by "clientDtoRequest:" and the request. The result is then set
                // to null so the check below throws.
                ErrorHandler.UIHandleError(err, (null == loggedInUser ? "null service client" : loggedInUser.FullName) + "clientDtoRequest:" + reqGetFilterValueList.ToString());
                metaDataFilterValueeAPI = null;
            }

            // The result can only be null after an exception was caught, so every failure here
            // reaches the client as an invalid-field-id error, whatever its real cause.
            if (metaDataFilterValueeAPI != null)
            {
                return metaDataFilterValueeAPI;
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD ID", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD ID"]);
        }

        /// <summary>
        /// This method is used for getting specific meta data field
        /// </summary>
        /// <param name="fieldId">Field Id of the Meta data field</param>
        /// <returns>Meta Data Field</returns>
        [Route("{fieldId}")]
        [HttpGet]
        [ControllerHelpers.RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        public MetaDataApiDTO_MetaDataField GetMetaDataField(int fieldId)
        {
            // Rejects only 0, the default for int; negative ids are passed to the business layer.
            if (fieldId != default)
            {
                DTO_MetaDataField metaDataField = _metaDataBL.GetMetaDataField(fieldId);
                // The business result goes into the API DTO constructor without a null check.
                return new MetaDataApiDTO_MetaDataField(metaDataField);
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD ID", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD ID"]);

        }


        /// <summary>
        /// OPTIONS counterpart of the DrillThruTypes GET; it only adds headers.
        /// </summary>
        [Route("DrillThruTypes")]
        [HttpOptions]
        public IActionResult GetDrillThruTypesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// This method is used to retrieve drill through tyoes
        /// </summary>
        /// <returns></returns>
        [Route("DrillThruTypes")]
        [HttpGet]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        public List<MetaDataApiDTO_DrillThruTypes> GetDrillThruTypes()
        {
            // Each returned string becomes one DTO with that string as Value, in the same order.
            List<string> drillThruTypes = MetadataDrillThruBL.GetDrillThruTypes();
            return drillThruTypes.Select(m => new MetaDataApiDTO_DrillThruTypes { Value = m }).ToList();
        }

        /// <summary>
        /// OPTIONS counterpart of the "all" POST route.
        /// </summary>
        [Route("all")]
        [HttpOptions]
        public IActionResult GetMetaDataFieldsOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        /// <summary>
        /// This method is used for getting list of meta data field based upon the filter object
        /// </summary>
        /// <param name="conditionObject">Meta Data Filter Object</param>
        /// <returns>List of Meta Data Field</returns>

        [Route("all")]
        [HttpPost]
        [ControllerHelpers.RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        public List<MetaDataApiDTO_MetaDataField> GetMetaDataFields([FromForm] MetaDataCondition conditionObject)
        {

            // conditionObject is bound from form fields, not a JSON body. A null list raises the
            // bad-data error, while an empty list is returned as an empty array.
            List<DTO_MetaDataField> metadataFields = _metaDataBL.GetMetaDataFields(conditionObject);
            if (metadataFields != null)
            {
                List<MetaDataApiDTO_MetaDataField> metaDataApiDtoList = metadataFields.Select(x => new MetaDataApiDTO_MetaDataField(x)).ToList();
                return metaDataApiDtoList;
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
        }

        /// <summary>
        /// OPTIONS counterpart of the root route, which serves both POST (create) and PUT (update).
        /// </summary>
        [Route("")]
        [HttpOptions]
        public IActionResult CreateMetaDataFieldOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// This method is used for create / update a meta data field
        /// </summary>
        /// <param name="metaDataAPIDTO">Meta Data Field</param>
        /// <param name="connectionString">Contains the ConnectionString</param>
        /// <param name="isQualifiedTableName">True if table is Qualified</param>
        /// <returns>Meta Data Field</returns>
        [Route("")]
        [HttpPost]
        [HttpPut]
        [ControllerHelpers.RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        [AuditThisAPICall]
        public MetaDataApiDTO_MetaDataField CreateMetaDataField(MetaDataApiDTO_MetaDataField metaDataAPIDTO, string connectionString = "", bool isQualifiedTableName = false)
        {
            // Stays null unless one of the two branches below runs; a null value leads to the 500
            // "DATA NOT SAVED" error at the end.
            DTO_MetaDataField metaDataField = null;

            // The branch is chosen by comparing the request's HttpMethod string, because one
            // action handles both POST and PUT.
            if (System.Web.HttpContext.Current.Request.HttpMethod == "POST")
            {
                // A FieldKey of 0 asks the server to assign a new key; any nonzero key from the
                // client is kept as sent.
                if(metaDataAPIDTO.FieldKey == 0)
                    metaDataAPIDTO.FieldKey = MetaDataBL.GetNewMetadataFieldKey();
                // Mapping validates first, so an invalid table name throws a 412 error before the
                // business layer's create is called.
                metaDataField = _metaDataBL.CreateMetaDataField(MapApiDtoToDtoMetadataField(metaDataAPIDTO, isQualifiedTableName, connectionString), ControllerHelperUtils.getUserFromRequest(Request), connectionString);
            }
            else if (System.Web.HttpContext.Current.Request.HttpMethod == "PUT")
            {
                // An update needs the record's FieldId; 0 is rejected before mapping or validation
                // runs.
                if (metaDataAPIDTO.FieldId == 0)
                    throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
                metaDataField = _metaDataBL.UpdateMetadataField(MapApiDtoToDtoMetadataField(metaDataAPIDTO, isQualifiedTableName, connectionString), ControllerHelperUtils.getUserFromRequest(Request), connectionString);
            }

            if (metaDataField != null)
                return new MetaDataApiDTO_MetaDataField(metaDataField);
            else
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
        }


        /// <summary>
        /// Copies the API DTO into the business DTO after validation. A null input skips validation
        /// and returns a DTO with default values.
        /// </summary>
        private DTO_MetaDataField MapApiDtoToDtoMetadataField(MetaDataApiDTO_MetaDataField metaDataAPIDTO, bool isQualifiedTableName , string connectionString = null)
        {
            DTO_MetaDataField dtoMetaDataField = new DTO_MetaDataField();
            if (metaDataAPIDTO != null)
            {
                var validationResult = ValidateMetaDataField(metaDataAPIDTO);
                // Any failed rule aborts the mapping, and only each tuple's hint (Item2) is sent
                // in the 412 exception.
                if (validationResult.Count == 0)
                {
                    dtoMetaDataField.FieldId = metaDataAPIDTO.FieldId;
                    dtoMetaDataField.FieldKey = metaDataAPIDTO.FieldKey;
                    dtoMetaDataField.ColumnName = metaDataAPIDTO.ColumnName;
                    // The business layer derives the stored table name from the connection string
                    // and the isQualifiedTableName flag.
                    dtoMetaDataField.TableName = GetQualifiedTableName(connectionString, metaDataAPIDTO.TableName, isQualifiedTableName);
                    // AliasName and SqlFilter are trimmed, and null or empty values become
                    // string.Empty; the other fields below are copied unchanged.
                    dtoMetaDataField.AliasName = Helper.IsNullOrEmpty(metaDataAPIDTO.AliasName) ? string.Empty : metaDataAPIDTO.AliasName.Trim();
                    dtoMetaDataField.SqlFilter = string.IsNullOrEmpty(metaDataAPIDTO.SqlFilter) ? string.Empty : metaDataAPIDTO.SqlFilter.Trim();
                    // A missing FactTableName becomes an empty string, which is still passed
                    // through qualification.
                    dtoMetaDataField.FactTableName = GetQualifiedTableName(connectionString, string.IsNullOrEmpty(metaDataAPIDTO.FactTableName) ? string.Empty : metaDataAPIDTO.FactTableName.Trim(), isQualifiedTableName);
                    // "-1" means no join key was chosen: "-1" and null both become "", while a
                    // value such as "CustKey" is kept.
                    dtoMetaDataField.FactTableJoinKey = (metaDataAPIDTO.FactTableJoinKey != null && metaDataAPIDTO.FactTableJoinKey != "-1") ? metaDataAPIDTO.FactTableJoinKey : string.Empty;
                    dtoMetaDataField.FactGroupName = metaDataAPIDTO.FactGroupName;
                    dtoMetaDataField.DrillThruDefault = metaDataAPIDTO.DrillThruDefault;
                    dtoMetaDataField.DrillThruType = metaDataAPIDTO.DrillThruType;
                    dtoMetaDataField.DimensionTableJoinKey = metaDataAPIDTO.DimensionTableJoinKey;
                    dtoMetaDataField.Get_FilterfromFact = metaDataAPIDTO.Get_FilterfromFact;
                    dtoMetaDataField.FactFilter = metaDataAPIDTO.FactFilter;
                    dtoMetaDataField.Fk_DrillThruTypeId = metaDataAPIDTO.Fk_DrillThruTypeId;
                    dtoMetaDataField.Fk_FactGroupId = metaDataAPIDTO.Fk_FactGroupId;
                }
                else
                {
                    throw new FoundationsException(System.Net.HttpStatusCode.PreconditionFailed, "Meta data field input is not valid.", validationResult.Select(x => x.Item2).ToList());
                }
            }
            return dtoMetaDataField;
        }
        /// <summary>
        /// Delegates to the instance business object, so qualification rules live in MetaDataBL.
        /// </summary>
        string GetQualifiedTableName(string connectionString, string tableName, bool isQualifiedTableName)
        {
            return _metaDataBL.GetQualifiedTableName(connectionString, tableName, isQualifiedTableName);
        }
        /// <summary>
        /// Returns (message, hint) tuples, and an empty list means the input is valid. Only
        /// TableName is checked: null adds one entry, and a non-null name can add an entry for
        /// being empty or blank, one for special characters, or both.
        /// </summary>
        private List<Tuple<string, string>> ValidateMetaDataField(MetaDataApiDTO_MetaDataField metaDataAPIDTO)
        {
            List<Tuple<string, string>> validationResult = new List<Tuple<string, string>>();

            //Table Name -- Not Null -- Not Empty -- No Special Chars
            if (metaDataAPIDTO.TableName != null)
            {
                if (HelperBL.IsEmptyOrAllSpaces(metaDataAPIDTO.TableName))
                {
                    validationResult.Add(new Tuple<string, string>("Table name should not be empty.", "Please provide valid table name."));
                }
                if (HelperBL.IsSpecialCharacter(metaDataAPIDTO.TableName))
                {
                    validationResult.Add(new Tuple<string, string>("Table name should not have special character.", "Please provide valid table name."));
                }
            }
            else
            {
                validationResult.Add(new Tuple<string, string>("Table name should not be null.", "Please provide valid field name."));
            }

            return validationResult;
        }

        /// <summary>
        /// Gets Fields for Selected Table Name
        /// </summary>
        /// <param name="tableName">tableName</param>
        /// <returns>List of MetadataFields for the selected tableName</returns>
        [Route("table/{tableName}")]
        [HttpGet]
        [ControllerHelpers.RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        public List<MetaDataApiDTO_MetaDataField> GetMetaDataFieldsForTable(string tableName)
        {

            // The tableName URL segment is passed to the business layer without the checks that
            // ValidateMetaDataField applies on create.
            List<DTO_MetaDataField> metadataFields = _metaDataBL.GetMetaDataFieldsForTable(tableName);
            if (metadataFields != null)
            {
                List<MetaDataApiDTO_MetaDataField> metaDataApiDtoList = metadataFields.Select(x => new MetaDataApiDTO_MetaDataField(x)).ToList();
                return metaDataApiDtoList;
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
        }






        /// <summary>
        /// This method is used for deleting meta data filed
        /// </summary>
        /// <param name="fieldKey">Meta data field Key</param>
        /// <returns>Boolean</returns>
        [Route("{fieldKey}")]
        [HttpDelete]
        [ControllerHelpers.RequiresAuthentication]
        [RequiresAuthorizationFor(new[] { HLOperation.CreateAdmin }, true)]
        public MetaDataApiDTO_DeleteMetaDataField DeleteMetaDataField(int fieldKey)
        {
            // Rejects only a fieldKey of 0 and reports it with the invalid-field-id message.
            if (fieldKey != default)
            {
                MetaDataApiDTO_DeleteMetaDataField result = new MetaDataApiDTO_DeleteMetaDataField();
                // Value holds whatever the business layer's delete returns for this key.
                result.Value = _metaDataBL.DeleteMetaDataField(fieldKey);
                return result;
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD ID", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD ID"]);
        }
    }
}
