/*
 * Holds a copy of an Item as a separate record type, with the same identity, configuration and
 * live-state fields plus a string dictionary of plugin properties. One constructor builds an empty
 * record with set defaults, and another copies an Item field by field. ConvertTo builds an Item
 * back from the record. Both copy paths give Properties a new dictionary instance, so the record
 * and the Item never share one.
 */
using DorveBex.Common.Definitions;
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;

namespace DorveBex.Common.Models
{
    public class Item_Deleted : IItem
    {
        /// <summary>
        /// Marked as the key through DataAnnotations. The Item copy constructor leaves it at 0,
        /// while ConvertTo carries it over to the new Item.
        /// </summary>
        [Key] public int Id { get; set; }

        public Guid Guid { get; set; } //GUID
        public Guid MapItemGuid { get; set; }      //To control presence on map records
        public int ServerId { get; set; }
        public string CameraId { get; set; } //Reference to the original camera, until the item is generated          
        [Display(Name = "LBL_ASSOCIATED_ALARM", ResourceType = typeof(UIMessagesAndLabels))]
        public int? AssociatedAlarmId { get; set; } //Reference to alarm especific entrance in case the sensor was alarmed
        public int ParentId { get; set; }
        [Display(Name = "LBL_TYPE", ResourceType = typeof(UIMessagesAndLabels))]
        public Item.ItemKind Type { get; set; }        
        [Display(Name = "LBL_CUSTOM_KIND", ResourceType = typeof(UIMessagesAndLabels))]
        public ZoneTypes CustomKind { get; set; } //Using only When the item is a Zone
        [Display(Name = "LBL_NAME", ResourceType = typeof(UIMessagesAndLabels))]
        public string Name { get; set; }
        [Display(Name = "LBL_DESCRIPTION", ResourceType = typeof(UIMessagesAndLabels))]
        public string Description { get; set; }
        public Item.StatusType Status { get; set; }
        [Display(Name = "LBL_ARM_ON_PARTIAL_ARM", ResourceType = typeof(UIMessagesAndLabels))]
        public bool ArmOnPartialArm { get; set; }       
        [Display(Name = "LBL_ARM_DELAY_SECONDS", ResourceType = typeof(UIMessagesAndLabels))]
        public int ArmDelaySeconds { get; set; }        
        [Display(Name = "LBL_ACTIVITY_TYPE", ResourceType = typeof(UIMessagesAndLabels))]
        public int ActivityType { get; set; }
        public bool Active { get; set; }
        public bool Alarmed { get; set; }
        public bool Armed { get; set; }
        public bool Prearmed { get; set; }
        public bool PartialArmed { get; set; }
        public bool Inhibited { get; set; }
        public bool Isolated { get; set; }
        public bool AlarmConfirmed { get; set; }
        public bool UpdatedInMap { get; set; }

        // Properties that may vary depending on the plugin being used
        public Dictionary<string, string> Properties { get; set; }

        
        /// <summary>
        /// Strings start empty rather than null, Guids start as Guid.Empty and Type starts as
        /// Unknown. CustomKind, Status, ActivityType and the state flags are not assigned, so they
        /// keep their type defaults (0 or false).
        /// </summary>
        public Item_Deleted()
        {
            Id = 0;
            Guid = Guid.Empty;
            MapItemGuid = Guid.Empty;
            ServerId = 0;
            CameraId = string.Empty;
            // The nullable alarm reference starts at 0, not null.
            AssociatedAlarmId = 0;
            ParentId = 0;
            Type = Item.ItemKind.Unknown;
            Name = string.Empty;
            Description = string.Empty;
            ArmOnPartialArm = false;
            ArmDelaySeconds = 0;
            // AlarmConfirmed is the only bool property that starts true.
            AlarmConfirmed = true;
            UpdatedInMap = false;

            Properties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies every field of the given Item except Id, which stays 0. A null item throws
        /// NullReferenceException at the first read.
        /// </summary>
        public Item_Deleted(Item item)
        {            
            Guid = item.Guid;
            MapItemGuid = item.MapItemGuid;
            ServerId = item.ServerId;
            CameraId = item.CameraId;
            AssociatedAlarmId = item.AssociatedAlarmId;
            ParentId = item.ParentId;
            Type = item.Type;
            Name = item.Name;
            Description = item.Description;
            CustomKind = item.CustomKind;
            Status = item.Status;
            ArmOnPartialArm = item.ArmOnPartialArm;
            ArmDelaySeconds = item.ArmDelaySeconds;
            ActivityType = item.ActivityType;
            Active = item.Active;
            Alarmed = item.Alarmed;
            Armed = item.Armed;
            Prearmed = item.Prearmed;
            PartialArmed = item.PartialArmed;
            Inhibited = item.Inhibited;
            Isolated = item.Isolated;
            AlarmConfirmed = item.AlarmConfirmed;
            UpdatedInMap = item.UpdatedInMap;
            // Later edits to the Item's Properties do not reach this record. If item.Properties is
            // null, the Dictionary constructor throws ArgumentNullException.
            Properties = new Dictionary<string, string>(item.Properties);
        }

        /// <summary>
        /// Sets only Id, the identity and name fields, the arming settings, AlarmConfirmed,
        /// UpdatedInMap and a copied Properties. CustomKind, Status, ActivityType and the Active,
        /// Alarmed, Armed, Prearmed, PartialArmed, Inhibited and Isolated flags get whatever Item's
        /// own initialization gives them. A round trip from Item through this record and back does
        /// not carry those values over.
        /// </summary>
        public Item ConvertTo()
        {
            return new Item
            {                
                Id = Id,
                Guid = Guid,
                MapItemGuid = MapItemGuid,
                ServerId = ServerId,
                CameraId = CameraId,
                AssociatedAlarmId = AssociatedAlarmId,
                ParentId = ParentId,
                Type = Type,
                Name = Name,
                Description = Description,
                ArmOnPartialArm = ArmOnPartialArm,
                ArmDelaySeconds = ArmDelaySeconds,
                AlarmConfirmed= AlarmConfirmed,
                UpdatedInMap= UpdatedInMap,
                Properties = new Dictionary<string, string>(Properties)
            };
        }
    }
}
