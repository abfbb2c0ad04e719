/*
 * Exposes HTTP endpoints under API/v3/MetaDataPaletteConfiguration for reading, creating or
 * updating, bulk-creating and deleting metadata palette configurations, each delegating to
 * MetaDataBL. Requests come in as API DTOs, are mapped and validated into business DTOs, passed to
 * the business layer, and the results are mapped back into API DTOs for the response. A single
 * MetaDataBL instance is created with the controller and used by every action, including
 * validation inside the inbound mapper. The matching OPTIONS actions only write option headers,
 * and every invalid key or missing result is reported by throwing FoundationsException with a
 * message hint looked up from MetaDataBL.Validation_err_message_hints.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using static ValtaTo.PresentationLayer.ControllerHelpers.ControllerHelper;
using static ValtaTo.Utilities.Helper;
namespace ValtaTo.API.V3
{
    [Route("API/v3/MetaDataPaletteConfiguration")]
    public class MetaDataPaletteConfigurationController : ControllerBase
    {
        /// <summary>
        /// Business-layer instance shared by every action and by the single-record inbound mapper,
        /// which calls its ValidateMetaData before the DTO is saved.
        /// </summary>
        private MetaDataBL _metaDataBL;

        public MetaDataPaletteConfigurationController()
        {
            // A fresh MetaDataBL is built for each controller instance rather than injected, so
            // every request that creates this controller gets its own one.
            _metaDataBL = new MetaDataBL();
        }

        /// <summary>
        /// Answers OPTIONS requests for a single field key; the fieldKey route value is not read
        /// here, only the option headers are added and the body is left empty.
        /// </summary>
        [Route("{fieldKey}")]
        [HttpOptions]
        public IActionResult GetMetaDataPaletteConfigurationOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        [Route("{fieldKey}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.ManageMetaDataConfigurations)]

        public MetaDataApiDTO_MetaDataPaletteConfiguration GetMetaDataPaletteConfiguration(int fieldKey)
        {
            DTO_MetaDataPaletteConfiguration metaDataPaletteConfiguration;
            // A key of 0 is treated as invalid for lookups, so it is rejected before any call to
            // the business layer.
            if (fieldKey != 0)
            {

                metaDataPaletteConfiguration = _metaDataBL.GetMetaDataPaletteConfiguration(fieldKey);

            }
            else
            {
                // Uses the same error key and hint as the null-result case in MapDTOtoAPIDTO, so a
                // caller cannot distinguish a zero key from a key with no stored configuration.
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
            }


            // A nonzero key that finds nothing still ends in an exception, because the mapper
            // throws when the business layer returns null.
            return MapDTOtoAPIDTO(metaDataPaletteConfiguration);
        }

        /// <summary>
        /// Converts one stored palette configuration into its API shape, turning DataType into its
        /// enum name string; unlike the list endpoint, Fk_CategoryId is not copied here.
        /// </summary>
        private MetaDataApiDTO_MetaDataPaletteConfiguration MapDTOtoAPIDTO(DTO_MetaDataPaletteConfiguration palette)
        {
            // Null means the lookup found no configuration for the key, which is surfaced as an
            // invalid field key rather than an empty response.
            if (palette == null)
            {
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
            }
            return new MetaDataApiDTO_MetaDataPaletteConfiguration
            {


                FieldDesc = palette.FieldDesc,
                AddNewVUDefault = palette.AddNewVUDefault,
                Available = palette.Available,
                Cardinality = palette.Cardinality,
                CategoryDisplayOrder = palette.CategoryDisplayOrder,
                CategoryName = palette.CategoryName,
                DataType = palette.DataType.ToString(),
                DisplayInPalette = palette.DisplayInPalette,
                DisplayRows = palette.DisplayRows,
                FieldDisplayOrder = palette.FieldDisplayOrder,
                FieldKey = palette.FieldKey,
                FieldName = palette.FieldName,
                Filterable = palette.Filterable,
                FunctionName = palette.FunctionName,
                FunctionNameText = palette.FunctionNameText,
                IsPii = palette.IsPii,
                Measurable = palette.Measurable,
                RankOrganizer = palette.RankOrganizer,
                ScaleId = palette.ScaleId,
                ShowInUserSettings = palette.ShowInUserSettings,
                ShowUserSettingsFilter = palette.ShowUserSettingsFilter
            };
        }

        /// <summary>
        /// Answers OPTIONS requests on the collection route with option headers and an empty body.
        /// </summary>
        [Route("")]
        [HttpOptions]
        public IActionResult GetMetaDataPaletteConfigurationsOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        [Route("")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.ManageMetaDataConfigurations)]
        public List<MetaDataApiDTO_MetaDataPaletteConfiguration> GetMetaDataPaletteConfigurations()
        {
            // Fetches every palette configuration; the projection below maps each entry with the
            // same fields as MapDTOtoAPIDTO plus Fk_CategoryId.
            List<DTO_MetaDataPaletteConfiguration> selectedMetaData = _metaDataBL.GetMetaDataPaletteConfigurations();

            // DataType is sent as its enum name, for example a value of HLDataType.Set becomes the
            // string "Set", which MapApiDtoToDtoMetadata parses back with EnumParse on the way in.
            var metaDatAPIDTO = selectedMetaData.Select(m => new MetaDataApiDTO_MetaDataPaletteConfiguration
            {


                FieldDesc = m.FieldDesc,
                AddNewVUDefault = m.AddNewVUDefault,
                Available = m.Available,
                Cardinality = m.Cardinality,
                CategoryDisplayOrder = m.CategoryDisplayOrder,
                CategoryName = m.CategoryName,
                DataType = m.DataType.ToString(),
                DisplayInPalette = m.DisplayInPalette,
                DisplayRows = m.DisplayRows,
                FieldDisplayOrder = m.FieldDisplayOrder,
                FieldKey = m.FieldKey,
                FieldName = m.FieldName,
                Filterable = m.Filterable,
                FunctionName = m.FunctionName,
                FunctionNameText = m.FunctionNameText,
                Measurable = m.Measurable,
                RankOrganizer = m.RankOrganizer,
                IsPii = m.IsPii,
                ScaleId = m.ScaleId,
                ShowInUserSettings = m.ShowInUserSettings,
                ShowUserSettingsFilter = m.ShowUserSettingsFilter,
                Fk_CategoryId = m.Fk_CategoryId

            }).ToList();

            // ToList always produces a list, so an empty store returns an empty list here rather
            // than reaching the exception branch.
            if (metaDatAPIDTO != null)
            {
                return metaDatAPIDTO;
            }
            else
            {
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
            }

        }

        /// <summary>
        /// Marked NonAction, so ASP.NET Core does not expose this method as an endpoint despite its
        /// route and OPTIONS attributes; OPTIONS on the collection route is served by
        /// GetMetaDataPaletteConfigurationsOptions.
        /// </summary>
        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult CreateMetaDataOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        /// <summary>
        /// One action serves both POST (create) and PUT (update); the HTTP method of the current
        /// request decides which key rule applies before the shared save path runs.
        /// </summary>
        [Route("")]
        [HttpPost]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.ManageMetaDataConfigurations)]
        [AuditThisAPICall]
        public MetaDataApiDTO_MetaDataPaletteConfiguration CreateMetaData(MetaDataApiDTO_MetaDataPaletteConfiguration metaDataAPIDTO, string connectionString = "")
        {
            // The logged-in user is resolved from the request and passed to the business layer
            // along with the mapped DTO.
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);

            // POST creates a new configuration, so the caller must leave FieldKey at 0; any
            // nonzero key is rejected.
            if (System.Web.HttpContext.Current.Request.HttpMethod == HttpMethod.Post.Method)
            {
                if (metaDataAPIDTO.FieldKey != 0)
                {
                    throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
                }
            }

            // PUT updates an existing configuration, so FieldKey must identify it; a key of 0 is
            // rejected.
            if (System.Web.HttpContext.Current.Request.HttpMethod == HttpMethod.Put.Method)
            {
                if (metaDataAPIDTO.FieldKey == 0)
                {
                    throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
                }
            }
            if (metaDataAPIDTO != null)
            {
                // MapApiDtoToDtoMetadata runs validation and throws a 412 PreconditionFailed with
                // all messages before CreateAPIMetaData is reached; connectionString defaults to
                // an empty string when the caller supplies none.
                var metaData = _metaDataBL.CreateAPIMetaData(MapApiDtoToDtoMetadata(metaDataAPIDTO), loggedInUser, connectionString);

                if (metaData != null)
                {

                    // The saved record is mapped back with FunctionName and FunctionNameText
                    // trimmed, so the response reflects what the business layer stored.
                    return ExtractMetaDataObject(metaData);
                }
                // A null result from the save is reported as a 500 with the DATA NOT SAVED hint.
                throw new FoundationsException(HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
            }
            throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
        }

        //New APIs

        [Route("bulk")]
        [HttpPost]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.ManageMetaDataConfigurations)]
        [AuditThisAPICall]
        public List<MetaDataApiDTO_MetaData> BulkCreateMetaData(MetaDataApiDTO_MetaDataWithCS metaDataAPIDTOWithCS)
        {
            // A missing request body is reported as DATA NOT SAVED with status 500, not as a
            // client error.
            if (metaDataAPIDTOWithCS == null)
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
            }
            List<MetaDataApiDTO_MetaData> metaDataAPIDTORes = new List<MetaDataApiDTO_MetaData>();
            // Each entry goes through the MetaDataApiDTO_MetaData overload of
            // MapApiDtoToDtoMetadata, which normalises and trims strings but, unlike the
            // single-record overload, calls no validation.
            var dtoMetadataListToCreate = metaDataAPIDTOWithCS.Metadatas.Select(e => MapApiDtoToDtoMetadata(e)).ToList();
            // Bulk creation goes through a static MetaDataBL method, not the controller's
            // _metaDataBL instance, and no logged-in user or connection string is passed.
            List<DTO_Metadata_MetaDataField> metaDatas = MetaDataBL.CreateMetadataInbulk(dtoMetadataListToCreate);

            // If the business layer returns null, the action returns the empty list created above
            // instead of throwing.
            if (metaDatas != null)
            {
                metaDataAPIDTORes = metaDatas.Select(e => MapDtoMetadataToApiDto(e)).ToList();
            }
            return metaDataAPIDTORes;
        }
        /// <summary>
        /// Maps a created metadata field back to the API shape, replacing nulls with fixed
        /// defaults: empty strings for text, false for flags, 0 for ScaleId, RankOrganizer and
        /// Cardinality, 10 for DisplayRows and HLDataType.Set for DataType. A null item yields a
        /// default-constructed API DTO.
        /// </summary>
        private MetaDataApiDTO_MetaData MapDtoMetadataToApiDto(DTO_Metadata_MetaDataField item)
        {
            var apiDTO = new MetaDataApiDTO_MetaData();

            if (item != null)
            {
                apiDTO.FieldKey = item.FieldKey;
                // IsNullOrEmpty guards the Trim call, so a null name becomes an empty string
                // instead of throwing.
                apiDTO.FieldName = item.FieldName.IsNullOrEmpty() ? string.Empty : item.FieldName.Trim();
                apiDTO.FieldDesc = item.FieldDesc.IsNullOrEmpty() ? string.Empty : item.FieldDesc;
                apiDTO.CategoryName = item.CategoryName.IsNullOrEmpty() ? string.Empty : item.CategoryName;
                apiDTO.DisplayInPalette = (item.DisplayInPalette.HasValue ? item.DisplayInPalette.Value : false);
                // ScaleId is narrowed to short for the API type; a null value maps to 0.
                apiDTO.ScaleId = (short)(item.ScaleId.HasValue ? item.ScaleId.Value : 0); ;
                apiDTO.RankOrganizer = (item.RankOrganizer.HasValue ? item.RankOrganizer.Value : 0);
                // FunctionNameText and FunctionName keep null as null, unlike the other text
                // fields, which become empty strings.
                apiDTO.FunctionNameText = item.FunctionNameText != null ? item.FunctionNameText.Trim() : item.FunctionNameText;

                apiDTO.CategoryDisplayOrder = apiDTO.CategoryDisplayOrder;
                apiDTO.FieldDisplayOrder = apiDTO.FieldDisplayOrder;
                apiDTO.ShowInUserSettings = (item.ShowInUserSettings.HasValue ? item.ShowInUserSettings.Value : false);
                apiDTO.ShowUserSettingsFilter = (item.ShowUserSettingsFilter.HasValue ? item.ShowUserSettingsFilter.Value : false);
                apiDTO.AddNewVUDefault = (item.AddNewVUDefault.HasValue ? item.AddNewVUDefault.Value : false);
                apiDTO.Available = (item.Available.HasValue ? item.Available.Value : false);
                apiDTO.Measurable = (item.Measurable.HasValue ? item.Measurable.Value : false);
                apiDTO.Filterable = (item.Filterable.HasValue ? item.Filterable.Value : false);
                apiDTO.FunctionName = item.FunctionName != null ? item.FunctionName.Trim() : item.FunctionName;
                // A missing DisplayRows falls back to 10, the same default the inbound mappers
                // apply when they receive 0.
                apiDTO.DisplayRows = (item.DisplayRows.HasValue ? item.DisplayRows.Value : 10);
                apiDTO.Cardinality = (item.Cardinality.HasValue ? item.Cardinality.Value : 0);
                apiDTO.IsPii = (item.IsPii.HasValue ? item.IsPii.Value : false);
                apiDTO.DataType = (item.DataType.HasValue ? item.DataType.Value : HLDataType.Set);
                apiDTO.FieldId = item.FieldId;
                apiDTO.ColumnName = item.ColumnName.IsNullOrEmpty() ? string.Empty : item.ColumnName.Trim();
                apiDTO.TableName = item.TableName.IsNullOrEmpty() ? string.Empty : item.TableName.Trim();
                apiDTO.AliasName = item.AliasName.IsNullOrEmpty() ? string.Empty : item.AliasName.Trim();
                apiDTO.SqlFilter = item.SqlFilter.IsNullOrEmpty() ? string.Empty : item.SqlFilter.Trim();

                apiDTO.FactTableName = item.FactTableName.IsNullOrEmpty() ? string.Empty : item.FactTableName.Trim();
                apiDTO.FactTableJoinKey = item.FactTableJoinKey.IsNullOrEmpty() ? string.Empty : item.FactTableJoinKey.Trim();
                // The single stored FactGroupName is wrapped in a one-element list; the inbound
                // overload reverses this by taking the first element, so an empty name round-trips
                // as a list holding one empty string.
                apiDTO.FactGroupName = new List<string> { item.FactGroupName.IsNullOrEmpty() ? string.Empty : item.FactGroupName.Trim() };
                apiDTO.DrillThruDefault = item.DrillThruDefault;
                apiDTO.DrillThruType = item.DrillThruType.IsNullOrEmpty() ? string.Empty : item.DrillThruType.Trim();
                apiDTO.DimensionTableJoinKey = item.DimensionTableJoinKey.IsNullOrEmpty() ? string.Empty : item.DimensionTableJoinKey.Trim();
                apiDTO.Get_FilterfromFact = item.Get_FilterfromFact;
                apiDTO.FactFilter = item.FactFilter.IsNullOrEmpty() ? string.Empty : item.FactFilter.Trim();
                apiDTO.CreatePaletteConfiguration = item.CreatePaletteConfiguration;

            }
            return apiDTO;
        }

        /// <summary>
        /// Maps a freshly saved configuration to the API shape for the create/update response,
        /// trimming FunctionNameText and FunctionName while keeping null as null; Fk_CategoryId is
        /// not copied.
        /// </summary>
        private MetaDataApiDTO_MetaDataPaletteConfiguration ExtractMetaDataObject(DTO_MetaDataPaletteConfiguration metaData)
        {
            var metaDataAPIDTO = new MetaDataApiDTO_MetaDataPaletteConfiguration();

            metaDataAPIDTO.FieldKey = metaData.FieldKey;
            metaDataAPIDTO.FieldName = metaData.FieldName;
            metaDataAPIDTO.FieldDesc = metaData.FieldDesc;
            metaDataAPIDTO.CategoryName = metaData.CategoryName;
            metaDataAPIDTO.DataType = metaData.DataType.ToString();
            metaDataAPIDTO.DisplayInPalette = metaData.DisplayInPalette;
            metaDataAPIDTO.Available = metaData.Available;
            metaDataAPIDTO.Measurable = metaData.Measurable;
            metaDataAPIDTO.Filterable = metaData.Filterable;
            metaDataAPIDTO.FunctionNameText = metaData.FunctionNameText == null ? null : metaData.FunctionNameText.Trim();
            metaDataAPIDTO.CategoryDisplayOrder = metaData.CategoryDisplayOrder;
            metaDataAPIDTO.FieldDisplayOrder = metaData.FieldDisplayOrder;
            metaDataAPIDTO.ShowInUserSettings = metaData.ShowInUserSettings;
            metaDataAPIDTO.ShowUserSettingsFilter = metaData.ShowUserSettingsFilter;
            metaDataAPIDTO.AddNewVUDefault = metaData.AddNewVUDefault;
            metaDataAPIDTO.ScaleId = metaData.ScaleId;
            metaDataAPIDTO.RankOrganizer = metaData.RankOrganizer;
            metaDataAPIDTO.FunctionName = metaData.FunctionName == null ? null : metaData.FunctionName.Trim();
            metaDataAPIDTO.DisplayRows = metaData.DisplayRows;
            metaDataAPIDTO.Cardinality = metaData.Cardinality;
            metaDataAPIDTO.IsPii = metaData.IsPii;

            return metaDataAPIDTO;
        }

        /// <summary>
        /// Builds the business DTO for a single create or update and validates it. Null text fields
        /// and nullable display orders keep the defaults of the new DTO, and a null input returns
        /// that empty DTO without validation.
        /// </summary>
        private DTO_MetaDataPaletteConfiguration MapApiDtoToDtoMetadata(MetaDataApiDTO_MetaDataPaletteConfiguration metaDataAPIDTO)
        {
            DTO_MetaDataPaletteConfiguration dtoMetaData = new DTO_MetaDataPaletteConfiguration();

            if (metaDataAPIDTO != null)
            {
                // A FieldKey of 0 keeps the DTO default, which lets POST requests reach the
                // business layer without a key.
                dtoMetaData.FieldKey = metaDataAPIDTO.FieldKey == 0 ? dtoMetaData.FieldKey : metaDataAPIDTO.FieldKey;
                dtoMetaData.FieldName = metaDataAPIDTO.FieldName == null ? dtoMetaData.FieldName : metaDataAPIDTO.FieldName;
                dtoMetaData.FieldDesc = metaDataAPIDTO.FieldDesc == null ? dtoMetaData.FieldDesc : metaDataAPIDTO.FieldDesc;
                dtoMetaData.CategoryName = metaDataAPIDTO.CategoryName == null ? dtoMetaData.CategoryName : metaDataAPIDTO.CategoryName;
                // DataType arrives as a string and is parsed into HLDataType by name, for example
                // "Set" becomes HLDataType.Set.
                dtoMetaData.DataType = EnumParse<HLDataType>(metaDataAPIDTO.DataType);
                dtoMetaData.DisplayInPalette = metaDataAPIDTO.DisplayInPalette;
                dtoMetaData.ScaleId = metaDataAPIDTO.ScaleId;
                dtoMetaData.RankOrganizer = metaDataAPIDTO.RankOrganizer;
                dtoMetaData.FunctionNameText = metaDataAPIDTO.FunctionNameText != null ? metaDataAPIDTO.FunctionNameText.Trim() : dtoMetaData.FunctionNameText;
                dtoMetaData.CategoryDisplayOrder = metaDataAPIDTO.CategoryDisplayOrder == null ? dtoMetaData.CategoryDisplayOrder : metaDataAPIDTO.CategoryDisplayOrder;
                dtoMetaData.FieldDisplayOrder = metaDataAPIDTO.FieldDisplayOrder == null ? dtoMetaData.FieldDisplayOrder : metaDataAPIDTO.FieldDisplayOrder;
                dtoMetaData.ShowInUserSettings = metaDataAPIDTO.ShowInUserSettings;
                dtoMetaData.ShowUserSettingsFilter = metaDataAPIDTO.ShowUserSettingsFilter;
                dtoMetaData.AddNewVUDefault = metaDataAPIDTO.AddNewVUDefault;
                dtoMetaData.Available = metaDataAPIDTO.Available;
                dtoMetaData.Measurable = metaDataAPIDTO.Measurable;
                dtoMetaData.Filterable = metaDataAPIDTO.Filterable;
                dtoMetaData.FunctionName = metaDataAPIDTO.FunctionName != null ? metaDataAPIDTO.FunctionName.Trim() : dtoMetaData.FunctionName;
                // DisplayRows of 0 is read as not supplied and replaced by 10; any other value,
                // for example 25, is kept as given.
                dtoMetaData.DisplayRows = metaDataAPIDTO.DisplayRows == 0 ? 10 : metaDataAPIDTO.DisplayRows;
                dtoMetaData.Cardinality = metaDataAPIDTO.Cardinality;
                dtoMetaData.IsPii = metaDataAPIDTO.IsPii;
                dtoMetaData.Fk_CategoryId = metaDataAPIDTO.Fk_CategoryId;

                // ValidateMetaData returns a collection of tuples; an empty collection means the
                // DTO passed every check.
                var validationMessages = _metaDataBL.ValidateMetaData(dtoMetaData); //here do the validations of Meta data and get the errors 

                if (validationMessages.Count != 0)
                {
                    // All messages, taken from the second item of each tuple, are returned
                    // together with status 412 so the caller sees every problem at once instead of
                    // only the first.
                    throw new FoundationsException(HttpStatusCode.PreconditionFailed, "Meta data input is not valid.", validationMessages.Select(x => x.Item2).ToList());
                }
            }
            return dtoMetaData;
        }

        /// <summary>
        /// Overload used by the bulk endpoint: maps the wider metadata API DTO, including table,
        /// column, fact and drill-through settings, turning null or empty strings into empty
        /// strings and trimming the rest. A null input returns a default-constructed DTO.
        /// </summary>
        private DTO_Metadata_MetaDataField MapApiDtoToDtoMetadata(MetaDataApiDTO_MetaData metaDataAPIDTO)
        {
            DTO_Metadata_MetaDataField dtoMetaData = new DTO_Metadata_MetaDataField();

            if (metaDataAPIDTO != null)
            {
                dtoMetaData.FieldKey = metaDataAPIDTO.FieldKey;
                // FieldName is trimmed but FieldDesc and CategoryName are copied untrimmed; all
                // three become empty strings when null or empty.
                dtoMetaData.FieldName = metaDataAPIDTO.FieldName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FieldName.Trim();
                dtoMetaData.FieldDesc = metaDataAPIDTO.FieldDesc.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FieldDesc;
                dtoMetaData.CategoryName = metaDataAPIDTO.CategoryName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.CategoryName;
                dtoMetaData.DataType = EnumParse<HLDataType>(metaDataAPIDTO.DataType);
                dtoMetaData.DisplayInPalette = metaDataAPIDTO.DisplayInPalette;
                dtoMetaData.ScaleId = metaDataAPIDTO.ScaleId;
                dtoMetaData.RankOrganizer = metaDataAPIDTO.RankOrganizer;
                dtoMetaData.FunctionNameText = metaDataAPIDTO.FunctionNameText != null ? metaDataAPIDTO.FunctionNameText.Trim() : metaDataAPIDTO.FunctionNameText;
                dtoMetaData.CategoryDisplayOrder = metaDataAPIDTO.CategoryDisplayOrder;
                dtoMetaData.FieldDisplayOrder = metaDataAPIDTO.FieldDisplayOrder;

                dtoMetaData.ShowInUserSettings = metaDataAPIDTO.ShowInUserSettings;
                dtoMetaData.ShowUserSettingsFilter = metaDataAPIDTO.ShowUserSettingsFilter;

                dtoMetaData.AddNewVUDefault = metaDataAPIDTO.AddNewVUDefault;
                dtoMetaData.Available = metaDataAPIDTO.Available;
                dtoMetaData.Measurable = metaDataAPIDTO.Measurable;
                dtoMetaData.Filterable = metaDataAPIDTO.Filterable;
                dtoMetaData.FunctionName = metaDataAPIDTO.FunctionName != null ? metaDataAPIDTO.FunctionName.Trim() : metaDataAPIDTO.FunctionName;
                // As in the single-record mapper, a DisplayRows of 0 is replaced by 10.
                dtoMetaData.DisplayRows = metaDataAPIDTO.DisplayRows == 0 ? 10 : metaDataAPIDTO.DisplayRows;
                dtoMetaData.Cardinality = metaDataAPIDTO.Cardinality;
                dtoMetaData.IsPii = metaDataAPIDTO.IsPii;
                // DataType is parsed a second time from the same string, giving the same value as
                // the assignment above.
                dtoMetaData.DataType = EnumParse<HLDataType>(metaDataAPIDTO.DataType);//Mandatory no need to check null
                dtoMetaData.FieldId = metaDataAPIDTO.FieldId;
                dtoMetaData.ColumnName = metaDataAPIDTO.ColumnName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.ColumnName.Trim();
                dtoMetaData.TableName = metaDataAPIDTO.TableName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.TableName.Trim();
                dtoMetaData.AliasName = metaDataAPIDTO.AliasName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.AliasName.Trim();
                dtoMetaData.SqlFilter = metaDataAPIDTO.SqlFilter.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.SqlFilter.Trim();
                dtoMetaData.FactTableName = metaDataAPIDTO.FactTableName.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FactTableName.Trim();
                dtoMetaData.FactTableJoinKey = metaDataAPIDTO.FactTableJoinKey.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FactTableJoinKey.Trim();
                // Only the first FactGroupName is kept, for example ["Sales", "Returns"] becomes
                // "Sales"; an empty list gives an empty string.
                dtoMetaData.FactGroupName = metaDataAPIDTO.FactGroupName.Count == 0 ? string.Empty : metaDataAPIDTO.FactGroupName.FirstOrDefault().Trim();
                dtoMetaData.DrillThruDefault = metaDataAPIDTO.DrillThruDefault;
                dtoMetaData.DrillThruType = metaDataAPIDTO.DrillThruType.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.DrillThruType.Trim();
                dtoMetaData.DimensionTableJoinKey = metaDataAPIDTO.DimensionTableJoinKey.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.DimensionTableJoinKey.Trim();
                dtoMetaData.Get_FilterfromFact = metaDataAPIDTO.Get_FilterfromFact;
                dtoMetaData.FactFilter = metaDataAPIDTO.FactFilter.IsNullOrEmpty() ? string.Empty : metaDataAPIDTO.FactFilter.Trim();
                dtoMetaData.CreatePaletteConfiguration = metaDataAPIDTO.CreatePaletteConfiguration;
            }

            return dtoMetaData;
        }

        /// <summary>
        /// Deletes the configuration for a nonzero key and wraps the business layer's return value
        /// in a response DTO.
        /// </summary>
        [Route("{fieldKey}")]
        [HttpDelete]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.ManageMetaDataConfigurations)]
        public MetaDataApiDTO_DeleteMetaDataPaletteConfiguration DeleteMetaDataPaletteConfiguration(int fieldKey)
        {
            // A key of 0 never reaches the business layer and is reported with the same
            // invalid-key hint used by the GET action.
            if (fieldKey != 0)
            {
                var metaData = new MetaDataApiDTO_DeleteMetaDataPaletteConfiguration();
                // Whatever DeleteMetaDataPaletteConfiguration returns is passed through unchanged
                // as Value, so its meaning is set by the business layer.
                metaData.Value = _metaDataBL.DeleteMetaDataPaletteConfiguration(fieldKey);
                return metaData;
            }
            else
            {
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
            }
        }
    }
}
