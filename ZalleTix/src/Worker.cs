/*
 * Runs as a hosted background service that builds the webhook address from configuration, creates
 * and starts the AvmManager engine, then logs a heartbeat once a second until the host stops it.
 * AvmManager stays null until ExecuteAsync reaches that step, so webhook calls arriving earlier
 * find no engine. Failures other than a stop request are logged and end the loop.
 */
using DorveBex.Common.License;
using DorveBex.Common.Managers;
using LorneBex;
using System.Text.Json.Serialization;
using System.Text.Json;
using DorveBex.Common;
using ZalleTix;

namespace ZalleTix
{
    public class Worker : BackgroundService
    {
        private readonly VirtualMonitorLicenseManager _licenseManager;
        private readonly MessagingManager _messagingManager;
        private readonly ILogger<Worker> _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// The engine this worker runs; null until the worker has started.
        /// </summary>
        public AvmManager AvmManager { get; private set; }

        public Worker(VirtualMonitorLicenseManager licenseManager, MessagingManager messagingManager, ILogger<Worker> logger, ILoggerFactory loggerFactory, IConfiguration configuration)
        {
            _licenseManager = licenseManager;
            _messagingManager = messagingManager;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _configuration = configuration;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            try
            {
                string url = _configuration["Kestrel:Endpoints:Http:Url"];
                if (string.IsNullOrEmpty(url))
                {
                    throw new InvalidOperationException("Kestrel:Endpoints:Https:Url not defined in configuration.");
                }

                Uri uri = new Uri(url);
                UriBuilder uriBuilder = new UriBuilder(uri);
                uriBuilder.Path = "/api/Webhook/NotifyEvent";
                uriBuilder.Scheme = Uri.UriSchemeHttp;
                Uri webhookUri = uriBuilder.Uri;

                // The map API address is passed through as read; a missing key gives null.
                AvmManager = new AvmManager(_licenseManager, _messagingManager, _loggerFactory.CreateLogger<AvmManager>(), _configuration.GetConnectionString("DefaultConnection"), webhookUri.ToString(), _configuration["MapApi:Url"]);
                AvmManager.StartAsync(stoppingToken);

                while (!stoppingToken.IsCancellationRequested)
                {
                    if (_logger.IsEnabled(LogLevel.Information))
                    {
                        _logger.LogInformation("Worker running at: {time}", DateTimeOffset.Now);
                    }
                    // Cancelling during the delay throws OperationCanceledException, which ends
                    // the worker without an error on a normal stop.
                    await Task.Delay(1000, stoppingToken);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // ExecuteAsync then returns normally, so the heartbeat stops without the exception
                // reaching the host.
                _logger.LogError(ex, ex.Message);
            }
        }
    }
}
