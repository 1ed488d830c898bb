/*
 * Holds the camera record returned by the cameras call, plus the Link, PtzInfo and Cameras helper
 * types it uses. Cameras is the result wrapper whose list GalrarelClient returns. Each camera's id
 * is used as a deviceIds filter in per-camera event searches.
 */
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{
    public class Camera
    {
        /// <summary>
        /// Passed as the deviceIds value when GalrarelClient searches events for a single camera.
        /// </summary>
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
        public bool active { get; set; }
        /// <summary>
        /// Read as a 64-bit integer here. In Entity the same field is typed object.
        /// </summary>
        public long logicalId { get; set; }
        public Geolocation geolocation { get; set; }
        public string perspective { get; set; }
        public bool enableClientDewarping { get; set; }
        /// <summary>
        /// Links are typed here with source and target ids. Entity keeps its links as untyped
        /// objects.
        /// </summary>
        public List<Link> links { get; set; }
        public Capabilities capabilities { get; set; }
        public bool connected { get; set; }
        public ConnectionStatus connectionStatus { get; set; }
        public PtzInfo ptzInfo { get; set; }
        public bool recordedData { get; set; }
        public int defaultWidth { get; set; }
        public int defaultHeight { get; set; }
    }

    public class Link
    {
        public string type { get; set; }
        public string id { get; set; }
        public string source { get; set; }
        public string target { get; set; }
    }

    public class PtzInfo
    {
        public List<string> capabilities { get; set; }
    }

    public class Cameras
    {
        public List<Camera> cameras { get; set; }
    }



}
