using DorveBex.Common.ACC.API.Models;
using DorveBex.Common.Data;
using DorveBex.Common.License;
using LenelCommunicationWorkerService;
using LorneBex;
using Microsoft.EntityFrameworkCore;
using ZalleTix;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<VirtualMonitorLicenseManager>();
builder.Services.AddSingleton<MessagingManager>();
builder.Services.AddHostedService(sp => sp.GetRequiredService<MessagingManager>());
builder.Services.AddDbContext<AvmDbContext>(options => options.UseSqlServer(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddHostedService<LenelCommunicationWorker>();
// The host starts this worker at startup and stops it on shutdown; the webhook reaches the same
// instance.
builder.Services.AddSingleton<Worker>();
builder.Services.AddHostedService(sp => sp.GetRequiredService<Worker>());

var host = builder.Build();
// ACC delivers analytics events here (the webhook that AvmManager registers).
host.MapPost("/api/Webhook/NotifyEvent", (WebhookMessage message, Worker worker) =>
{
    var events = message.notifications?.Select(e => e.@event).Where(e => e != null).ToList() ?? new();
    worker.AvmManager?.CheckAnaliticsEvents(events.Where(e => e.type == "DEVICE_ANALYTICS_START").ToList(), true);
    worker.AvmManager?.CheckAnaliticsEvents(events.Where(e => e.type == "DEVICE_ANALYTICS_STOP").ToList(), false);
    return Results.Ok();
});
host.Run();
