/*
 * Runs a once-a-second background loop that keeps panels, areas and zones stored in a SQL Server
 * database in step with a map service and with one or more Galrarel servers. StartAsync retries
 * Init until the map item types, their commands and alarm states are registered and stale alarms
 * are cleared, then calls DoWork on every pass. Every sixtieth pass DoWork also checks the
 * license, picks up new servers, zones and alarms, and registers webhooks. Every pass polls alarm
 * states, applies commands clicked on the map, and rolls zone state up to areas and panels before
 * pushing changes to the map. DoWork and the public CheckAnaliticsEvents share one AvmDbContext,
 * which ReloadDbContext replaces on each pass, and both take lockObject before using it.
 */
using DorveBex.Common.ACC.API;
using DorveBex.Common.ACC.API.Models;
using DorveBex.Common.Data;
using DorveBex.Common.License;
using DorveBex.Common.Maps;
using static DorveBex.Common.Maps.Models.APIReference;
using DorveBex.Common.Models;
using DorveBex.Common.Properties;

using LorneBex;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using static DorveBex.Common.CommonDefinitions;
using DorveBex.Common.Definitions;

namespace DorveBex.Common.Managers
{
    public partial class AvmManager
    {
        /// <summary>
        /// Serves two purposes. It is the number of passes between slow cycles, and with one-second
        /// passes that comes to about a minute. It is also the number of seconds a zone stays
        /// Alarmed after its last alarm time.
        /// </summary>
        private const int ALARM_DISCARD_SECONDS = 60;

        private readonly VirtualMonitorLicenseManager _licenseManager;
        private readonly MessagingManager _messagingManager;
        private readonly ILogger<AvmManager> _logger;
        private readonly string _connectionString;
        private readonly string _webhookUrl;
        private readonly string _mapApiUrl;
        /// <summary>
        /// Null until the first ReloadDbContext. After that it is replaced on every DoWork pass, so
        /// an entity loaded in one pass is not tracked by the context of the next.
        /// </summary>
        private AvmDbContext _dbContext;
        /// <summary>
        /// Stays null until CheckForNewServers runs. The first DoWork pass always runs the slow
        /// cycle, because the counter starts at its maximum, so the list exists before the per-pass
        /// steps iterate it.
        /// </summary>
        private List<GalrarelClient> _galrarelClients;
        private MapManager _mapManager;
        /// <summary>
        /// _iterationsCount counts passes since the last slow cycle. When it equals
        /// _iterationsCountMax, DoWork runs the slow-cycle steps and resets it to zero.
        /// </summary>
        private int _iterationsCount, _iterationsCountMax;
        /// <summary>
        /// Cached copy of the ItemTypes table. CheckItemTypesCreated reloads it, and GetItemTypeId
        /// and SyncItems use it to turn item kinds into map type GUIDs.
        /// </summary>
        private List<ItemType> _itemTypes;
        /// <summary>
        /// Serializes Init, DoWork and CheckAnaliticsEvents, which would otherwise use _dbContext
        /// from different threads at once.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Only stores its arguments. No database or map call happens until StartAsync runs Init.
        /// </summary>
        public AvmManager(VirtualMonitorLicenseManager licenseManager, MessagingManager messagingManager,
            ILogger<AvmManager> logger, string connectionString, string webhookUrl, string mapApiUrl)
        {
            _licenseManager = licenseManager;
            _messagingManager = messagingManager;
            _logger = logger;
            _connectionString = connectionString;
            _webhookUrl = webhookUrl;
            _mapApiUrl = mapApiUrl;
            // Setting the counter equal to its maximum makes the very first DoWork pass a slow
            // cycle.
            _iterationsCount = _iterationsCountMax = ALARM_DISCARD_SECONDS;
            _itemTypes = new List<ItemType>();
        }

