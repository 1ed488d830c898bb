using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DorveBex.Common.ACC.API;
using DorveBex.Common.Models;
using Microsoft.AspNetCore.Builder;
using StandIns;

namespace Tests
{
    /// <summary>
    /// ACC discovery and ACC alarm state through AvmManager as Worker starts it, with ACC stand-ins
    /// and the map stand-in as its peers.
    /// </summary>
    public sealed class AccTests : IAsyncLifetime
    {
        private readonly List<WebApplication> _standIns = new();
        private HttpClient _mapClient;
        private ProgramHost _host;

        public async Task InitializeAsync()
        {
            var map = await ProgramHost.StartStandIn(MapStandIn.Create);
            _standIns.Add(map);
            // The trailing slash keeps relative paths such as "Integration/Item" under
            // /sgsemaps/api/. Without it, the last segment "api" would be replaced.
            _mapClient = new HttpClient { BaseAddress = new Uri(map.Urls.First() + "/sgsemaps/api/") };
            _host = new ProgramHost(new() { ["MapApi:Url"] = _mapClient.BaseAddress.ToString() });
        }

        public async Task DisposeAsync()
        {
            _host.Dispose();
            foreach (var standIn in _standIns)
            {
                await standIn.DisposeAsync();
            }
        }

        /// <summary>
        /// Starts an ACC stand-in at the given address with one camera, its events of the last
        /// day and one alarm, or with none of these lists, and stores it as a GalrarelServers row.
        /// </summary>
        private async Task<GalrarelServer> StartAcc(string ip, string name, string alarmState = "ACKNOWLEDGED", bool withLists = true)
        {
            // The past events are two "Line" detections on the one camera, 30 and 20 minutes ago,
            // and one "Old" detection 2000 minutes ago. That is more than the 1440 minutes of a
            // day, so the assertions expect a single "cam-A/Line" zone and none named "Old".
            var data = new JsonObject
            {
                ["user"] = "admin",
                ["password"] = "secret",
                ["servers"] = new JsonArray(new JsonObject { ["id"] = $"srv-{name}", ["name"] = name }),
                ["cameras"] = new JsonArray(new JsonObject { ["id"] = $"cam-{name}", ["name"] = name, ["serverId"] = $"srv-{name}" }),
                ["alarms"] = new JsonArray(new JsonObject { ["id"] = $"alarm-{name}", ["name"] = name, ["state"] = alarmState }),
                ["events"] = new JsonArray(
                    new JsonObject { ["type"] = "DEVICE_ANALYTICS_START", ["cameraId"] = $"cam-{name}", ["analyticEventName"] = "Line", ["activity"] = "OBJECT_PRESENT", ["minutesAgo"] = 30 },
                    new JsonObject { ["type"] = "DEVICE_ANALYTICS_START", ["cameraId"] = $"cam-{name}", ["analyticEventName"] = "Line", ["activity"] = "OBJECT_PRESENT", ["minutesAgo"] = 20 },
                    new JsonObject { ["type"] = "DEVICE_ANALYTICS_START", ["cameraId"] = $"cam-{name}", ["analyticEventName"] = "Old", ["activity"] = "OBJECT_PRESENT", ["minutesAgo"] = 2000 })
            };
            foreach (var list in withLists ? new string[0] : new[] { "servers", "cameras", "alarms", "events" })
            {
                data.Remove(list);
            }
            string path = Path.Combine(Path.GetTempPath(), $"acc-{Guid.NewGuid():N}.json");
            File.WriteAllText(path, data.ToJsonString());
            // Port 0 lets the system pick a free port. After StartAsync, acc.Urls reports the
            // bound one, which becomes the row's Port.
            var acc = AccStandIn.Create(path, new[] { "--urls", $"https://{ip}:0" });
            await acc.StartAsync();
            _standIns.Add(acc);
            var server = new GalrarelServer { IP = ip, Port = new Uri(acc.Urls.First()).Port, User = "admin", Password = "secret" };
            // The row is saved before it is returned, so the server.Id that Client passes on is
            // the stored one.
            return _host.WithDb(db =>
            {
                db.GalrarelServers.Add(server);
                db.SaveChanges();
                return server;
            });
        }

        private static GalrarelClient Client(GalrarelServer server) => new(server.Id, server.IP, server.Port, server.User, server.Password);

        /// <summary>
        /// Lists zone items as "CameraId/Name", sorted so the assertions can compare against a
        /// fixed, ordered array.
        /// </summary>
        private List<string> Zones() => _host.WithDb(db => db.Items.Where(e => e.Type == Item.ItemKind.Zone).Select(e => e.CameraId + "/" + e.Name).OrderBy(e => e).ToList());

