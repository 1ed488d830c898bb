/*
 * Models a panel, area or zone whose state is held in boolean flags such as Armed, Alarmed and
 * Isolated. UpdateStatus turns those flags into a single StatusType. It does this through
 * GetCurrentStatus, which picks a per-kind rule from Type. GetEvent then compares the old and new
 * status to choose the AVEvent to report. Callers set the flags first and then call UpdateStatus,
 * which overwrites Status. Status is never meant to be assigned by hand.
 */
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorveBex.Common.Models
{
    public class Item : IItem
    {
        [Key]
        public int Id { get; set; }

        [Display(Name = "LBL_CUSTOM_ID", ResourceType = typeof(UIMessagesAndLabels))]
        public int CustomId { get; set; }

        public Guid Guid { get; set; }
        public Guid MapItemGuid { get; set; }

        public int ServerId { get; set; }
        public string CameraId { get; set; }

        /// <summary>
        /// The property is nullable, but the constructor sets it to 0. A fresh item therefore
        /// reports 0 from GetAlarmId, the same as a null value would.
        /// </summary>
        [Display(Name = "LBL_ASSOCIATED_ALARM", ResourceType = typeof(UIMessagesAndLabels))]
        public int? AssociatedAlarmId { get; set; }

        public int ParentId { get; set; }

        [Display(Name = "LBL_TYPE", ResourceType = typeof(UIMessagesAndLabels))]
        public ItemKind Type { get; set; }

        [Display(Name = "LBL_CUSTOM_KIND", ResourceType = typeof(UIMessagesAndLabels))]
        public Definitions.ZoneTypes CustomKind { get; set; }

        [Display(Name = "LBL_NAME", ResourceType = typeof(UIMessagesAndLabels))]
        public string Name { get; set; }

        [Display(Name = "LBL_DESCRIPTION", ResourceType = typeof(UIMessagesAndLabels))]
        public string Description { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at Unknown, the first member of
        /// StatusType.
        /// </summary>
        public StatusType Status { get; set; }

        [Display(Name = "LBL_ARM_ON_PARTIAL_ARM", ResourceType = typeof(UIMessagesAndLabels))]
        public bool ArmOnPartialArm { get; set; }

        [Display(Name = "LBL_ARM_DELAY_SECONDS", ResourceType = typeof(UIMessagesAndLabels))]
        public int ArmDelaySeconds { get; set; }

        [Display(Name = "LBL_ACTIVITY_TYPE", ResourceType = typeof(UIMessagesAndLabels))]
        public int ActivityType { get; set; }

        /// <summary>
        /// These flags are the inputs read by the Get*Status methods; Enabled defaults to true and
        /// the others to false.
        /// </summary>
        public bool Enabled { get; set; }
        public bool Active { get; set; }
        public bool Alarmed { get; set; }
        public bool Armed { get; set; }
        public bool Prearmed { get; set; }
        public bool PartialArmed { get; set; }
        public bool Inhibited { get; set; }
        public bool Isolated { get; set; }
        public bool AlarmConfirmed { get; set; }
        public bool UpdatedInMap { get; set; }
        public Dictionary<string, string> Properties { get; set; }

        public Item()
        {
            Id = 0;
            CustomId = 0;
            Guid = Guid.Empty;
            MapItemGuid = Guid.Empty;
            ServerId = 0;
            CameraId = string.Empty;
            AssociatedAlarmId = 0;
            ParentId = 0;
            Type = ItemKind.Unknown;
            Name = string.Empty;
            Description = string.Empty;
            Enabled = true;
            ArmOnPartialArm = false;
            ArmDelaySeconds = 0;
            // Starting as confirmed keeps a newly armed zone at Armed; false would make
            // GetZoneStatus report Alarm.
            AlarmConfirmed = true;
            UpdatedInMap = false;
            Properties = new Dictionary<string, string>();
        }

        public enum ItemKind 
        { 
            [Display(Name = "LBL_UNKNOWN", ResourceType = typeof(UIMessagesAndLabels))]
            Unknown, 
            [Display(Name = "LBL_PANEL", ResourceType = typeof(UIMessagesAndLabels))]
            Panel, 
            [Display(Name = "LBL_AREA", ResourceType = typeof(UIMessagesAndLabels))]
            Area, 
            [Display(Name = "LBL_ZONE", ResourceType = typeof(UIMessagesAndLabels))]
            Zone 
        }

        public enum PropertyKeys 
        { 
            LastArmCommandType, 
            LastArmCommandTime, 
            LastAlarmTime 
        }

        public enum StatusType
        {
            Unknown,
            Normal,
            Active,
            Alarm,
            Armed,
            Prearmed,
            Partial,
            Inhibited,
            Isolated,
            Disabled,
            Connection
        }
    
        /// <summary>
        /// Returns 0 when no alarm is associated, so 0 cannot be told apart from a missing id.
        /// </summary>
        public int GetAlarmId()
        {
            if (AssociatedAlarmId.HasValue)
                return AssociatedAlarmId.Value;
            
            return 0;
        }

        /// <summary>
        /// Saves the previous status before recomputing it, so GetEvent can see the transition. The
        /// return value and the event can disagree. For example, Normal to Active returns true but
        /// gives AVEvent.None, because GetEvent has no rule for that change.
        /// </summary>
        public bool UpdateStatus(out CommonDefinitions.AVEvent avEvent)
        {
            StatusType oldStatus = Status;
            Status = GetCurrentStatus();
            avEvent = GetEvent(oldStatus);

            return (Status != oldStatus);
        }

        /// <summary>
        /// Maps an old-to-new status pair to one event; an unchanged status always gives None.
        /// </summary>
        public CommonDefinitions.AVEvent GetEvent(StatusType oldStatus)
        {
            if (Status == oldStatus)
                return CommonDefinitions.AVEvent.None;

            // The order of these checks decides overlapping cases. Isolated to Alarm gives Alarm
            // rather than Reintegrated. Alarm to Isolated gives AlarmRecover rather than Isolated.
            if (Status == StatusType.Alarm)
                return CommonDefinitions.AVEvent.Alarm;
            else if (oldStatus == StatusType.Alarm)
                return CommonDefinitions.AVEvent.AlarmRecover;
            else if (Status == StatusType.Armed && oldStatus == StatusType.Normal)
                return CommonDefinitions.AVEvent.Armed;
            else if (Status == StatusType.Normal && oldStatus == StatusType.Armed)
                return CommonDefinitions.AVEvent.Disarmed;
            else if (Status == StatusType.Isolated || Status == StatusType.Inhibited)
                return CommonDefinitions.AVEvent.Isolated;
            else if ((oldStatus == StatusType.Isolated || oldStatus == StatusType.Inhibited) &&
                        Status != StatusType.Isolated && Status != StatusType.Inhibited)
                return CommonDefinitions.AVEvent.Reintegrated;

            return CommonDefinitions.AVEvent.None;
        }

        private StatusType GetCurrentStatus()
        {
            StatusType currentStatus = StatusType.Unknown;

            // Disabled takes precedence over every flag and over Type.
            if (!this.Enabled)
                return StatusType.Disabled;

            // An item whose Type is Unknown has no matching case and stays Unknown even when it is
            // enabled.
            switch (this.Type)
            {
                case ItemKind.Panel:
                    currentStatus = this.GetPanelStatus();
                    break;
                case ItemKind.Area:
                    currentStatus = this.GetAreaStatus();
                    break;
                case ItemKind.Zone:
                    currentStatus = this.GetZoneStatus();
                    break;
            }

            return currentStatus;
        }

        /// <summary>
        /// The priority is Alarm, then Armed, then Partial, then Prearmed, then Normal. A panel
        /// with both Armed and PartialArmed set reports Armed. The Isolated, Inhibited and Active
        /// flags are ignored here.
        /// </summary>
        private StatusType GetPanelStatus()
        {
            if (this.Alarmed)
                return StatusType.Alarm;

            if (this.Armed)
                return StatusType.Armed;

            if (this.PartialArmed)
                return StatusType.Partial;

            if (this.Prearmed)
                return StatusType.Prearmed;

            return StatusType.Normal;
        }

        /// <summary>
        /// This uses the same priority as GetPanelStatus, so an area and a panel with identical
        /// flags get the same status.
        /// </summary>
        private StatusType GetAreaStatus()
        {
            if (this.Alarmed)
                return StatusType.Alarm;

            if (this.Armed)
                return StatusType.Armed;

            if (this.PartialArmed)
                return StatusType.Partial;

            if (this.Prearmed)
                return StatusType.Prearmed;

            return StatusType.Normal;
        }

        /// <summary>
        /// Isolated wins over Inhibited, and both win over arming. An Alarmed zone that is not
        /// armed reports Active or Normal, not Alarm.
        /// </summary>
        private StatusType GetZoneStatus()
        {
            if (this.Isolated)
                return StatusType.Isolated;

            if (this.Inhibited)
                return StatusType.Inhibited;

            if (this.Armed)
            {
                // An armed zone whose alarm has not been confirmed still reports Alarm after
                // Alarmed clears.
                if (this.Alarmed || !this.AlarmConfirmed)
                    return StatusType.Alarm;

                return StatusType.Armed;
            }

            // Active is reported only for unarmed zones; an armed, active zone without an alarm
            // reads Armed.
            if (this.Active)
                return StatusType.Active;

            return StatusType.Normal;
        }
    }
}
