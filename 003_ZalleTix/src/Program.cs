using ZalleTix;

var builder = Host.CreateApplicationBuilder(args);
// The host starts this worker at startup and stops it on shutdown.
builder.Services.AddHostedService<Worker>();

var host = builder.Build();
host.Run();
