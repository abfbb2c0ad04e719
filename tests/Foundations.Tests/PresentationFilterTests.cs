using System.Net;
using Foundations.CommonPlatform.DataLayer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using PresentationLayer.MiddleWares;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataTransferObjects.RateLimiterDTO;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// The web layer's filters and middlewares on their own paths: the sign-in and privilege gates, the error response,
    /// the response wrapper, the rate limiter and the security headers.
    /// </summary>
    public class PresentationFilterTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public PresentationFilterTests()
        {
            database.InitializeUsers();
        }

        public void Dispose() => database.Dispose();

        private static ActionContext Request(string method, string path, string token = null)
        {
            DefaultHttpContext http = new DefaultHttpContext();
            http.Request.Method = method;
            http.Request.Scheme = "http";
            http.Request.Host = new HostString("localhost");
            http.Request.Path = path;
            if (token != null)
                http.Request.Headers["hl-user-token"] = token;
            return new ActionContext(http, new RouteData(), new ActionDescriptor());
        }

        private static ActionExecutingContext Executing(ActionContext context) =>
            new ActionExecutingContext(context, new List<IFilterMetadata>(), new Dictionary<string, object>(), null);

        private static int RegisterActiveUser() => TestDatabase.RegisterActiveUser("ada@example.org", "correct-horse");

        [Fact]
        public void SignInGate_RefusesNoOrABadToken_AndPutsTheTokensUserInTheContext()
        {
            int userId = RegisterActiveUser();
            RequiresAuthentication gate = new RequiresAuthentication();

            FoundationsException none = Assert.Throws<FoundationsException>(() => gate.OnActionExecuting(Executing(Request("GET", "/API/v3/Account/me"))));
            Assert.Equal((HttpStatusCode.Unauthorized, "Invalid Token"), ((HttpStatusCode)none.Data["HttpStatusCode"], none.Message));
            FoundationsException bad = Assert.Throws<FoundationsException>(() => gate.OnActionExecuting(Executing(Request("GET", "/API/v3/Account/me", "not-a-token"))));
            Assert.Equal(HttpStatusCode.Unauthorized, (HttpStatusCode)bad.Data["HttpStatusCode"]);

            ActionExecutingContext good = Executing(Request("GET", "/API/v3/Account/me", UserBL.generateAuthToken(userId, "browser")));
            gate.OnActionExecuting(good);
            Assert.Equal(userId, ((DTO_User)good.HttpContext.Items["HLUserContext"]).Id);
            Assert.Equal(userId, good.HttpContext.Request.GetLoggedInUser().Id);
        }

        // the activities that wait for the activity logger's next write
        private class ActivityQueue : AuditBL
        {
            public static DTO_ActivityAudit[] Waiting => Activity_queue.ToArray();
        }

        [Fact]
        public void TheApiCallAudit_OfOneAttribute_RecordsEachCallerUnderTheirOwnName()
        {
            AuditThisAPICall audit = new AuditThisAPICall();
            foreach ((int id, string name) in new[] { (1, "Ada Admin"), (2, "Bob Reader") })
            {
                ActionExecutingContext executing = Executing(Request("GET", "/API/v3/Account/me"));
                executing.HttpContext.Items["HLUserContext"] = new DTO_User { Id = id, FullName = name };
                audit.OnActionExecuting(executing);
                audit.OnActionExecuted(new ActionExecutedContext(executing, new List<IFilterMetadata>(), null));
            }
            Assert.Contains(ActivityQueue.Waiting, activity => activity.UserId == 2 && activity.ActivityType == ValtaTo.CommonPlatform.ActivityType.AUDIT_TRAIL && activity.ActivityMessage.Contains("Bob Reader called API"));
        }

        [Fact]
        public void PrivilegeGate_AnswersForbiddenWithoutThePrivilegeOrAToken_AndLetsTheCallThroughWithIt()
        {
            int userId = RegisterActiveUser();
            string token = UserBL.generateAuthToken(userId, "browser");
            RequiresAuthorizationFor gate = new RequiresAuthorizationFor(new[] { HLOperation.SHARE_DASHBOARD, HLOperation.UserModificationAcccess });

            foreach (string caller in new[] { token, null })
            {
                ActionExecutingContext refused = Executing(Request("GET", "/API/v3/Users", caller));
                gate.OnActionExecuting(refused);
                ObjectResult forbidden = Assert.IsType<ObjectResult>(refused.Result);
                Assert.Equal((403, "Insufficient Privilege"), (forbidden.StatusCode.Value, ((HLResponse)forbidden.Value).statusMessage));
            }

            RoleBL.UpdateRolePrivileges(new List<int> { (int)HLOperation.UserModificationAcccess }, UserBL.GetUserById(userId).RoleId, new DTO_User { Id = 99 });
            UserDAL.ForgetCachedUser(userId);
            ActionExecutingContext allowed = Executing(Request("GET", "/API/v3/Users", token));
            gate.OnActionExecuting(allowed);
            Assert.Null(allowed.Result);
        }

        [Fact]
        public void ExceptionHandler_KeepsUnauthorized_AnswersOtherPlatformErrorsWithOk_AndHidesUnexpectedOnes()
        {
            UseFoundationsExceptionHandler handler = new UseFoundationsExceptionHandler();
            ExceptionContext expired = new ExceptionContext(Request("GET", "/API/v3/Account/me"), new List<IFilterMetadata>())
            {
                Exception = new FoundationsException(HttpStatusCode.Unauthorized, "AuthToken Expired", "Please login again", true)
            };
            handler.OnException(expired);
            ObjectResult unauthorized = Assert.IsType<ObjectResult>(expired.Result);
            HLResponse body = (HLResponse)unauthorized.Value;
            Assert.Equal((401, HttpStatusCode.Unauthorized, "AuthToken Expired", "Please login again"), (unauthorized.StatusCode.Value, body.statusCode, body.statusMessage, (string)body.hints));

            ExceptionContext missing = new ExceptionContext(Request("GET", "/API/v3/Help/1"), new List<IFilterMetadata>())
            {
                Exception = new FoundationsException(HttpStatusCode.NotFound, "Help request not found.", "", true)
            };
            handler.OnException(missing);
            Assert.Equal(200, ((ObjectResult)missing.Result).StatusCode);

            ExceptionContext unexpected = new ExceptionContext(Request("GET", "/API/v3/Help/1"), new List<IFilterMetadata>()) { Exception = new InvalidOperationException("secret detail") };
            handler.OnException(unexpected);
            Assert.Equal("An unexpected error occurred while processing the request.", Assert.IsType<ContentResult>(unexpected.Result).Content);
        }

        private static async Task<object> Execute(string method, string path, object value)
        {
            ServiceCollection services = new ServiceCollection();
            services.AddLogging();
            services.AddControllers();
            ServiceProvider provider = services.BuildServiceProvider();
            ActionContext context = Request(method, path);
            context.HttpContext.RequestServices = provider;
            context.HttpContext.Response.Body = new MemoryStream();
            ObjectResult result = new ObjectResult(value);
            await ActivatorUtilities.CreateInstance<FoundationsHLResponseWrapperExecutor>(provider).ExecuteAsync(context, result);
            return result.Value;
        }

        [Fact]
        public async Task ResponseWrapper_WrapsV3ApiDTOsInAnHLResponse_AndRefusesOtherV3Results()
        {
            AccountApiDTO_Token dto = new AccountApiDTO_Token { data = "t" };
            HLResponse created = Assert.IsType<HLResponse>(await Execute("POST", "/API/v3/Account/SignIn", dto));
            Assert.Equal((HttpStatusCode.Created, "Success"), (created.statusCode, created.statusMessage));
            Assert.Same(dto, created.data);
            Assert.Equal(HttpStatusCode.NoContent, ((HLResponse)await Execute("PUT", "/API/v3/Account/me", new List<AccountApiDTO_Token> { dto })).statusCode);

            AccountApiDTO_Token failed = new AccountApiDTO_Token();
            failed.MessageResults.Add(new MessageResult("report", "No such report", Status.Fail));
            HLResponse badRequest = (HLResponse)await Execute("GET", "/API/v3/visualunit/1/2", failed);
            Assert.Equal((HttpStatusCode.BadRequest, "Fail"), (badRequest.statusCode, badRequest.statusMessage));

            FoundationsException refused = await Assert.ThrowsAsync<FoundationsException>(() => Execute("GET", "/API/v3/Users", "plain text"));
            Assert.Equal(FoundationsHLResponseWrapperExecutor.INVALID_V3_API_OBJECT, refused.Message);
            Assert.Equal("Please refresh the login page (F5 key on your keyboard or browser refresh button)", ((HLResponse)await Execute("POST", "/API/v3/Account/SignIn", "plain text")).statusMessage);
            Assert.Equal("plain text", await Execute("GET", "/API/Plugin/updates", "plain text"));
        }

        [Fact]
        public void RequestTimer_TurnsAnUnhandledTokenErrorInto401_AndOtherErrorsInto400()
        {
            var timer = new FoundationsHLResponseWrapperExecutor.PreProcessAPIRequests();
            foreach ((string message, int status) in new[] { ("AuthToken Expired", 401), ("Object reference not set", 400) })
            {
                ActionContext context = Request("GET", "/API/v3/Workspace/My");
                timer.OnActionExecuting(Executing(context));
                ActionExecutedContext executed = new ActionExecutedContext(context, new List<IFilterMetadata>(), null) { Exception = new Exception(message) };
                timer.OnActionExecuted(executed);
                Assert.True(executed.ExceptionHandled);
                Assert.Equal((status, message), (((ObjectResult)executed.Result).StatusCode.Value, ((HLResponse)((ObjectResult)executed.Result).Value).statusMessage));
            }
        }

        private static async Task<int> Call(FoundationsRateLimiter limiter, string method, string path, string id = "1")
        {
            DefaultHttpContext http = new DefaultHttpContext();
            http.Request.Method = method;
            http.Request.Path = path;
            http.Request.RouteValues["id"] = id;
            http.SetEndpoint(new Endpoint(null, null, path));
            http.Connection.RemoteIpAddress = IPAddress.Loopback;
            await limiter.InvokeAsync(http);
            return http.Response.StatusCode;
        }

        [Fact]
        public async Task RateLimiter_RefusesACallerPastTheLimitPerRouteAndValues_AndACustomRouteHasItsOwnLimit()
        {
            RequestDelegate next = http => Task.CompletedTask;
            FoundationsRateLimiter byDefault = new FoundationsRateLimiter(next, new MemoryCache(new MemoryCacheOptions()), Options.Create(new RateLimiter { DefaultPermitLimit = 2, DefaultWindowMinutes = 1 }));
            Assert.Equal(new[] { 200, 200, 429 }, new[] { await Call(byDefault, "GET", "/API/v3/Help/1"), await Call(byDefault, "GET", "/API/v3/Help/1"), await Call(byDefault, "GET", "/API/v3/Help/1") });
            Assert.Equal(200, await Call(byDefault, "GET", "/API/v3/Help/1", "2"));

            RateLimiter customOnly = new RateLimiter { CustomRoutes = { new RateLimiterRoute { Route = "api/v3/page/forgotpassword", ApiMethod = "POST", PermitLimit = 1, WindowMinutes = 5 } } };
            FoundationsRateLimiter custom = new FoundationsRateLimiter(next, new MemoryCache(new MemoryCacheOptions()), Options.Create(customOnly));
            Assert.Equal(new[] { 200, 429, 200, 200 }, new[] { await Call(custom, "POST", "/API/v3/Page/forgotpassword"), await Call(custom, "POST", "/API/v3/Page/forgotpassword"), await Call(custom, "GET", "/API/v3/Page/forgotpassword"), await Call(custom, "GET", "/API/v3/Page/forgotpassword") });
        }

        [Fact]
        public async Task SecurityHeaders_AreSetOnEveryResponse()
        {
            DefaultHttpContext http = new DefaultHttpContext();
            await new SecurityHeadersMiddleware(context => Task.CompletedTask).Invoke(http);
            Assert.Equal(("nosniff", "SAMEORIGIN", "default-src 'self'; script-src 'self'"),
                (http.Response.Headers["X-Content-Type-Options"].ToString(), http.Response.Headers["X-Frame-Options"].ToString(), http.Response.Headers["Content-Security-Policy"].ToString()));
        }
    }
}
