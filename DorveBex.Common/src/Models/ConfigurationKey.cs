/*
 * Numbered keys, starting at 1, for last-checked times of alarms, commands and analytics events.
 */
namespace DorveBex.Common.Models
{
    public enum ConfigurationKey
    {
        LastTimeAlarmEventsChecked = 1,
        LastTimeTriggeredCommandsChecked = 2,
        LastTimeTriggeredAnalitycsEventsChecked = 3
    }
}
