/*
 * Passes Elasticsearch reads through ElasticSearchBL for authenticated callers. Each action hands
 * its route values to one business-layer method and wraps the result, whatever its type, in
 * ApiDTO_Basictypes<object>.Value. Document fetches one document by index and id. Search and
 * NewSearch query an index on one field.
 */
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/ElasticSearch")]
    public class ElasticSearchController : ControllerBase
    {
        [HttpGet]
        [Route("{index}/{doc}")]
        [RequiresAuthentication()]
        public ValtaTo.PresentationLayer.ApiDTO_Basictypes<object> Document(string index, string doc)
        {
            var result = ElasticSearchBL.getDocument(index, doc);
            PresentationLayer.ApiDTO_Basictypes<object> dto = new PresentationLayer.ApiDTO_Basictypes<object>();
            dto.Value = result;
            return dto;
        }

        [HttpGet]
        [Route("search/{index}/{searchType}/{field}/{searchTerm}/{includeFields}")]
        [RequiresAuthentication()]
        public ValtaTo.PresentationLayer.ApiDTO_Basictypes<object> Search(string index, string searchType, string field, string searchTerm, string includeFields)
        {
            // The business layer is always called with "exact" as the search type, together with
            // the field, term and the includeFields route segment.
            var result = ElasticSearchBL.getSearchResults(index, "exact", field, searchTerm, includeFields);
            PresentationLayer.ApiDTO_Basictypes<object> dto = new PresentationLayer.ApiDTO_Basictypes<object>();
            dto.Value = result;
            return dto;
        }

        [HttpGet]
        [Route("_search/{index}/{field}/{query}")]
        [RequiresAuthentication()]
        public ValtaTo.PresentationLayer.ApiDTO_Basictypes<object> NewSearch(string index, string searchType, string field, string query)
        {
            // NewSearch takes no searchType route segment. It passes the index, field and query to
            // getSearchResultsList with two empty strings, 0 and 10 as its remaining arguments.
            var result = ElasticSearchBL.getSearchResultsList(index, field, query, "", "", 0, 10);
            PresentationLayer.ApiDTO_Basictypes<object> dto = new PresentationLayer.ApiDTO_Basictypes<object>();
            dto.Value = result;
            return dto;
        }
    }
}
