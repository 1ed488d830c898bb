/*
 * Holds the event search results that GalrarelClient collects across pages, servers and cameras,
 * plus the nested alarm-trigger and id types. Event is the flat record returned in each page.
 * Event2 and the low/high/unsigned id types describe a more nested form of event. Fields typed
 * object keep their raw JSON, since System.Text.Json fills object properties with JsonElement
 * values.
 */
using System;
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{
    public class Event
    {
        public string alarmId { get; set; }
        public string alarmName { get; set; }
        public AlarmTrigger alarmTrigger { get; set; }
        public RootAlarmId rootAlarmId { get; set; }
        public string thisId { get; set; }
        /// <summary>
        /// timestamp is deserialized as a DateTime. eventTriggerTime is typed object and keeps its
        /// raw JSON form.
        /// </summary>
        public DateTime timestamp { get; set; }
        public string originatingEventId { get; set; }
        public string originatingServerName { get; set; }
        public string type { get; set; }
        public string originatingServerId { get; set; }
        public string analyticEventName { get; set; }
        public string area { get; set; }
        public string activity { get; set; }
        public object eventTriggerTime { get; set; }
        public string cameraId { get; set; }
        public string linkedEventId { get; set; }
        public string location { get; set; }
        public Geolocation geolocation { get; set; }
        public List<string> cameraIds { get; set; }
        public List<string> entityIds { get; set; }
    }

    public class AlarmTrigger
    {
        public string alarmId { get; set; }
        public object timestamp { get; set; }
        public string triggerType { get; set; }
        public TriggerEvent triggerEvent { get; set; }
        public TriggerManualUser triggerManualUser { get; set; }
    }

    public class ClassifiedObject
    {
        public object objectId { get; set; }
        public int objectSubclass { get; set; }
    }

    public class DeviceGid
    {
        public string id { get; set; }
        public string serverId { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// The nested form of an event. The analytics-start payload uses JsonPropertyName because its
    /// key begins with a dot and contains other dots, which a C# property name cannot hold.
    /// </summary>
    public class Event2
    {
        public object thisId { get; set; }
        public LinkedEventId linkedEventId { get; set; }
        public EventTriggerTime timestamp { get; set; }
        public string eventType { get; set; }
        public OriginatingServerGid originatingServerGid { get; set; }
        public OriginatingEventId originatingEventId { get; set; }
        public string originatingServerName { get; set; }
        public Location location { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName(".Pb.CmnSys.Events.eventDeviceAnalyticsStart")]
        public PbCmnSysEventsEventDeviceAnalyticsStart PbCmnSysEventseventDeviceAnalyticsStart { get; set; }
    }

    /// <summary>
    /// EventTriggerTime, LinkedEventId and OriginatingEventId share the same low, high and unsigned
    /// fields but are separate types. Nothing here combines the parts into one number.
    /// </summary>
    public class EventTriggerTime
    {
        public int low { get; set; }
        public int high { get; set; }
        public bool unsigned { get; set; }
    }



    /// <summary>
    /// Location.geoLocation uses this class. Event.geolocation refers to Geolocation, which differs
    /// in case and is therefore a different type in C#.
    /// </summary>
    public class GeoLocation
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }



    public class LinkedEventId
    {
        public int low { get; set; }
        public int high { get; set; }
        public bool unsigned { get; set; }
    }

    public class Location
    {
        public string locationName { get; set; }
        public GeoLocation geoLocation { get; set; }
    }


    public class OriginatingEventId
    {
        public int low { get; set; }
        public int high { get; set; }
        public bool unsigned { get; set; }
    }

    /// <summary>
    /// Identifies the originating server of an Event2 by id and type. The flat Event carries
    /// originatingServerId as a plain string instead.
    /// </summary>
    public class OriginatingServerGid
    {
        public string id { get; set; }
        public string type { get; set; }
    }
}
