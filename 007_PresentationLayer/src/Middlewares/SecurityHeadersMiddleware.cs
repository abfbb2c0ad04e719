/*
 * Adds three browser security headers to every response before passing the request on, so they are
 * in place before later middleware writes the body.
 */
namespace PresentationLayer.MiddleWares
{
    public class SecurityHeadersMiddleware
    {
        private readonly RequestDelegate _next;

        public SecurityHeadersMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            context.Response.Headers.Add("X-Content-Type-Options", "nosniff");
            context.Response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
            // Resources and scripts are allowed only from the page's own origin.
            context.Response.Headers.Add("Content-Security-Policy", "default-src 'self'; script-src 'self'");
            await _next(context);
        }
    }
}
