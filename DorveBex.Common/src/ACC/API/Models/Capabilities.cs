/*
 * Declares the nested parts shared by camera and entity records and the entity result wrappers.
 * Capabilities groups feature names by category as string lists. ConnectionStatus and DateTimeZone
 * are plain value holders. Entity repeats most Camera fields and adds type and deviceName.
 * EntitiesResponseData follows the same status-plus-result shape as the other response types.
 */
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{


    public class Capabilities
    {
        /// <summary>
        /// Each category is a list of capability names as strings. A category missing from the JSON
        /// stays null instead of becoming an empty list.
        /// </summary>
        public List<string> general { get; set; }
        public List<string> ptz { get; set; }
        public List<string> network { get; set; }
        public List<string> compression { get; set; }
        public List<string> mjpeg { get; set; }
        public List<string> h264 { get; set; }
        public List<string> acquisition { get; set; }
        public List<string> exposure { get; set; }
        public List<string> motion { get; set; }
        public List<string> digitalIo { get; set; }
        public List<string> audio { get; set; }
        public List<string> speaker { get; set; }
        public List<string> analytic { get; set; }
        public List<string> streamRecording { get; set; }
        public List<string> profileRecording { get; set; }
    }

    public class ConnectionStatus
    {
        public bool isConnectable { get; set; }
        public string state { get; set; }
        public List<string> errorFlags { get; set; }
        /// <summary>
        /// Filled from JSON. When the key is missing it keeps DateTime's default value.
        /// </summary>
        public System.DateTime startTime { get; set; }
    }



    /// <summary>
    /// The std fields and the dst fields each describe one transition by month, week, day, hour,
    /// minute and bias. utcOffset and timezone give the base zone.
    /// </summary>
    public class DateTimeZone
    {
        public int utcOffset { get; set; }
        public string timezone { get; set; }
        public int stdMonth { get; set; }
        public int stdWeek { get; set; }
        public int stdDay { get; set; }
        public int stdHour { get; set; }
        public int stdMinute { get; set; }
        public int stdBias { get; set; }
        public int dstMonth { get; set; }
        public int dstWeek { get; set; }
        public int dstDay { get; set; }
        public int dstHour { get; set; }
        public int dstMinute { get; set; }
        public int dstBias { get; set; }
    }


    /// <summary>
    /// An entity record returned by the entities call. It shares most fields with Camera but has no
    /// ptzInfo, recordedData or default size.
    /// </summary>
    public class Entity
    {
        public string id { get; set; }
        public string name { get; set; }
        public string location { get; set; }
        public string apiType { get; set; }
        public bool available { get; set; }
        public int connectionFailoverLevel { get; set; }
        public string connectionState { get; set; }
        public DateTimeZone dateTimeZone { get; set; }
        public FirmwareUpgradeStatus firmwareUpgradeStatus { get; set; }
        public string firmwareVersion { get; set; }
        public string ipAddress { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
        public int operatingPriority { get; set; }
        public string physicalAddress { get; set; }
        public string serial { get; set; }
        public string serverId { get; set; }
        public string timezone { get; set; }
        public string type { get; set; }
        public bool active { get; set; }
        /// <summary>
        /// Typed object, so System.Text.Json stores whatever JSON value arrives, such as a number
        /// or a string, as a JsonElement.
        /// </summary>
        public object logicalId { get; set; }
        public Geolocation geolocation { get; set; }
        public string perspective { get; set; }
        public bool enableClientDewarping { get; set; }
        /// <summary>
        /// Links are kept untyped here, so each item becomes a JsonElement instead of a Link.
        /// </summary>
        public List<object> links { get; set; }
        public Capabilities capabilities { get; set; }
        public bool connected { get; set; }
        public ConnectionStatus connectionStatus { get; set; }
        public string deviceName { get; set; }
    }

    public class Entities
    {
        public List<Entity> entities { get; set; }
    }

    public class EntitiesResponseData
    {
        public string status { get; set; }
        public Entities result { get; set; }
    }
}
