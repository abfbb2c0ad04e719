using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer.Services
{
    /// <summary>
    /// Background service that pings the application at regular intervals to keep the app pool alive and prevent it from shutting down
    /// </summary>
    public class AppPoolKeepAliveService : BackgroundService
    {
        private readonly IConfiguration _configuration;
        private readonly HttpClient _httpClient;
        private readonly string _serviceName = "AppPoolKeepAliveService";

        /// <summary>
        /// Initializes a new instance of the <see cref="AppPoolKeepAliveService"/> class.
        /// </summary>
        /// <param name="configuration">Application configuration</param>
        public AppPoolKeepAliveService(IConfiguration configuration)
        {
            _configuration = configuration;
            // One HttpClient serves every ping. StopAsync disposes it.
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Executes the background service.
        /// </summary>
        /// <param name="stoppingToken">Cancellation token that is canceled when the service is stopping</param>
        /// <returns>Task representing the execution of the background service</returns>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Without this setting the service logs an error and returns, and no ping is ever
            // sent.
            string appUrl = _configuration["FoundationsAppSettings:ApplicationFullURL"];
            
            if (string.IsNullOrEmpty(appUrl))
            {
                TracerHelper.Error($"{_serviceName}: Application URL not configured for keep-alive service", "Platform", "ExecuteAsync");
                return;
            }

            // TrimEnd leaves exactly one slash before "API" whether or not the configured URL ends
            // in '/'.
            string pingUrl = appUrl.TrimEnd('/') + "/API/v3/Utility/ping";
            
            TracerHelper.Info($"{_serviceName}: Starting keep-alive service targeting {pingUrl}", "Platform", "ExecuteAsync");

            while (!stoppingToken.IsCancellationRequested)
            {
                // Each failed ping is logged and the loop goes on. A cancellation during GetAsync
                // is also caught and logged here.
                try
                {
                    var response = await _httpClient.GetAsync(pingUrl, stoppingToken);
                    
                    if (response.IsSuccessStatusCode)
                    {
                        TracerHelper.Info($"{_serviceName}: Keep-alive request successful", "Platform", "ExecuteAsync");
                    }
                    else
                    {
                        TracerHelper.Error($"{_serviceName}: Keep-alive request failed with status code {response.StatusCode}", "Platform", "ExecuteAsync");
                    }
                }
                catch (Exception ex)
                {
                    TracerHelper.Error($"{_serviceName}: Error in keep-alive service: {ex.Message}", "Platform", "ExecuteAsync");
                }

                // Wait for 5 minutes before next ping
                await Task.Delay(TimeSpan.FromMinutes(5), stoppingToken);
            }
            TracerHelper.Info($"{_serviceName}: Keep-alive service stopped", "Platform", "ExecuteAsync");
        }

        /// <summary>
        /// Called when the service is stopping.
        /// </summary>
        /// <param name="stoppingToken">Cancellation token that is canceled when the service is stopping</param>
        /// <returns>Task representing the stop operation</returns>
        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            TracerHelper.Info($"{_serviceName}: Stopping keep-alive service", "Platform", "StopAsync");
            // Disposal happens before base.StopAsync cancels the loop. A request still in flight
            // may fail with ObjectDisposedException, and the loop's catch logs it.
            _httpClient.Dispose();
            await base.StopAsync(stoppingToken);
        }
    }
}
