/*
 * Serves the API/v3/MetaDataTable routes: read one metadata table record, list them all, create
 * and update them, and list database tables. Every data action requires authentication and
 * DATAADMIN_READ. A MetaDataBL instance made in the constructor does the data work. Two private
 * mappers convert between the API DTO and the business DTO. On create and update, the table name
 * is qualified through MetaDataBL.GetQualifiedTableName, using the optional connection string and
 * flag. GetTables compares UtilityBL's list of database tables with the tables already recorded.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/MetaDataTable")]
    public class MetaDataTableController : ControllerBase
    {
        /// <summary>
        /// One business-layer instance per controller instance, set in the constructor and shared
        /// by every action and mapper.
        /// </summary>
        private MetaDataBL _metaDataBL;

        public MetaDataTableController()
        {
            _metaDataBL = new MetaDataBL();
        }

        #region Retrieve MetaDataTable

        [Route("{tableName}")]
        [HttpOptions]
        public IActionResult GetMetaDataTableOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Get MetaDataTable data
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Gets the MetaDataTable wedge object with the given table name and its related data</returns>
        [Route("{tableName}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        public MetaDataApiDTO_MetaDataTable GetMetaDataTable(string tableName)
        {
           
            // Null or empty names are rejected before any lookup is made.
            if (!Helper.IsNullOrEmpty(tableName))
            {
                DTO_MetaDataTable metaDataTableData = _metaDataBL.GetMetaDataTable(tableName);
                // A name with no record produces a NotFound status.
                if (metaDataTableData != null)
                {
                    return MapDTOtoAPIDTO(metaDataTableData);
                }
                else
                    throw new FoundationsException(System.Net.HttpStatusCode.NotFound, "ERR METADATA NOT FOUND", "The given table doest not exists in MetaDataTable table.");
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
        }

        #endregion

        #region List Tables

        [Route("")]
        [HttpOptions]
        public IActionResult GetMetaDataTablesOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        /// <summary>
        /// Get the list of MetaDataTable data
        /// </summary>
        /// <returns>Gets the list of MetaDataTable wedge objects and their related data</returns>
        [Route("")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        public List<MetaDataApiDTO_MetaDataTable> GetMetaDataTables()
        {
           
            List<DTO_MetaDataTable> metaDataTable = _metaDataBL.GetMetaDataTables();

            // A null list counts as bad data, while an empty list returns an empty array.
            if (metaDataTable != null)
                return metaDataTable.Select(m => MapDTOtoAPIDTO(m)).ToList();
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
        }

        #endregion

        #region Create and Update MetaDataTable

        /// <summary>
        /// This creates new table object
        /// </summary>

        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult CreateMetaDataTableOptions()
        {
            // [NonAction] keeps this method and UpdateMetaDataTableOptions out of routing, so
            // OPTIONS requests on the root route reach GetMetaDataTablesOptions.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        /// <summary>
        /// Under [ApiController], the DTO binds from the body, and connectionString and
        /// isQualifiedTableName bind from the query string. Both are used to qualify the table
        /// name, and the connection string also goes to the create call.
        /// </summary>
        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        [AuditThisAPICall]
        public MetaDataApiDTO_MetaDataTable CreateMetaDataTable(MetaDataApiDTO_MetaDataTable metaDataAPIDTO, string connectionString="", bool isQualifiedTableName = false)
        {
            if (metaDataAPIDTO != null)
            {
                DTO_MetaDataTable metaDataTable = _metaDataBL.CreateAPIMetaDataTable(MapAPIDTOtoDTO(metaDataAPIDTO, connectionString, isQualifiedTableName), connectionString);
                // A created record is wrapped with the API DTO's own constructor, not with
                // MapDTOtoAPIDTO, and a null save result is reported as InternalServerError.
                if (metaDataTable != null)
                    return new MetaDataApiDTO_MetaDataTable(metaDataTable);
                else
                    throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
        }

        /// <summary>
        /// This updates the existing table object 
        /// </summary>
        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult UpdateMetaDataTableOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("")]
        [HttpPut]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        [AuditThisAPICall]
        public MetaDataApiDTO_MetaDataTable UpdateMetaDataTable(MetaDataApiDTO_MetaDataTable metaDataAPIDTO, string connectionString = "", bool isQualifiedTableName = false)
        {
            if (metaDataAPIDTO != null)
            {
                // Update follows the same path as create, but it maps the result back with
                // MapDTOtoAPIDTO.
                DTO_MetaDataTable metaDataTable = _metaDataBL.UpdateAPIMetaDataTable(MapAPIDTOtoDTO(metaDataAPIDTO, connectionString, isQualifiedTableName), connectionString);
                if (metaDataTable != null)
                    return MapDTOtoAPIDTO(metaDataTable);
                else
                    throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Copies id, alias, primary key and type, and replaces TableName with the qualified name
        /// from MetaDataBL; relations are not copied.
        /// </summary>
        private DTO_MetaDataTable MapAPIDTOtoDTO(MetaDataApiDTO_MetaDataTable table, string connectionString = null, bool isQualifiedTableName = false)
        {
            return new DTO_MetaDataTable
            {
                Id = table.Id,
                AliasName = table.AliasName,
                PrimaryKeyName = table.PrimaryKeyName,
                TableName = _metaDataBL.GetQualifiedTableName(connectionString, table.TableName, isQualifiedTableName),
                TableType = table.TableType
            };
        }
        /// <summary>
        /// Copies the scalar fields and each relation. A null relation list stays null rather than
        /// becoming an empty list.
        /// </summary>
        private MetaDataApiDTO_MetaDataTable MapDTOtoAPIDTO(DTO_MetaDataTable table)
        {
            return new MetaDataApiDTO_MetaDataTable
            {
                Id = table.Id,
                AliasName = table.AliasName,
                PrimaryKeyName = table.PrimaryKeyName,
                TableName = table.TableName,
                TableType = table.TableType,
                MetaDataTableRelation = table.MetaDataTableRelation == null ? null : table.MetaDataTableRelation.Select(rel => new MetaDataApiDTO_MetaDataTableRelation
                {
                    FK_Name = rel.FK_Name,
                    RelatedTableName = rel.RelatedTableName,
                    TableName = rel.TableName,
                    _Id = rel._Id
                }).ToList(),
            };
        }
       #endregion

        /// <summary>
        /// Get the list of tables available in the database/s
        /// </summary>
        /// <param name="showAll">"all" for every table, "tobeadded" for tables not yet added</param>
        [Route("tables/{showAll}")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        public MetaDataApiDTO_Tables GetTables (string showAll)
        {
            // Value starts as the full table list and is narrowed only for "tobeadded".
            MetaDataApiDTO_Tables tables = new MetaDataApiDTO_Tables();

            List<string> allTables = UtilityBL.GetAllTables();
            tables.Value = allTables;

            if (allTables != null)
            {
                // The mode test is an exact, case-sensitive string match, so values such as "All"
                // fall through to the bad-data error.
                if(showAll == "all")
                {
                    // return all tables from the database
                    return tables;
                }
                else if(showAll == "tobeadded")
                {
                    // return tables that can be to be added as wedge objects
                    List<DTO_MetaDataTable> addedTables = _metaDataBL.GetMetaDataTables();

                    // When no metadata tables come back, the full list is returned unfiltered.
                    if (addedTables != null)
                        tables.Value = allTables.Except(addedTables.Select(t => t.TableName).ToList()).ToList();
                    
                    return tables;
                }
                else
                {
                    throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
                }
            }   
            else
            {
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"]);
            }
        }
    }
}
