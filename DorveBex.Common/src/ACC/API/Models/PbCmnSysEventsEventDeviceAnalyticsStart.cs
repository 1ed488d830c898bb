/*
 * Data holder for a device analytics start: the device, the named analytic event, its area and
 * activity, the classified objects and the trigger time.
 */
using System.Collections.Generic;

namespace DorveBex.Common.ACC.API.Models
{
    public class PbCmnSysEventsEventDeviceAnalyticsStart
    {
        public List<object> targetIdsDeprecated { get; set; }
        public List<ClassifiedObject> classifiedObjects { get; set; }
        public DeviceGid deviceGid { get; set; }
        public string analyticEventName { get; set; }
        public string area { get; set; }
        public string activity { get; set; }
        public EventTriggerTime eventTriggerTime { get; set; }
    }
}
