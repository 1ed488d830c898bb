/*
 * Numbers the zone rule kinds for video analytics. Each member has a Display attribute whose Name
 * is a key into the UIMessagesAndLabels resources. Values are explicit, from 1 to 32, so none is
 * 0, and a default ZoneTypes value matches no member. Because the values are written out,
 * reordering the lines leaves the numbers unchanged, but a new member needs a number not already
 * used. Values 1 to 27 form nine groups of three, one group per rule, each split into a car, a
 * person and a combined car-and-person variant.
 */
using DorveBex.Common.Models;
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;

namespace DorveBex.Common.Definitions
{
    public enum ZoneTypes
    {
        /// <summary>
        /// Within every three-value group, the group's first value plus 2 is the combined
        /// car-and-person variant. For example, the cross group starts at 7, and 7 + 2 = 9 is
        /// OBJECT_CROSS_CAR_PERSON.
        /// </summary>
        [Display(Name = "OBJECT_ENTER_ZONE_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ZONE_CAR = 1,
        [Display(Name = "OBJECT_ENTER_ZONE_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ZONE_PERSON = 2,
        [Display(Name = "OBJECT_ENTER_ZONE_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ZONE_CAR_PERSON = 3,

        [Display(Name = "OBJECT_AROUND_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_AROUND_CAR = 4,
        [Display(Name = "OBJECT_AROUND_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_AROUND_PERSON = 5,
        [Display(Name = "OBJECT_AROUND_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_AROUND_CAR_PERSON = 6,

        [Display(Name = "OBJECT_CROSS_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_CROSS_CAR = 7,
        [Display(Name = "OBJECT_CROSS_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_CROSS_PERSON = 8,
        [Display(Name = "OBJECT_CROSS_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_CROSS_CAR_PERSON = 9,

        [Display(Name = "OBJECT_ENTER_APPEAR_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_APPEAR_CAR = 10,
        [Display(Name = "OBJECT_ENTER_APPEAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_APPEAR_PERSON = 11,
        [Display(Name = "OBJECT_ENTER_APPEAR_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_APPEAR_CAR_PERSON = 12,

        /// <summary>
        /// This group puts the person variant first, so 13 is person and 14 is car. In every other
        /// group the first value is car, so the offset within a group does not pick the same object
        /// kind here as elsewhere.
        /// </summary>
        [Display(Name = "OBJECT_MISSING_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_MISSING_PERSON = 13,
        [Display(Name = "OBJECT_MISSING_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_MISSING_CAR = 14,
        [Display(Name = "OBJECT_MISSING_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_MISSING_CAR_PERSON = 15,

        [Display(Name = "OBJECT_ENTER_ROI_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ROI_CAR = 16,
        [Display(Name = "OBJECT_ENTER_ROI_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ROI_PERSON = 17,
        [Display(Name = "OBJECT_ENTER_ROI_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTER_ROI_CAR_PERSON = 18,

        [Display(Name = "OBJECT_OUT_ROI_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_OUT_ROI_CAR = 19,
        [Display(Name = "OBJECT_OUT_ROI_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_OUT_ROI_PERSON = 20,
        [Display(Name = "OBJECT_OUT_ROI_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_OUT_ROI_CAR_PERSON = 21,

        [Display(Name = "OBJECT_STOP_ZONE_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_STOP_ZONE_CAR = 22,
        [Display(Name = "OBJECT_STOP_ZONE_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_STOP_ZONE_PERSON = 23,
        [Display(Name = "OBJECT_STOP_ZONE_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_STOP_ZONE_CAR_PERSON = 24,

        [Display(Name = "OBJECT_WRONG_DIRECTION_CAR", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_WRONG_DIRECTION_CAR = 25,
        [Display(Name = "OBJECT_WRONG_DIRECTION_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_WRONG_DIRECTION_PERSON = 26,
        [Display(Name = "OBJECT_WRONG_DIRECTION_CAR_PERSON", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_WRONG_DIRECTION_CAR_PERSON = 27,

        /// <summary>
        /// From 28 to 32 each member stands alone, with no car, person or combined split.
        /// </summary>
        [Display(Name = "OBJECT_SMART_MOTION", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_SMART_MOTION = 28,
        [Display(Name = "MANIPULATION", ResourceType = typeof(UIMessagesAndLabels))]
        MANIPULATION = 29,
        /// <summary>
        /// The three crowd members sit at 30, 31 and 32, after the single manipulation value at 29.
        /// </summary>
        [Display(Name = "CROWD_SIZE", ResourceType = typeof(UIMessagesAndLabels))]
        CROWD_SIZE = 30,
        [Display(Name = "CROWD_UNUSUAL_GROW", ResourceType = typeof(UIMessagesAndLabels))]
        CROWD_UNUSUAL_GROW = 31,
        [Display(Name = "CROWD_UNUSUAL_SIZE", ResourceType = typeof(UIMessagesAndLabels))]
        CROWD_UNUSUAL_SIZE = 32
    }
}
