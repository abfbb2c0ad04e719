// Stand-in for Microsoft.AspNetCore.SystemWebAdapters, which the registry does not serve: the few System.Web members
// that the controllers call, over ASP.NET Core's current request. AddSystemWebAdapters registers the request accessor
// and UseSystemWebAdapters hands it to System.Web.HttpContext.Current; HttpRuntime.AppDomainAppPath is the program's
// content root.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SystemWebAdaptersServiceCollectionExtensions
    {
        public static IServiceCollection AddSystemWebAdapters(this IServiceCollection services)
        {
            return services.AddHttpContextAccessor();
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class SystemWebAdaptersApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseSystemWebAdapters(this IApplicationBuilder app)
        {
            System.Web.HttpContext.Accessor = app.ApplicationServices.GetRequiredService<IHttpContextAccessor>();
            System.Web.HttpRuntime.AppDomainAppPath = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>().ContentRootPath;
            return app;
        }
    }
}

namespace System.Web
{
    /// <summary>
    /// The current request, as System.Web's HttpContext reads it.
    /// </summary>
    public class HttpContext
    {
        internal static IHttpContextAccessor Accessor;
        private readonly Microsoft.AspNetCore.Http.HttpContext context;

        private HttpContext(Microsoft.AspNetCore.Http.HttpContext context)
        {
            this.context = context;
        }

        public static HttpContext Current => Accessor?.HttpContext == null ? null : new HttpContext(Accessor.HttpContext);

        public HttpRequest Request => new HttpRequest(context.Request);
    }

    public class HttpRequest
    {
        private readonly Microsoft.AspNetCore.Http.HttpRequest request;

        internal HttpRequest(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            this.request = request;
        }

        public string HttpMethod => request.Method;
    }

    public static class HttpRuntime
    {
        public static string AppDomainAppPath { get; internal set; } = AppContext.BaseDirectory;
    }
}
