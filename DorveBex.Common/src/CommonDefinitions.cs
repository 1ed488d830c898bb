namespace DorveBex.Common
{
    /// <summary>
    /// Enums shared by the engine, the map commands and the Lenel translation.
    /// </summary>
    public static class CommonDefinitions
    {
        /// <summary>
        /// Item status events. Each Lenel name has the value of the event it reports, since queued
        /// event ids are turned into Lenel codes.
        /// </summary>
        public enum AVEvent
        {
            None = 0,
            Alarm,
            AlarmRecover,
            Armed,
            Disarmed,
            Isolated,
            Reintegrated,
            AreaAlarmed = Alarm,
            AreaAlarmCleared = AlarmRecover,
            AreaArmed = Armed,
            AreaDisarmed = Disarmed,
            ZoneDisabled = Isolated,
            ZoneEnabled = Reintegrated
        }

        public enum MapItemTypes
        {
            VPanel,
            VArea,
            VZone
        }

        public enum PanelCommand
        {
            Arm,
            ArmTimed,
            ArmForced,
            ArmPartial,
            Disarm
        }

        public enum AreaCommand
        {
            Arm,
            ArmTimed,
            ArmForced,
            ArmPartial,
            Disarm
        }

        public enum ZoneCommand
        {
            Inhibit,
            Isolate,
            Reintegrate,
            Enable,
            Disable
        }
    }
}
