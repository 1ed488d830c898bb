/*
 * Wraps the REST API of one server reached over HTTPS. It logs in with a time-based hashed token,
 * keeps the session it gets back, and uses that session to read servers, alarms, cameras, entities
 * and webhooks, to page through event searches, to create webhooks and to update alarms. Every
 * data call goes through MakeRequest. MakeRequest renews the session when none is held or the last
 * login is more than an hour old, by logging out and then logging in again. It then sends the
 * session in the x-avg-session header. The token, login time and status are plain instance fields
 * with no locking. RestClient.ParseResponseBody maps response bodies onto the model types.
 */
using DorveBex.Common.ACC.API.Models;
using DorveBex.Common.ApiRest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace DorveBex.Common.ACC.API
{
    /// <summary>
    /// One client per ACC server: each instance keeps its own address, port, credentials and
    /// session token.
    /// </summary>
    public class GalrarelClient
    {
        /// <summary>
        /// Static, so every instance signs with the same pair. Only the nonce is sent as written;
        /// the key goes into the hash in CreateToken.
        /// </summary>
        private static string WEPUserNonce = "YOUR_INTEGRATION_NONCE";
        private static string WEPUserKey = "YOUR_INTEGRATION_KEY";

        /// <summary>
        /// Null until the first successful login, and again after a logout answered with 200 OK.
        /// MakeRequest treats null as a reason to log in before sending.
        /// </summary>
        private string WEPToken;
        private string? WEPIP;
        private int WEPPort;
        private string WEPUser;
        private string WEPPass;
        /// <summary>
        /// Local time of the last successful login. MakeRequest compares it with DateTime.Now to
        /// force renewal after one hour.
        /// </summary>
        private DateTime lastTokenCreatedTime;

        public enum StatusType
        {
            Unknown = 0, // Not tested
            Connected = 1, // Action succesfull with no errors
            Disconnected = 2, // Action not succesfull with errors
        }

        /// <summary>
        /// Starts as Unknown (0). Only ConnectWEP changes it, so it reflects the last login
        /// attempt, not the last data call.
        /// </summary>
        private StatusType WEPStatus;
        private RestClient _restClient;


        public int ServerId { get; private set; }
        public string ServerIP { get => WEPIP; }
        public StatusType Status { get => WEPStatus; }

        /// <summary>
        /// No network call happens here; the session is opened by ConnectGalrarel or by the first
        /// MakeRequest.
        /// </summary>
        public GalrarelClient(int serverId, string ip, int port, string user, string password)
        {
            ServerId = serverId;
            WEPIP = ip;
            WEPPort = port;
            WEPUser = user;
            WEPPass = password;

            // Every relative path passed to Request, such as "login" or "events/search?...", is
            // resolved against this base address.
            _restClient = new RestClient($"https://{WEPIP}:{WEPPort}/mt/api/rest/v1/", 5, null);
        }

        public void ConnectGalrarel()
        {
            ConnectWEP();
        }

        /// <summary>
        /// Opens a session and records the outcome in WEPStatus. Any exception during token
        /// creation, the request or parsing leaves the status Disconnected instead of propagating.
        /// On failure WEPToken keeps its previous value.
        /// </summary>
        private void ConnectWEP()
        {
            if (string.IsNullOrEmpty(WEPIP) || string.IsNullOrEmpty(WEPPort.ToString()) || string.IsNullOrEmpty(WEPUser) || string.IsNullOrEmpty(WEPPass)) return;
            try
            {
                var token = CreateToken();

                LoginData login = new LoginData()
                {
                    username = WEPUser,
                    authorizationToken = token,
                    clientName = WEPUser,
                    password = WEPPass
                };

                // The body carries both the password and the signed token from CreateToken. The
                // user name is also sent as the client name.
                var response = _restClient.Request<string>(HttpMethod.Post, "login", System.Text.Json.JsonSerializer.Serialize(login));
                if (_restClient.ParseResponseBody<LoginResponseData>(response, out LoginResponseData? loginResponseData))
                {
                    WEPToken = loginResponseData.result.session;
                    // Stored only after a parse succeeds, so the one-hour renewal window runs from
                    // the last good login.
                    lastTokenCreatedTime = DateTime.Now;

                    WEPStatus = StatusType.Connected;
                }
                else
                {
                    WEPStatus = StatusType.Disconnected;
                }




            }
            catch (Exception e)
            {
                WEPStatus = StatusType.Disconnected;
            }
        }

        /// <summary>
        /// Ends the current session by sending it both in the body and in the x-avg-session header.
        /// It goes straight to RestClient, not through MakeRequest, so that it cannot trigger
        /// another renewal.
        /// </summary>
        private void LogoutWep()
        {
            if (string.IsNullOrEmpty(WEPIP) || string.IsNullOrEmpty(WEPPort.ToString()) || string.IsNullOrEmpty(WEPUser) || string.IsNullOrEmpty(WEPPass)) return;
            var logoutData = new SessionTokenData
            {
                session = WEPToken
            };

            var headerData = new Dictionary<string, string>() {  { "Accept", "Application/json" }, { "x-avg-session", WEPToken } };
            var response = _restClient.Request<string>(HttpMethod.Post, "logout", System.Text.Json.JsonSerializer.Serialize(logoutData), headerData);
            // The token is cleared only on 200 OK. On any other status the old value stays in
            // WEPToken until ConnectWEP replaces it.
            if (response.Message.StatusCode == System.Net.HttpStatusCode.OK)
            {
                WEPToken = null;
            }
        }

        private string CreateToken()
        {
            // Whole seconds since the Unix epoch, computed from UTC time and truncated by the int
            // cast; for example, 100.9 seconds gives "100".
            var time = ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            var hashValue = Hash(time + WEPUserKey);

            // The result has the form nonce:time:hash. With time "100" the hash is taken over
            // "100" followed by the key, and the token reads nonce:100: followed by 64 hex
            // characters.
            return WEPUserNonce + ":" + time + ":" + hashValue;
        }

        private static string Hash(string text)
        {
            byte[] stringData = Encoding.UTF8.GetBytes(text);
            using (SHA256 mySHA256 = SHA256.Create())
            {
                return BytesToHex(mySHA256.ComputeHash(stringData));
            }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so byte 10 becomes "0a" and a 32-byte SHA-256
        /// digest becomes 64 characters.
        /// </summary>
        private static string BytesToHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                builder.AppendFormat("{0:x2}", b);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A response that fails to parse, or parses with no result, yields an empty list.
        /// </summary>
        public List<Server>? GetServers()
        {
            var response = MakeRequest(HttpMethod.Get, "server/ids");
            if (_restClient.ParseResponseBody<ServerIdsResponseData>(response, out ServerIdsResponseData? serverIdsResponseData))
            {
                return serverIdsResponseData?.result?.servers ?? new List<Server>();
            }
            return new List<Server>();
        }

        /// <summary>
        /// The session goes in the serialized body as well as the header that MakeRequest adds. A
        /// failed parse or a missing result gives an empty list.
        /// </summary>
        public List<Alarm>? GetAlarms()
        {


            CommonRequestParams alarmsData = new CommonRequestParams()
            {
                session = WEPToken
            };

            var response = MakeRequest(HttpMethod.Get, "alarms", System.Text.Json.JsonSerializer.Serialize(alarmsData));
            if (_restClient.ParseResponseBody<AlarmsResponseData>(response, out AlarmsResponseData? alarmsResponseData))
            {
                return alarmsResponseData?.result?.alarms ?? new List<Alarm>();
            }
            return new List<Alarm>();
        }

        public List<Camera>? GetCameras()
        {

            // HIGH verbosity asks for the full camera record. The Camera model's nested objects,
            // such as capabilities and connectionStatus, are filled from that record.
            CamerasRequestParams camerasData = new CamerasRequestParams()
            {
                session = WEPToken,
                verbosity = Verbosity.HIGH.ToString()
            };

            var response = MakeRequest(HttpMethod.Get, "cameras", System.Text.Json.JsonSerializer.Serialize(camerasData));
            if (_restClient.ParseResponseBody<CamerasResponseData>(response, out CamerasResponseData? camerasResponseData))
            {
                return camerasResponseData?.result?.cameras ?? new List<Camera>();
            }
            return new List<Camera>();
        }

        public List<Entity>? GetEntities()
        {
            CommonRequestParams entitiesData = new CommonRequestParams()
            {
                session = WEPToken
            };

            var response = MakeRequest(HttpMethod.Get, "entities", System.Text.Json.JsonSerializer.Serialize(entitiesData));
            if (_restClient.ParseResponseBody<EntitiesResponseData>(response, out EntitiesResponseData? entitiesResponseData))
            {
                // Unlike the other list getters, this one returns null, not an empty list, when
                // parsing fails or the result is missing.
                return entitiesResponseData?.result?.entities;
            }
            return null;
        }

        /// <summary>
        /// Searches each server's events page by page. A page's continuation token drives the next
        /// request, and an empty or missing token ends that server. Cancellation is checked only
        /// after each page, so the first page of a server is always requested. Events are appended
        /// in arrival order with no de-duplication.
        /// </summary>
        public List<Event> GetTriggeredEvents(DateTime from, DateTime to, string eventTopics, CancellationToken cancellationToken)
        {
            var events = new List<Event>();
            var servers = GetServers();

            // GetServers never returns null here: a failed lookup gives an empty list and the loop
            // does nothing.
            foreach (var server in servers)
            {
                var continuationToken = string.Empty;
                do
                {
                    var prepEvents = GetTriggeredEventsFromServer(server.id, from, to, eventTopics, ref continuationToken);
                    if (prepEvents != null && prepEvents.Any())
                    {
                        events.AddRange(prepEvents);
                    }
                }
                while (!cancellationToken.IsCancellationRequested && !string.IsNullOrWhiteSpace(continuationToken));
                if (cancellationToken.IsCancellationRequested) break;
            }

            return events;
        }

        /// <summary>
        /// Runs the same paged search once for every pair of server and camera, filtering each
        /// search by the camera id. Two servers and three cameras therefore give six separate
        /// searches, each with its own continuation chain.
        /// </summary>
        public List<Event> GetAllCamerasTriggeredEvents(DateTime from, DateTime to, string eventTopics, CancellationToken cancellationToken = default)
        {
            var events = new List<Event>();
            var servers = GetServers();
            var cameras = GetCameras();

            foreach (var server in servers)
            {
                foreach (var camera in cameras)
                {
                    var continuationToken = string.Empty;
                    do
                    {
                        var prepEvents = GetTriggeredEventsFromServer(server.id, from, to, eventTopics, camera.id, ref continuationToken);
                        if (prepEvents != null && prepEvents.Any())
                        {
                            events.AddRange(prepEvents);
                        }
                    }
                    while (!cancellationToken.IsCancellationRequested && !string.IsNullOrWhiteSpace(continuationToken));
                    // This break leaves only the camera loop. The check after it is what stops the
                    // remaining servers.
                    if (cancellationToken.IsCancellationRequested) break;
                }
                if (cancellationToken.IsCancellationRequested) break;
            }

            return events;
        }

        private List<Event>? GetTriggeredEventsFromServer(string serverId, DateTime from, DateTime to, string eventTopics, ref string continuationToken)
        {
            // An empty device id makes the full overload leave out the deviceIds filter.
            return GetTriggeredEventsFromServer(serverId, from, to, eventTopics, "", ref continuationToken);
        }
        private List<Event>? GetTriggeredEventsFromServer(string serverId, DateTime from, DateTime to, string eventTopics, string deviceId, ref string continuationToken)
        {
            var queryString = string.Empty;
            // A follow-up page sends only the continuation token. The server id, time range,
            // topics and device filter from the first request are not repeated.
            if (!string.IsNullOrWhiteSpace(continuationToken))
            {
                queryString = $"events/search" +
                $"?queryType={QueryType.CONTINUE}" +
                $"&token={Uri.EscapeDataString(continuationToken)}";
            }
            else
            {
                // The first page is a time-range query. The from and to values are formatted
                // without any zone or offset, to millisecond precision, so a DateTime's Kind is
                // not shown in the query.
                queryString = $"events/search" +
                $"?queryType={QueryType.TIME_RANGE}" +
                $"&serverId={serverId}" +
                $"&from={from.ToString("yyyy-MM-ddTHH:mm:ss.fff")}" +
                $"&to={to.ToString("yyyy-MM-ddTHH:mm:ss.fff")}" +
                $"&eventTopics={Uri.EscapeDataString(eventTopics)}" +
                (string.IsNullOrWhiteSpace(deviceId) ? "" : $"&deviceIds={deviceId}");
            }
            var response = MakeRequest(HttpMethod.Get, queryString);

            if (_restClient.ParseResponseBody<EventsResponseData>(response, out EventsResponseData? eventsResponseData))
            {
                // The token for the next page comes from the response. A null or blank token ends
                // the caller's loop.
                continuationToken = eventsResponseData?.result?.token;

                return eventsResponseData?.result?.events;
            }
            // Clearing the token after a failed parse stops the caller's do-while loop, which
            // otherwise would repeat the same request.
            continuationToken = string.Empty;
            return null;
        }

        public List<Webhook>? GetWebhooks()
        {
            CommonRequestParams webhookData = new CommonRequestParams()
            {
                session = WEPToken
            };

            var response = MakeRequest(HttpMethod.Get, "webhooks", System.Text.Json.JsonSerializer.Serialize(webhookData));
            if (_restClient.ParseResponseBody<WebhooksResponseData>(response, out WebhooksResponseData? webhooksResponseData))
            {
                return webhooksResponseData?.result?.webhooks ?? new List<Webhook>();
            }
            return new List<Webhook>();
        }

        /// <summary>
        /// Returns true when the response body parses as a Webhook. The parsed object itself is not
        /// used.
        /// </summary>
        public bool CreateWebhook(Webhook webhook)
        {
            CreateWebhookRequestParams webhookData = new CreateWebhookRequestParams()
            {
                session = WEPToken,
                webhook = webhook
            };
            var response = MakeRequest(HttpMethod.Post, "webhooks", System.Text.Json.JsonSerializer.Serialize(webhookData));
            if (_restClient.ParseResponseBody<Webhook>(response, out Webhook? webhookResponseData))
            {
                return true;
            }
            return false;
        }

        internal void UpdateAlarm(string alarmGalrarelId, string action, string itemName)
        {
            // The timestamp is local time without an offset. The note is built from the action,
            // the alarm id and the item name.
            UpdateAlarmData data = new UpdateAlarmData()
            {
                session = WEPToken,
                id = alarmGalrarelId,
                action = action,
                timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff"),
                note = $"Action '{action}' send to alarm '{alarmGalrarelId}' from item '{itemName}'",
                permission = "NORMAL"
            };

            var response = MakeRequest(HttpMethod.Put, "alarm", System.Text.Json.JsonSerializer.Serialize(data));
            // The parse result and the parsed alarm are discarded, so callers get no sign of
            // success or failure.
            _restClient.ParseResponseBody<Alarm>(response, out Alarm? alarm);
        }


        /// <summary>
        /// Every data call passes through here. The session is renewed first if needed, then
        /// x-avg-session and Accept headers are added to any extra headers before sending.
        /// </summary>
        private ResponseData MakeRequest(HttpMethod method, string url, string? data = null, Dictionary<string, string>? headers = null)
        {
            // Logout runs before login because it reads the current WEPToken, which ConnectWEP
            // would overwrite. If login fails the request is still sent, carrying whatever token
            // is left.
            if (WEPToken == null || DateTime.Now.AddHours(-1) > lastTokenCreatedTime)
            {
                LogoutWep();
                ConnectWEP();
            }
            Dictionary<string, string> headerData = new Dictionary<string, string> { { "x-avg-session", WEPToken }, { "Accept", "Application/json" } };
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key, so extra headers
                    // must not repeat x-avg-session or Accept.
                    headerData.Add(header.Key, header.Value);
                }
            }
            return _restClient.Request<string>(method, url, data, headerData);
        }
    }
}
