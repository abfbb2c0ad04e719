/*
 * Serves the v3 REST endpoints for metadata drill-thru sets and their lookup lists, turning
 * business-layer results into API DTOs. Reads, deletes, creates, updates, patches and a filtered
 * search each delegate to static business-layer calls. A null or failed result from those calls
 * becomes a FoundationsException whose hint text comes from
 * MetadataDrillThruBL.Validation_err_message_hints. Create and update go through MapAPIDTOtoDTO,
 * which turns the requested sort columns into an "alias.[column] direction" string via
 * FetchAliasForMetadata and assigns signed display orders. GetSortColumnsListForOrderBy parses
 * such a string back into column DTOs by matching it against the metadata fields of the set's fact
 * group. Patch loads the stored set and changes only the display orders of its columns before
 * saving it through SetDrillthruView.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.V3
{
    /// <summary>
    /// ApiController turns on attribute-routing requirements and binding-source inference, and the
    /// Route prefix applies to every action below, so "{id}" resolves to
    /// API/v3/MetadataDrillThru/{id}.
    /// </summary>
    [ApiController]
    [Route("API/v3/MetadataDrillThru")]
    public class MetadataDrillThruV3Controller : ControllerBase
    {
        private MetadataDrillThruBL _metaDataDrillThruBL = null;

        public MetadataDrillThruV3Controller()
        {
            _metaDataDrillThruBL = new MetadataDrillThruBL();
        }

        #region GetMetadataDrillThruSets
        // OPTIONS methods of Metadata drillthru sets API
        [Route("")]
        [HttpOptions]
        public IActionResult GetMetadataDrillThruSetsOptions()
        {
            // Each OPTIONS handler in this controller follows the same pattern: the shared
            // provider writes the allowed-method and related headers onto the current response,
            // and the action returns an empty body.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        [Route("")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.QUERY_FRONTEND_API })]
        public List<MetadataDrillThruSetApiDTO_MDS> GetMetadataDrillThruSets()
        {
            // GetAllMds returns a list, and CheckMetadataDrillThruSetExists calls Find on it. An
            // empty list still reaches the mapping below and produces an empty JSON array; only a
            // null result becomes a Bad Request.
            var metadatadrillthruset = MetadataDrillThruBL.GetAllMds();

            if (metadatadrillthruset != null)
            {
                // Each business DTO is wrapped by the MetadataDrillThruSetApiDTO_MDS constructor,
                // so the response shape is decided by that constructor, not here.
                var mdsApiDTOs = metadatadrillthruset.Select(m => new MetadataDrillThruSetApiDTO_MDS(m)).ToList();
                return mdsApiDTOs;
            }

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }
        #endregion

        #region GetMetadataDrillThruSet

        // OPTIONS methods of Metadata drillthru set API
        [Route("{id}")]
        [HttpOptions]
        public IActionResult GetMetadataDrillThruSetOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        [Route("{id}")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.QUERY_FRONTEND_API })]
        public MetadataDrillThruSetApiDTO_MDS GetMetadataDrillThruSet(int id)
        {
            // A missing id is reported as "Bad Request." rather than as a not-found status,
            // because a null result takes the same path as other failures.
            var metadatadrillthruset = MetadataDrillThruBL.GetMetadataDrillThruSet(id);
            if (metadatadrillthruset != null)
                return new MetadataDrillThruSetApiDTO_MDS(metadatadrillthruset);

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }
        #endregion


        #region DeleteMetadataDrillThruSet

        // To delete a Metadata DrillthruSet
        [Route("{id}")]
        [HttpDelete]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CONFIGURE_DRILLTHRU_INSTANCE_PROPERTIES })]
        public MetadataDrillThruSetApiDTO_Delete DeleteMetadataDrillThruSet(int id)
        {
            MetadataDrillThruSetApiDTO_Delete metadataDrillThruSetApiDTO_Delete = new MetadataDrillThruSetApiDTO_Delete();
            // The delete DTO only ever leaves this method with Value true: a false result from the
            // business layer is turned into an exception instead of being returned.
            bool result = MetadataDrillThruBL.DeleteMetadataDrillThruSet(id);
            metadataDrillThruSetApiDTO_Delete.Value = result;
            if (metadataDrillThruSetApiDTO_Delete.Value)
                return metadataDrillThruSetApiDTO_Delete;

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }
        #endregion

        #region getFactGroups

        // Options for getting all the fact groups (Configure MDS Visual Unit)
        [Route("FactGroups")]
        [HttpOptions]
        public IActionResult getFactGroups()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }
        [Route("FactGroups")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.QUERY_FRONTEND_API })]
        [AuditThisAPICall]
        public List<MetadataDrillThruSetApiDTO_FactGroups> GetFactGroupsList()
        {
            // The fact group names come back as plain strings and are wrapped one by one into
            // objects with a Value property. A null list becomes "DATA NOT FOUND", not "Bad
            // Request.".
            List<string> factGroups = MetaDataBL.GetAllFactGroups();
            if (factGroups != null)
            {
                var factGroupApiDTOs = factGroups.Select(m => new MetadataDrillThruSetApiDTO_FactGroups { Value = m }).ToList();
                return factGroupApiDTOs;
            }
            throw new FoundationsException("DATA NOT FOUND", MetadataDrillThruBL.Validation_err_message_hints["DATA NOT FOUND"]);
        }
        #endregion

        #region GetAllFromTableQuery

        [Route("FromTableQuery")]
        [HttpOptions]
        public IActionResult GetAllFromTableQueryOptions(string factTableName)
        {
            // The factTableName query parameter has no effect on the headers written here.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// This method is used To get all the From table query in CONFIGURE DRILLTHRU MDS
        /// </summary>        
        [Route("FromTableQuery")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CONSUME_AND_QUERY_OBJECT_INSTANCES_ })]
        [AuditThisAPICall]
        public List<MetadataDrillThruSetApiDTO_FromTableQuery> GetAllFromTableQuery()
        {
            // This lookup and the drill-thru type lookup below require
            // CONSUME_AND_QUERY_OBJECT_INSTANCES_, while the fact group lookup requires
            // QUERY_FRONTEND_API.
            List<string> FromTables = MetaDataBL.GetAllFromTableQuery();
            if (FromTables != null)
            {
                var fromTableApiDTOs = FromTables.Select(m => new MetadataDrillThruSetApiDTO_FromTableQuery { Value = m }).ToList();
                return fromTableApiDTOs;
            }
            throw new FoundationsException("DATA NOT FOUND", MetadataDrillThruBL.Validation_err_message_hints["DATA NOT FOUND"]);
        }
        #endregion

        #region GetAllDrillThruType

        [Route("DrillThruType")]
        [HttpOptions]
        public IActionResult GetAllDrillThruTypeOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// This method is used To get all the DrillThru Type in CONFIGURE DRILLTHRU MDS
        /// </summary>        
        [Route("DrillThruType")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CONSUME_AND_QUERY_OBJECT_INSTANCES_ })]
        [AuditThisAPICall]
        public List<MetadataDrillThruSetApiDTO_DrillThruType> GetAllDrillThruType()
        {
            // The drill-thru type names are wrapped the same way as the fact groups, and a null
            // list also maps to "DATA NOT FOUND".
            List<string> DrillThruTypes = MetaDataBL.GetAllDrillThruType();
            if (DrillThruTypes != null)
            {
                var drillThruTypeApiDTOs = DrillThruTypes.Select(m => new MetadataDrillThruSetApiDTO_DrillThruType { Value = m }).ToList();
                return drillThruTypeApiDTOs;
            }
            throw new FoundationsException("DATA NOT FOUND", MetadataDrillThruBL.Validation_err_message_hints["DATA NOT FOUND"]);
        }
        #endregion

        #region CreateMetadataDrillThruSet
        //OPTIONS request to Create MDS

        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult CreateMetadataDrillThruSet()
        {
            // NonAction keeps MVC from routing this method, so its OPTIONS route attribute has no
            // effect. OPTIONS requests on the empty route are answered by
            // GetMetadataDrillThruSetsOptions; the same holds for the update and patch OPTIONS
            // methods below.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        //To create a Metadata DrillThru Set

        [Route("")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CONFIGURE_DRILLTHRU_INSTANCE_PROPERTIES })]
        [AuditThisAPICall]
        public MetadataDrillThruSetApiDTO_MDS CreateMetadataDrillThruSet([FromForm] MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            // The null check has to come before the duplicate check, which reads
            // metadataDrillThruSet.Name.
            if (metadataDrillThruSet == null)
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);

            // Names are compared case-insensitively against every stored set, so "Sales" and
            // "SALES" count as the same name and creation is refused before anything is mapped or
            // saved.
            if (CheckMetadataDrillThruSetExists(metadataDrillThruSet.Name))
                throw new FoundationsException("DATA ALREADY EXISTS", MetadataDrillThruBL.Validation_err_message_hints["DATA ALREADY EXISTS"]);

            // Passing true makes MapAPIDTOtoDTO seed automatic column display orders from
            // GetMDSDisplayOrder for this set Id, rather than starting them from 0.
            DTO_MetadataDrillThruSet metadatadrillthruset = MapAPIDTOtoDTO(metadataDrillThruSet, true);
            DTO_MetadataDrillThruSet resultds = MetadataDrillThruBL.CreateMetadataDrillThruSet(metadatadrillthruset);
            MetadataDrillThruSetApiDTO_MDS output = new MetadataDrillThruSetApiDTO_MDS(resultds);
            return output;
        }

        /// <summary>
        /// Loads every stored set and lowercases both sides for the comparison. If the business
        /// layer returns a null list, the name is treated as unused and false is returned.
        /// </summary>
        private bool CheckMetadataDrillThruSetExists(string name)
        {
            var metadataDrillthruSets = MetadataDrillThruBL.GetAllMds();
            var result = false;
            if (metadataDrillthruSets != null)
            {
                var mdsItem = metadataDrillthruSets.Find(m => m.Name.ToLower() == name.ToLower());
                result = mdsItem != null;
            }
            return result;
        }

        #endregion

        #region UpdateMetadataDrillThruSet

        //OPTIONS request to Update MDS

        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult UpdateMetadataDrillThruSet()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        // To update a MetadataDrillThru Set

        [Route("")]
        [HttpPut]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.CONFIGURE_DRILLTHRU_INSTANCE_PROPERTIES })]
        [AuditThisAPICall]
        public MetadataDrillThruSetApiDTO_MDS UpdateMetadataDrillThruSet([FromForm] MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            // Validation runs before mapping, so a rejected name or default flag stops the request
            // before any column display order is computed.
            ValidateDrillthruSetForUpdate(metadataDrillThruSet);

            // With false, columns that arrive with DisplayOrder 0 are numbered 5, 10, 15 and so on
            // from a counter that starts at 0.
            DTO_MetadataDrillThruSet metadatadrillthruset = MapAPIDTOtoDTO(metadataDrillThruSet, false);
            DTO_MetadataDrillThruSet resultds = MetadataDrillThruBL.UpdateMetadataDrillThruSet(metadatadrillthruset);
            if (resultds != null)
                return new MetadataDrillThruSetApiDTO_MDS(resultds);

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }

        /// <summary>
        /// Enforces two update rules against the stored copy of the set. A changed name must not
        /// match any stored set's name, compared case-insensitively. A set currently flagged as
        /// default cannot have that flag cleared.
        /// </summary>
        private void ValidateDrillthruSetForUpdate(MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            if (metadataDrillThruSet == null)
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);

            var drillthruSetFromdb = MetadataDrillThruBL.GetMetadataDrillThruSet(metadataDrillThruSet.Id);
            // This comparison is case-sensitive, so any change, including a change in casing,
            // triggers the case-insensitive duplicate search across all stored sets.
            if (drillthruSetFromdb.Name != metadataDrillThruSet.Name)
            {
                if (CheckMetadataDrillThruSetExists(metadataDrillThruSet.Name))
                    throw new FoundationsException("DATA ALREADY EXISTS", MetadataDrillThruBL.Validation_err_message_hints["DATA ALREADY EXISTS"]);
            }

            // Only the change from 1 to 0 is blocked here. Turning 0 into 1, or keeping the flag
            // unchanged, passes this check; the message tells the caller to make another set the
            // default for the same DrillThruType first.
            if (drillthruSetFromdb.isDefault == 1)
            {
                if (metadataDrillThruSet.isDefault == 0)
                {
                    throw new FoundationsException("Bad Request.", "The default flag of drillthru set cannot be updated as it is default drillthru set for DrillThruType - " + drillthruSetFromdb.DrillThruType + ". Please assign other drillthru set as default drillthru set for DrillthruType " + drillthruSetFromdb.DrillThruType + " and then update.");

                }
            }

        }

        #endregion

        #region PatchMetadataDrillThruSet

        //OPTIONS request to Patch MDS
        [Route("")]
        [HttpOptions]
        [NonAction]
        public IActionResult PatchMetadataDrillThruSet()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        //To Patch a Drillthru Set
        [Route("")]
        [HttpPatch]
        [RequiresAuthorizationFor(new HLOperation[]
        {
            HLOperation.CONFIGURE_DRILLTHRU_INSTANCE_PROPERTIES,
            HLOperation.CONFIGURE_INSTANCE_PROPERTIES // This is to support Update Action Configuration
        })]
        [AuditThisAPICall]
        public MetadataDrillThruSetApiDTO_MDS PatchMetadataDrillThruSet([FromForm] MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            // The null check must come before the Id is read for the lookup below.
            if (metadataDrillThruSet == null)
                throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);

            // The stored set is the base object for the patch, so every field of the incoming DTO
            // is ignored except Id and each column's Id and DisplayOrder.
            var requestMDSObject = MetadataDrillThruBL.GetMetadataDrillThruSet(metadataDrillThruSet.Id);
            // Mutates requestMDSObject in place; its return value is not needed because the same
            // instance is then passed to SetDrillthruView.
            MapPatchAPIDTOtoDTO(metadataDrillThruSet, requestMDSObject);
            DTO_MetadataDrillThruSet metadataDrillThruSetOutput = MetadataDrillThruBL.SetDrillthruView(requestMDSObject);
            if (metadataDrillThruSetOutput != null)
                return new MetadataDrillThruSetApiDTO_MDS(metadataDrillThruSetOutput);

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }
        #endregion

        #region DrillthruManager/VU

        /// <summary>
        /// This endpoint returns the drillthru manager VU details
        /// </summary>
        [Route("DrillthruManager/VU")]
        [HttpGet]
        [RequiresAuthentication]
        public DrillthruManagerApiDTO_drillthruVU GetDrillthruManagerVu()
        {
            // The visual unit is looked up by this fixed name, and only its id is returned to the
            // caller.
            var vu = VisualUnitBL.GetVisualUnit("Drill-Thru sets configurator");
            var dashBoard = DashBoardBL.GetDashBoardByName("System");   // This is by design - hard coded to system dashboard
            if (vu != null)
            {
                var result = new DrillthruManagerApiDTO_drillthruVU() { vuId = vu.VisualUnitId };
                return result;
            }

            // Thrown only when no visual unit with that name exists; the dashboard lookup above
            // has no influence on the outcome.
            throw new FoundationsException("Not Available", "Drillthru Manager Not available");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copies the set-level fields one to one, except SortColumns, which is built from
        /// SortColumnsForOrderBy. It then builds a new column list, resolving each FieldName
        /// through the business layer and assigning display orders. isCreate only decides where
        /// automatic display orders start.
        /// </summary>
        private DTO_MetadataDrillThruSet MapAPIDTOtoDTO(MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet, bool isCreate)
        {
            DTO_MetadataDrillThruSet metadatadrillthruset = new DTO_MetadataDrillThruSet();
            metadatadrillthruset.Id = metadataDrillThruSet.Id;
            metadatadrillthruset.HLSysType = metadataDrillThruSet.HLSysType;
            metadatadrillthruset.Name = metadataDrillThruSet.Name;
            metadatadrillthruset.FactGroupName = metadataDrillThruSet.FactGroupName;
            metadatadrillthruset.DrillThruType = metadataDrillThruSet.DrillThruType;
            metadatadrillthruset.FromTableQuery = metadataDrillThruSet.FromTableQuery;
            metadatadrillthruset.DefaultAliasName = metadataDrillThruSet.DefaultAliasName;
            metadatadrillthruset.isDefault = metadataDrillThruSet.isDefault;
            metadatadrillthruset.CreatedOn = metadataDrillThruSet.CreatedOn;
            metadatadrillthruset.LastUpdatedOn = metadataDrillThruSet.LastUpdatedOn;
            // A sort direction other than asc, desc or blank makes GetSortColumnsForOrderBy throw
            // "Bad Request.", which aborts the whole mapping.
            metadatadrillthruset.SortColumns = GetSortColumnsForOrderBy(metadataDrillThruSet);
            metadatadrillthruset.RenderMode = metadataDrillThruSet.RenderMode;
            metadatadrillthruset.AdditionalButtons = metadataDrillThruSet.AdditionalButtons;
            metadatadrillthruset.IsSearchAllowed = metadataDrillThruSet.IsSearchAllowed;
            metadatadrillthruset.IsColumnSearchAllowed = metadataDrillThruSet.IsColumnSearchAllowed;
            metadatadrillthruset.Visible = metadataDrillThruSet.Visible;
            metadatadrillthruset.MeasureId = metadataDrillThruSet.MeasureId;
            var mdscList = new List<DTO_MetadataDrillThruColumn>();
            // Running counter for columns sent without an explicit order. On create it starts from
            // the value GetMDSDisplayOrder returns for the set Id; on update it starts at 0.
            var maxMDSoluDispayOrder = isCreate ? MetadataDrillThruColumnBL.GetMDSDisplayOrder(metadataDrillThruSet.Id) : 0;
            // drillThruSetColumns must not be null, since ForEach is called on it directly.
            metadataDrillThruSet.drillThruSetColumns.ForEach(x =>
            {
                DTO_MetadataDrillThruColumn metadatadrillthrucolumn = new DTO_MetadataDrillThruColumn();
                metadatadrillthrucolumn.Id = x.Id;
                // Every column gets the set's Id, whatever set id the incoming column carried.
                metadatadrillthrucolumn.MetaDataDrillThruSetId = metadataDrillThruSet.Id;
                metadatadrillthrucolumn.MetaDataId = x.MetaDataId;
                metadatadrillthrucolumn.DataType = x.DataType;
                // Id, set Id, MetaDataId and DataType are assigned before this call because
                // GetFieldName receives the partly built column along with the requested field
                // name.
                metadatadrillthrucolumn.FieldName = MetadataDrillThruBL.GetFieldName(metadatadrillthrucolumn, x.FieldName);
                metadatadrillthrucolumn.hideInDrillThru = x.hideInDrillThru;
                // The sign of DisplayOrder records visibility, with negative meaning hidden. A
                // non-zero order is kept, negated if hidden. A zero order takes the counter after
                // adding 5, also negated if hidden. Example with the counter at 10: columns (0,
                // visible), (0, hidden), (3, hidden) get 15, -20 and -3.
                metadatadrillthrucolumn.DisplayOrder = x.DisplayOrder != 0 ? (x.hideInDrillThru == true ? x.DisplayOrder * (-1) : x.DisplayOrder) : x.hideInDrillThru == true ? (maxMDSoluDispayOrder += 5) * (-1) : (maxMDSoluDispayOrder += 5);
                metadatadrillthrucolumn.CreatedOn = x.CreatedOn;
                metadatadrillthrucolumn.LastUpdatedOn = x.LastUpdatedOn;
                metadatadrillthrucolumn.TableName = x.TableName;
                metadatadrillthrucolumn.ColumnName = x.ColumnName;
                metadatadrillthrucolumn.EmptyColor = x.EmptyColor;
                metadatadrillthrucolumn.JavascriptTarget = x.JavascriptTarget;
                metadatadrillthrucolumn.javascriptTargetParams = x.JavascriptTargetParams;
                metadatadrillthrucolumn.storedProcedureToFetchTargetObject = x.storedProcedureToFetchTargetObject;
                metadatadrillthrucolumn.APIContext = x.APIContext;
                metadatadrillthrucolumn.EncryptforMDSCId = x.EncryptforMDSCId;
                metadatadrillthrucolumn.MetadataIdForEncryptforMDSCId = x.MetadataIdForEncryptforMDSCId;
                metadatadrillthrucolumn.AllowedPrivileges = x.AllowedPrivileges;
                // A missing fk_ocvid is stored as -1.
                metadatadrillthrucolumn.fk_ocvid = x.fk_ocvid.HasValue ? x.fk_ocvid.Value : -1;
                mdscList.Add(metadatadrillthrucolumn);
                metadatadrillthrucolumn.DisplayTruncateColumn = x.DisplayTruncateColumn;
            });
            metadatadrillthruset.drillThruSetColumns = mdscList;
            return metadatadrillthruset;
        }
        /// <summary>
        /// Overwrites only Id and the column list of the stored object and returns that same
        /// instance.
        /// </summary>
        private DTO_MetadataDrillThruSet MapPatchAPIDTOtoDTO(MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet, DTO_MetadataDrillThruSet requestMDSObject)
        {
            requestMDSObject.Id = metadataDrillThruSet.Id;
            requestMDSObject.drillThruSetColumns = PatchMetadataDrillThruSetColumns(metadataDrillThruSet.drillThruSetColumns, requestMDSObject.drillThruSetColumns);
            return requestMDSObject;
        }
        /// <summary>
        /// For each incoming column, finds stored columns with the same Id. An incoming
        /// DisplayOrder of 0 keeps the stored value. Otherwise the order is scaled by 5 and negated
        /// when the stored column is hidden; for example, incoming 3 on a hidden stored column
        /// gives -15. The sign follows the stored hide flag, not the incoming one. Stored columns
        /// with no incoming entry stay as they were, and incoming Ids with no stored match are
        /// ignored.
        /// </summary>
        private List<DTO_MetadataDrillThruColumn> PatchMetadataDrillThruSetColumns(List<MetadataDrillThruColumnApiDTO_MDSC> newData, List<DTO_MetadataDrillThruColumn> fromDb)
        {
            foreach (MetadataDrillThruColumnApiDTO_MDSC incoming in newData)
            {
                var requestMDSColumnObjects = fromDb.Where(m => m.Id == incoming.Id).ToList();
                foreach (DTO_MetadataDrillThruColumn requestMDScolumn in requestMDSColumnObjects)
                {
                    if (requestMDScolumn != null)
                    {
                        requestMDScolumn.DisplayOrder = incoming.DisplayOrder == 0 ? requestMDScolumn.DisplayOrder : requestMDScolumn.hideInDrillThru != true ? incoming.DisplayOrder * 5 : incoming.DisplayOrder * 5 * (-1);
                    }
                }
            }
            // The list passed in is returned after being modified in place; no copy is made.
            return fromDb;
        }

        /// <summary>
        /// This method returns the sort columns json for the given drillthrou set
        /// ex: [{"MetaDataId":322,"ColumnName":null,"SortOrder":"aSC"},{"MetaDataId":407,"ColumnName":null,"SortOrder":"dESC"}]
        /// </summary>
        /// <param name="metadataDrillThruSet"></param>
        /// <returns></returns>
        internal string GetSortColumnsForOrderBy(MetadataDrillThruSetApiDTO_MDS metadataDrillThruSet)
        {
            var list = new List<string>();

            if (metadataDrillThruSet != null && metadataDrillThruSet.SortColumnsForOrderBy != null)
            {
                foreach (MetadataDrillThruColumnApiDTO_MDSC sortColumn in metadataDrillThruSet.SortColumnsForOrderBy)
                {
                    // The direction is validated before the alias lookup, so a bad direction
                    // throws before any database lookup for that column.
                    string sortOrder = GetSortDirection(sortColumn.SortOrder);
                    // A null MetaDataId is looked up as 0. A blank direction leaves a trailing
                    // space, for example "s.[Revenue] ", which the parser later reads as asc.
                    string metadataAlias = FetchAliasForMetadata(sortColumn.MetaDataId == null ? 0 : (int)sortColumn.MetaDataId);
                    list.Add(string.Format("{0} {1}", metadataAlias, sortOrder));
                }
            }
            string result = list.Count > 0 ? string.Join(",", list.ToArray()) : "";

            return result;
        }

        /// <summary>
        /// Returns the sort direction (asc/desc in any casing, or empty for the default order)
        /// </summary>
        private static string GetSortDirection(string sortOrder)
        {
            // Null becomes empty, and surrounding whitespace is removed, but the caller's casing
            // is returned as given: " DESC " gives "DESC". Any other text is rejected as "Bad
            // Request.".
            string direction = sortOrder?.Trim() ?? string.Empty;
            if (direction.Length == 0
                || string.Equals(direction, "asc", StringComparison.OrdinalIgnoreCase)
                || string.Equals(direction, "desc", StringComparison.OrdinalIgnoreCase))
                return direction;

            throw new FoundationsException("Bad Request.", MetadataDrillThruBL.Validation_err_message_hints["Bad Request."]);
        }
        /// <summary>
        /// This method returns the MetadataDrillThruColumnApiDTO_MDSC list from the string of sort columns and returns the result.
        /// Ex: string sort Columns = "SalesRevenue_Curr_Mth asc, ITSalesRevenue_Curr_Q desc"
        /// </summary>
        /// <param name="metadataDrillThruSet"></param>
        /// <returns></returns>
        internal List<MetadataDrillThruColumnApiDTO_MDSC> GetSortColumnsListForOrderBy(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            var sortColumns = new List<MetadataDrillThruColumnApiDTO_MDSC>();
            // Reverses GetSortColumnsForOrderBy. Each comma-separated entry is parsed into alias,
            // column and direction, then matched against the metadata fields of the set's fact
            // group. Entries that resolve to no field add nothing.
            if (!metadataDrillThruSet.SortColumns.IsNullOrEmpty())
            {
                // The MetaDataIds of the set's own columns, used further down to narrow matches to
                // fields the set actually contains.
                var fieldKeys = metadataDrillThruSet.drillThruSetColumns.Select(m => m.MetaDataId).ToList();
                var dbColumns = GetMetadataFieldsForFactGroup(metadataDrillThruSet);
                // Splitting on commas means a single entry must not contain a comma of its own.
                List<string> columns = metadataDrillThruSet.SortColumns.Split(',').ToList();
                string alias = string.Empty;
                string colName = string.Empty;
                string order = string.Empty;

                foreach (string colData in columns)
                {
                    if (!colData.IsNullOrEmpty())
                    {
                        // Named groups: alias takes everything before an opening bracket, col
                        // takes a run with no closing bracket or whitespace, and order takes an
                        // optional asc or desc in any casing. For example, "s.[Revenue] desc"
                        // gives alias "s.", col "Revenue" and order "desc".
                        var patternForColWithAliasAndSortOrder = @"^(?<alias>[^\[]*)?\[?(?<col>[^\]\s]+)\]?\s*(?<order>asc|desc)?$";
                        var match = System.Text.RegularExpressions.Regex.Match(
                        colData,
                        patternForColWithAliasAndSortOrder,
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        if (match.Success)
                        {
                            // The dot that separated alias from column is trimmed off, so "s."
                            // becomes "s".
                            alias = match.Groups["alias"].Value?.TrimEnd('.') ?? string.Empty;
                            colName = match.Groups["col"].Value.Trim();
                            // A missing direction defaults to "asc". This keeps order non-empty
                            // for AddSortColumnsForSortBy, which reads its first character.
                            order = match.Groups["order"].Success
                                    ? match.Groups["order"].Value.ToLower()
                                    : "asc";
                        }
                    }

                    // Candidates are fields whose column name matches case-insensitively and whose
                    // fact group equals the set's fact group. Fields with no fact group are
                    // excluded before their names are trimmed.
                    var factGroupFilteredForColumnByColumnName = dbColumns
                        .Where(m =>
                            !string.IsNullOrEmpty(m.ColumnName)
                            && m.ColumnName.ToLower() == colName.ToLower()
                            && m.FactGroupName is not null // We need this, because there are fields which are not part of fact groups like system access privilege/ operation which belongs to system table/ column i.e uses workspace id = -1 (Refer metadata entries for getting more info).
                            && m.FactGroupName.Trim().ToLower() == metadataDrillThruSet.FactGroupName.Trim().ToLower())
                        .ToList();
                    TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: "
                        + metadataDrillThruSet.Id, moduleName: "Platform", path: "GetSortColumnsListForOrderBy");

                    if (factGroupFilteredForColumnByColumnName != null)
                    {
                        if (fieldKeys != null && fieldKeys.Count > 0)
                        {
                            // Narrowing to the set's own fields only happens when the set has
                            // columns; otherwise every same-named column in the fact group remains
                            // a candidate.
                            factGroupFilteredForColumnByColumnName = factGroupFilteredForColumnByColumnName.Where(m => fieldKeys.Contains(m.FieldKey)).ToList();
                        }

                        // Exactly one candidate is taken directly. Zero or several candidates fall
                        // to the alias matching below, and with zero candidates both fallbacks add
                        // nothing.
                        if (factGroupFilteredForColumnByColumnName.Count == 1)
                        {
                            TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: "
                        + metadataDrillThruSet.Id + ". Fetched the single columen required sort column with given ColumnName,  FactGroupName and FieldKey", moduleName: "Platform", path: "GetSortColumnsListForOrderBy");
                            AddSortColumnsForSortBy(ref sortColumns, factGroupFilteredForColumnByColumnName[0], order);
                        }
                        else //The following scenario would happen if there are 2 metadata fields with the same AliasName and FactGroupName combination.
                        {
                            // The parsed alias is compared first with each candidate field's own
                            // alias name. Only a single exact match is accepted; otherwise table
                            // aliases are checked.
                            var matchingDbColumns = factGroupFilteredForColumnByColumnName.Where(m => m.AliasName is not null && m.AliasName.Trim().ToLower() == alias.ToLower()).ToList();
                            if (matchingDbColumns.Count == 1)
                            {
                                TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: "
                        + metadataDrillThruSet.Id + ". Fetched the required sort column with given ColumnName,  FactGroupName, FieldKey, alias name", moduleName: "Platform", path: "GetSortColumnsListForOrderBy");
                                AddSortColumnsForSortBy(ref sortColumns, matchingDbColumns[0], order);
                            }
                            else
                            {
                                TracerHelper.Info("GetSortColumnsListForOrderBy called for: MetadataDrillThruSetID: "
                        + metadataDrillThruSet.Id + ". Fetched the required sort column with given ColumnName,  FactGroupName, FieldKey. Alias name for the given column does not exists, hence fetched from MDT.", moduleName: "Platform", path: "GetSortColumnsListForOrderBy");
                                FetchAliasFromMDT(factGroupFilteredForColumnByColumnName, ref sortColumns, alias, order);
                            }
                        }
                    }
                }
            }
            return sortColumns;
        }

        /// <summary>
        /// This method is used to loop through each column within the fact group of the
        /// selected drillthru set and fetch alias from the metadata object for each column and then
        /// compare corresponding aliasname with the given alias from the user selected sort column
        /// and appends the corresponding sort column with its order to the sort string.
        /// (Note: This is for cases where a column is available with more than one alias, and need to fetch the alias of the column from MDT)
        /// </summary>
        /// <param name="dbColumns"></param>
        /// <param name="sortColumns"></param>
        /// <param name="alias"></param>
        /// <param name="order"></param>
        private void FetchAliasFromMDT(List<DTO_MetaDataField> dbColumns, ref List<MetadataDrillThruColumnApiDTO_MDSC> sortColumns, string alias, string order)
        {
            MetaDataBL metaDataBL = new MetaDataBL();
            foreach (DTO_MetaDataField dbColumn in dbColumns)
            {
                var dbTable = metaDataBL.GetMetaDataTable(dbColumn.TableName);
                // A candidate whose table lookup returns null is skipped.
                if(dbTable != null) 
                {
                   if (dbTable.AliasName.ToLower() == alias.ToLower())
                    {
                        AddSortColumnsForSortBy(ref sortColumns, dbColumn, order);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to append the sort column with its corresponding order to the sort string
        /// </summary>
        /// <param name="sortColumns"></param>
        /// <param name="dbColumn"></param>
        /// <param name="order"></param>
        internal void AddSortColumnsForSortBy(ref List<MetadataDrillThruColumnApiDTO_MDSC> sortColumns,
         DTO_MetaDataField dbColumn,
         string order)
        {
            // The output entry carries the field's key and column name, with the direction
            // capitalized: "desc" becomes "Desc" and "asc" becomes "Asc".
            sortColumns.Add(new MetadataDrillThruColumnApiDTO_MDSC
            {
                MetaDataId = dbColumn.FieldKey,
                ColumnName = dbColumn.ColumnName,
                SortOrder = order.ToUpper()[0] + order.Substring(1)
            });
        }

        /// <summary>
        /// Builds a single "factGroup" condition holding the set's fact group name and fetches the
        /// matching metadata fields. The parser uses these fields to resolve sort column names.
        /// </summary>
        internal List<DTO_MetaDataField> GetMetadataFieldsForFactGroup(DTO_MetadataDrillThruSet metadataDrillThruSet)
        {
            MetaDataCondition metadataCondition = new MetaDataCondition();
            Conditions conditions = new Conditions();
            conditions.conditionType = "factGroup";
            conditions.conditionData.Add(metadataDrillThruSet.FactGroupName);
            metadataCondition.conditions.Add(conditions);

            List<DTO_MetaDataField> dbColumns = new MetaDataBL().GetMetaDataFields(metadataCondition);
            return dbColumns;
        }

        /// <summary>
        /// This method returns the alias of metadata for the given metadata id
        /// </summary>
        /// <param name="metadataid"></param>
        /// <returns></returns>
        private string FetchAliasForMetadata(int metadataid)
        {
            // The field's own alias wins. When it is empty, the alias of the field's metadata
            // table is used instead. For example, an empty field alias, table alias "f" and column
            // "Qty" give "f.[Qty]". That bracketed form is what the regex in
            // GetSortColumnsListForOrderBy expects.
            DTO_MetaDataField metaDataField = MetaDataBL.GetMetaDataFieldWithFieldKey(metadataid);

            string alias = string.Empty;
            if (metaDataField != null)
            {
                if (metaDataField.AliasName.IsNullOrEmpty())
                {
                    alias = new MetaDataBL().GetMetaDataTable(metaDataField.TableName).AliasName;
                }
                else
                {
                    alias = metaDataField.AliasName;
                }
            }
            // An unknown metadata id leaves the alias empty and the column null, which produces
            // ".[]".
            return string.Format("{0}.[{1}]", alias, metaDataField?.ColumnName);
        }

        [Route("Search")]
        [HttpGet]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.QUERY_FRONTEND_API })]
        public MetadataDrillThruSetApiDTO_MDSTable GetMetadataDrillThruSetsNew([FromQuery] string MdsName, [FromQuery] string FactGroup)
        {
            // Both query parameters are passed to the business layer as received, and the
            // filtering itself happens there.
            var mdsTable = MetadataDrillThruBL.GetFilteredMDS(MdsName, FactGroup);

            var result = new MetadataDrillThruSetApiDTO_MDSTable();

            // Unlike the other endpoints, a null or empty result is not an error. The response DTO
            // is returned with mdsTable left at whatever its constructor sets.
            if (mdsTable != null && mdsTable.Count>0)
            {
                result.mdsTable = mdsTable;
            }

            return result;
        }
        #endregion
    }
}
