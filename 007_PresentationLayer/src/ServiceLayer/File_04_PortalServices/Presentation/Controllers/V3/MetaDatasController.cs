/*
 * An ASP.NET Core controller under API/v3/MetaDatas that serves metadata: data type codes, bin
 * lists, database tables and their columns, categories, per-table metadata rows, primary keys,
 * fact tables and groups, drill-through types and palette metadata. Each GET or POST action checks
 * its route, query or body input, calls MetaDataBL through the instance field or its static
 * methods, and wraps the result in an API DTO. Bad input raises FoundationsException with a hint
 * read from MetaDataBL.Validation_err_message_hints under the same key. Most routes also have an
 * OPTIONS action that only writes headers and returns an empty body.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/MetaDatas")]
    public class MetaDatasController : ControllerBase
    {
        /// <summary>
        /// Business-layer instance made in the constructor, so each controller object gets its own;
        /// the static MetaDataBL methods used below do not go through it.
        /// </summary>
        MetaDataBL _metaDataBL;
        /// <summary>
        /// Static, so a single dictionary is shared by every controller instance and request;
        /// ConcurrentDictionary allows concurrent access to it.
        /// </summary>
        private static ConcurrentDictionary<string, List<string>> _metaDataTableCache;
        public MetaDatasController()
        {
            _metaDataBL = new MetaDataBL();
            // The null-coalescing assignment keeps a dictionary that already exists, so
            // constructing a later controller does not discard what earlier instances stored.
            _metaDataTableCache = _metaDataTableCache ?? new ConcurrentDictionary<string, List<string>>();
            
        }

        #region metaData Option Methods
        [Route("")]
        [HttpOptions]
        public IActionResult getMetadatasOptions()
        {
            // OPTIONS handlers put the allowed-method headers on the current response; EmptyResult
            // then sends no body.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }       
        [Route("DataTypes")]
        [HttpOptions]
        public IActionResult GetDataTypesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion


        [Route("DataTypes")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_DataTypes GetDataTypes()
        {
            MetaDataApiDTO_DataTypes objDTO = new MetaDataApiDTO_DataTypes();
            // Turns every HLDataType member into an entry of numeric value to name, e.g. a member
            // whose value is 3 becomes 3 → its name. If two members shared a value, ToDictionary
            // would throw on the duplicate key.
            objDTO.KeyValues = Enum.GetValues(typeof(HLDataType)).Cast<HLDataType>().ToDictionary(x => (int)x, x => x.ToString());
            return objDTO;
        }

        /// <summary>
        /// Unlike the neighbouring GETs, this POST needs authentication but declares no
        /// RequiresAuthorizationFor.
        /// </summary>
        [Route("BinList")]
        [HttpPost]
        [RequiresAuthentication]
        public List<MetaDataApiDTO_MetaDataBin> GetBinList([FromBody]MetaDataApiDTO_MetaDataCategory DtoRequest)
        {
            int _key = DtoRequest._key;
            List<MetaDataApiDTO_MetaDataBin> metaDataBinList = new List<MetaDataApiDTO_MetaDataBin>();
            // Only a positive key is looked up; zero or a negative key goes to the exception
            // branch instead of returning an empty list.
            if (_key > 0)
            {
                List<DTO_MetaDataBin> lstMetaDataBinList = MetaDataBL.GetMetaDataBinList(_key);
                // An empty lookup result leaves metaDataBinList empty, so the caller gets []
                // rather than null.
                if (lstMetaDataBinList.Count() > 0)
                {
                    // Each business DTO is converted through the MetaDataApiDTO_MetaDataBin
                    // constructor that takes it.
                    metaDataBinList.AddRange(lstMetaDataBinList.Select(f => new MetaDataApiDTO_MetaDataBin(f)).ToList());
                }
            }
            else
            {
                // The same key string is both the error code and the lookup key for the
                // user-facing hint, so it must match an entry in Validation_err_message_hints.
                throw new FoundationsException("INVALID METADATA FIELD ID", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD ID"], false);
            }
            return metaDataBinList;
        }

        #region metaData Tables Option Methods
        [Route("Tables")]
        [HttpOptions]
        public IActionResult GetTablesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("{database}/Tables")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_Tables GetTables(string database)
        {
            MetaDataApiDTO_Tables objDTO = new MetaDataApiDTO_Tables();
            // The {database} route segment is passed unchanged to the business layer.
            objDTO.Value = _metaDataBL.GetTables(database);
            return objDTO;
        }

        #region metaData TableFields Option Methods
        [Route("{database}/Tables/{tableName}")]
        [HttpOptions]
        public IActionResult GetTableFieldsOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("{database}/Tables/{tableName}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_TableFields GetTableFields(string tableName, string database)
        {
            MetaDataApiDTO_TableFields objDTO = new MetaDataApiDTO_TableFields();
            // The route template already needs a tableName segment, so this check guards against
            // an empty value bound some other way.
            if (!string.IsNullOrEmpty(tableName))
            {
                // Uses the two-argument overload that includes database; GetTableColumn below
                // calls the overload without it.
                List<string> lstTableFields = _metaDataBL.GetTableFields(tableName, database);
                objDTO.Value = lstTableFields;
            }
            else
            {
                throw new FoundationsException("ERROR FETCHING DETAILS OR INVALID URL", MetaDataBL.Validation_err_message_hints["ERROR FETCHING DETAILS OR INVALID URL"], false);
            }
            return objDTO;
        }
        #region metaData Categories Option Methods
        [Route("Categories")]
        [HttpOptions]
        public IActionResult GetCategoriesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("Categories")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_Categories GetCategories()
        {
            MetaDataApiDTO_Categories objDTO = new MetaDataApiDTO_Categories();
            List<string> lstCategories = _metaDataBL.GetAPICategories();
            objDTO.Value = lstCategories;
            return objDTO;
        }

        #region metaData ForTable Option Methods
        [Route("ForTable/{tableName}")]
        [HttpOptions]
        public IActionResult GetMetadatasForTable()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("ForTable/{tableName}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public List<MetaDataApiDTO_MetaData> GetMetaDataForTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                // Raised before any lookup, so an empty table name never reaches the business
                // layer.
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }
            List<DTO_MetaData> data = _metaDataBL.GetMetaDataForTable(tableName);

            // Copies each field explicitly and renames several: SqlColumnName1 → ColumnName,
            // SqlTableName1 → TableName, SqlAliasName1 → AliasName, SqlFactTableName →
            // FactTableName. FactGroupName always becomes a one-element list, so a null group name
            // gives [null]. DrillThruDefault is true only for exactly "Y"; "y", "N" or null all
            // give false.
            List<MetaDataApiDTO_MetaData> parshedData = data.Select(m => new MetaDataApiDTO_MetaData
            {
                FieldKey = m.FieldKey,
                CategoryName = m.CategoryName,
                FieldName = m.FieldName,
                FieldDesc = m.FieldDesc,
                DataType = m.DataType,
                DisplayInPalette = m.DisplayInPalette,
                Available = m.Available,
                Filterable = m.Filterable,
                Measurable = m.Measurable,
                FunctionNameText = m.FunctionNameText,
                CategoryDisplayOrder = m.CategoryDisplayOrder,
                FieldDisplayOrder = m.FieldDisplayOrder,
                ShowInUserSettings = m.ShowInUserSettings,
                ShowUserSettingsFilter = m.ShowUserSettingsFilter,
                AddNewVUDefault = m.AddNewVUDefault,
                ScaleId = m.ScaleId,
                RankOrganizer = m.RankOrganizer,
                FunctionName = m.FunctionName,
                Cardinality = m.Cardinality,
                DisplayRows = m.DisplayRows,
                IsPii = m.IsPii,
                ColumnName = m.SqlColumnName1,
                TableName = m.SqlTableName1,
                AliasName = m.SqlAliasName1,
                SqlFilter = m.SqlFilter,
                FactTableName = m.SqlFactTableName,
                FactTableJoinKey = m.SqlFactTableJoinKey,
                FactGroupName = new List<string>() { m.SqlFactGroupName },
                DrillThruDefault = m.DrillThruDefault == "Y" ? true : false,
                DrillThruType = m.DrillThruType,
                DimensionTableJoinKey = m.DimensionTableJoinKey,
                Get_FilterfromFact = m.Get_FilterfromFact,
                FactFilter = m.FactFilter
            }).ToList();
            return parshedData;
        }

        [Route("PrimaryKey/{tableName}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_MetaDataTablePrimaryKey GetPrimaryKeyColumnForTable(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }
            MetaDataApiDTO_MetaDataTablePrimaryKey objDTO = new MetaDataApiDTO_MetaDataTablePrimaryKey();
            // The primary key column name is put in a wrapper DTO rather than returned as a bare
            // string.
            objDTO.Value = _metaDataBL.GetPrimaryKeyColumnForTable(tableName);
            return objDTO;
        }

        #region metaData Tables Option Methods
        [Route("Tables/{tableName}/{ShowAll}")]
        [HttpOptions]
        public IActionResult GetTableColumnsOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        /// <summary>
        /// ShowAll accepts exactly "all" or "fk", case-sensitive; any other value, such as "All",
        /// ends in the METADATA WITH BAD DATA exception.
        /// </summary>
        [Route("Tables/{tableName}/{ShowAll}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public MetaDataApiDTO_TableFields GetTableColumn(string tableName, string ShowAll)
        {
            MetaDataApiDTO_TableFields objDTO = new MetaDataApiDTO_TableFields();
            if (!string.IsNullOrEmpty(tableName))
            {
                // Fetches the full column list once; the "fk" branch filters this list instead of
                // asking the business layer again.
                List<string> data = _metaDataBL.GetTableFields(tableName);
                objDTO.Value = data;
                if (ShowAll == "all")
                {
                    return objDTO;
                }else if(ShowAll == "fk") {
                    // Keeps only names with the lowercase fk_ prefix, e.g. ["id", "fk_user",
                    // "FK_org"] becomes ["fk_user"].
                    objDTO.Value = data.Where(c => c.StartsWith("fk_")).ToList();
                    return objDTO;
                }
                else
                {
                    throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
                }
                }
            else
            {
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }
        }

        #region metaData FactTables Option Methods
        [Route("FactTables")]
        [HttpOptions]
        public IActionResult getFactTables()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        /// <summary>
        /// Declares only authorization for OP_OFFERING_VIEW, with no separate
        /// RequiresAuthentication attribute.
        /// </summary>
        [Route("FactTables")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_OFFERING_VIEW }, true)]
        public MetaDataApiDTO_FactTables getFactTablesList()
        {
            MetaDataApiDTO_FactTables factTablesDTO = new MetaDataApiDTO_FactTables();
            List<string> factTables = MetaDataBL.GetAllNonNullTableTypeFactTables();
            // When the business layer returns null, Value keeps whatever the DTO's default is
            // instead of being set to null.
            if (factTables != null)
            {
                factTablesDTO.Value = factTables;
            }
            return factTablesDTO;
        }

        #region metaData FactGroups Option Methods
        [Route("FactGroups")]
        [HttpOptions]
        public IActionResult getFactGroups(string factTableName)
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("FactGroups")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_OFFERING_VIEW }, true)]
        public List<string> getFactGroupsList(string factTableName = null)
        {
            return MetaDataBL.GetAllFactGroups(factTableName);
        }

        #region metaData DrillThruTypes Option Methods
        [Route("DrillThruTypes")]
        [HttpOptions]
        public IActionResult getDrillThruType(string searchValue)
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        #endregion
        [Route("DrillThruTypes")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_OFFERING_VIEW }, true)]
        public List<string> getDrillThruTypes(string searchValue = null)
        {
            // searchValue is optional and is passed to the business layer as-is, null included.
            return MetaDataBL.GetAllDrillThruTypes(searchValue);
        }

        /// <summary>
        /// This template matches any single segment after MetaDatas on POST, so a fixed POST route
        /// such as BinList still wins because literal segments take precedence over parameters in
        /// ASP.NET Core routing.
        /// </summary>
        [Route("{paletteType}")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.OP_PORTAL_SUPPORT_EDIT, HLOperation.OP_PORTAL_SUPPORT_VIEW }, true)]
        public List<MetaDataApiDTO_MetaData> getMetadata(string paletteType, [FromForm] MetaDataCondition clientRequestObj)
        {
            // The logged-in user is read from the request so feature checks and the business query
            // can use it.
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            List<MetaDataApiDTO_MetaData> metadataList = new List<MetaDataApiDTO_MetaData>();
            // Repeats in code the attribute's requirement: users holding neither the edit nor the
            // view feature are refused.
            if (!loggedInUser.IsFeatureAllowed(HLOperation.OP_PORTAL_SUPPORT_EDIT) &&
                !loggedInUser.IsFeatureAllowed(HLOperation.OP_PORTAL_SUPPORT_VIEW)
                )
            {
                // The refusal is sent as 404 rather than 403, and the message includes the user's
                // full name.
                throw new FoundationsException(System.Net.HttpStatusCode.NotFound, $"Cannot load metadata filter {loggedInUser.FullName}", "ERR METADATA NOT FOUND", false);
            }
            // The user, palette type and form-bound filter all go to the business layer, which
            // picks the rows.
            List<DTO_MetaData> listOfMetaData = MetaDataBL.GetMetadatasForAPI(loggedInUser, paletteType, clientRequestObj);
            // Unlike GetMetaDataForTable, conversion here goes through the MetaDataApiDTO_MetaData
            // constructor rather than an explicit field copy.
            metadataList = new List<MetaDataApiDTO_MetaData>(listOfMetaData.Select(x => new MetaDataApiDTO_MetaData(x)));
            return metadataList;
        }
    }
}
