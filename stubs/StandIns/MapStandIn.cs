// Stand-in for the map service (REST over HTTP at .../sgsemaps/api/): answers the routes that
// MapClient calls, keeps item types, menus, alarm levels, items and notifications in memory and
// prints what it receives. An operator's action is posted to .../standin/action.
using System.Text.Json.Nodes;

namespace StandIns
{
    public static class MapStandIn
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            // Only the command line sets it up, not the settings of a program beside it.
            builder.Configuration.Sources.Clear();
            builder.Configuration.AddCommandLine(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var api = app.MapGroup("/sgsemaps/api");
            var itemTypes = new List<JsonObject>();
            var menuItems = new List<JsonObject>();
            var itemTypeMenus = new Dictionary<string, JsonObject>();
            var alarmStatus = new Dictionary<string, JsonObject>();
            var items = new List<JsonObject>();
            var actions = new List<JsonObject>();
            var notifications = new List<JsonObject>();
            var maps = new List<JsonObject>();
            var gate = new object();

            JsonObject Created(List<JsonObject> list, JsonObject value, string what)
            {
                lock (gate)
                {
                    value["id"] = Guid.NewGuid().ToString();
                    list.Add(value);
                }
                Console.WriteLine($"map: new {what} {value["id"]} {value["name"]} {value["status"]}");
                return value;
            }
            string Name(string id) => menuItems.FirstOrDefault(e => (string)e["id"] == id)?["action"]?.ToString() ?? id;

            api.MapPost("Login", (JsonObject user) => new JsonObject { ["accessToken"] = Guid.NewGuid().ToString() });
            api.MapGet("Integration/ItemType", () => itemTypes);
            api.MapPost("Integration/ItemType", (JsonObject type) => Created(itemTypes, type, "item type"));
            api.MapPost("Integration/MenuItem", (JsonObject menuItem) => Created(menuItems, menuItem, "menu item"));
            api.MapGet("Integration/ItemTypeMenuItem", () => itemTypeMenus.Values);
            api.MapPut("Integration/ItemTypeMenuItem/{itemTypeId}", (string itemTypeId, JsonObject menu) =>
            {
                lock (gate)
                {
                    itemTypeMenus[itemTypeId] = menu;
                }
                var type = itemTypes.FirstOrDefault(e => (string)e["id"] == itemTypeId)?["name"];
                var names = menu["menuitems"]?.AsArray().Select(e => Name((string)e["menuitemId"]));
                Console.WriteLine($"map: menu of {type}: {string.Join(", ", names ?? [])}");
                return menu;
            });
            api.MapPut("Integration/AlarmStatus/{itemTypeId}", (string itemTypeId, JsonObject status) =>
            {
                alarmStatus[itemTypeId] = status;
                var levels = status["StatusList"]?.AsArray().Select(e => $"{e["name"]}({e["priority"]},{e["color"]})");
                Console.WriteLine($"map: alarm status levels of {status["ItemType"]}: {string.Join(", ", levels ?? [])}");
                return status;
            });
            api.MapGet("Integration/AlarmStatus", () => alarmStatus.Values.SelectMany(e => e["StatusList"].AsArray()).DistinctBy(e => (string)e["name"]));
            api.MapGet("Integration/Item", () => { lock (gate) return items.ToList(); });
            api.MapPost("Integration/Item", (JsonObject item) => Created(items, item, "item"));
            api.MapPut("Integration/Item/{id}", (string id, JsonObject item) =>
            {
                lock (gate)
                {
                    int index = items.FindIndex(e => (string)e["id"] == id);
                    if (index < 0)
                    {
                        return Results.NotFound();
                    }
                    item["id"] = id;
                    items[index] = item;
                }
                string icon = (string)item["icon"] ?? "";
                Console.WriteLine($"map: item {id} {item["name"]}: status {item["status"]}, inAlarm {item["inAlarm"]}, icon {icon.Length} chars");
                return Results.Json(item);
            });
            api.MapDelete("Integration/Item/{id}", (string id) =>
            {
                int removed;
                lock (gate)
                {
                    removed = items.RemoveAll(e => (string)e["id"] == id);
                }
                Console.WriteLine($"map: item {id} deleted");
                return removed > 0 ? Results.Ok() : Results.NotFound();
            });
            api.MapGet("Integration/Action", (DateTime fromDate) =>
            {
                lock (gate)
                {
                    return actions.Where(e => (DateTime)e["actionTime"] > fromDate.ToUniversalTime()).ToList();
                }
            });
            api.MapPost("Integration/Notification", (JsonObject notification) =>
            {
                lock (gate)
                {
                    notifications.Add(notification);
                }
                Console.WriteLine($"map: notification{((bool?)notification["isError"] == true ? " (error)" : "")}: {notification["content"]}");
                return Results.Ok();
            });
            api.MapGet("Map", () => maps);
            api.MapGet("standin/menuitems", () => menuItems);
            api.MapGet("standin/alarmstatus", () => alarmStatus.Values);
            api.MapGet("standin/notifications", () => { lock (gate) return notifications.ToList(); });
            api.MapPost("standin/action", (JsonObject action) =>
            {
                action["actionTime"] = DateTime.UtcNow;
                lock (gate)
                {
                    actions.Add(action);
                }
                Console.WriteLine($"map: operator action {action["action"]} on item {action["itemId"]}");
                return action;
            });
            return app;
        }
    }
}
