/*
 * Serves API/v3/Cache. The OPTIONS action writes the response headers that OptionsHeaderProvider
 * supplies and returns an empty body. The authenticated, audited GET returns a newly built caches
 * DTO. The POST on a cache name returns 200 OK.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/Cache")]
    public class CacheController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        [HttpOptions]
        [Route("")]
        public IActionResult GetCacheOption()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);

            return new EmptyResult();
        }

        [HttpGet]
        [Route("")]
        [RequiresAuthentication()]
        [AuditThisAPICall()]
        public ValtaTo.PresentationLayer.CachesApiDTO_Caches GetCache()
        {
            ValtaTo.PresentationLayer.CachesApiDTO_Caches serializableResult = new PresentationLayer.CachesApiDTO_Caches();

            return serializableResult;
        }

        [Route("{Name}")]
        [HttpPost]
        [RequiresAuthentication()]
        [AuditThisAPICall()]
        public IActionResult DestroyCache()
        {
            return Ok();
        }
    }
}
