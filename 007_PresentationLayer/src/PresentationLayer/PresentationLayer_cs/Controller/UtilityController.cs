/*
 * Serves admin-only lookups of stored procedures and databases through UtilityBL, along with
 * OPTIONS handlers that only add headers and an unauthenticated ping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValtaTo.API.V3
{
    [ApiController]
    [Route("API/v3/Utility")]
    public class UtilityController : ControllerBase
    {
      
        /// <summary>
        /// Answers the preflight with headers from OptionsHeaderProvider and an empty body; it
        /// carries no authorization attribute.
        /// </summary>
        [Route("storedprocedures")]
        [HttpOptions]
        public IActionResult GetAllStoredProceduresOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        [Route("storedprocedures")]
        [HttpGet]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.Admin }, true)]
        public List<PresentationLayer.Utility_StoredProcedure> GetAllStoredProcedures(string connectionString = "")
        {
            List<string> list = UtilityBL.GetAllStoredProcedures(connectionString);
            return list.Select(m => new PresentationLayer.Utility_StoredProcedure { Value = m }).ToList();
        }

        [Route("database")]
        [HttpOptions]
        public IActionResult GetAllDatabaseOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }      


        [Route("databases")]
        [HttpGet]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.Admin }, true)]
        public List<PresentationLayer.Utility_Database> GetAllDatabases()
        {
            List<DTO_UtilityDatabase> list = UtilityBL.GetAllDatabases();
            // Only a null list becomes a 404; an empty list returns an empty array.
            if (list != null)
            {
                List<PresentationLayer.Utility_Database> dtos = list.Select(d => new PresentationLayer.Utility_Database(d)).ToList();
                return dtos;
            }
            else
            {
                // The message text is also the key into UtilityBL's hint dictionary.
                throw new FoundationsException(HttpStatusCode.NotFound, "ERR DATABASE NOT FOUND", UtilityBL.Validation_err_message_hints["ERR DATABASE NOT FOUND"], false);
            }
        }

        /// <summary>
        /// With no authorization attribute, this always returns 200 with status message alive.
        /// </summary>
        [HttpGet("ping")]
        public IActionResult Ping()
        {
            return Ok(new HLResponse { statusMessage = "alive", statusCode = HttpStatusCode.OK });
        }
    }
}
