/*
 * Data classes and enums for a remote API. They cover event lists with a token, trigger details,
 * firmware upgrade status, geolocation, servers, and webhook settings and messages. A webhook
 * message holds notifications, and each notification wraps one Event. The only logic is in the
 * Webhook and EventTopics constructors, which give a new webhook non-null members all the way
 * down.
 */
using System;
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{
    public class Events
    {
        public List<Event> events { get; set; }
        public string token { get; set; }
    }
    public class RootAlarmId
    {
    }

    public class TriggerEvent
    {
        public object eventId { get; set; }
        public string eventMsg { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword event be used as the property name.
        /// </summary>
        public Event2 @event { get; set; }
    }
    public class TriggerManualUser
    {
        public string userName { get; set; }
        public string note { get; set; }
        public string userId { get; set; }
    }

    public class FirmwareUpgradeStatus
    {
        public string state { get; set; }
        public DateTime timestamp { get; set; }
        public int progress { get; set; }
        public string error { get; set; }
    }

    public class Geolocation
    {
        /// <summary>
        /// Both coordinates are nullable, so a missing position is null rather than 0.0.
        /// </summary>
        public double? longitude { get; set; }
        public double? latitude { get; set; }
    }

    public class Server
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class Servers
    {
        public List<Server> servers { get; set; }
    }

    public class Webhook
    {
        public string id { get; set; }
        public string url { get; set; }
        public Heartbeat heartbeat { get; set; }
        public string authenticationToken { get; set; }

        public EventTopics eventTopics { get; set; }

        /// <summary>
        /// Strings start empty and the nested Heartbeat and EventTopics are created here, so
        /// reading url, heartbeat.enable or eventTopics.whitelist right after construction gives
        /// empty or default values instead of a null reference. The heartbeat starts as enable
        /// false and frequencyMs 0.
        /// </summary>
        public Webhook()
        {
            this.id = string.Empty;
            this.url = string.Empty;
            this.heartbeat = new Heartbeat();
            this.authenticationToken = string.Empty;
            this.eventTopics = new EventTopics();
        }

    }

    public class Heartbeat
    {
        public bool enable { get; set; }

        public int frequencyMs { get; set; }

    }

    public class EventTopics
    {
        public List<string> whitelist { get; set; }

        public EventTopics() { 
        
            // The list is created empty, so callers can add topics to it without a null check.
            this.whitelist= new List<string>();
        }
    }

    public class Webhooks
    {
        public List<Webhook> webhooks { get; set; }
    }

    public class WebhooksResponseData
    {
        public string status { get; set; }

        public Webhooks result { get; set; }
    }

    public class WebhookMessage
    {
       
        public string siteId { get; set; }
        public string type { get; set; }
        public DateTime time { get; set; }
        public List<Notification> notifications { get; set; }
    }

    public class Notification
    {
        public string siteId { get; set; }
        public string type { get; set; }
        public DateTime time { get; set; }
        public string id { get; set; }
        public Event @event { get; set; }
    }
    /// <summary>
    /// No explicit values, so HIGH is 0, MEDIUM 1 and LOW 2; reordering the members changes their
    /// numbers.
    /// </summary>
    public enum Verbosity
    {
        HIGH,
        MEDIUM,
        LOW
    }
    public enum QueryType
    {
        ACTIVE,
        TIME_RANGE,
        CONTINUE
    }
}
