/*
 * Defines the request and response shapes for the alarm, login and session calls and for the
 * wrapper bodies of the other calls. GalrarelClient serializes the request types with
 * System.Text.Json default options, so the lowercase property names become the JSON keys exactly
 * as written. Each response type pairs a status string with a typed result object, and the client
 * reads only result.
 */
using System;
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{
    public class Alarm
    {
        /// <summary>
        /// Alarm.state is a plain string, so this enum is not applied to it during deserialization.
        /// The enum only names three values as constants.
        /// </summary>
        public enum AlarmState
        {
            ACTIVE,
            ACKNOWLEDGED,
            PURGED
        }
        public string id { get; set; }
        public string name { get; set; }
        public string state { get; set; }
        public bool isAssignedToCurrentUser { get; set; }
        /// <summary>
        /// These DateTime fields are filled from the JSON. A missing key leaves DateTime's default
        /// value, not null.
        /// </summary>
        public DateTime timeOfLastStateChange { get; set; }
        public string type { get; set; }
        public List<string> associatedCameras { get; set; }
        public int priority { get; set; }
        public bool isNoteRequired { get; set; }
        public int missedTriggers { get; set; }
        public DateTime timeOfMostRecentAcknowledgement { get; set; }
        public DateTime timeOfMostRecentActivation { get; set; }
        public DateTime timeOfMostRecentPurge { get; set; }
        /// <summary>
        /// Pre- and post-recording durations are kept as raw strings, with no parsing into TimeSpan
        /// here.
        /// </summary>
        public string durationOfPreRecording { get; set; }
        public string durationOfPostRecording { get; set; }
        public List<string> digitalOutputsToActivate { get; set; }
    }

    public class Alarms
    {
        public List<Alarm> alarms { get; set; }
    }

    /// <summary>
    /// Sent as the login body. authorizationToken carries the nonce:time:hash string built by
    /// GalrarelClient.CreateToken.
    /// </summary>
    public class LoginData
    {
        public string username { get; set; }
        public string password { get; set; }
        public string clientName { get; set; }
        public string authorizationToken { get; set; }
    }

    public class LoginResponseData
    {
        public string status { get; set; }
        public SessionData result { get; set; }
    }

    public class SessionData
    {
        /// <summary>
        /// GalrarelClient stores this value as its session and sends it in the x-avg-session header
        /// of later calls.
        /// </summary>
        public string session { get; set; }
        public string externalUserId { get; set; }
        public string domainId { get; set; }
    }

    public class SessionTokenData
    {
        public string session { get; set; }
    }

    public class CommonRequestParams
    {
        public string session { get; set; }
    }

    public class AlarmsResponseData
    {
        public string status { get; set; }
        public Alarms result { get; set; }
    }

    public class CamerasRequestParams
    {
        public string session { get; set; }
        public string verbosity { get; set; }
    }

    public class CamerasResponseData
    {
        public string status { get; set; }
        public Cameras result { get; set; }
    }

    /// <summary>
    /// Body for the alarm PUT. The caller passes timestamp already formatted as text, and
    /// permission is always "NORMAL" as set in GalrarelClient.UpdateAlarm.
    /// </summary>
    public class UpdateAlarmData
    {
        public string session { get; set; }
        public string id { get; set; }
        public string action { get; set; }
        public string timestamp { get; set; }
        public string note { get; set; }
        public string permission { get; set; }
    }

    public class EventsRequestParams
    {
        public string session { get; set; }
        public string queryType { get; set; }
        public string serverId { get; set; }
    }

    public class EventsResponseData
    {
        public string status { get; set; }
        public Events result { get; set; }
    }

    public class ServerIdsResponseData
    {
        public string status { get; set; }
        public Servers result { get; set; }
    }

    public class CreateWebhookRequestParams
    {
        public string session { get; set; }
        public Webhook webhook { get; set; }
    }
}