        [Fact]
        public async Task DiscoveryRegistersZonesAlarmsAndTheWebhook()
        {
            var server = await StartAcc("127.0.0.1", "A");
            _host.StartServer();

            // The registered webhook is the signal to wait for before reading the discovery
            // results. WaitFor's result is asserted, so a timeout fails the test instead of
            // letting it read half-done state.
            Assert.True(await ProgramHost.WaitFor(() => Client(server).GetWebhooks().Count == 1));
            Assert.Equal("http://127.0.0.1:5080/api/Webhook/NotifyEvent", Client(server).GetWebhooks()[0].url);
            Assert.Equal(new[] { "cam-A/Line" }, Zones());
            // Single also confirms that the two "Line" events became one item. The test expects
            // ActivityType 1 for their "OBJECT_PRESENT" activity.
            Assert.Equal(1, _host.WithDb(db => db.Items.Single().ActivityType));
            var alarm = _host.WithDb(db => db.GalrarelAlarms.Single());
            // The ACC alarm is "ACKNOWLEDGED", the StartAcc default, so the stored alarm is
            // expected to be inactive and tied to this server's row.
            Assert.Equal(("alarm-A", server.Id, false), (alarm.GalrarelId, alarm.ServerId, alarm.Active));
        }

        [Fact]
        public async Task RepliesWithoutTheirListsCountAsEmptyAndDiscoveryGoesOn()
        {
            var server = await StartAcc("127.0.0.1", "A", withLists: false);
            _host.StartServer();

            // The webhook gets registered even though the lists were null, which shows that
            // discovery went on past the missing lists.
            Assert.True(await ProgramHost.WaitFor(() => Client(server).GetWebhooks().Count == 1));
            Assert.Empty(Zones());
            Assert.Empty(Client(server).GetTriggeredEvents(DateTime.Now.AddDays(-1), DateTime.Now, "[\"ALARM_TRIGGERED\"]", default));
        }

        [Fact]
        public async Task EachServerIsReachedWithItsOwnConnection()
        {
            var first = await StartAcc("127.0.0.1", "A");
            var second = await StartAcc("127.0.0.2", "B");
            _host.StartServer();

            Assert.True(await ProgramHost.WaitFor(() => Client(first).GetWebhooks().Count == 1 && Client(second).GetWebhooks().Count == 1));
            Assert.Equal(new[] { "cam-A/Line", "cam-B/Line" }, Zones());
            Assert.Equal(new[] { "alarm-A", "alarm-B" }, _host.WithDb(db => db.GalrarelAlarms.Select(e => e.GalrarelId).OrderBy(e => e).ToList()));
        }

        [Fact]
        public async Task AnActiveAlarmMarksItsItemsUnconfirmedUntilTheOperatorConfirmsIt()
        {
            var server = await StartAcc("127.0.0.1", "A", "ACTIVE");
            var area = _host.WithDb(db =>
            {
                var alarm = new GalrarelAlarm { ServerId = server.Id, GalrarelId = "alarm-A", Name = "A", Active = true };
                db.GalrarelAlarms.Add(alarm);
                db.SaveChanges();
                var panel = new Item { Type = Item.ItemKind.Panel, Name = "Panel" };
                db.Items.Add(panel);
                // The panel is saved first so that its Id exists for the area's ParentId.
                db.SaveChanges();
                var area = new Item { Type = Item.ItemKind.Area, Name = "Area", ParentId = panel.Id, AssociatedAlarmId = alarm.Id };
                db.Items.Add(area);
                db.SaveChanges();
                return area;
            });
            // Reads the area from the database on each call, so polling sees changes the program
            // has made since.
            Item Area() => _host.WithDb(db => db.Items.Single(e => e.Id == area.Id));
            JsonNode MapItem() => JsonNode.Parse(_mapClient.GetStringAsync($"Integration/Item").Result).AsArray()
                .FirstOrDefault(e => (string)e["name"] == "Area");
            _host.StartServer();

            Assert.True(await ProgramHost.WaitFor(() => (bool?)MapItem()?["inAlarm"] == true));
            Assert.False(Area().AlarmConfirmed);

            await _mapClient.PostAsJsonAsync("standin/action", new { itemId = Area().MapItemGuid, action = "CONFIRM_ALARM" });
            Assert.True(await ProgramHost.WaitFor(() => Client(server).GetAlarms()[0].state == "ACKNOWLEDGED"));
            Assert.True(await ProgramHost.WaitFor(() => Area().AlarmConfirmed && (bool?)MapItem()?["inAlarm"] == false));
        }
    }
}
