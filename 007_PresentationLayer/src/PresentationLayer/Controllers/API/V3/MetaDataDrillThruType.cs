/*
 * Exposes drill-through types at one route. It follows the same three-action pattern as the
 * category controller. OPTIONS returns an empty body after OptionsHeaderProvider writes headers.
 * GET requires View authorization and turns each business-layer record into an API object through
 * that type's constructor. POST requires MetaDataManipulation authorization, validates the type
 * name and creates the record through MetaDataBL. A null list or a null create result is raised as
 * a FoundationsException under the code "METADATA WITH BAD DATA".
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
    [Route("API/v3/MetaDataDrillThruType")]
    public class MetaDataDrillThruTypeController : ControllerBase
    {
        [Route("")]
        [HttpOptions]
        public IActionResult GetMetaDataDrillThruTypesOptions()
        {
            // Needs no authenticated user, because no authentication attribute is present here.
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [Route("")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.View }, true)]
        public List<MetaDataApiDTO_MetadataDrillThruType> GetMetaDataDrillThruTypes()
        {
            List<MetaDataApiDTO_MetadataDrillThruType> listResults =
                    new List<MetaDataApiDTO_MetadataDrillThruType>();

            List<DTO_MetaDataDrillThruType> dtoResults = MetaDataBL.GetMetaDataDrillThruTypes();

            if (dtoResults != null)
            {
                // Conversion goes through the API type's constructor rather than a field-by-field
                // initializer. An empty list returns an empty array to the caller; only null from
                // the business layer throws.
                listResults = dtoResults.Select(f => new MetaDataApiDTO_MetadataDrillThruType(f)).ToList();
                return listResults;
            }
            else
            {
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }

        }

        [Route("")]
        [HttpPost]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.MetaDataManipulation }, true)]
        public MetaDataApiDTO_MetadataDrillThruType AddMetaDataDrillthruType(MetaDataApiDTO_MetadataDrillThruType drillthrutype)
        {
            // DrillThruType must be non-null and non-empty; whitespace-only text is accepted and
            // _key is not validated.
            if (drillthrutype != null && !string.IsNullOrEmpty(drillthrutype.DrillThruType))
            {
                

                DTO_MetaDataDrillThruType result= MetaDataBL.CreateMetadataDrillThruType(new DTO_MetaDataDrillThruType
                {
                    Available = drillthrutype.Available,
                    DrillThruType = drillthrutype.DrillThruType,
                    _key = drillthrutype._key
                });
                if (result != null)
                {
                    // Maps the record returned by CreateMetadataDrillThruType, so any values it
                    // differs in from the request are what the client receives.
                    return new MetaDataApiDTO_MetadataDrillThruType(result);
                }
                else
                    throw new FoundationsException("METADATA WITH BAD DATA", "There was problem in saving the record", false);
            }
            else
            {
                // The message text comes from MetaDataBL's hint table, looked up with the same
                // code string used as the exception code.
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
            }

        }
    }
}