        /// <summary>
        /// The order of steps matters. The context must exist first, the MapManager must be built
        /// before the type checks call it, and CreateItemTypesCommands reads the _itemTypes list
        /// that CheckItemTypesCreated fills. Any false result is turned into an exception, so every
        /// failure takes the same path: it is logged and Init returns false, and StartAsync retries
        /// the whole sequence.
        /// </summary>
        private bool Init()
        {
            bool result = false;

            try
            {
                // Gives Init a fresh context, including on a retry after a failed attempt.
                ReloadDbContext();

                _logger.LogInformation("Map service at {url}", _mapApiUrl);
                // A new MapManager is built on every Init attempt. DoWork keeps using the one from
                // the attempt that succeeded.
                _mapManager = new MapManager(_mapApiUrl, "admin", "<map-api-password>");

                // Each of these steps reports failure by returning false. Throwing here skips the
                // later steps and ClearAlarms.
                if (!CheckItemTypesCreated())
                {
                    throw new Exception("Error checking if item types was already created.");
                }

                if (!CreateItemTypesCommands())
                {
                    throw new Exception("Error checking if item types commands was already created.");
                }

                if (!CreateAlarmStatus())
                {
                    throw new Exception("Error checking if item alarms states was already created.");
                }

                // Runs only after all three registration steps succeed, so alarms are reset once
                // per successful start.
                ClearAlarms();

                result = true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds options from the stored connection string, disposes the previous context, and
        /// creates a new one. EnsureCreated creates the database and its tables only when the
        /// database does not exist yet; otherwise it does nothing.
        /// </summary>
        private void ReloadDbContext()
        {
            DbContextOptionsBuilder<AvmDbContext> optionsBuilder = new DbContextOptionsBuilder<AvmDbContext>();
            optionsBuilder.UseSqlServer(_connectionString);

            // The null check covers the first call, made from Init, when no context exists yet.
            _dbContext?.Dispose();
            _dbContext = new AvmDbContext(optionsBuilder.Options);
            _dbContext.Database.EnsureCreated();
        }

        /// <summary>
        /// Clears every item's alarm at start, so no alarm from before a restart stays.
        /// </summary>
        private void ClearAlarms()
        {
            foreach (Item item in _dbContext.Items)
            {
                item.Alarmed = false;
                // Setting AlarmConfirmed to true makes ConvertTo send inAlarm as false for the
                // item the next time it is pushed to the map.
                item.AlarmConfirmed = true;
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Asks the map to create the three virtual item types and receives each code paired with
        /// its map GUID. It then upserts the ItemTypes rows by Code, so a stored MapGuid always
        /// follows the GUID the map returned. The cache is reloaded even when the map call fails,
        /// so rows saved by an earlier run are still used.
        /// </summary>
        private bool CheckItemTypesCreated()
        {
            bool result = false;

            // GetItemTypeId looks these codes up as "V" plus an ItemKind name, so these strings
            // must match that pattern for ConvertTo to find a type id.
            var itemTypes = new List<string>
            {
                $"{MapItemTypes.VPanel}",
                $"{MapItemTypes.VArea}",
                $"{MapItemTypes.VZone}"
            };

            // The out dictionary maps each type code to its map GUID. Only the entries it contains
            // are written to the database.
            if (_mapManager.CreateItemTypes(itemTypes, out Dictionary<string, Guid> createdItemTypes))
            {
                foreach (KeyValuePair<string, Guid> mapItemType in createdItemTypes)
                {
                    ItemType? itemType = _dbContext.ItemTypes.FirstOrDefault(e => e.Code == mapItemType.Key);
                    if (itemType == null)
                    {
                        itemType = new ItemType()
                        {
                            Code = mapItemType.Key,
                            MapGuid = mapItemType.Value
                        };

                        _dbContext.ItemTypes.Add(itemType);
                    }
                    else
                    {
                        // An existing row keeps its Id and only gets the GUID the map returned on
                        // this call.
                        itemType.MapGuid = mapItemType.Value;
                        _dbContext.ItemTypes.Update(itemType);
                    }
                }
                _dbContext.SaveChanges();

                result = true;
            }
            else
            {
                _logger.LogError("Error creating item types.");
            }

            // Reads every row in the table, not only the three codes above.
            _itemTypes = _dbContext.ItemTypes.ToList();

            return result;
        }

        /// <summary>
        /// Pairs each virtual type's map GUID with the enum type that lists its commands, and hands
        /// the pairs to the map manager in one call. It needs all three types in _itemTypes. If any
        /// is missing it logs an error and returns false, which makes Init fail.
        /// </summary>
        private bool CreateItemTypesCommands()
        {
            bool result = false;

            try
            {
                ItemType? panelIT = _itemTypes.FirstOrDefault(e => e.Code == $"{MapItemTypes.VPanel}");
                ItemType? areaIT = _itemTypes.FirstOrDefault(e => e.Code == $"{MapItemTypes.VArea}");
                ItemType? zoneIT = _itemTypes.FirstOrDefault(e => e.Code == $"{MapItemTypes.VZone}");
                // These three checks are the only way to get false without an exception. The
                // result of CreateCommands is not inspected.
                if (panelIT != null && areaIT != null && zoneIT != null)
                {
                    var itemTypeAvailableCommands = new List<KeyValuePair<Guid, Type>>
                    {
                        new KeyValuePair<Guid, Type>(panelIT.MapGuid, typeof(PanelCommand)),
                        new KeyValuePair<Guid, Type>(areaIT.MapGuid, typeof(AreaCommand)),
                        new KeyValuePair<Guid, Type>(zoneIT.MapGuid, typeof(ZoneCommand))
                    };
                    // Each pair links a type GUID to PanelCommand, AreaCommand or ZoneCommand.
                    // These are the enums that ExecutePanelCommand, ExecuteAreaCommand and
                    // ExecuteZoneCommand later parse the map's command strings against.
                    _mapManager.CreateCommands(itemTypeAvailableCommands);

                    result = true;
                }
                else
                {
                    _logger.LogError("Can't create item types commands. Item types not found in database.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Registers alarm states for the three types, reading them from the database rather than
        /// from _itemTypes. Unlike CreateItemTypesCommands, it returns false without logging when a
        /// type row is missing.
        /// </summary>
        private bool CreateAlarmStatus()
        {
            bool result = false;

            try
            {
                // string.Format with "{0}" produces the same codes as the interpolated strings
                // used elsewhere.
                ItemType? panelIT = _dbContext.ItemTypes.FirstOrDefault(e => e.Code == string.Format("{0}", MapItemTypes.VPanel));
                ItemType? areaIT = _dbContext.ItemTypes.FirstOrDefault(e => e.Code == string.Format("{0}", MapItemTypes.VArea));
                ItemType? zoneIT = _dbContext.ItemTypes.FirstOrDefault(e => e.Code == string.Format("{0}", MapItemTypes.VZone));
                if (panelIT != null && areaIT != null && zoneIT != null)
                {
                    var itemTypesAlarmStatus = new Dictionary<string, Guid>
                    {
                        { panelIT.Code,panelIT.MapGuid },
                        { areaIT.Code,areaIT.MapGuid },
                        { zoneIT.Code,zoneIT.MapGuid }
                    };
                    _mapManager.CreateAlarmStatus(itemTypesAlarmStatus);

                    result = true;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Cancellation during any Task.Delay throws an OperationCanceledException out of this
        /// method, rather than ending it through the loop conditions.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // Waits one second before the first initialization attempt.
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
            bool successfullyInitialized = false;
            while (!cancellationToken.IsCancellationRequested && !successfullyInitialized)
            {
                _logger.LogInformation("Trying to inicialize Avm Manager...");

                // The webhook calls CheckAnaliticsEvents on the same context from another thread;
                // the lock keeps a pass and an event from using the context together.
                lock (lockObject) successfullyInitialized = Init();
                if (successfullyInitialized)
                {
                    _logger.LogInformation("Success inicializing Avm Manager...");
                }
                else
                {
                    _logger.LogInformation("Error inicializing Avm Manager...");
                }

                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
            }

            // This loop is reached only after Init has succeeded, or after cancellation, in which
            // case it does not run at all.
            while (!cancellationToken.IsCancellationRequested)
            {
                lock (lockObject) DoWork();
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                _logger.LogInformation("Avm Manager Running...");
            }
        }

        /// <summary>
        /// Each pass gets a fresh context, runs the slow-cycle steps when the counter is at its
        /// maximum, and then runs the per-pass steps. Counting from the first pass, passes 1, 61,
        /// 121 and so on are slow cycles. An exception skips the rest of the pass and the
        /// increment. If it comes from a slow-cycle step before the reset, the counter is still at
        /// its maximum, so the next pass runs the slow cycle again.
        /// </summary>
        private void DoWork()
        {
            _logger.LogInformation("Executing task in Avm Manager...");

            try
            {
                ReloadDbContext();

                bool updateAllItems = false;
                // The slow-cycle steps run in a set order. Clients are created before connections
                // are checked, and both happen before zones, alarms and webhooks are read from the
                // servers.
                if (_iterationsCount == _iterationsCountMax)
                {
                    CheckLicense();
                    CheckForNewServers();
                    CheckServerConnections();
                    CheckForNewZones();
                    CheckForNewAlarms();
                    CreateWebhooks();
                    // Tells UpdatePanelsStatus to sync every linked item with the map instead of
                    // only changed ones.
                    updateAllItems = true;
                    _iterationsCount = 0;
                }

                // CheckAlarmsStatus runs before UpdatePanelsStatus, so items it marks as not
                // updated in the map are pushed later in the same pass.
                CheckAlarmsStatus();
                CheckTriggeredCommands();
                UpdatePanelsStatus(updateAllItems);

                // Reaches 60 again after 60 passes, which triggers the next slow cycle.
                _iterationsCount++;
                _logger.LogInformation("Task in Avm Manager successfully executed!");
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }
        }

        /// <summary>
        /// Adds a client for each GalrarelServers row whose IP has no client yet. Matching is by IP
        /// alone, and this method only adds clients; it never changes or removes existing ones.
        /// </summary>
        private void CheckForNewServers()
        {
            if (_galrarelClients == null)
            {
                _galrarelClients = new List<GalrarelClient>();
            }

            foreach (GalrarelServer server in _dbContext.GalrarelServers.ToList())
            {
                // A row with an IP that already has a client is skipped, even if its port or
                // credentials differ.
                if (!_galrarelClients.Any(e => e.ServerIP == server.IP))
                {
                    _galrarelClients.Add(new GalrarelClient(server.Id, server.IP, server.Port, server.User, server.Password));
                }
            }
        }

        /// <summary>
        /// Asks every client whose status is not Connected to connect. The outcome is not checked
        /// here; a client that stays disconnected is tried again on the next slow cycle.
        /// </summary>
        private void CheckServerConnections()
        {
            foreach (var client in _galrarelClients)
            {
                if (client.Status != GalrarelClient.StatusType.Connected)
                {
                    client.ConnectGalrarel();
                }
            }
        }

        /// <summary>
        /// Reads the last 24 hours of analytics-start events from each server and reduces them to
        /// unique pairs of camera and analytic event name. Any pair with no zone yet becomes a new
        /// zone. For example, three starts of one rule on camera 5 and one start on camera 7 give
        /// two pairs.
        /// </summary>
        private void CheckForNewZones()
        {
            DateTime toDate = DateTime.Now;
            DateTime fromDate = toDate.AddDays(-1);

            foreach (GalrarelClient client in _galrarelClients)
            {
                var events = client.GetAllCamerasTriggeredEvents(fromDate, toDate, "DEVICE_ANALYTICS_START");
                // DistinctBy keeps the first event of each camera and event-name pair, so that
                // event's activity value is the one used for a new zone.
                events = events.DistinctBy(e => new { e.cameraId, e.analyticEventName }).ToList();

                CheckServerNewZones(client.ServerId, events);
            }
        }

        private void CheckServerNewZones(int serverId, List<Event> events)
        {
            foreach (Event @event in events)
            {
                // A zone is identified only by camera id and analytic event name. The same pair
                // reported by two servers maps to a single zone.
                if (!_dbContext.Items.Where(e => e.Type == Item.ItemKind.Zone).Any(e => e.CameraId == @event.cameraId && e.Name == @event.analyticEventName))
                {
                    RegisterNewZone(serverId, @event.cameraId, @event.analyticEventName, @event.activity);
                }
            }
        }

        /// <summary>
        /// Adds one Zone item with a new local Guid and saves right away, so a later event in the
        /// same loop with the same pair finds it and is not added twice.
        /// </summary>
        private void RegisterNewZone(int serverId, string cameraId, string analyticEventName, string eventActivity)
        {
            // If the activity text is not a name or number of ActivityTypes, activityType keeps
            // its default value of 0 and the zone is still added.
            Enum.TryParse(eventActivity, out ActivityTypes activityType);

            _dbContext.Items.Add(new Item
            {
                CameraId = cameraId,
                Guid = Guid.NewGuid(),
                Name = analyticEventName,
                ActivityType = (int)activityType,
                Type = Item.ItemKind.Zone
            });

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Fetches the full alarm list from each server and registers any alarm whose server id is
        /// not stored yet.
        /// </summary>
        private void CheckForNewAlarms()
        {
            foreach (GalrarelClient client in _galrarelClients)
            {
                List<Alarm> alarms = client.GetAlarms();

                CheckServerNewAlarms(client.ServerId, alarms);
            }
        }

        private void CheckServerNewAlarms(int serverId, List<Alarm> alarms)
        {
            foreach (Alarm alarm in alarms)
            {
                // Alarms are de-duplicated by GalrarelId across all servers, not per server.
                if (!_dbContext.GalrarelAlarms.Any(e => e.GalrarelId == alarm.id))
                {
                    RegisterNewAlarm(serverId, alarm);
                }
            }
        }

        /// <summary>
        /// Stores a server alarm with the id of the server it came from, which UpdateAlarm later
        /// uses to find the right client. Active is true only when the state text equals the name
        /// of AlarmState.ACTIVE. Each alarm is saved on its own.
        /// </summary>
        private void RegisterNewAlarm(int serverId, Alarm alarm)
        {
            _dbContext.GalrarelAlarms.Add(new GalrarelAlarm
            {
                ServerId = serverId,
                GalrarelId = alarm.id,
                Name = alarm.name,
                Active = alarm.state == Alarm.AlarmState.ACTIVE.ToString()
            });

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// For each server, looks for a webhook whose URL exactly equals the configured one and
        /// creates one only when none is found. The new webhook has a fresh token, a 60-second
        /// heartbeat, and only the analytics start and stop topics. An existing webhook with that
        /// URL is left as it is, whatever its settings.
        /// </summary>
        private void CreateWebhooks()
        {
            foreach (GalrarelClient client in _galrarelClients)
            {
                // GetWebhooks is called on every client, connected or not.
                Webhook? webhook = client.GetWebhooks().FirstOrDefault(w => w.url == _webhookUrl);

                if (webhook == null)
                {
                    // The whitelist restricts the webhook to the two analytics topics, the ones
                    // CheckAnaliticsEvents handles as start or stop events.
                    webhook = new Webhook()
                    {
                        url = _webhookUrl,
                        heartbeat = new Heartbeat
                        {
                            enable = true,
                            frequencyMs = 60000
                        },
                        authenticationToken = GenerateAuthenticationToken(),
                        eventTopics = new EventTopics
                        {
                            whitelist = new List<string>
                            {
                                "DEVICE_ANALYTICS_START",
                                "DEVICE_ANALYTICS_STOP"
                            }
                        }
                    };

                    client.CreateWebhook(webhook);
                }
            }
        }

        /// <summary>
        /// Fills 16 bytes from the system's cryptographic random source and returns them as Base64.
        /// That is always 24 characters, ending in "==" padding. The token is only put into the new
        /// webhook; this class keeps no copy of it.
        /// </summary>
        private string GenerateAuthenticationToken()
        {
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var tokenData = new byte[16];
                rng.GetBytes(tokenData);

                return Convert.ToBase64String(tokenData);
            }
        }

        /// <summary>
        /// Keeps a cursor row in ConfigurationFields. On the first run it creates the row with the
        /// current time and reads the last 24 hours; later runs start from the stored cursor.
        /// Events from all servers are merged and sorted by timestamp. If there are any, the cursor
        /// moves to the newest event plus one millisecond. On any exception the error is logged and
        /// whatever was collected so far is returned.
        /// </summary>
        private List<Event> GetAllAlarmEvents()
        {
            var alarmEvents = new List<Event>();

            var cfgKey = ConfigurationKey.LastTimeAlarmEventsChecked.ToString();

            try
            {
                DateTime toDate = DateTime.Now;
                DateTime fromDate = toDate.AddDays(-1);

                ConfigurationField? cFLastCheck = _dbContext.ConfigurationFields.Where(e => e.Key == cfgKey).FirstOrDefault();
                if (cFLastCheck != null)
                {
                    // If the stored text does not parse, TryParse sets fromDate to
                    // DateTime.MinValue, so the query then starts from the earliest possible date.
                    DateTime.TryParse(cFLastCheck.Value, out fromDate);
                }
                else
                {
                    // The first write uses the current culture's default date format. Later writes
                    // use a fixed format; both are read back with DateTime.TryParse.
                    cFLastCheck = new ConfigurationField
                    {
                        Key = cfgKey,
                        Value = toDate.ToString()
                    };
                    _dbContext.ConfigurationFields.Add(cFLastCheck);
                    _dbContext.SaveChanges();
                }

                // These three topics are passed as JSON-array text in a single string.
                // CheckAlarmsEvents recognizes them as event types.
                var eventTopics = "[\"ALARM_TRIGGERED\", \"ALARM_ACKNOWLEDGED\", \"ALARM_PURGED\"]";
                // A newly constructed CancellationToken can never be canceled, so these server
                // calls run until they finish.
                var cancellationToken = new CancellationToken();
                foreach (GalrarelClient client in _galrarelClients)
                {
                    // The end of the window is two hours past the current local time.
                    alarmEvents.AddRange(client.GetTriggeredEvents(fromDate, toDate.AddHours(2), eventTopics, cancellationToken));
                }

                // Sorting puts the newest event last, which the cursor update below depends on.
                alarmEvents = alarmEvents.OrderBy(e => e.timestamp).ToList();

                if (alarmEvents.Any())
                {
                    DateTime lastTimeEventTriggered = alarmEvents.Last().timestamp;
                    // For example, if the newest event is at 10:15:30.250, the stored value is
                    // 10:15:30.251, so the next query starts just after that event.
                    cFLastCheck.Value = lastTimeEventTriggered.AddMilliseconds(1).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _dbContext.Update(cFLastCheck);

                    _dbContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }

            return alarmEvents;
        }

        /// <summary>
        /// Uses the same cursor scheme as GetAllAlarmEvents but with its own key. Its window ends
        /// at the current time, and it takes the topic list from the caller. If the stored cursor
        /// fails to parse, fromDate becomes DateTime.MinValue and the filter below keeps everything
        /// after it.
        /// </summary>
        private List<Event> GetAllCamerasEvents(string eventTopics)
        {
            var events = new List<Event>();

            try
            {
                DateTime toDate = DateTime.Now;
                DateTime fromDate = toDate.AddDays(-1);

                ConfigurationField? cFLastCheck = _dbContext.ConfigurationFields.Where(e => e.Key == ConfigurationKey.LastTimeTriggeredAnalitycsEventsChecked.ToString()).FirstOrDefault();
                if (cFLastCheck != null)
                {
                    DateTime.TryParse(cFLastCheck.Value, out fromDate);
                }
                else
                {
                    cFLastCheck = new ConfigurationField
                    {
                        Key = ConfigurationKey.LastTimeTriggeredAnalitycsEventsChecked.ToString(),
                        Value = toDate.ToString()
                    };
                    _dbContext.ConfigurationFields.Add(cFLastCheck);
                    _dbContext.SaveChanges();
                }

                // This token can never be canceled.
                var cancellationToken = new CancellationToken();
                foreach (GalrarelClient client in _galrarelClients)
                {
                    events.AddRange(client.GetAllCamerasTriggeredEvents(fromDate, toDate, eventTopics, cancellationToken));
                }

                // Drops events at or before the cursor, so an event is not processed twice, and
                // sorts the servers' events by timestamp so that the last one is the newest.
                events = events.Where(e => e.timestamp > fromDate).OrderBy(e => e.timestamp).ToList();

                if (events.Any())
                {
                    // The cursor is taken from the newest event.
                    DateTime lastTimeEventTriggered = events.Last().timestamp;
                    cFLastCheck.Value = lastTimeEventTriggered.AddMilliseconds(1).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    _dbContext.Update(cFLastCheck);

                    _dbContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
            }

            return events;
        }

        /// <summary>
        /// Polls the live alarm list from every server. Every stored alarm that has linked items
        /// then sets those items' AlarmConfirmed to the opposite of the alarm's live ACTIVE state.
        /// An alarm that no server returns counts as not active, so its items become confirmed.
        /// GalrarelAlarm.Active itself is not changed here.
        /// </summary>
        public void CheckAlarmsStatus()
        {
            var avalarms = new List<Alarm>();
            foreach (GalrarelClient client in _galrarelClients)
            {
                var client_avalarms = client.GetAlarms();
                // A client that returns null adds nothing, and its alarms are then treated as not
                // active.
                if (client_avalarms != null)
                {
                    avalarms.AddRange(client_avalarms);
                }
            }

            // Stored alarms with no linked items are skipped.
            foreach (GalrarelAlarm alarm in _dbContext.GalrarelAlarms)
            {
                IEnumerable<Item> items = _dbContext.Items.Where(e => e.AssociatedAlarmId == alarm.Id);
                if (items.Any())
                {
                    var avAlarm = avalarms.FirstOrDefault(e => e.id == alarm.GalrarelId);
                    // avAlarm is null when no server reports this id. The comparison then gives
                    // false.
                    var currentLastActiveStateValue = avAlarm?.state == Alarm.AlarmState.ACTIVE.ToString();

                    foreach (Item item in items)
                    {
                        item.AlarmConfirmed = !currentLastActiveStateValue;
                        // Clearing UpdatedInMap makes UpdatePanelsStatus push the item to the map
                        // even if its status did not change.
                        item.UpdatedInMap = false;
                        _dbContext.Update(item);
                    }
                }
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Event-driven counterpart of CheckAlarmsStatus. The newest alarm event for each stored
        /// alarm sets its Active flag: ALARM_TRIGGERED makes it true, ALARM_ACKNOWLEDGED or
        /// ALARM_PURGED makes it false, and any other type keeps the stored value. For example,
        /// triggered at 10:00 and then acknowledged at 10:05 gives false. Linked items then get
        /// AlarmConfirmed set to the opposite of Active and are marked for a map push.
        /// </summary>
        public void CheckAlarmsEvents()
        {
            var events = GetAllAlarmEvents();

            foreach (GalrarelAlarm alarm in _dbContext.GalrarelAlarms)
            {
                var alarmLastEvent = (events
                    .Where(e => e.alarmId == alarm.GalrarelId))
                    .OrderBy(e => e.timestamp)
                    .ToList()
                    .LastOrDefault();

                if (alarmLastEvent != null)
                {
                    // Starts from the stored value, so an event of an unknown type leaves Active
                    // as it was while still refreshing the linked items.
                    var currentLastActiveStateValue = alarm.Active;
                    if (alarmLastEvent.type == "ALARM_TRIGGERED")
                    {
                        currentLastActiveStateValue = true;
                    }
                    else if (alarmLastEvent.type == "ALARM_ACKNOWLEDGED" || alarmLastEvent.type == "ALARM_PURGED")
                    {
                        currentLastActiveStateValue = false;
                    }

                    alarm.Active = currentLastActiveStateValue;
                    _dbContext.Update(alarm);
                    // The items are loaded into a list before being changed, so the query has
                    // finished before any Update call.
                    _dbContext.Items.Where(e => e.AssociatedAlarmId == alarm.Id).ToList().ForEach(item =>
                        {
                            item.AlarmConfirmed = !currentLastActiveStateValue;
                            item.UpdatedInMap = false;
                            _dbContext.Update(item);
                        });
                }
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Receives analytics start or stop events and sets Alarmed and Active on each zone
        /// matching the event's camera and event name to isStartEvent. Events for unknown zones are
        /// ignored. It uses whatever context DoWork last created. If it runs before the first
        /// ReloadDbContext, the null context throws inside the try and the error is only logged.
        /// </summary>
        public void CheckAnaliticsEvents(List<Event> events, bool isStartEvent)
        {
            lock (lockObject)
            {
                try
                {
                    // Returning inside the lock still releases it, because lock exits on every
                    // path. An empty list causes no SaveChanges.
                    if (!events.Any())
                    {
                        return;
                    }

                    foreach (Event triggeredEvent in events)
                    {
                        // Zones are matched the same way CheckServerNewZones registers them: by
                        // camera id and analytic event name.
                        Item? triggeredZone = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Zone).FirstOrDefault(e => e.CameraId == triggeredEvent.cameraId && e.Name == triggeredEvent.analyticEventName);

                        if (triggeredZone != null)
                        {
                            // Only the stored flags change here. The map is updated on a later
                            // DoWork pass, through UpdatePanelsStatus.
                            triggeredZone.Alarmed = triggeredZone.Active = isStartEvent;
                        }
                    }

                    _dbContext.SaveChanges();
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Keeps a cursor row for commands clicked on the map. It moves the cursor to now and saves
        /// it before asking the map, so each call reads from the previous pass's time up to now.
        /// Each returned pair is a map item GUID and a command string. CONFIRM_ALARM confirms
        /// alarms down the item's tree; any other command is dispatched by item kind, and a
        /// non-empty result message is posted as a map notification.
        /// </summary>
        private void CheckTriggeredCommands()
        {
            DateTime toDate = DateTime.Now;
            DateTime fromDate = toDate.AddDays(-1);

            ConfigurationField? cFLastCheckTriggeredCommands = _dbContext.ConfigurationFields.Where(e => e.Key == ConfigurationKey.LastTimeTriggeredCommandsChecked.ToString()).FirstOrDefault();
            if (cFLastCheckTriggeredCommands != null)
            {
                // A value that fails to parse sets fromDate to DateTime.MinValue, so that call
                // reads every stored command.
                DateTime.TryParse(cFLastCheckTriggeredCommands.Value, out fromDate);
                // The new cursor uses the current local time. The map is queried in UTC below.
                cFLastCheckTriggeredCommands.Value = toDate.ToString();
            }
            else
            {
                _dbContext.ConfigurationFields.Add(new ConfigurationField
                {
                    Key = ConfigurationKey.LastTimeTriggeredCommandsChecked.ToString(),
                    Value = toDate.ToString()
                });
            }

            _dbContext.SaveChanges();

            // The cursor is kept as local time, so it is converted to UTC for the map.
            var triggeredCommands = _mapManager.GetPanelActions(fromDate.ToUniversalTime());

            foreach (KeyValuePair<Guid, string> triggeredCommand in triggeredCommands)
            {
                Item? itemWithTrigger = _dbContext.Items.Where(e => e.MapItemGuid == triggeredCommand.Key).FirstOrDefault();

                if (itemWithTrigger != null)
                {
                    // Commands for map items that match no stored item were skipped above.
                    if (triggeredCommand.Value == "CONFIRM_ALARM")
                    {
                        // ConfirmAlarms does not save. Its changes are written by SaveChanges at
                        // the end of UpdatePanelsStatus, later in the same pass.
                        ConfirmAlarms(new List<Item> { itemWithTrigger });
                    }
                    else
                    {
                        ExecuteCommand(itemWithTrigger, triggeredCommand.Value, out string message);
                        if (!String.IsNullOrEmpty(message))
                        {
                            _mapManager.AddNotification(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the command to the handler for the item's kind and saves after each command. Zone
        /// commands produce no message, so message stays empty for them.
        /// </summary>
        private void ExecuteCommand(Item item, string command, out string message)
        {
            message = string.Empty;
            switch (item.Type)
            {
                case Item.ItemKind.Panel:
                    ExecutePanelCommand(item, command, out message);
                    break;
                case Item.ItemKind.Area:
                    ExecuteAreaCommand(item, command, out message);
                    break;
                case Item.ItemKind.Zone:
                    ExecuteZoneCommand(item, command);
                    break;
            }

            // Saves any flags the handler changed on the item and its descendants, whether or not
            // the command succeeded.
            _dbContext.SaveChanges();
        }

        /// <summary>
        /// The command text must parse as a PanelCommand name or number; anything else does nothing
        /// and leaves the message empty. ArmForced is Arm with forced set to true.
        /// </summary>
        private void ExecutePanelCommand(Item item, string command, out string message)
        {
            message = string.Empty;
            if (Enum.TryParse(command, out PanelCommand panelCommand))
            {
                switch (panelCommand)
                {
                    case PanelCommand.Arm:
                        Arm(new List<Item> { item }, out message);
                        break;
                    case PanelCommand.ArmTimed:
                        ArmTimed(new List<Item> { item }, out message);
                        break;
                    case PanelCommand.ArmForced:
                        Arm(new List<Item> { item }, out message, true);
                        break;
                    case PanelCommand.ArmPartial:
                        ArmPartial(item, out message);
                        break;
                    case PanelCommand.Disarm:
                        Disarm(new List<Item> { item });
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as ExecutePanelCommand, parsed against AreaCommand instead.
        /// </summary>
        private void ExecuteAreaCommand(Item item, string command, out string message)
        {
            message = string.Empty;
            if (Enum.TryParse(command, out AreaCommand areaCommand))
            {
                switch (areaCommand)
                {
                    case AreaCommand.Arm:
                        Arm(new List<Item> { item }, out message);
                        break;
                    case AreaCommand.ArmTimed:
                        ArmTimed(new List<Item> { item }, out message);
                        break;
                    case AreaCommand.ArmForced:
                        Arm(new List<Item> { item }, out message, true);
                        break;
                    case AreaCommand.ArmPartial:
                        ArmPartial(item, out message);
                        break;
                    case AreaCommand.Disarm:
                        Disarm(new List<Item> { item });
                        break;
                }
            }
        }

        /// <summary>
        /// Inhibit sets Inhibited; Isolate and Disable both set Isolated; Reintegrate and Enable
        /// clear both flags. Any other value, or unparseable text, changes nothing.
        /// </summary>
        private void ExecuteZoneCommand(Item item, string command)
        {
            if (Enum.TryParse(command, out ZoneCommand zoneCommand))
            {
                switch (zoneCommand)
                {
                    case ZoneCommand.Inhibit:
                        item.Inhibited = true;
                        break;
                    case ZoneCommand.Isolate:
                    // Isolate and Disable share one flag, so the two are not told apart once
                    // applied.
                    case ZoneCommand.Disable:
                        item.Isolated = true;
                        break;
                    case ZoneCommand.Reintegrate:
                    case ZoneCommand.Enable:
                        item.Inhibited = item.Isolated = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Works through the ParentId tree, depth first. Each item asks its server to acknowledge
        /// its linked alarm, then clears its own alarm flags and is marked for a map push. The
        /// recursion stops at items that have no children.
        /// </summary>
        private void ConfirmAlarms(List<Item> items)
        {
            foreach (Item item in items)
            {
                // UpdateAlarm does nothing when no stored alarm has this id or its server has no
                // client.
                UpdateAlarm(item.GetAlarmId(), "ACKNOWLEDGE", item.Name);

                item.AlarmConfirmed = true;
                item.Alarmed = item.Active = item.UpdatedInMap = false;

                // Children are confirmed only after the parent, and each child also acknowledges
                // its own linked alarm.
                ConfirmAlarms(_dbContext.Items.Where(e => e.ParentId == item.Id).ToList());
            }
        }

        /// <summary>
        /// Arms each item after arming its children, recursing to the leaves, where the call with
        /// an empty list returns true. For example, Arm on a panel calls Arm on its areas, each of
        /// which calls Arm on its zones, so zones are armed first, then areas, then the panel.
        /// Without forced, a child in Active status stops the whole call with MSG_ACTIVE_ZONE.
        /// Items earlier in the list stay armed, and this item's arm time stays written.
        /// </summary>
        private bool Arm(List<Item> items, out string message, bool forced = false)
        {
            bool success = true;
            message = string.Empty;

            foreach (Item item in items)
            {
                // Writes the arm time before any check, so even a refused arm leaves a new
                // LastArmCommandTime.
                item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();
                List<Item> childItems = _dbContext.Items.Where(e => e.ParentId == item.Id).ToList();

                // The trigger is a child's Status, while the forced branch inhibits children whose
                // Active flag is set.
                if (childItems.Any(e => e.Status == Item.StatusType.Active))
                {
                    if (forced)
                    {
                        // Inhibited children stay inhibited until Disarm clears them.
                        childItems.Where(e => e.Active).ToList().ForEach(e => e.Inhibited = true);
                    }
                    else
                    {
                        // The message is returned to ExecuteCommand, which posts it to the map as
                        // a notification.
                        message = UIMessagesAndLabels.MSG_ACTIVE_ZONE;
                        return false;
                    }
                }

                // The child call sets message again. On success that resets it to empty, and on
                // failure it carries the child's refusal message.
                success = Arm(childItems, out message, forced);
                if (success)
                {
                    item.Armed = true;
                    item.Prearmed = false;
                }
                else
                {
                    return false;
                }
            }

            return success;
        }

        /// <summary>
        /// Like Arm, but it pre-arms instead of arming, always refuses when any child is in Active
        /// status, and records ArmTimed as the last command type. UpdatePanelsStatus later turns a
        /// pre-armed area into an armed one once its ArmDelaySeconds have passed after the recorded
        /// time.
        /// </summary>
        private bool ArmTimed(List<Item> items, out string message)
        {
            message = string.Empty;

            foreach (Item item in items)
            {
                item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();
                item.Properties[Item.PropertyKeys.LastArmCommandType.ToString()] = AreaCommand.ArmTimed.ToString();
                List<Item> childItems = _dbContext.Items.Where(e => e.ParentId == item.Id).ToList();

                // There is no forced variant here, so a single child in Active status fails the
                // whole call.
                if (childItems.Any(e => e.Status == Item.StatusType.Active))
                {
                    message = UIMessagesAndLabels.MSG_ACTIVE_ZONE;
                    return false;
                }

                // Recursing first means every descendant is pre-armed before this item is.
                if (ArmTimed(childItems, out message))
                {
                    item.Prearmed = true;
                }
                else
                {
                    return false;
                }

                item.Prearmed = true;
            }

            return true;
        }

        /// <summary>
        /// Partial arming does not recurse through ArmPartial. When the item has no arm delay, only
        /// its direct children flagged ArmOnPartialArm are armed, through a forced Arm. If no child
        /// is flagged, the call fails with MSG_ARM_PARTIAL_NO_ITEMS and nothing is armed.
        /// </summary>
        private bool ArmPartial(Item item, out string message)
        {
            message = String.Empty;
            List<Item> childItems;

            item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();
            item.Properties[Item.PropertyKeys.LastArmCommandType.ToString()] = AreaCommand.ArmPartial.ToString();

            // With an arm delay, the item is only pre-armed here. UpdatePanelsStatus partial-arms it
            // once the delay has passed.
            if (item.ArmDelaySeconds > 0)
            {
                item.Prearmed = true;
                return true;
            }

            // The == true comparison keeps the filter explicit for EF when it translates the
            // query.
            childItems = _dbContext.Items.Where(e => e.ParentId == item.Id && e.ArmOnPartialArm == true).ToList();

            if (!childItems.Any())
            {
                message = UIMessagesAndLabels.MSG_ARM_PARTIAL_NO_ITEMS;
                return false;
            }

            // Children in Active status are inhibited before arming. The forced Arm then does the
            // same one level further down.
            childItems.Where(e => e.Status == Item.StatusType.Active).ToList().ForEach(e => e.Inhibited = true);
            // With forced set, Arm never takes its refusing branch, so success is decided by the
            // children's recursion.
            var success = Arm(childItems, out message, true);
            if (success)
            {
                item.PartialArmed = true;
            }

            return success;
        }

        /// <summary>
        /// Disarm goes down the whole tree. It clears Armed, PartialArmed and Prearmed and lifts any
        /// inhibits that a forced arm set on the children.
        /// </summary>
        private void Disarm(List<Item> items)
        {
            foreach (Item item in items)
            {
                List<Item> childItems = _dbContext.Items.Where(e => e.ParentId == item.Id).ToList();

                item.Armed = item.PartialArmed = item.Prearmed = false;
                // Only direct children are un-inhibited here. The recursive call does the same one
                // level further down, so the whole tree is cleared.
                childItems.Where(e => e.Inhibited).ToList().ForEach(e => e.Inhibited = false);
                Disarm(childItems);
            }
        }

        /// <summary>
        /// Validates the license against the entry assembly, then enables the first N items of each
        /// kind and disables the rest, where N is the licensed count. The queries have no ordering,
        /// so which items fall inside the limit depends on the order the database returns them.
        /// Zones with ParentId 0 are left out of the count and keep their Enabled value.
        /// </summary>
        private bool CheckLicense()
        {
            _licenseManager.Validate(System.Reflection.Assembly.GetEntryAssembly());

            // Panels, areas and attached zones are counted separately, each against its own limit.
            IQueryable<Item> panels = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Panel);
            UpdateEnabledStatusForItems(_licenseManager.LicensedPanels, panels);

            IQueryable<Item> areas = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Area);
            UpdateEnabledStatusForItems(_licenseManager.LicensedAreas, areas);

            IQueryable<Item> zones = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Zone && e.ParentId != 0);
            UpdateEnabledStatusForItems(_licenseManager.LicensedZones, zones);

            return _licenseManager.LicenciaActiva;
        }

        /// <summary>
        /// Numbers the items from 1 and enables an item only if its number is within the limit. For
        /// example, licensed = 2 over three areas enables the first two and disables the third. A
        /// limit of 0 or less disables every item. Saves once at the end.
        /// </summary>
        private void UpdateEnabledStatusForItems(int licensed, IEnumerable<Item> items)
        {
            int itemNumber = 1;
            foreach (Item item in items)
            {
                // Every item is written, so items that fall outside the limit are disabled again
                // on every slow cycle.
                item.Enabled = licensed >= itemNumber;
                itemNumber++;
            }

            _dbContext.SaveChanges();
        }

        /// <summary>
        /// Walks each panel, then its areas, then the zones of each area. Pre-armed areas whose
        /// delay has passed are promoted, the area's arm state is copied down to its zones, and
        /// each item's status is recomputed. Alarm and arm state then roll back up to the areas and
        /// the panel. An item whose status changed can queue a message and trigger its server
        /// alarm, and it is collected for the map. So is any item not yet marked UpdatedInMap.
        /// </summary>
        private void UpdatePanelsStatus(bool updateAllItems)
        {
            try
            {
                List<Item> itemsToSync = new List<Item>();
                // A panel with no areas ends with Alarmed, Armed and PartialArmed all false.
                foreach (Item panel in _dbContext.Items.Where(e => e.Type == Item.ItemKind.Panel))
                {
                    List<Item> areas = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Area && e.ParentId == panel.Id).ToList();

                    var panelAlarmed = false;
                    var panelArmed = false;
                    var panelDisArmed = false;
                    foreach (Item area in areas)
                    {
                        if (area.Prearmed)
                        {
                            // A pre-armed area becomes armed, or partial-armed after a partial arm,
                            // once its delay has passed. For example, a command at 10:00:00 with a
                            // 30-second delay arms the area on the first pass after 10:00:30. An
                            // unparseable time keeps the area pre-armed.
                            if (DateTime.TryParse(area.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()], out DateTime lastArmCommandTime) && lastArmCommandTime.AddSeconds(area.ArmDelaySeconds) < DateTime.Now)
                            {
                                area.Prearmed = false;
                                // GetValueOrDefault yields null when no command type was recorded,
                                // so the area is then fully armed.
                                if (area.Properties.GetValueOrDefault(Item.PropertyKeys.LastArmCommandType.ToString()) == AreaCommand.ArmPartial.ToString())
                                {
                                    area.PartialArmed = true;
                                }
                                else
                                {
                                    area.Armed = true;
                                }
                            }
                        }

                        // Zones are found by ParentId equal to the area's Id, which is the same
                        // link Arm and Disarm follow.
                        List<Item> zones = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Zone && e.ParentId == area.Id).ToList();
                        var areaAlarmed = false;
                        foreach (Item zone in zones)
                        {
                            // A zone's Armed value is overwritten from its area on every pass, so
                            // arming a zone directly lasts only until the next pass.
                            zone.Armed = area.Armed;
                            // For example, in a partial-armed area that is not fully armed, a zone
                            // flagged ArmOnPartialArm is armed and an unflagged one is not.
                            if (zone.ArmOnPartialArm && area.PartialArmed)
                            {
                                zone.Armed = area.PartialArmed;
                            }
                            // UpdateStatus returns true when it reports a change. Only then is a
                            // message queued or a server alarm triggered.
                            if (zone.UpdateStatus(out AVEvent avEvent))
                            {
                                // The queued message carries the area's and the zone's CustomId.
                                // It is skipped when either the zone has no CustomId or the event
                                // has its default value.
                                if (zone.CustomId != 0 && avEvent != default)
                                {
                                    _messagingManager.Enqueue(area.CustomId, zone.CustomId, (int)avEvent);
                                }

                                itemsToSync.Add(zone);

                                if (zone.Status == Item.StatusType.Alarm)
                                {
                                    zone.AlarmConfirmed = false;
                                    // Starts the discard timer that the check below reads.
                                    zone.Properties[Item.PropertyKeys.LastAlarmTime.ToString()] = DateTime.Now.ToString();

                                    if (zone.GetAlarmId() != 0)
                                    {
                                        UpdateAlarm(zone.GetAlarmId(), "TRIGGER", zone.Name);
                                    }
                                }
                            }
                            else if (!zone.UpdatedInMap)
                            {
                                itemsToSync.Add(zone);
                            }

                            // For example, with LastAlarmTime at 10:00:00, the first pass after
                            // 10:01:00 clears Alarmed. The area still counts as alarmed on that
                            // pass, because the test uses the zone's Status from earlier in this
                            // pass.
                            if (zone.Status == Item.StatusType.Alarm)
                            {
                                if (
                                    DateTime.TryParse(zone.Properties[Item.PropertyKeys.LastAlarmTime.ToString()], out DateTime lastAlarmTime) &&
                                    lastAlarmTime.AddSeconds(ALARM_DISCARD_SECONDS) < DateTime.Now
                                    )
                                {
                                    zone.Alarmed = false;
                                }

                                // One zone in Alarm status is enough to mark the whole area as
                                // alarmed.
                                areaAlarmed = true;
                            }
                        }

                        // An area's Alarmed flag comes only from its zones, replacing any value
                        // set elsewhere.
                        area.Alarmed = areaAlarmed;
                        if (area.Alarmed)
                        {
                            panelAlarmed = true;
                        }

                        // A partial-armed area counts as armed when the panel's state is rolled
                        // up.
                        if (area.Armed || area.PartialArmed)
                        {
                            panelArmed = true;
                        }
                        else
                        {
                            panelDisArmed = true;
                        }

                        if (area.UpdateStatus(out AVEvent avEventArea))
                        {
                            if (area.CustomId != 0 && avEventArea != default)
                            {
                                _messagingManager.Enqueue(area.CustomId, 0, (int)avEventArea);
                            }

                            itemsToSync.Add(area);
                            if (area.Status == Item.StatusType.Alarm)
                            {
                                if (area.GetAlarmId() != 0)
                                {
                                    UpdateAlarm(area.GetAlarmId(), "TRIGGER", area.Name);
                                }
                            }
                        }
                        else if (!area.UpdatedInMap)
                        {
                            itemsToSync.Add(area);
                        }
                    }

                    // The panel is alarmed if any of its areas is.
                    panel.Alarmed = panelAlarmed;
                    // For example, if every area is armed or partial-armed, the panel is Armed. If
                    // there is a mix of armed and disarmed areas, it is PartialArmed. If every
                    // area is disarmed, it is neither.
                    panel.Armed = panelArmed && !panelDisArmed;
                    // The non-short-circuit & gives the same result as && here.
                    panel.PartialArmed = panelArmed & panelDisArmed;
                    // The panel is pre-armed while any direct child is pre-armed.
                    panel.Prearmed = _dbContext.Items.Any(e => e.ParentId == panel.Id && e.Prearmed == true);

                    // Panels queue no message, unlike zones and areas.
                    if (panel.UpdateStatus(out AVEvent avEventPanel))
                    {
                        itemsToSync.Add(panel);
                        if (panel.Status == Item.StatusType.Alarm)
                        {
                            if (panel.GetAlarmId() != 0)
                            {
                                UpdateAlarm(panel.GetAlarmId(), "TRIGGER", panel.Name);
                            }
                        }
                    }
                    else if (!panel.UpdatedInMap)
                    {
                        itemsToSync.Add(panel);
                    }
                }

                // On full cycles, every linked item is created in the map if needed and pushed. On
                // other passes, only changed or unsynced items are pushed. Every pass then saves
                // what it changed, the map's results included.
                if (updateAllItems)
                {
                    // A full sync covers panels, areas and attached zones. Zones with ParentId 0
                    // are handled in UpdateDeletedItemsInMap instead.
                    List<Item> itemsToUpdate = _dbContext.Items.Where(e => e.Type == Item.ItemKind.Panel || e.Type == Item.ItemKind.Area
                        || (e.Type == Item.ItemKind.Zone && e.ParentId != 0)).ToList();

                    SyncItems(itemsToUpdate);
                    UpdateItemsInMap(itemsToUpdate);
                }
                else
                {
                    if (itemsToSync.Any())
                    {
                        // Saves the state changes before the map call, so they are kept even if
                        // that call throws.
                        _dbContext.SaveChanges();
                        UpdateItemsInMap(itemsToSync);
                    }
                }

                // Saves the UpdatedInMap results from the map call, and on full cycles the other
                // state changes of this pass as well.
                _dbContext.SaveChanges();
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }
        }

        /// <summary>
        /// Turns a stored alarm id into its server's own alarm id and the client with the matching
        /// ServerId, then sends the command, TRIGGER or ACKNOWLEDGE. Nothing is sent when either
        /// lookup fails.
        /// </summary>
        private void UpdateAlarm(int alarmId, string command, string itemName)
        {
            GalrarelAlarm? avAlarm = _dbContext.GalrarelAlarms.FirstOrDefault(e => e.Id == alarmId);
            if (avAlarm != null)
            {
                // A server with no client yet, because CheckForNewServers has not seen it, leaves
                // the command unsent.
                GalrarelClient? client = _galrarelClients.FirstOrDefault(e => e.ServerId == avAlarm.ServerId);
                if (client != null)
                {
                    client.UpdateAlarm(avAlarm.GalrarelId, command, itemName);
                }
            }
        }

        /// <summary>
        /// Finds items whose MapItemGuid matches no map item of this integration's types, creates
        /// them in the map, and stores the id the map returns. Deleted items are marked or removed
        /// first. An item whose creation returns null keeps its old MapItemGuid and is tried again
        /// on the next full cycle.
        /// </summary>
        private void SyncItems(List<Item> items)
        {
            //Get Map items
            List<MapItem> mapItems = _mapManager.GetMapItems();
            //Get map items whose type belongs to the integration.
            var integrationMapItems = mapItems.Where(mapItem => _itemTypes.Any(type => type.MapGuid == mapItem.typeId)).ToList();
            //Get items from DB that arent present in Map.
            var itemsNotPresentInMap = items.Where(item => !integrationMapItems.Any(mapItem => mapItem.id == item.MapItemGuid)).ToList();

            //Update deleted map items
            UpdateDeletedItemsInMap(mapItems);

            // One SaveChanges stores all new map ids.
            if (itemsNotPresentInMap.Any())
            {
                foreach (Item item in itemsNotPresentInMap)
                {
                    MapItem itemToCreate = ConvertTo(item);
                    itemToCreate = _mapManager.CreateMapItem(itemToCreate);
                    // The map id is written only when CreateMapItem returns an item.
                    if (itemToCreate != null)
                    {
                        item.MapItemGuid = itemToCreate.id;
                    }
                }
                _dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// A map item counts as deleted when no stored item has its id, or when the stored item
        /// with its id is a zone with ParentId 0. Deleted items that are placed on at least one map
        /// keep their place and get the deleted icon. The rest are deleted from the map service.
        /// </summary>
        private void UpdateDeletedItemsInMap(List<MapItem> allMapItems)
        {
            //Check if map items are present in at least one map
            var itemsPresentInAtLeastOneMapGuids = _mapManager.GetMaps().SelectMany(map => map.items).Select(mapItem => Guid.Parse(mapItem.item)).ToList();

            //Items that are present in a map but deleted in the integration DB.
            var deletedItemsMapItems = allMapItems.Where(mapItem => itemsPresentInAtLeastOneMapGuids.Contains(mapItem.id) &&
                            (_dbContext.Items.Any(item => item.MapItemGuid == mapItem.id) == false ||
                            _dbContext.Items.Any(item => item.Type == Item.ItemKind.Zone && item.ParentId == 0 && item.MapItemGuid == mapItem.id))
                        ).ToList();
            if (deletedItemsMapItems.Any())
            {
                // The same icon is used for every deleted item that is still placed on a map.
                var iconBase64 = "data:image/png;base64," + AvUtils.GetIconBase64("ICON_ITEM_DELETED");
                UpdateMapItemsInMap(deletedItemsMapItems, iconBase64);
            }

            //Items that aren't in any map and are deleted from DB.
            var deletedItemsNotInAnyMap = allMapItems.Where(mapItem => !itemsPresentInAtLeastOneMapGuids.Contains(mapItem.id) &&
                (_dbContext.Items.Any(item => item.MapItemGuid == mapItem.id) == false ||
                _dbContext.Items.Any(item => item.Type == Item.ItemKind.Zone && item.ParentId == 0 && item.MapItemGuid == mapItem.id))).ToList();
            // DeleteItems is called even when the list is empty.
            _mapManager.DeleteItems(deletedItemsNotInAnyMap.Select(e => e.id).ToList());
        }

        /// <summary>
        /// Converts every item, sends them in one UpdateItems call, and sets UpdatedInMap from the
        /// result returned for each map id. Items missing from the result keep their current flag,
        /// so they are collected again on the next pass.
        /// </summary>
        private void UpdateItemsInMap(IEnumerable<IItem> items, string iconBase64 = "")
        {
            var mapItemsToUpdate = new List<MapItem>();
            foreach (Item item in items)
            {
                mapItemsToUpdate.Add(ConvertTo(item, iconBase64));
            }

            var updatedMapItemsInMap = _mapManager.UpdateItems(mapItemsToUpdate);
            foreach (KeyValuePair<Guid, bool> updatedMapItem in updatedMapItemsInMap)
            {
                // More than one item can share a MapItemGuid, for example Guid.Empty before
                // creation. Each of them gets the same result.
                items.Where(e => e.MapItemGuid == updatedMapItem.Key).ToList().ForEach(e => e.UpdatedInMap = updatedMapItem.Value);
            }
        }

        /// <summary>
        /// Overwrites the icon of every given map item and pushes them in one call. The per-item
        /// results are not read.
        /// </summary>
        private void UpdateMapItemsInMap(IEnumerable<MapItem> mapItems, string iconBase64 = "")
        {
            mapItems.ToList().ForEach(e => e.icon = iconBase64);
            _mapManager.UpdateItems(mapItems);
        }

        /// <summary>
        /// Builds the map representation of an item. Unless an icon is passed in, the icon is
        /// chosen by kind, custom kind and status. inAlarm is the opposite of AlarmConfirmed,
        /// externalId is the local Guid, and id is the stored map id.
        /// </summary>
        private MapItem ConvertTo(Item item, string iconBase64 = "")
        {
            if (string.IsNullOrEmpty(iconBase64))
            {
                // The icon is sent inline as a PNG data URI.
                iconBase64 = ("data:image/png;base64," + AvUtils.GetIconBase64(item.Type, item.CustomKind, item.Status));
            }

            return new MapItem
            {
                alarmStatus = item.Status.ToString(),
                description = item.Description,
                externalId = item.Guid.ToString(),
                icon = iconBase64,
                id = item.MapItemGuid,
                inAlarm = !item.AlarmConfirmed,
                name = item.Name,
                previewURL = "",
                status = item.Status.ToString(),
                typeId = GetItemTypeId(item.Type)
            };
        }

        /// <summary>
        /// Returns Guid.Empty when _itemTypes has no entry for the kind.
        /// </summary>
        private Guid GetItemTypeId(Item.ItemKind itemType)
        {
            var result = Guid.Empty;

            // Looks for "V" plus the kind name, so ItemKind.Zone is looked up as "VZone".
            ItemType? itemTypeId = _itemTypes.FirstOrDefault(e => e.Code == $"V{itemType}");
            if (itemTypeId != null)
            {
                result = itemTypeId.MapGuid;
            }

            return result;
        }

        /// <summary>
        /// Reads an icon from the embedded resources by kind and status and returns it as Base64.
        /// Any failure returns an empty string, including a missing resource or a resource that is
        /// not a byte array.
        /// </summary>
        public static string _GetIconBase64(Item.ItemKind itemType, Item.StatusType status)
        {
            try
            {
                // For example, ItemKind.Zone and StatusType.Alarm give the resource name
                // "Icon_Zone_Alarm".
                var resourceName = $"Icon_{itemType}_{status}";
                var iconBytes = (byte[])Resources.ResourceManager.GetObject(resourceName);
                if (iconBytes == null)
                {
                    throw new Exception("Ícono no encontrado en los recursos.");
                }

                return Convert.ToBase64String(iconBytes);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
