/*
 * Exposes metadata categories at one route. OPTIONS writes headers through OptionsHeaderProvider
 * and returns an empty body. GET converts the category list from MetaDataBL into API objects. POST
 * checks one category, hands it to MetaDataBL.CreateMetadataCategory and returns the saved record
 * in API form. A null list or a null save result is turned into a FoundationsException with code
 * "METADATA WITH BAD DATA" instead of an empty or null response.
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
    [Route("API/v3/MetaDataCategory")]
    public class MetaDataCategoryController : ControllerBase
    {
        [Route("")]
        [HttpOptions]
        public IActionResult GetCategoriesOptions()
        {
            // Unlike GET and POST this action carries no authentication or authorization
            // attributes; it only adds headers to the response.
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [Route("")]
        [HttpGet]
        [RequiresAuthentication]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.View }, true)]
        public List<MetaDataApiDTO_MetaDataCategory> GetCategories()
        {
            List<MetaDataApiDTO_MetaDataCategory> listResults = new List<MetaDataApiDTO_MetaDataCategory>();
            List<DTO_MetaDataCategory> dtoResults = MetaDataBL.GetMetaDataCategories();

            if (dtoResults != null)
            {
                // Copies _key, Category and Available field by field; an empty business-layer list
                // yields an empty response list, and only null reaches the throw.
                listResults = dtoResults.Select(f => new MetaDataApiDTO_MetaDataCategory
                {
                    _key = f._key,
                    Category = f.Category,
                    Available = f.Available
                }).ToList();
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
        public MetaDataApiDTO_MetaDataCategory AddCategory(MetaDataApiDTO_MetaDataCategory category)
        {
            // Rejects a null body or a null or empty Category; a whitespace-only name such as "  "
            // passes, since IsNullOrEmpty does not trim, and the client-supplied _key is passed on
            // unchecked.
            if (category != null && !string.IsNullOrEmpty(category.Category))
            {
                DTO_MetaDataCategory result= MetaDataBL.CreateMetadataCategory(new DTO_MetaDataCategory
                {
                    Available = category.Available,
                    Category = category.Category,
                    _key = category._key
                });
                if (result != null)
                {
                    // The response is built from the returned record, not from the request, so the
                    // caller sees whatever the business layer stored.
                    return new MetaDataApiDTO_MetaDataCategory(result);
                }
                else
                    throw new FoundationsException("METADATA WITH BAD DATA", "There was problem in saving the record", false);
            }
            else
                throw new FoundationsException("METADATA WITH BAD DATA", MetaDataBL.Validation_err_message_hints["METADATA WITH BAD DATA"], false);
        }
    }
}
