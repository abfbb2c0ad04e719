/*
 * Serves API/v3/MetaDataTableRelation, which has an OPTIONS action and a create action for table
 * relations. The create action takes a posted relation from an authenticated caller with
 * DATAADMIN_READ and maps it to the business DTO. It saves the relation through the static
 * MetaDataBL.CreateAPIMetaDataTableRelation and wraps the saved result with the API DTO's
 * constructor.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/MetaDataTableRelation")]
    public class MetaDataTableRelationController : ControllerBase
    {
        #region Create and Update MetaDataTable Relation

        [Route("")]
        [HttpOptions]
        public IActionResult CreateMetaDataTableOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// This creates new table relation object
        /// </summary>
        /// <param name="relation">The table relation to create</param>
        /// <returns>The created table relation</returns>
        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.DATAADMIN_READ }, true)]
        [AuditThisAPICall]
        public MetaDataApiDTO_MetaDataTableRelation CreateMetaDataTableRelation(MetaDataApiDTO_MetaDataTableRelation relation)
        {
            // A null body is rejected as an invalid key, and a null save result is reported as
            // InternalServerError.
            if (relation != null)
            {
                DTO_MetaDataTableRelation relationTable = MetaDataBL.CreateAPIMetaDataTableRelation(MapAPIDTOtoDTO(relation));
                if (relationTable != null)
                    return new MetaDataApiDTO_MetaDataTableRelation(relationTable);
                else
                    throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, "DATA NOT SAVED", MetaDataBL.Validation_err_message_hints["DATA NOT SAVED"]);
            }
            else
                throw new FoundationsException("INVALID METADATA FIELD KEY", MetaDataBL.Validation_err_message_hints["INVALID METADATA FIELD KEY"]);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A field-for-field copy of the table name, foreign key name, related table name and _Id.
        /// </summary>
        private DTO_MetaDataTableRelation MapAPIDTOtoDTO(MetaDataApiDTO_MetaDataTableRelation relation)
        {
            return new DTO_MetaDataTableRelation
            {
                TableName = relation.TableName,
                FK_Name = relation.FK_Name,
                RelatedTableName = relation.RelatedTableName,
                _Id = relation._Id
            };

        }
        #endregion
    }
}
