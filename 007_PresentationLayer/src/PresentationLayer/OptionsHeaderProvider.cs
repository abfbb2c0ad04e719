/*
 * Adds CORS preflight headers to a response. These cover allowed methods, allowed request headers
 * including the user token and auth headers, a JSON Accept header and a preflight cache age; no
 * Allow-Origin header is set here.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    public class OptionsHeaderProvider
    {
        public static void addOptionHeadersToResponse(HttpContext hc)
        {
            hc.Response.Headers.Add("Access-Control-Allow-Methods", new StringValues("POST,PUT, GET, DELETE"));

            hc.Response.Headers.Add("Access-Control-Allow-Headers", new StringValues("Accept, Accept-Language, Content-Language, Content-Type, hl-user-id, hl-user-token, AuthToken, Authorization"));
            hc.Response.Headers.Add("Accept", new StringValues("application/json"));
            // 86400 seconds lets a browser reuse a preflight result for 24 hours.
            hc.Response.Headers.Add("Access-Control-Max-Age", new StringValues("86400"));
            

        }
    }
}
