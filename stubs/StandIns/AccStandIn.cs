// Stand-in for an ACC video server (REST over HTTPS at /mt/api/rest/v1/): answers the routes that
// GalrarelClient calls, with its user, servers, cameras, alarms and past events from a JSON data
// file (see acc-data.json). It serves standin-cert.pem, a self-signed test certificate for
// 127.0.0.1, 127.0.0.2 and localhost. An analytic event is posted to /standin/event: it is kept
// for events/search and delivered at once to every registered webhook.
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace StandIns
{
    public static class AccStandIn
    {
        private const int PAGE_SIZE = 50;

        public static WebApplication Create(string dataPath, string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Only the command line sets it up, not the settings of a program beside it.
            builder.Configuration.Sources.Clear();
            builder.Configuration.AddCommandLine(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Configuration["Kestrel:Certificates:Default:Path"] ??= Path.Combine(AppContext.BaseDirectory, "standin-cert.pem");
            builder.Configuration["Kestrel:Certificates:Default:KeyPath"] ??= Path.Combine(AppContext.BaseDirectory, "standin-key.pem");
            var app = builder.Build();

            var data = JsonNode.Parse(File.ReadAllText(dataPath)).AsObject();
            // A list the data file leaves out is answered as null, as a server may answer.
            var servers = data["servers"]?.AsArray().Select(e => e.AsObject()).ToList();
            var cameras = data["cameras"]?.AsArray().Select(e => e.AsObject()).ToList();
            var alarms = data["alarms"]?.AsArray().Select(e => e.AsObject()).ToList();
            var events = new List<JsonObject>();
            var webhooks = new List<JsonObject>();
            var sessions = new HashSet<string>();
            var pages = new Dictionary<string, List<JsonObject>>();
            var gate = new object();
            var webhookClient = new HttpClient();

            JsonObject NewEvent(string type, DateTime timestamp, string cameraId = null)
            {
                var serverId = (string)cameras?.FirstOrDefault(e => (string)e["id"] == cameraId)?["serverId"] ?? (string)servers[0]["id"];
                return new JsonObject
                {
                    ["thisId"] = Guid.NewGuid().ToString(),
                    ["type"] = type,
                    ["timestamp"] = timestamp,
                    ["cameraId"] = cameraId,
                    ["originatingServerId"] = serverId,
                    ["originatingServerName"] = (string)servers.First(e => (string)e["id"] == serverId)["name"]
                };
            }
            foreach (var past in data["events"]?.AsArray() ?? new JsonArray())
            {
                var @event = NewEvent((string)past["type"], DateTime.Now.AddMinutes(-(double)past["minutesAgo"]), (string)past["cameraId"]);
                @event["analyticEventName"] = (string)past["analyticEventName"];
                @event["activity"] = (string)past["activity"];
                events.Add(@event);
            }

            // GalrarelClient sends each body as a JSON string that holds the JSON object.
            static async Task<JsonObject> Body(HttpRequest request)
            {
                var node = await JsonNode.ParseAsync(request.Body);
                return (node is JsonValue value ? JsonNode.Parse((string)value) : node).AsObject();
            }
            static JsonObject Result(JsonNode result) => new() { ["status"] = "success", ["result"] = result };
            JsonArray Array(IEnumerable<JsonObject> items) => items == null ? null : new(items.Select(e => e.DeepClone()).ToArray());
            JsonObject Page(List<JsonObject> found)
            {
                string token = null;
                if (found.Count > PAGE_SIZE)
                {
                    token = Guid.NewGuid().ToString();
                    pages[token] = found.Skip(PAGE_SIZE).ToList();
                }
                return Result(new JsonObject { ["events"] = Array(found.Take(PAGE_SIZE)), ["token"] = token });
            }

            var api = app.MapGroup("/mt/api/rest/v1");
            api.AddEndpointFilter(async (context, next) =>
            {
                var request = context.HttpContext.Request;
                bool open = request.Path.Value.EndsWith("/login") || request.Path.Value.EndsWith("/logout");
                lock (gate)
                {
                    if (!open && !sessions.Contains((string)request.Headers["x-avg-session"] ?? ""))
                    {
                        return Results.Unauthorized();
                    }
                }
                return await next(context);
            });
            api.MapPost("login", async (HttpRequest request) =>
            {
                var login = await Body(request);
                // The token is nonce:seconds:sha256 hex, made within five minutes of now.
                var token = ((string)login["authorizationToken"] ?? "").Split(':');
                bool fresh = token.Length == 3 && long.TryParse(token[1], out long seconds)
                    && Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds) < 300 && token[2].Length == 64;
                if (!fresh || (string)login["username"] != (string)data["user"] || (string)login["password"] != (string)data["password"])
                {
                    Console.WriteLine($"acc: login refused for {login["username"]}");
                    return Results.Unauthorized();
                }
                var session = Guid.NewGuid().ToString();
                lock (gate)
                {
                    sessions.Add(session);
                }
                Console.WriteLine($"acc: {login["username"]} logged in");
                return Results.Json(Result(new JsonObject { ["session"] = session }));
            });
            api.MapPost("logout", (HttpRequest request) =>
            {
                lock (gate)
                {
                    sessions.Remove((string)request.Headers["x-avg-session"] ?? "");
                }
                return Results.Ok();
            });
            api.MapGet("server/ids", () => Result(new JsonObject { ["servers"] = Array(servers) }));
            api.MapGet("cameras", () => Result(new JsonObject { ["cameras"] = Array(cameras) }));
            api.MapGet("alarms", () => { lock (gate) return Result(new JsonObject { ["alarms"] = Array(alarms) }); });
            api.MapGet("webhooks", () => { lock (gate) return Result(new JsonObject { ["webhooks"] = Array(webhooks) }); });
            api.MapPost("webhooks", async (HttpRequest request) =>
            {
                var webhook = (await Body(request))["webhook"].AsObject();
                webhook["id"] = Guid.NewGuid().ToString();
                lock (gate)
                {
                    webhooks.Add(webhook);
                }
                Console.WriteLine($"acc: webhook registered for {webhook["url"]}");
                return Results.Json(webhook);
            });
            api.MapGet("events/search", (string queryType, string serverId, DateTime? from, DateTime? to, string eventTopics, string deviceIds, string token) =>
            {
                lock (gate)
                {
                    if (queryType == "CONTINUE")
                    {
                        return pages.Remove(token ?? "", out var rest) ? Results.Json(Page(rest)) : Results.BadRequest();
                    }
                    var topics = (eventTopics ?? "").Split(',').Select(e => e.Trim(' ', '[', ']', '"')).ToList();
                    var found = events.Where(e => (string)e["originatingServerId"] == serverId
                        && (DateTime)e["timestamp"] >= from && (DateTime)e["timestamp"] <= to
                        && topics.Contains((string)e["type"])
                        && (string.IsNullOrEmpty(deviceIds) || deviceIds.Split(',').Contains((string)e["cameraId"])));
                    return Results.Json(Page(found.OrderBy(e => (DateTime)e["timestamp"]).ToList()));
                }
            });
            api.MapPut("alarm", async (HttpRequest request) =>
            {
                var update = await Body(request);
                lock (gate)
                {
                    var alarm = alarms?.FirstOrDefault(e => (string)e["id"] == (string)update["id"]);
                    if (alarm == null)
                    {
                        return Results.NotFound();
                    }
                    var (state, type) = (string)update["action"] switch
                    {
                        "TRIGGER" => ("ACTIVE", "ALARM_TRIGGERED"),
                        "ACKNOWLEDGE" => ("ACKNOWLEDGED", "ALARM_ACKNOWLEDGED"),
                        _ => (null, null)
                    };
                    if (state == null)
                    {
                        return Results.BadRequest();
                    }
                    alarm["state"] = state;
                    var @event = NewEvent(type, DateTime.Now);
                    @event["alarmId"] = (string)alarm["id"];
                    events.Add(@event);
                    Console.WriteLine($"acc: alarm {alarm["id"]} {alarm["name"]} is {state} ({update["note"]})");
                    return Results.Json(alarm.DeepClone());
                }
            });

            app.MapPost("/standin/event", async (JsonObject posted) =>
            {
                var @event = NewEvent((string)posted["type"], DateTime.Now, (string)posted["cameraId"]);
                @event["analyticEventName"] = (string)posted["analyticEventName"];
                @event["activity"] = (string)posted["activity"];
                List<string> urls;
                lock (gate)
                {
                    events.Add(@event);
                    urls = webhooks.Select(e => (string)e["url"]).ToList();
                }
                Console.WriteLine($"acc: event {@event["type"]} {@event["cameraId"]} / {@event["analyticEventName"]}");
                var now = DateTime.Now;
                foreach (var url in urls)
                {
                    var message = new JsonObject
                    {
                        ["siteId"] = (string)servers[0]["id"],
                        ["type"] = "EVENT",
                        ["time"] = now,
                        ["notifications"] = new JsonArray(new JsonObject
                        {
                            ["siteId"] = (string)servers[0]["id"],
                            ["type"] = (string)@event["type"],
                            ["time"] = now,
                            ["id"] = Guid.NewGuid().ToString(),
                            ["event"] = @event.DeepClone()
                        })
                    };
                    var response = await webhookClient.PostAsJsonAsync(url, message);
                    Console.WriteLine($"acc: delivered to {url}: {(int)response.StatusCode}");
                }
                return @event;
            });
            return app;
        }
    }
}
