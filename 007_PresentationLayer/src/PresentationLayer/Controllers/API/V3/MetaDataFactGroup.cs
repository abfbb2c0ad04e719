/*
 * Exposes metadata fact groups at one route, matching the category and drill-through controllers.
 * OPTIONS adds headers and returns an empty body. GET, under View authorization, converts every
 * fact group from MetaDataBL into an API object. POST, under MetaDataManipulation authorization,
 * requires a group name, creates the record and returns it in API form. A null list or a failed
 * create surfaces as a FoundationsException with code "METADATA WITH BAD DATA".
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;

namespace ValtaTo.PresentationLayer.Controllers.API.V3
{
    [ApiController]
    [Route("API/v3/MetaDataFactGroup")]
    public class MetaDataFactgroupController : ControllerBase
    {
        
        [Route("")]
        [HttpOptions]
        public IActionResult GetMetaDataFactgroupsOptions()
        {
            // No authentication or authorization attribute guards this action.
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [Route("")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.View }, true)]
        public List<MetaDataApiDTO_MetadataFactGroup> GetMetaDataFactgroups()
        {
            List<MetaDataApiDTO_MetadataFactGroup> listResults =
                new List<MetaDataApiDTO_MetadataFactGroup>();

            List<DTO_MetaDataFactGroup> dtoResults = MetaDataBL.GetMetaDataFactGroups();
            if (dtoResults != null)
            {
                // An empty list is returned as is; only a null list from the business layer is
                // treated as bad data.
                listResults = dtoResults.Select(f => new MetaDataApiDTO_MetadataFactGroup(f)).ToList();
                return listResults;
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);

        }

        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.MetaDataManipulation }, true)]
        public MetaDataApiDTO_MetadataFactGroup AddMetaDataFactGroup(MetaDataApiDTO_MetadataFactGroup factgroup)
        {
            // FactGroupName must be non-null and non-empty; "  " still passes, and _key is
            // forwarded as sent.
            if (factgroup != null && !string.IsNullOrEmpty(factgroup.FactGroupName))
            {
                DTO_MetaDataFactGroup result =  MetaDataBL.CreateMetadataFactGroup(new DTO_MetaDataFactGroup
                {
                    Available = factgroup.Available,
                    FactGroupName = factgroup.FactGroupName,
                    _key = factgroup._key
                });
                if (result != null)
                {
                    // The returned record, not the request, is mapped into the response.
                    return new MetaDataApiDTO_MetadataFactGroup(result);
                }
                else
                    throw new FoundationsException("METADATA WITH BAD DATA", "There was problem in saving the record", false);
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
        }

    }
}
