using System.Net;
using System.Net.Sockets;
using System.Text;
using DorveBex.Common.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZalleTix;

namespace Tests
{
    /// <summary>
    /// The program's own host (Program.cs), on a database of its own and with its settings pointed
    /// at the test's peers.
    /// </summary>
    public sealed class ProgramHost : WebApplicationFactory<Worker>
    {
        private readonly Dictionary<string, string> _settings;
        public string DatabasePath { get; }

        public ProgramHost(Dictionary<string, string> settings = null)
        {
            DatabasePath = Path.Combine(Path.GetTempPath(), $"avm-test-{Guid.NewGuid():N}.db");
            _settings = new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = $"Data Source={DatabasePath}",
                ["Socket:Port"] = "1",
                ["MapApi:Url"] = "http://127.0.0.1:1/sgsemaps/api/",
            };
            foreach (var setting in settings ?? new())
            {
                _settings[setting.Key] = setting.Value;
            }
            // The database exists before the program starts, as it does after its first run.
            using var db = NewDbContext();
            db.Database.EnsureCreated();
        }

        public AvmDbContext NewDbContext()
        {
            var options = new DbContextOptionsBuilder<AvmDbContext>();
            options.UseSqlServer(_settings["ConnectionStrings:DefaultConnection"]);
            return new AvmDbContext(options.Options);
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            foreach (var setting in _settings)
            {
                builder.UseSetting(setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// Runs an action on a new context of the program's database.
        /// </summary>
        public T WithDb<T>(Func<AvmDbContext, T> action)
        {
            using var db = NewDbContext();
            return action(db);
        }

        /// <summary>
        /// Starts a stand-in of stubs/StandIns on a free port of this machine.
        /// </summary>
        public static async Task<WebApplication> StartStandIn(Func<string[], WebApplication> create, params string[] args)
        {
            var app = create(args.Concat(new[] { "--urls", "http://127.0.0.1:0" }).ToArray());
            await app.StartAsync();
            return app;
        }

        public static async Task<bool> WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(100))
            {
                if (condition())
                {
                    return true;
                }
            }
            return condition();
        }
    }

    /// <summary>
    /// A Lenel receiver in the test: accepts the program's link and exchanges text with it.
    /// </summary>
    public sealed class LenelPeer : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private TcpClient _client;

        public LenelPeer()
        {
            _listener.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public async Task AcceptAsync()
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            _client = await _listener.AcceptTcpClientAsync(timeout.Token);
        }

        public Task SendAsync(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return _client.GetStream().WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads until the text received contains the expected text, or the time runs out.
        /// </summary>
        public async Task<string> ReadUntilAsync(string expected, int seconds = 10)
        {
            var received = new StringBuilder();
            var buffer = new byte[1024];
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            try
            {
                while (!received.ToString().Contains(expected))
                {
                    int read = await _client.GetStream().ReadAsync(buffer, timeout.Token);
                    if (read == 0)
                    {
                        break;
                    }
                    received.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            catch (OperationCanceledException)
            {
            }
            return received.ToString();
        }

        public void CloseClient()
        {
            _client?.Close();
        }

        public void Dispose()
        {
            _client?.Close();
            _listener.Stop();
        }
    }
}
