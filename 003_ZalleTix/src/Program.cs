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
// The host starts this worker at startup and stops it on shutdown.
builder.Services.AddHostedService<Worker>();

var host = builder.Build();
host.Run();
