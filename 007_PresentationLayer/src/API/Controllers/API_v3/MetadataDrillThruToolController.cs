using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using static ValtaTo.Utilities.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.Utilities;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/MetadataDrillThruTool")]
    public class MetadataDrillThruToolController : ControllerBase
    {
        MetadataDrillThruBL _metaDataDrillThruBL = new MetadataDrillThruBL();
        private MetaDataBL metaDataBL = new MetaDataBL();

        /// <summary>
        /// Creates a new drill thru
        /// </summary>
        /// <param name="metadataDrillThruSet">newMetadataDrillThruSetApiDTO_MDS</param>
        /// <returns>ApiDTO_Bool</returns>
        [Route("")]
        [HttpPost]
        [RequiresAuthorizationFor(HLOperation.CanCreateMetadataDrillthruSet, true)]
        [AuditThisAPICall]
        public ApiDTO_Bool CreateMetadataDrillThruSet([FromForm] newMetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            ApiDTO_Bool result = new ApiDTO_Bool();
            // if null throw exception
            if (metadataDrillThruSet == null)
            {
                // A missing form body is rejected before any mapping or business-layer call.
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."], false);
            }
            // Convert the API DTO to DTO
            DTO_MetadataDrillThruSet _drillthruset = MapAPIDTOtoDTO(metadataDrillThruSet, true);
            // Call bl's create method
            result.MessageResults = MetadataDrillThruBL.newCreateMetadataDrillThruSet(_drillthruset);
            // Value is true only when the business layer returned no messages. Any message means
            // the create did not go through.
            result.Value = result.MessageResults.Count == 0;
            return result;
        }

        /// <summary>
        /// Mapping needs a non-null Name and a non-null column list, since both are dereferenced.
        /// </summary>
        private DTO_MetadataDrillThruSet MapAPIDTOtoDTO(newMetadataDrillThruSetApiDTO_MDS metadataDrillThruSet, bool isCreate)
        {
            DTO_MetadataDrillThruSet _drillthruset = new DTO_MetadataDrillThruSet
            {
                Id = metadataDrillThruSet.Id,
                //trim the name
                Name = metadataDrillThruSet.Name.Trim(),
                FactGroupName = metadataDrillThruSet.FactGroupName,
                DrillThruType = metadataDrillThruSet.DrillThruType,
                FromTableQuery = metadataDrillThruSet.FromTableQuery,
                DefaultAliasName = metadataDrillThruSet.DefaultAliasName,
                isDefault = metadataDrillThruSet.isDefault,
                CreatedOn = metadataDrillThruSet.CreatedOn,
                LastUpdatedOn = metadataDrillThruSet.LastUpdatedOn,
                SortColumns = GetSortColumnsForOrderBy(metadataDrillThruSet),
                RenderMode = metadataDrillThruSet.RenderMode,
                AdditionalButtons = metadataDrillThruSet.AdditionalButtons,
                IsSearchAllowed = metadataDrillThruSet.IsSearchAllowed,
                IsColumnSearchAllowed = metadataDrillThruSet.IsColumnSearchAllowed,
                Visible = metadataDrillThruSet.Visible,
                MeasureId = metadataDrillThruSet.MeasureId,
                fk_FactTable = metadataDrillThruSet.fk_FactTable,
                fk_DrillThruType = metadataDrillThruSet.fk_DrillThruType
            };


            //map drillthru set columns
            List<DTO_MetadataDrillThruColumn> mdscList = new List<DTO_MetadataDrillThruColumn>();
            // On create, numbering of unordered columns starts at 0. On update it continues from
            // the value the business layer returns for this set's Id, so new columns land after
            // the existing ones.
            int maxMDSoluDispayOrder = isCreate ? 0 : MetadataDrillThruColumnBL.GetMDSDisplayOrder(metadataDrillThruSet.Id);

            metadataDrillThruSet.drillThruSetColumns.ForEach(x =>
            {
                DTO_MetadataDrillThruColumn mdsc = new DTO_MetadataDrillThruColumn
                {
                    Id = x.Id,
                    MetaDataDrillThruSetId = metadataDrillThruSet.Id,
                    MetaDataId = x.MetaDataId,
                    DataType = x.DataType.ToString()
                };
                // The stored field name is worked out by the business layer from the mapped column
                // and the name sent by the client.
                mdsc.FieldName = MetadataDrillThruBL.GetFieldName(mdsc, x.FieldName);
                mdsc.hideInDrillThru = x.hideInDrillThru;
                // A column sent with DisplayOrder 0 takes the next free slot, 5 above the last one
                // handed out, and a column with an order keeps it. Hidden columns (hideInDrillThru
                // true; null counts as shown) are stored as the negative of their order. On
                // create, three unordered columns with the second hidden become 5, -10, 15.
                mdsc.DisplayOrder = x.DisplayOrder == 0 ? (x.hideInDrillThru ?? false ? (maxMDSoluDispayOrder = maxMDSoluDispayOrder + 5) * -1 : (maxMDSoluDispayOrder = maxMDSoluDispayOrder + 5)) : (x.hideInDrillThru ?? false ? x.DisplayOrder * -1 : x.DisplayOrder);
                mdsc.CreatedOn = x.CreatedOn;
                mdsc.LastUpdatedOn = x.LastUpdatedOn;
                mdsc.TableName = x.TableName;
                mdsc.ColumnName = x.ColumnName;

                mdsc.EmptyColor = x.EmptyColor;
                mdsc.JavascriptTarget = x.JavascriptTarget;
                mdsc.javascriptTargetParams = x.JavascriptTargetParams;
                mdsc.storedProcedureToFetchTargetObject = x.storedProcedureToFetchTargetObject;
                mdsc.APIContext = x.APIContext;

                //added for urls php compatibility
                mdsc.EncryptforMDSCId = x.EncryptforMDSCId;

                mdsc.AllowedPrivileges = x.AllowedPrivileges;

                // A column without an fk_ocvid is stored with -1.
                mdsc.fk_ocvid = x.fk_ocvid.HasValue ? x.fk_ocvid.Value : -1;
                mdsc.DisplayTruncateColumn = x.DisplayTruncateColumn;
                mdsc.fk_TableName = x.fk_TableName;
                mdsc.IsSortable = x.IsSortable;

                mdscList.Add(mdsc);

            });
            _drillthruset.drillThruSetColumns = mdscList;
            return _drillthruset;
        }

        /// <summary>
        /// Updates a  drill thru set
        /// </summary>
        /// <param name="metadataDrillThruSet">newMetadataDrillThruSetApiDTO_MDS</param>
        /// <returns>ApiDTO_Bool</returns>
        [Route("")]
        [HttpPut]
        [RequiresAuthorizationFor(HLOperation.CanCreateMetadataDrillthruSet, true)]
        [AuditThisAPICall]
        public ApiDTO_Bool UpdateMetadataDrillThruSet([FromForm] newMetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            ApiDTO_Bool result = new ApiDTO_Bool();
            //validate drill thru set before updating
            ValidateDrillthruSetForUpdate(metadataDrillThruSet);
            // Convert the API DTO to DTO
            DTO_MetadataDrillThruSet _drillthruset = MapAPIDTOtoDTO(metadataDrillThruSet, false);
            // Call bl's update method
            result.MessageResults = MetadataDrillThruBL.newUpdateMetadataDrillThruSet(_drillthruset);
            // As with create, Value is true only when no messages came back.
            result.Value = result.MessageResults.Count == 0;
            return result;
        }

        /// <summary>
        /// Fetch all the Meta Data Fields
        /// </summary>
        /// <param name="conditionObject">Filter conditions</param>
        /// <returns>newMetaDataApiDTO_MetaDataField</returns>
        [Route("all")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.CanReadAll_Metadatafield, true)]
        public List<newMetaDataApiDTO_MetaDataField> GetMetaDataFields([FromForm] MetaDataCondition conditionObject)
        {
            List<DTO_MetaDataField> mdfList = metaDataBL.GetMetaDataFields(conditionObject);
            if (mdfList != null)
            {
                var result = mdfList.Select(x => new newMetaDataApiDTO_MetaDataField(x)).ToList();
                return result;
            }
            else
            {
                // A null field list from the business layer is reported as bad metadata, not as an
                // empty result.
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }
        }


        /// <summary>
        /// Gets the Metadata Drill Through set
        /// </summary>
        /// <param name="id">drillthru Id</param>
        /// <returns>newMetadataDrillThruSetApiDTO_MDS</returns>
        [RequiresAuthentication]
        [Route("{id}")]
        [HttpGet]
        [RequiresAuthorizationFor(HLOperation.CanReadAllMetadataDrillthruSet, true)]
        public newMetadataDrillThruSetApiDTO_MDS GetMetadataDrillThruSet(int id)
        {
            DTO_MetadataDrillThruSet _drillthruset_for_update = MetadataDrillThruBL.newGetMetadataDrillThruSet(id, true);
            if (null != _drillthruset_for_update)
            {
                return new newMetadataDrillThruSetApiDTO_MDS(_drillthruset_for_update);
            }
            else
            {
                // A set that the business layer cannot find is reported as a bad request.
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."], false);
            }
        }

        /// <summary>
        /// Fetch all the DB Tables and its Alias
        /// </summary>
        /// <returns>MetaDataApiDTO_MetaDataTable</returns>
        [Route("custom")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.CanReadAll_Metadatafield, true)]
        public List<MetaDataApiDTO_MetaDataTable> GetMDTables()
        {
            MetaDataBL metadata_bl = new MetaDataBL();
            // Get the tables
            List<DTO_MetaDataTable> dtos = metadata_bl.GetMDTables();
            var mdTables = dtos.Select(table => new MetaDataApiDTO_MetaDataTable(table)).ToList();
            return mdTables;

        }


        /// <summary>
        /// Fetch all the DB Columns for a given Table
        /// </summary>
        /// <param name="table">Table name</param>
        /// <returns>ApiDTO_String</returns>
        [Route("custom")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(HLOperation.CanReadAll_Metadatafield, true)]
        public List<ApiDTO_String> GetMDTableColumns(string table)
        {
            // Get the columns
            List<string> dtos = metaDataBL.GetMDTColumns(table);
            var mdtableColumns = dtos.Select(column => new ApiDTO_String { Value = column }).ToList();
            return mdtableColumns;
        }

        /// <summary>
        /// Fetch the Meta Data available to the logged in user
        /// </summary>
        /// <returns>newMetaDataApiDTO_MetaData</returns>
        [Route("metadatas")]
        [HttpGet]
        [RequiresAuthentication]
        public List<newMetaDataApiDTO_MetaData> getMetadata()
        {
            DTO_User user = ControllerHelper.GetLoggedInUser(Request);
            List<newMetaDataApiDTO_MetaData> metaDataListDTO = new List<newMetaDataApiDTO_MetaData>();

            // The list is limited to metadata the business layer allows for the logged-in user.
            List<DTO_MetaData> metaDataList = MetaDataBL.GetMetadatasForMDSTool(user);
            metaDataListDTO = new List<newMetaDataApiDTO_MetaData>(metaDataList.Select(x => new newMetaDataApiDTO_MetaData(x)));
            return metaDataListDTO;
        }

        

        /// <summary>
        /// Runs before mapping, so an update that fails these checks changes nothing. The stored
        /// set is fetched by the incoming Id.
        /// </summary>
        private void ValidateDrillthruSetForUpdate(newMetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            // if null throw exception
            if (metadataDrillThruSet == null)
            {
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."], false);
            }
            DTO_MetadataDrillThruSet drillThruSetFromDb = MetadataDrillThruBL.GetMetadataDrillThruSet(metadataDrillThruSet.Id, true);
            // if its an existing set, check if the values are valid
            if (drillThruSetFromDb.Name != metadataDrillThruSet.Name)
            {
                //check if a drillthru with same name already exists in db
                bool checkExists = CheckMetadataDrillThruSetExists(metadataDrillThruSet.Name);
                // The duplicate-name check runs only when the incoming name differs from the
                // stored one. The search over all sets ignores case.
                if (checkExists)
                {
                    throw new FoundationsException("DATA ALREADY EXISTS", MetadataDrillThruBL.Validation_err_message_hints["DATA ALREADY EXISTS"], false);
                }
            }

            //Check whether this is the last default drillthru set and already present default drillthruset is trying to be updated as not default
            if (drillThruSetFromDb.isDefault == 1 && metadataDrillThruSet.isDefault == 0)
            {
                // A set stored as default cannot be switched to non-default through update.
                // Another set of the same DrillThruType has to be made default first.
                throw new FoundationsException("Bad Request.", "The default flag of drillthru set cannot be updated as it is default drillthru set for DrillThruType - " + drillThruSetFromDb.DrillThruType + ". " +
                    "Please assign other drillthru set as default drillthru set for DrillthruType " + drillThruSetFromDb.DrillThruType + " and then update.", false);

            }
        }

        /// <summary>
        /// Compares names ignoring case across all sets. When the business layer returns no list,
        /// the name is treated as not taken.
        /// </summary>
        private bool CheckMetadataDrillThruSetExists(string name)
        {
            List<DTO_MetadataDrillThruSet> allDrillThruSets = MetadataDrillThruBL.GetAllMds(true);
            bool exists = false;
            if (allDrillThruSets != null)
            {
                DTO_MetadataDrillThruSet drillThruSet = allDrillThruSets.Find(m => m.Name.ToLower() == name.ToLower());
                exists = drillThruSet != null;
            }
            return exists;
        }

        /// <summary>
        /// Builds the ORDER BY text stored on the set, e.g. "q.[FacilityKey] DESC,h.[Name] ASC".
        /// Entries are joined by a bare comma, which is what GetSortColumnsListForOrderBy splits
        /// on.
        /// </summary>
        internal string GetSortColumnsForOrderBy(newMetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            List<string> sortColumns = new List<string>();
            if (metadataDrillThruSet != null && metadataDrillThruSet.SortColumnsForOrderBy != null)
            {
                foreach (newMetadataDrillThruColumnApiDTO_MDSC item in metadataDrillThruSet.SortColumnsForOrderBy)
                {

                    // Any order other than asc or desc becomes empty, leaving "alias.[Column] "
                    // with a trailing space.
                    string order = NormalizeSortOrder(item.SortOrder);
                    // A sort column without a MetaDataId is looked up with key 0.
                    string alias = FetchAliasForMetadata(item.MetaDataId ?? 0); //[q].[ColumnName]
                    sortColumns.Add(string.Format("{0} {1}", alias, order));
                }
            }


            // With no sort columns the stored value is an empty string, not null.
            return sortColumns.Count > 0 ? string.Join(",", sortColumns.ToArray()) : "";
        }

        /// <summary>
        /// Matches ignore case and surrounding spaces. Null input gives an empty string.
        /// </summary>
        private static string NormalizeSortOrder(string sortOrder)
        {
            string value = sortOrder?.Trim();
            if (string.Equals(value, "desc", StringComparison.OrdinalIgnoreCase))
            {
                return "DESC";
            }
            if (string.Equals(value, "asc", StringComparison.OrdinalIgnoreCase))
            {
                return "ASC";
            }
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the sort column list from the comma-separated SortColumns string written by
        /// GetSortColumnsForOrderBy. Because a column name can repeat across tables, each entry is
        /// resolved through fact group, set membership and alias. An empty SortColumns gives an
        /// empty list.
        /// </summary>
        internal List<newMetadataDrillThruColumnApiDTO_MDSC> GetSortColumnsListForOrderBy(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            List<newMetadataDrillThruColumnApiDTO_MDSC> sortColumns = new List<newMetadataDrillThruColumnApiDTO_MDSC>();

            //SortColumn string will be like [h].[FacilityKey]
            //The columns are in different tables, columns can be present in the same table also, hence we cannot get exact column with the column name sent in this string as columns may repeat
            //How to get the right column
            //1. Get all the metadatas which matches with the key from sort columns list were added.
            //2. Match it to the alias and column name sent in the sort columns list
            //3. Will get the metadata, this is the right one for sorting.
            //This is the list of columns to be sent in the sql query sort( i.e they are the metadatafields part of the list of drillthrusetcolumn list

            //If sort column is null, send back empty list
            if (!metadataDrillThruSet.SortColumns.IsNullOrEmpty())
            {
                //1.Get all the metadatas which matches with the key from sort columns list were added.
                List<int?> fieldKeys = metadataDrillThruSet.drillThruSetColumns.Select(m => m.MetaDataId).ToList();
                // Candidate fields come from the set's fact group. They are matched again below on
                // FactGroupName, ignoring case and surrounding spaces.
                List<DTO_MetaDataField> MetadataFieldsForFactGroup = GetMetadataFieldsForFactGroup(metadataDrillThruSet);
                //Column string will be like [h].[FacilityKey]
                List<string> columns = metadataDrillThruSet.SortColumns.Split(',').ToList();
                List<string> metadatafieldsForsorting = new List<string>();
                string alias = string.Empty;
                string colName = string.Empty;
                string order = string.Empty;
                //2. Match it to the alias and column name sent in the sort columns list
                foreach (string column in columns)
                {
                    if (!column.IsNullOrEmpty())
                    {
                        //Not considering the columns starts with '['
                        int indexOfAlias = column.IndexOf("[") == 0 ? 0 : column.IndexOf("[") - 1;
                        alias = column.Substring(0, indexOfAlias);
                        // The column text keeps any trailing sort word, e.g. "FacilityKey DESC".
                        // That word is read and stripped below, and the name ends up lower-cased.
                        colName = column.Substring(column.IndexOf("[")).Replace("[", "").Replace("]", "");
                        //Check if the entry sent in the data has [ColumnNameDESC] in it. 
                        order = colName.ToLower().Contains("desc") ? "desc" : "asc";
                        //remove DESC/ASC from Column name
                        colName = colName.ToLower().Replace(order, "").Trim();
                    }
                    //2. Match it to the alias and column name sent in the sort columns list
                    List<DTO_MetaDataField> metaDataFields = MetadataFieldsForFactGroup.Where(m => !string.IsNullOrEmpty(m.ColumnName) && m.ColumnName.ToLower() == colName.ToLower()
                                                                            && m.FactGroupName != null && m.FactGroupName.Trim().ToLower() == metadataDrillThruSet.FactGroupName.Trim().ToLower()).ToList();
                    TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: " + metadataDrillThruSet.Id.ToString(), "Platform", "GetSortColumnsListForOrderBy");

                    if (metaDataFields != null)
                    {
                        // Candidates are narrowed to fields that are columns of this set only when
                        // the set has columns. Otherwise every fact-group match on the column name
                        // stays in play.
                        if (fieldKeys != null && fieldKeys.Count > 0)
                        {
                            metaDataFields = metaDataFields.Where(m => fieldKeys.Contains(m.FieldKey)).ToList();
                        }

                        // Resolution order: a single match by column name wins outright. Then the
                        // field's own AliasName must match the parsed alias. Last, the alias of
                        // each field's table is compared.
                        if (metaDataFields.Count == 1)
                        {
                            TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: " + metadataDrillThruSet.Id.ToString()
                                    + ". Fetched the single columen required sort column with given ColumnName,  FactGroupName and FieldKey", "Platform", "GetSortColumnsListForOrderBy");
                            AddSortColumnsForSortBy(ref sortColumns, metaDataFields[0], order);
                        }
                        else
                        {
                            List<DTO_MetaDataField> metaDataFieldsWithAlias = metaDataFields.Where(m => m.AliasName != null && m.AliasName.Trim().ToLower() == alias.ToLower()).ToList();
                            if (metaDataFieldsWithAlias.Count == 1)
                            {
                                TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: " + metadataDrillThruSet.Id.ToString()
                                        + ". Fetched the required sort column with given ColumnName,  FactGroupName, FieldKey, alias name", "Platform", "GetSortColumnsListForOrderBy");
                                AddSortColumnsForSortBy(ref sortColumns, metaDataFieldsWithAlias[0], order);
                            }
                            else
                            {

                                TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: " + metadataDrillThruSet.Id.ToString()
                                        + ". Fetched the required sort column with given ColumnName,  FactGroupName, FieldKey. Alias name for the given column does not exists," +
                                        " hence fetched from MDT.", "Platform", "GetSortColumnsListForOrderBy");
                                // At most one column is added from the table-alias comparison. If
                                // no table alias matches, this entry adds nothing to the result.
                                FetchAliasFromMDT(metaDataFields, ref sortColumns, alias, order);

                            }
                        }
                    }
                }
            }

            return sortColumns;
        }

        /// <summary>
        /// The order arrives lower-case ("asc" or "desc") and is stored with a capital first
        /// letter, e.g. "Desc".
        /// </summary>
        internal void AddSortColumnsForSortBy(ref List<newMetadataDrillThruColumnApiDTO_MDSC> sortColumns, DTO_MetaDataField dbColumn, string order)
        {
            sortColumns.Add(new newMetadataDrillThruColumnApiDTO_MDSC
            {
                MetaDataId = dbColumn.FieldKey,
                ColumnName = dbColumn.ColumnName,
                SortOrder = char.ToUpperInvariant(order[0]) + order.Substring(1)
            });
        }

        /// <summary>
        /// For each field, this looks up its table by TableName and compares the table's alias with
        /// the parsed alias, ignoring case. Only the first matching field is added. Fields whose
        /// table is not found are skipped.
        /// </summary>
        private void FetchAliasFromMDT(List<DTO_MetaDataField> dbColumns, ref List<newMetadataDrillThruColumnApiDTO_MDSC> sortColumns, string alias, string order)
        {
            MetaDataBL blmetadata = new MetaDataBL();
            List<DTO_MetaDataTable> metaDataTables = new List<DTO_MetaDataTable>();

            //ASSUMPTION - IN PHP TOOL, BASED ON THE ALIAS NAME THE COLUMN AND ITS TABLE NAME IS FETCHED. FROM THE GIVEN LIST OF COLUMNS TO FETCH THE RIGHT COLUMN, THEIR ALIAS IN MDT ARE COMPARED
            foreach (var dbcol in dbColumns)
            {
                DTO_MetaDataTable mdt = blmetadata.GetMetaDataTable(dbcol.TableName);
                if (mdt != null)
                {
                    if (mdt.AliasName.ToLower() == alias.ToLower())
                    {
                        AddSortColumnsForSortBy(ref sortColumns, dbcol, order);
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// The alias is the field's own AliasName, or, when that is empty, the alias of the field's
        /// table. The result has the form "alias.[ColumnName]".
        /// </summary>
        private string FetchAliasForMetadata(int metadataid)
        {
            DTO_MetaDataField metadatafield = MetaDataBL.GetMetaDataFieldWithFieldKey(metadataid);
            string tableName = string.Empty;
            if (metadatafield != null)
            {
                //In drillthruset of type SingleFactTable alias for the table will be set to ‘Q’. 
                //For GenericType and Tabular types of drill through, a new DTO is created. This new DTO will query the fact table and join them with the dim tables to get all the
                //records and the result are then used in the MDSC of the main query
                if (metadatafield.AliasName.IsNullOrEmpty())
                {
                    tableName = new MetaDataBL().GetMetaDataTable(metadatafield.TableName).AliasName;
                }
                else
                {
                    tableName = metadatafield.AliasName;
                }
            }
            return string.Format("{0}.[{1}]", tableName, metadatafield.ColumnName);
        }

        /// <summary>
        /// Fetches the metadata fields of the set's fact group through a single "factGroup"
        /// condition carrying FactGroupName.
        /// </summary>
        internal List<DTO_MetaDataField> GetMetadataFieldsForFactGroup(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            MetaDataCondition _conditionObject = new MetaDataCondition();
            Conditions condition = new Conditions();
            condition.conditionType = "factGroup";
            condition.conditionData.Add(metadataDrillThruSet.FactGroupName);
            _conditionObject.conditions.Add(condition);

            List<DTO_MetaDataField> mdfList = new MetaDataBL().GetMetaDataFields(_conditionObject);

            return mdfList;
        }
    }
}
