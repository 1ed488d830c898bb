using System;
using System.Collections.Generic;

namespace DorveBex.Common.Models
{
    /// <summary>
    /// Shared shape of a monitored map item, so code can handle every kind through Type.
    /// </summary>
    public interface IItem
    {
        int Id { get; set; }
        Guid Guid { get; set; }
        Guid MapItemGuid { get; set; }
        int ServerId { get; set; }
        string CameraId { get; set; }
        /// <summary>
        /// Null when no alarm is linked to the item.
        /// </summary>
        int? AssociatedAlarmId { get; set; }
        int ParentId { get; set; }
        Item.ItemKind Type { get; set; }

        //Common Item Properties
        string Name { get; set; }
        string Description { get; set; }
        bool ArmOnPartialArm { get; set; }
        int ArmDelaySeconds { get; set; }
        bool AlarmConfirmed { get; set; }

        /// <summary>
        /// A flag to indicate that the item metadata needs to be updated from the ACC
        /// </summary>
        bool UpdatedInMap { get; set; }
        /// <summary>
        /// Free-form key-value data beyond the fixed fields; keys must be unique within an item.
        /// </summary>
        Dictionary<string, string> Properties { get; set; }
    }
}
