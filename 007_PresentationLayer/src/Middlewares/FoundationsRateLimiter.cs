/*
 * Rate-limits requests per client address, path and route values in the middleware pipeline. Each
 * request with a resolved endpoint is matched against the configured custom routes by trimmed path
 * and HTTP method. A match supplies its own limit and window; otherwise the defaults apply. Counts
 * are kept in the shared memory cache under a SHA-256 hash of the key. A request over the limit
 * gets 429 and does not reach the next middleware.
 */
using ValtaTo.DataTransferObjects.RateLimiterDTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text;

namespace PresentationLayer.MiddleWares
{
    public class FoundationsRateLimiter
    {
        private readonly RequestDelegate _next;
        private readonly IMemoryCache _cache;
        private readonly RateLimiter _defaultOptions;

        public FoundationsRateLimiter(RequestDelegate next, IMemoryCache cache, IOptions<RateLimiter> options)
        {
            _next = next;
            _cache = cache;
            _defaultOptions = options.Value;
        }

        /// <summary>
        /// Hashing turns keys of any length into fixed-length hex strings for the cache.
        /// </summary>
        private static string GenerateSHA256Hash(string input)
        {
            using var sha256 = SHA256.Create();
            var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(bytes);
        }

        public async Task InvokeAsync(HttpContext context)
        {
            var endpoint = context.GetEndpoint();

            // Requests that resolve to no endpoint are never counted.
            if (endpoint is null)
            {
                await _next(context);
                return;
            }
            var routePath = context.Request.Path.ToString().ToLowerInvariant().Trim('/');
            var method = context.Request.Method.ToUpperInvariant();

            var customMatch = _defaultOptions.CustomRoutes?.
                FirstOrDefault(r => r.Route.Equals(routePath, StringComparison.OrdinalIgnoreCase)
                && r.ApiMethod.Equals(method, StringComparison.OrdinalIgnoreCase));

            // Non-positive defaults turn limiting off, but a matching custom route still applies
            // its own limit and window.
            if ((_defaultOptions.DefaultPermitLimit <= 0 || _defaultOptions.DefaultWindowMinutes <= 0) && customMatch is null)
            {
                await _next(context);
                return;
            }

            int permitLimit = customMatch?.PermitLimit ?? _defaultOptions.DefaultPermitLimit;
            int windowMinutes = customMatch?.WindowMinutes ?? _defaultOptions.DefaultWindowMinutes;

            var ip = context.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            // The cache key uses the untrimmed lower-case path, so it keeps its leading slash,
            // unlike routePath.
            var route = context.Request.Path.ToString().ToLowerInvariant();

            // Route values are sorted by key, so the same set of values always yields the same key
            // string.
            var routeParams = context.Request.RouteValues
                .OrderBy(kvp => kvp.Key)
                .Select(kvp => $"{kvp.Key}={kvp.Value}")
                .ToArray();

            var routeParamString = string.Join("&", routeParams);
            var rawKey = $"{ip}:{route}:{routeParamString}";
            var hashedKey = GenerateSHA256Hash(rawKey);

            // The expiry is absolute from the first request, which makes this a fixed window. With
            // limit 5 and window 1, the sixth and later requests within that minute get 429, and
            // counting restarts once the entry expires.
            var counter = _cache.GetOrCreate(hashedKey, entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(windowMinutes);
                return new RequestCounter();
            });

            // Rejected requests are counted too, so the count stays above the limit until the
            // entry expires.
            counter.Count++;

            if (counter.Count > permitLimit)
            {
                context.Response.StatusCode = StatusCodes.Status429TooManyRequests;
                await context.Response.WriteAsync("Rate limit exceeded.");
                return;
            }
            await _next(context);
        }
        private class RequestCounter
        {
            public int Count { get; set; } = 0;
        }
    }
}
