/*
 * Wraps an HTTP API for map item types, items, menu items, alarm statuses, actions, notifications
 * and maps, all sent through one RestClient built on the base URL. Every call except Login goes
 * through MakeRequest. MakeRequest first logs in again once the stored token expiry has passed,
 * then attaches a bearer Authorization header and an accept header. Login posts the user name and
 * password and, when a token parses, keeps it with an expiry set twelve hours ahead. List reads
 * fall back to an empty list, single-object calls fall back to null, and deletes return the
 * response status code.
 */
using DorveBex.Common.ApiRest;
using static DorveBex.Common.Maps.Models.APIReference;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace DorveBex.Common.Maps.API
{
    public class MapClient
    {
        private string ApiUrl;
        private string ApiUser;
        private string ApiPassword;
        /// <summary>
        /// Created once in the constructor and shared by Login and every request, so all calls use
        /// the same base URL.
        /// </summary>
        private RestClient _restClient;
        /// <summary>
        /// Stays null until a login parses. While it is null, the header built in MakeRequest is
        /// just "Bearer " with no token.
        /// </summary>
        private string _sessionToken;
        /// <summary>
        /// Compared with DateTime.Now before each request to decide whether Login must run first.
        /// </summary>
        private DateTime _tokenExpirationDateTime;

        public MapClient(string apiUrl, string user, string password)
        {
            ApiUrl = apiUrl;
            ApiUser = user;
            ApiPassword = password;

            _restClient = new RestClient(ApiUrl, 10, null);
            // Because MinValue is earlier than any current time, the first MakeRequest always
            // calls Login.
            _tokenExpirationDateTime = DateTime.MinValue;
        }


        /// <summary>
        /// Calls _restClient.Request directly instead of MakeRequest, so it sends no bearer header
        /// and cannot recurse into itself. If the body does not parse, the token and expiry are
        /// left unchanged, so the next request tries to log in again.
        /// </summary>
        public void Login()
        {
            UserPass userPass = new UserPass { username = ApiUser, password = ApiPassword };
            ResponseData response = _restClient.Request(HttpMethod.Post, "Login", userPass, null);

            if (_restClient.ParseResponseBody(response, out AuthToken authToken))
            {
                _sessionToken = authToken.accessToken;
                // The expiry is counted locally from the time of login, not read from the
                // response. For example, a login at 08:00 lasts until 20:00, and a request at
                // 20:01 logs in again first.
                _tokenExpirationDateTime = DateTime.Now.AddHours(12);
            }
        }

        /// <summary>
        /// Returns whether the body parsed and hands the list back through the out parameter,
        /// unlike GetItems, which hides a failure behind an empty list.
        /// </summary>
        public bool GetItemTypes(out List<MapItemType> mapItemTypes)
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/ItemType");
            return _restClient.ParseResponseBody(response, out mapItemTypes);
        }

        public MapItemType CreateItemType(MapItemType item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Post, "Integration/ItemType", item);

            if (_restClient.ParseResponseBody(response, out MapItemType returnItem))
            {
                return returnItem;
            }

            return null;
        }

        public MapItemType ModifyItemType(MapItemType item)
        {
            // The route id comes from item.id, so the item must carry the id of an existing type.
            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/ItemType/{item.id}", item);

            if (_restClient.ParseResponseBody(response, out MapItemType returnItem))
            {
                return returnItem;
            }

            return null;
        }

        public HttpStatusCode DeleteItemType(string id)
        {
            // Reports only the status code and reads no body.
            return MakeRequest(HttpMethod.Delete, $"Integration/ItemType/{id}").Message.StatusCode;
        }

        public List<MapItem> GetItems()
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/Item");

            if (_restClient.ParseResponseBody(response, out List<MapItem> returnItem))
            {
                return returnItem;
            }

            // An empty list here means either no items or a failed parse, and callers cannot tell
            // which.
            return new List<MapItem>();
        }

        /// <summary>
        /// Same route plus Summary, parsed into the same MapItem type as GetItems.
        /// </summary>
        public List<MapItem> GetItemsSummary()
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/Item/Summary");

            if (_restClient.ParseResponseBody(response, out List<MapItem> returnItem))
            {
                return returnItem;
            }

            return new List<MapItem>();
        }

        public MapItem CreateItem(MapItem item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Post, "Integration/Item", item);

            if (_restClient.ParseResponseBody(response, out MapItem returnItem))
            {
                return returnItem;
            }

            return null;
        }

        public MapItem ModifyItem(MapItem item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/Item/{item.id}", item);

            if (_restClient.ParseResponseBody(response, out MapItem returnItem))
            {
                return returnItem;
            }

            return null;
        }

        public HttpStatusCode DeleteItem(string id)
        {
            return MakeRequest(HttpMethod.Delete, $"Integration/Item/{id}").Message.StatusCode;
        }

        public bool GetItemTypeMenuItem(out List<ItemTypeMenuItem> itemTypeMenuItems)
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/ItemTypeMenuItem");
            return _restClient.ParseResponseBody(response, out itemTypeMenuItems);
        }

        public ItemTypeMenuItem CreateItemTypeMenuItem(ItemTypeMenuItem item)
        {
            // Creating a menu link uses PUT on the item type's id, the same route as
            // ModifyItemTypeMenuItem.
            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/ItemTypeMenuItem/{item.itemTypeId}", item);

            if (_restClient.ParseResponseBody(response, out ItemTypeMenuItem returnItem))
            {
                return returnItem;
            }

            return null;

        }

        public ItemTypeMenuItem ModifyItemTypeMenuItem(ItemTypeMenuItem item)
        {

            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/ItemTypeMenuItem/{item.itemTypeId}", item);  //Modiy and Add uses the same REST API

            if (_restClient.ParseResponseBody(response, out ItemTypeMenuItem returnItem))
            {
                return returnItem;
            }

            return null;
        }

        /// <summary>
        /// Deletes by item type id, matching the route that CreateItemTypeMenuItem and
        /// ModifyItemTypeMenuItem write to.
        /// </summary>
        public HttpStatusCode DeleteItemTypeMenuItem(string itemTypeId)
        {
            return MakeRequest(HttpMethod.Delete, $"Integration/ItemTypeMenuItem/{itemTypeId}").Message.StatusCode;
        }

        public List<MenuItem> GetMenuItems()
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/MenuItem");

            if (_restClient.ParseResponseBody(response, out List<MenuItem> returnItem))
            {
                return returnItem;
            }

            return new List<MenuItem>();
        }

        public MenuItem CreateMenuItem(MenuItem item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Post, "Integration/MenuItem", item);

            if (_restClient.ParseResponseBody(response, out MenuItem returnItem))
            {
                return returnItem;
            }

            return null;
        }

        /// <summary>
        /// Overloads ModifyItem by parameter type. A MenuItem argument selects this MenuItem route
        /// instead of the Item route.
        /// </summary>
        public MenuItem ModifyItem(MenuItem item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/MenuItem/{item.id}", item);

            if (_restClient.ParseResponseBody(response, out MenuItem returnItem))
            {
                return returnItem;
            }

            return null;
        }

        public HttpStatusCode DeleteMenuItem(string id)
        {
            return MakeRequest(HttpMethod.Delete, $"Integration/MenuItem/{id}").Message.StatusCode;
        }

        public List<ActionEvent> GetPanelActions(DateTime lastActionTime)
        {
            // The "o" format writes the time in round-trip ISO 8601 form, for example
            // 2024-03-05T14:07:00.0000000. A value whose Kind is Local or Utc also carries its
            // offset, whose "+" is escaped so that it is not read as a space.
            ResponseData response = MakeRequest(HttpMethod.Get, $"Integration/Action?fromDate={Uri.EscapeDataString(lastActionTime.ToString("o"))}");

            if (_restClient.ParseResponseBody(response, out List<ActionEvent> returnItem))
            {
                return returnItem;
            }

            return new List<ActionEvent>();
        }

        public List<AlarmStatus> GetAllAlarmStatus()
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Integration/AlarmStatus");

            if (_restClient.ParseResponseBody(response, out List<AlarmStatus> returnItem))
            {
                return returnItem;
            }

            return new List<AlarmStatus>();
        }

        /// <summary>
        /// Sends the whole list in one PUT and returns the list the server gives back, or an empty
        /// list if that does not parse.
        /// </summary>
        public List<AlarmStatus> PutAllAlarmStatus(List<AlarmStatus> alarmStatuses)
        {
            ResponseData response = MakeRequest(HttpMethod.Put, "Integration/AlarmStatus", alarmStatuses);

            if (_restClient.ParseResponseBody(response, out List<AlarmStatus> returnItem))
            {
                return returnItem;
            }

            return new List<AlarmStatus>();
        }

        public ItemTypeAlarmStatus GetAlarmStatus(Guid itemTypeId)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Get, $"Integration/AlarmStatus/{itemTypeId}");

            if (_restClient.ParseResponseBody(response, out ItemTypeAlarmStatus returnItem))
            {
                return returnItem;
            }

            return null;
        }

        /// <summary>
        /// The route takes its id from the itemTypeId argument, not from the status object.
        /// </summary>
        public ItemTypeAlarmStatus PutAlarmStatus(ItemTypeAlarmStatus status, Guid itemTypeId)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Put, $"Integration/AlarmStatus/{itemTypeId}", status);  //Modiy and Add uses the same REST API

            if (_restClient.ParseResponseBody(response, out ItemTypeAlarmStatus returnItem))
            {
                return returnItem;
            }

            return null;
        }

        /// <summary>
        /// Success is judged only by the status code; the response body is not parsed.
        /// </summary>
        public bool AddNotification(Notification item)
        {
            ResponseData response = this.MakeRequest(HttpMethod.Post, "Integration/Notification", item);

            return response.Message.IsSuccessStatusCode;
        }

        public bool DeleteNotification(string id)
        {
            // Unlike the routes above, this one and GetMaps do not start with Integration/.
            ResponseData response = this.MakeRequest(HttpMethod.Delete, $"Notification/{id}");

            return response.Message.IsSuccessStatusCode;
        }

        public List<Map> GetMaps()
        {
            ResponseData response = MakeRequest(HttpMethod.Get, "Map");

            if (_restClient.ParseResponseBody(response, out List<Map> returnItem))
            {
                return returnItem;
            }

            return new List<Map>();
        }

        private ResponseData MakeRequest(HttpMethod method, string url)
        {
            // Fixes the type argument to object and passes a null body and no extra headers.
            return this.MakeRequest<object>(method, url, null, null);
        }

        private ResponseData MakeRequest<T>(HttpMethod method, string url, T data = default, Dictionary<string, string> headers = null)
        {
            // Re-login happens lazily here, right before a request, rather than on a timer.
            if (_tokenExpirationDateTime < DateTime.Now)
            {
                Login();
            }

            // Built fresh on every call, so each request picks up the current token.
            Dictionary<String, String> authorization = new Dictionary<string, string>
            {
                { "Authorization", "Bearer " + _sessionToken },
                { "accept", "text/plain" }
            };

            if (headers != null)
            {
                foreach (KeyValuePair<String, String> entry in headers)
                {
                    // Dictionary.Add throws on a key that is already present. For example, passing
                    // "Authorization" in headers throws instead of replacing the bearer header.
                    // Keys are compared case-sensitively, so "authorization" would be added as a
                    // separate entry.
                    authorization.Add(entry.Key, entry.Value);
                }
            }
            return _restClient.Request(method, url, data, authorization);
        }
    }
}
