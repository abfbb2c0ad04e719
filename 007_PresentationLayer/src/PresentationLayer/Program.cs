/*
 * Starts the web host: it registers form limits, controllers with the response filters, JSON
 * options, extra configuration files, rate-limiter settings, the HLResponse wrapping executor, a
 * keep-alive service, two CORS policies and client-certificate authentication. It then builds a
 * pipeline of security headers, CORS, HTTPS redirection, double-slash collapsing, IIS rewrite
 * rules read from Web.config, a nonce-injecting index.html handler, static files under /ux,
 * routing, authentication, rate limiting and controllers. Before running, it initialises the
 * business layer with the first configured connection string. Web.config, appsettings.json,
 * connectionstring.json and a CORSURL setting must all be present, or startup throws.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects.RateLimiterDTO;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.PresentationLayer.Services;
using Microsoft.AspNetCore.Authentication.Certificate;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Text.Json.Serialization;
using System.Text.Json;
using PresentationLayer.MiddleWares;
using ValtaTo.Utilities;
using System;
using ValtaTo.CommonPlatform;
using System.Data;
using System.Linq;


public class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.Configure<FormOptions>(options =>
        {
            options.ValueCountLimit = 16384; //Or any desired limit if the form has more inputs than the default value ( 1024)
            options.MultipartBodyLengthLimit = 1073741824; // 1 GB limit  (increase this as per your need)
            options.MultipartHeadersCountLimit = 4096; // Or another appropriate value  (Or any desired limit if the form has more inputs than the default value ( 1024))

        });
        builder.Services.AddControllers(options =>
        {
            // Every controller action runs through the timing/exception filter and the
            // exception-handler filter, both resolved by type.
            options.Filters.Add(typeof(FoundationsHLResponseWrapperExecutor.PreProcessAPIRequests));
            options.Filters.Add(typeof(UseFoundationsExceptionHandler));
        });
        builder.Services.AddSystemWebAdapters();
        builder.Services.AddControllersWithViews();
        // The repeated AddControllers calls add to the same JSON options, so these settings and
        // the number handling below all apply together.
        builder.Services.AddControllers().AddJsonOptions(options =>
        {
            options.JsonSerializerOptions.PropertyNameCaseInsensitive = true;
            // A null naming policy writes property names exactly as declared in C#, without
            // changing their case.
            options.JsonSerializerOptions.PropertyNamingPolicy = null; // set to null it to get Camel case as it was
        });
        // Configure JSON settings globally
        builder.Services.AddControllers().AddJsonOptions(options =>
        {
            // Lets numeric properties be read from JSON strings, e.g. "42" into an int.
            options.JsonSerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString;
        });
        // Both files are required (optional false), so if either is missing, Build throws at
        // startup.
        var configure = new ConfigurationBuilder().
            AddJsonFile("appsettings.json", false).
            AddJsonFile("connectionstring.json", false).
            SetBasePath(Directory.GetCurrentDirectory()).
            Build();

        // Add configuration to the WebApplicationBuilder
        builder.Configuration.AddConfiguration(configure);

        //Reading CORSUrl from appsetting.json based on the environment
        string CORSUrl = builder.Configuration.GetValue<string>($"FoundationsAppSettings:CORSURL")!;

        // Startup stops here if FoundationsAppSettings:CORSURL is missing or empty.
        if (string.IsNullOrEmpty(CORSUrl))
        {
            throw new InvalidOperationException("CORS URL is not configured in appsettings.json");
        }
        //Reading rate limiting data from json
        builder.Services.Configure<RateLimiter>(builder.Configuration.GetSection("FoundationsAppSettings"));
        builder.Services.AddMemoryCache(); // Required for rate limiter storage                                          
        // Replaces MVC's default ObjectResult executor, so every ObjectResult from a controller
        // passes through the HLResponse wrapper.
        builder.Services.AddSingleton<IActionResultExecutor<ObjectResult>, FoundationsHLResponseWrapperExecutor>();
        builder.Services.AddHostedService<AppPoolKeepAliveService>();

        // Unlike CORSURL, this value is not checked before being used as a CORS origin.
        string ApplicationFullURL = builder.Configuration["FoundationsAppSettings:ApplicationFullURL"]!;


        builder.Services.AddCors(options =>
        {
            options.AddPolicy("AllowAppServerfromAppConfig", policy =>
            {
                policy.WithOrigins(ApplicationFullURL).AllowAnyHeader().AllowAnyMethod();
            });

            options.AddPolicy("AllowFoundationsApp", policy =>
            {
                // Only this policy allows credentials (cookies, auth headers) from its origin.
                policy.WithOrigins(CORSUrl).AllowAnyHeader().AllowAnyMethod().AllowCredentials();
            });
        });
        // Configure certificate authentication
        builder.Services.AddAuthentication("Certificate")
            .AddCertificate(options =>
            {
                // Configure allowed certificate types
                options.AllowedCertificateTypes = CertificateTypes.Chained;

                // Configure certificate validation
                options.RevocationMode = X509RevocationMode.Online;
                // Requires the client-authentication usage and a current validity period on the
                // certificate.
                options.ValidateCertificateUse = true;
                options.ValidateValidityPeriod = true;
                options.Events = new CertificateAuthenticationEvents
                {
                    OnCertificateValidated = context =>
                    {
                        var cert = context.ClientCertificate;
                        // With no certificate, Success is not called, so the request stays
                        // unauthenticated by this scheme.
                        if (cert == null)
                        {
                            TracerHelper.Info("Certificate validation: No client certificate provided");
                            return Task.CompletedTask;
                        }
                        TracerHelper.Info($"Certificate validation: Subject={cert.Subject}, Issuer={cert.Issuer}");
                        // Certificate is valid - set authentication principal
                        context.Success();
                        return Task.CompletedTask;
                    },
                    OnAuthenticationFailed = context =>
                    {
                        // Failures are only logged here; the handler does not set a result.
                        TracerHelper.Info($"Certificate authentication event failed: {context.Exception?.Message}");
                        return Task.CompletedTask;
                    }
                };
            });

        var app = builder.Build();
        // HSTS is sent only outside Development; Development gets the detailed exception page.
        if (!app.Environment.IsDevelopment())
        {
            app.UseHsts();
        }
        else
        {
            app.UseDeveloperExceptionPage();
        }
        app.UseMiddleware<SecurityHeadersMiddleware>();
        app.UseCors("AllowAppServerfromAppConfig");
        // Both CORS policies are applied as separate middleware, one per configured origin.
        app.UseCors("AllowFoundationsApp");
        app.UseHttpsRedirection();
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.Value != null)
            {
                // Remove all accurance of// from url paths
                while (context.Request.Path.Value.Contains("//"))
                {
                    // Replace works on non-overlapping pairs, hence the loop: "/a///b" becomes
                    // "/a//b" on the first pass and "/a/b" on the second.
                    context.Request.Path = new PathString(context.Request.Path.Value.Replace("//", "/"));
                }
            }
            await next();
        });
        // Load the Web.config file
        XmlDocument rewriteRulesDoc = new XmlDocument();
        // Web.config is read from the current directory at startup; a missing file throws here.
        rewriteRulesDoc.Load(File.OpenText("Web.config"));

        // Locate the XPath node
        XmlNodeList rewriteNodes = rewriteRulesDoc.GetElementsByTagName("rewrite");
        if (rewriteNodes.Count > 0)
        {
            // Only the first <rewrite> element is used; its outer XML is parsed as IIS URL rewrite
            // rules.
            XmlNode rewriteNode = rewriteNodes[0];

            if (rewriteNodes is not null)
            {
                using var sr = new StringReader(rewriteNode.OuterXml);
                var options = new RewriteOptions()
                .AddIISUrlRewrite(sr);
                app.UseRewriter(options);
            }
        }
        // Inject CSP nonce into index.html (no disk writes)
        app.MapWhen(context =>
        {
            var path = context.Request.Path.Value;
            // Case-insensitive exact match; the branch ends the pipeline, so static files never
            // serve this path.
            return path.Equals("/ux/index.html", StringComparison.OrdinalIgnoreCase);
        }, builder =>
        {
            builder.Run(async context =>
            {
                // 16 random bytes encode to a 24-character Base64 nonce, generated fresh for each
                // request.
                string nonce = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16));
                var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
                // An absent Img list leaves img-src with only self, blob: and data:.
                var imgSrcDomains = configuration.GetSection("FoundationsAppSettings:ContentSecurityPolicyExempetedWebsites:Img")
                    .Get<List<string>>() ?? new List<string>();
                string externalImgDomains = imgSrcDomains.Any()
                    ? string.Join(" ", imgSrcDomains)
                    : string.Empty;
                // Only scripts carrying this request's nonce or served from the app's own origin
                // may run.
                string csp = $"default-src 'self'; script-src 'self' 'nonce-{nonce}'; style-src 'self' 'unsafe-inline';img-src 'self' blob: data: {externalImgDomains}; object-src 'none'; base-uri 'self';";
                context.Response.Headers["Content-Security-Policy"] = csp;
                // Read the Angular index.html
                string indexPath = Path.Combine(app.Environment.ContentRootPath, "ux", "index.html");
                // The file is read from disk on every request and not cached.
                string html = await File.ReadAllTextAsync(indexPath);

                // Replace placeholder with actual nonce
                html = html.Replace("{{CSP_NONCE}}", nonce);

                // Send modified content
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(html);
            });
        });
        // Serve Angular static files
        app.UseStaticFiles(GetStaticFileOption());

        app.UseRouting();
        app.UseAuthentication();    // ?? MUST come before UseAuthorization
        app.UseAuthorization();

        // The rate limiter runs after authentication and authorization, just before controller
        // endpoints.
        app.UseMiddleware<FoundationsRateLimiter>();
        app.UseSystemWebAdapters();
        app.MapDefaultControllerRoute();
        app.MapControllers();                   // ?? for API
        string installerPath = Path.Combine(Directory.GetCurrentDirectory(), "FoundationsNativeMessagingInstaller.exe");
        // Serves the installer from the current directory, or 404 when the file is absent.
        app.MapGet("/FoundationsNativeMessagingInstaller.exe", () => File.Exists(installerPath) ? Results.File(installerPath, "application/octet-stream") : Results.NotFound());

        // Uses the first key under ConnectionStrings; an empty section makes First throw at
        // startup.
        string connectionString = app.Configuration.GetConnectionString(app.Configuration.GetSection("ConnectionStrings").GetChildren().First().Key.ToString());
        // Runs before app.Run, so initialisation finishes before any request is served.
        AppSettingBL.InitializeApplication(connectionString);
        app.Run();
    }

    /// <summary>
    /// Serves the ux folder under /ux with .exe mapped to a binary download; ServeUnknownFileTypes
    /// also serves files whose extensions have no mapping.
    /// </summary>
    internal static StaticFileOptions GetStaticFileOption()
    {
        var provider = new FileExtensionContentTypeProvider();
        provider.Mappings[".exe"] = "application/octet-stream";
        return new StaticFileOptions
        {
            ContentTypeProvider = provider,
            FileProvider = new PhysicalFileProvider(Path.Combine(Directory.GetCurrentDirectory(), "ux")),
            RequestPath = "/ux",
            ServeUnknownFileTypes = true
        };
    }
}
