/*
 * Lists the activity kinds an analytic event can report, from object presence and movement through
 * counting, proximity and body temperature. Each member has a Display attribute whose Name equals
 * the member name and whose ResourceType is UIMessagesAndLabels. The shown text is therefore
 * looked up under that key in the resource class, not used literally. The members have no explicit
 * values, so they count up from 0 in declared order, and inserting or reordering members changes
 * the numbers they map to.
 */
using DorveBex.Common.Properties;
using System.ComponentModel.DataAnnotations;

namespace DorveBex.Common.Definitions
{
    public enum ActivityTypes
    {
        /// <summary>
        /// UNKNOWN is first with no explicit value, so it is 0 and is what an unassigned field of
        /// this type holds.
        /// </summary>
        [Display(Name = "UNKNOWN", ResourceType = typeof(UIMessagesAndLabels))]
        UNKNOWN,
        [Display(Name = "OBJECT_PRESENT", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_PRESENT,
        [Display(Name = "OBJECT_NOT_PRESENT", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_NOT_PRESENT,
        [Display(Name = "DIRECTION_VIOLATED", ResourceType = typeof(UIMessagesAndLabels))]
        DIRECTION_VIOLATED,
        [Display(Name = "OBJECT_LOITERING", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_LOITERING,
        [Display(Name = "OBJECT_STOPPED", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_STOPPED,
        [Display(Name = "OBJECT_ENTERS", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_ENTERS,
        [Display(Name = "OBJECT_LEAVES", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_LEAVES,
        [Display(Name = "OBJECT_CROSSES_BEAM", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_CROSSES_BEAM,
        [Display(Name = "OBJECT_COUNTING_ENTER", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_COUNTING_ENTER,
        [Display(Name = "OBJECT_COUNTING_EXIT", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECT_COUNTING_EXIT,
        [Display(Name = "OBJECTS_TOO_CLOSE", ResourceType = typeof(UIMessagesAndLabels))]
        OBJECTS_TOO_CLOSE,
        [Display(Name = "PERSON_ABNORMALLY_LOW_TEMPERATURE", ResourceType = typeof(UIMessagesAndLabels))]
        PERSON_ABNORMALLY_LOW_TEMPERATURE,
        [Display(Name = "PERSON_ELEVATED_TEMPERATURE", ResourceType = typeof(UIMessagesAndLabels))]
        PERSON_ELEVATED_TEMPERATURE,
        [Display(Name = "PERSON_NORMAL_TEMPERATURE", ResourceType = typeof(UIMessagesAndLabels))]
        PERSON_NORMAL_TEMPERATURE
    }
}
