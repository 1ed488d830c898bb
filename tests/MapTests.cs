/*
 * Runs the program's own host against a local map HTTP server and checks startup sync, map items,
 * operator actions and MapClient's routes. Each test starts the map server on a free port and
 * points MapApi:Url at it. It then seeds items into the program's database, starts the server and
 * polls the database and the map's routes until the expected state appears. Because the program
 * works on its own after start, nearly every effect is awaited with WaitFor rather than asserted
 * at once.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using DorveBex.Common.Maps.API;
using DorveBex.Common.Models;
using Microsoft.AspNetCore.Builder;
using static DorveBex.Common.Maps.Models.APIReference;
using StandIns;

namespace Tests
{
    /// <summary>
    /// Start, status and map sync, and map commands through AvmManager as Worker starts it, with
    /// the map stand-in as its peer.
    /// </summary>
    public sealed class MapTests : IAsyncLifetime
    {
        /// <summary>
        /// Map server: its first URL plus /sgsemaps/api/ is the base of _mapClient and also the
        /// program's MapApi:Url, so the test and the program use the same routes.
        /// </summary>
        private WebApplication _map;
        private HttpClient _mapClient;
        /// <summary>
        /// Created only after the map server has started, so its settings carry the map's real
        /// port.
        /// </summary>
        private ProgramHost _host;

        public async Task InitializeAsync()
        {
            // StartStandIn binds to port 0, so the real address is known only from _map.Urls once
            // the server is running.
            _map = await ProgramHost.StartStandIn(MapStandIn.Create);
            _mapClient = new HttpClient { BaseAddress = new Uri(_map.Urls.First() + "/sgsemaps/api/") };
            _host = new ProgramHost(new() { ["MapApi:Url"] = _mapClient.BaseAddress.ToString() });
        }

        public async Task DisposeAsync()
        {
            _host.Dispose();
            await _map.DisposeAsync();
        }

        private List<Item> Seed(params Item[] items) => _host.WithDb(db =>
        {
            foreach (Item item in items)
            {
                // A negative ParentId -n refers to the n-th item of this same call; for example,
                // ParentId = -2 takes items[1].Id.
                if (item.ParentId < 0)
                {
                    item.ParentId = items[-item.ParentId - 1].Id;
                }
                db.Items.Add(item);
                // Saving after each item gives it its database Id before a later item reads that
                // Id as its parent.
                db.SaveChanges();
            }
            return items.ToList();
        });

        private Item Read(int id) => _host.WithDb(db => db.Items.Single(e => e.Id == id));

        /// <summary>
        /// Blocks on the GET so that Get can be used inside WaitFor's synchronous conditions.
        /// </summary>
        private JsonArray Get(string route) => JsonNode.Parse(_mapClient.GetStringAsync(route).Result).AsArray();

        /// <summary>
        /// Builds a Panel → Area → Zone 1 chain plus a parentless zone on another camera.
        /// </summary>
        private List<Item> SeedTree() => Seed(
            new Item { Type = Item.ItemKind.Panel, Name = "Panel" },
            new Item { Type = Item.ItemKind.Area, Name = "Area", CustomId = 1, ParentId = -1 },
            new Item { Type = Item.ItemKind.Zone, Name = "Zone 1", CameraId = "cam-1", CustomId = 1, ParentId = -2 },
            new Item { Type = Item.ItemKind.Zone, Name = "Unlinked", CameraId = "cam-2" });

        [Fact]
        public async Task StartCreatesItemTypesWithTheirMenusAndClearsOldAlarms()
        {
            // A zone left alarmed and unconfirmed before start; startup is expected to confirm it
            // and clear Alarmed.
            var old = Seed(new Item { Type = Item.ItemKind.Zone, Name = "Old", Alarmed = true, AlarmConfirmed = false })[0];
            _host.StartServer();

            Assert.True(await ProgramHost.WaitFor(() => Read(old.Id).AlarmConfirmed));
            Assert.False(Read(old.Id).Alarmed);
            // Map item types keyed by name to their map Guid; the next check requires the
            // ItemTypes rows to hold the same Code → MapGuid pairs.
            var types = Get("Integration/ItemType").ToDictionary(e => (string)e["name"], e => Guid.Parse((string)e["id"]));
            Assert.Equal(new[] { "VArea", "VPanel", "VZone" }, types.Keys.Order());
            Assert.Equal(types, _host.WithDb(db => db.ItemTypes.ToDictionary(e => e.Code, e => e.MapGuid)));

            // Menu item id → action, so each type's menu can be compared as an ordered
            // comma-joined list of actions.
            var menuItems = Get("standin/menuitems").ToDictionary(e => (string)e["id"], e => (string)e["action"]);
            var menus = Get("Integration/ItemTypeMenuItem").ToDictionary(
                e => Guid.Parse((string)e["itemTypeId"]),
                e => string.Join(",", e["menuitems"].AsArray().Select(m => menuItems[(string)m["menuitemId"]])));
            Assert.Equal("Arm,ArmTimed,ArmForced,ArmPartial,Disarm", menus[types["VPanel"]]);
            Assert.Equal("Arm,ArmTimed,ArmForced,ArmPartial,Disarm", menus[types["VArea"]]);
            Assert.Equal("Inhibit,Isolate,Reintegrate,Enable,Disable", menus[types["VZone"]]);
            // Each of the three item types is given a status list of seven levels.
            Assert.Equal(3, Get("standin/alarmstatus").Count(e => e["StatusList"].AsArray().Count == 7));
        }

        [Fact]
        public async Task MapItemsAreMadeForPanelsAreasAndLinkedZonesWithStatusAndIcon()
        {
            var items = SeedTree();
            _host.StartServer();

            // Only the panel, area and Zone 1 get map items, so the wait is for exactly three
            // Disabled items; the parentless zone keeps Guid.Empty.
            Assert.True(await ProgramHost.WaitFor(() => Get("Integration/Item").Count(e => (string)e["status"] == "Disabled") == 3));
            var mapItems = Get("Integration/Item");
            Assert.Equal(new[] { "Area", "Panel", "Zone 1" }, mapItems.Select(e => (string)e["name"]).Order());
            Assert.All(mapItems, e => Assert.StartsWith("data:image/png;base64,iVBOR", (string)e["icon"]));
            // The map's item ids must equal the MapItemGuid stored on those three rows.
            Assert.Equal(mapItems.Select(e => Guid.Parse((string)e["id"])).Order(),
                items.Take(3).Select(e => Read(e.Id).MapItemGuid).Order());
            Assert.Equal(Guid.Empty, Read(items[3].Id).MapItemGuid);
            Assert.All(items.Take(3), e => Assert.False(Read(e.Id).Enabled));
        }

        [Fact]
        public async Task OperatorActionsChangeTheItemTreeAndRefusalsBecomeNotifications()
        {
            var items = SeedTree();
            _host.StartServer();
            // Act posts against MapItemGuid, so it waits until Zone 1 has one rather than sending
            // Guid.Empty.
            Assert.True(await ProgramHost.WaitFor(() => Read(items[2].Id).MapItemGuid != Guid.Empty));
            async Task Act(Item item, string action) =>
                await _mapClient.PostAsJsonAsync("standin/action", new { itemId = Read(item.Id).MapItemGuid, action });

            // Arming the area also arms its child zone.
            await Act(items[1], "Arm");
            Assert.True(await ProgramHost.WaitFor(() => Read(items[1].Id).Armed && Read(items[2].Id).Armed));

            // A partial arm with no selected items is refused, and the refusal shows up as a map
            // notification.
            await Act(items[1], "ArmPartial");
            Assert.True(await ProgramHost.WaitFor(() =>
                Get("standin/notifications").Any(e => (string)e["content"] == "There are no items selected to be partially armed")));

            await Act(items[2], "Isolate");
            Assert.True(await ProgramHost.WaitFor(() => Read(items[2].Id).Isolated));

            await Act(items[1], "Disarm");
            Assert.True(await ProgramHost.WaitFor(() => !Read(items[1].Id).Armed && !Read(items[2].Id).Armed));

            // With an arm delay: a disarm during the delay stops the timed arm, and a partial arm
            // ends partial-armed.
            _host.WithDb(db =>
            {
                // A 3-second arm delay makes ArmTimed pass through Prearmed before arming.
                db.Items.Single(e => e.Id == items[1].Id).ArmDelaySeconds = 3;
                return db.SaveChanges();
            });
            await Act(items[1], "ArmTimed");
            Assert.True(await ProgramHost.WaitFor(() => Read(items[1].Id).Prearmed));
            await Act(items[1], "Disarm");
            Assert.True(await ProgramHost.WaitFor(() => !Read(items[1].Id).Prearmed));
            // 4 s is past the 3 s delay, so a timed arm that had not been stopped would have armed
            // by now.
            await Task.Delay(4000);
            Assert.False(Read(items[1].Id).Armed);

            // Unlike the first ArmPartial, this one ends with the area partial-armed and still not
            // armed.
            await Act(items[1], "ArmPartial");
            Assert.True(await ProgramHost.WaitFor(() => Read(items[1].Id).PartialArmed));
            Assert.False(Read(items[1].Id).Armed);
        }

        [Fact]
        public async Task AFullCycleWithEveryItemAlreadyInTheMapStoresItsChanges()
        {
            // The type and item are created in the map first and the panel stores that item's id,
            // so the program finds it already present.
            var type = await (await _mapClient.PostAsJsonAsync("Integration/ItemType", new { name = "VPanel" })).Content.ReadFromJsonAsync<MapItemType>();
            var mapItem = await (await _mapClient.PostAsJsonAsync("Integration/Item", new { name = "Panel", typeId = type.id })).Content.ReadFromJsonAsync<MapItem>();
            var panel = Seed(new Item { Type = Item.ItemKind.Panel, Name = "Panel", MapItemGuid = mapItem.id })[0];
            _host.StartServer();

            // UpdatedInMap shows the cycle wrote the panel back; its stored status then reads
            // Disabled.
            Assert.True(await ProgramHost.WaitFor(() => Read(panel.Id).UpdatedInMap));
            Assert.Equal(Item.StatusType.Disabled, Read(panel.Id).Status);
        }

        [Fact]
        public void MapClientReadsEachReplyFromItsRouteAndAsItsType()
        {
            // MapClient is used directly, with user admin and an empty password, on the same base
            // route.
            var client = new MapClient(_mapClient.BaseAddress.ToString(), "admin", "");
            var type = client.CreateItemType(new MapItemType { name = "VZone" });
            var menuItem = client.CreateMenuItem(new MenuItem { name = "Arm", action = "Arm" });

            var menu = client.CreateItemTypeMenuItem(new ItemTypeMenuItem { itemTypeId = type.id, menuitems = new[] { new ItemTypeMenuItemChild { menuitemId = menuItem.id } } });
            Assert.Equal(type.id, menu.itemTypeId);
            Assert.Equal(menuItem.id, menu.menuitems.Single().menuitemId);

            var levels = new[] { new AlarmStatus { name = "Normal", priority = 6, color = "Green" }, new AlarmStatus { name = "Alarm", priority = 1, color = "Red" } };
            // Levels come back in the order they were put (Normal, then Alarm), not sorted by
            // their priorities 6 and 1.
            client.PutAlarmStatus(new ItemTypeAlarmStatus { ItemTypeId = type.id, ItemType = "VZone", StatusList = levels }, type.id);
            Assert.Equal(new[] { "Normal", "Alarm" }, client.GetAllAlarmStatus().Select(e => e.name));

            // A local time carries an offset with a sign, which reaches the map as it was sent.
            _mapClient.PostAsJsonAsync("standin/action", new { itemId = Guid.NewGuid(), action = "Arm" }).Wait();
            // The map server is new for each test, so looking back one minute should find only the
            // action posted here.
            Assert.Single(client.GetPanelActions(DateTime.Now.AddMinutes(-1)));
        }
    }
}
