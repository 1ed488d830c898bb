/*
 * Applies a command string to an item in a tree of items and saves the outcome. ExecuteCommand
 * picks a handler by item type. Each handler parses the string into its own command enum and calls
 * shared helpers that load an item's children from dbContext.Items by ParentId and recurse until
 * an item has no children. Arm and ArmTimed stop at a child with Active status unless Arm is
 * forced, and they report why through the out message. The helpers only change loaded entities;
 * ExecuteCommand saves them once at the end, so a caller using a helper directly must call
 * SaveChanges itself.
 */
using System;
using static DorveBex.Common.CommonDefinitions;
using Microsoft.EntityFrameworkCore;
using DorveBex.Common.Models;
using DorveBex.Common.Data;
using DorveBex.Common.Properties;

namespace DorveBex.Common.Commands
{
    public static class AvExecuteCommand
    {
        public static void ExecuteCommand(AvmDbContext dbContext, Item item, string command, out string message)
        {
            message = string.Empty;

            // Zones give no message because ExecuteZoneCommand only flips flags; other types are
            // left unchanged.
            switch (item.Type)
            {
                case Item.ItemKind.Panel:
                    ExecutePanelCommand(dbContext, item, command, out message);
                    break;
                case Item.ItemKind.Area:
                    ExecuteAreaCommand(dbContext, item, command, out message);
                    break;
                case Item.ItemKind.Zone:
                    ExecuteZoneCommand(item, command);
                    break;
                default:
                    break;
            }

            // This runs even when the command did not parse or arming failed, so flags and
            // properties already written, such as LastArmCommandTime, are saved too.
            dbContext.SaveChanges();
            
        }
        public static void ExecutePanelCommand(AvmDbContext dbContext, Item item, string command, out string message)
        {
            message = string.Empty;

            // An unknown command name returns with no change and an empty message.
            if (!Enum.TryParse(command, out PanelCommand commandEnum))
                return;

            switch (commandEnum)
            {
                case PanelCommand.Arm:
                    Arm(dbContext, new List<Item> { item }, out message);
                    break;
                case PanelCommand.ArmTimed:
                    ArmTimed(dbContext, new List<Item> { item }, out message);
                    break;
                case PanelCommand.ArmForced:
                    // ArmForced reuses Arm with forced set, which inhibits active children instead
                    // of refusing.
                    Arm(dbContext, new List<Item> { item }, out message, true);
                    break;
                case PanelCommand.ArmPartial:
                    ArmPartial(dbContext, item, out message);
                    break;
                case PanelCommand.Disarm:
                    Disarm(dbContext, new List<Item> { item });
                    break;
                default:
                    break;
            }
        }

        public static void ExecuteAreaCommand(AvmDbContext dbContext, Item item, string command, out string message)
        {
            message = string.Empty;

            if (!Enum.TryParse(command, out AreaCommand commandEnum))
                return;

            switch (commandEnum)
            {
                case AreaCommand.Arm:
                    Arm(dbContext, new List<Item> { item }, out message);
                    break;
                case AreaCommand.ArmTimed:
                    ArmTimed(dbContext, new List<Item> { item }, out message);
                    break;
                case AreaCommand.ArmForced:
                    Arm(dbContext, new List<Item> { item }, out message, true);
                    break;
                case AreaCommand.ArmPartial:
                    ArmPartial(dbContext, item, out message);
                    break;
                case AreaCommand.Disarm:
                    Disarm(dbContext, new List<Item> { item });
                    break;
                default:
                    break;
            }
        }

        public static void ExecuteZoneCommand(Item item, string command)
        {
            if (!Enum.TryParse(command, out ZoneCommand commandEnum))
                return;

            switch (commandEnum)
            {
                case ZoneCommand.Inhibit:
                    item.Inhibited = true;
                    break;
                // Isolate and Disable both set Isolated, and Inhibit only sets Inhibited;
                // Reintegrate or Enable clears both.
                case ZoneCommand.Isolate:
                case ZoneCommand.Disable:
                    item.Isolated = true;
                    break;
                case ZoneCommand.Reintegrate:
                case ZoneCommand.Enable:
                    item.Inhibited = item.Isolated = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Arms each item only after recursively arming its children, so leaves are armed first (an
        /// empty child list returns true) and the parent last. Example: an area with zones Z1,
        /// which is idle, and Z2, whose status is Active. Unforced, Z2 blocks: the call returns
        /// false with MSG_ACTIVE_ZONE and the area stays unarmed. Forced, children whose Active
        /// flag is true are inhibited, then both zones and after them the area become Armed with
        /// Prearmed cleared.
        /// </summary>
        public static bool Arm(AvmDbContext dbContext, List<Item> items, out string message, bool forced = false)
        {
            bool result = true;
            message = string.Empty;

            foreach (Item item in items)
            {
                // This is written before any check, so a refused arm still records the time.
                item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();

                List<Item> childrenItemList = dbContext.Items.Where(e => e.ParentId == item.Id).ToList();

                // Only direct children are tested here; deeper active items are caught when the
                // recursion reaches their parent.
                if (childrenItemList.Any(e => e.Status == Item.StatusType.Active))
                {
                    if (forced == true)
                        childrenItemList.Where(e => e.Active == true).ToList().ForEach(e => e.Inhibited = true);
                    else
                    {
                        message = UIMessagesAndLabels.MSG_ACTIVE_ZONE;
                        return false;
                    }
                }

                // The recursive call overwrites message, so it ends empty on success and holds the
                // innermost reason on failure. A failure returns at once, and items earlier in the
                // list keep Armed set.
                result = Arm(dbContext, childrenItemList, out message, forced);
                if (result == true)
                {
                    item.Armed = true;
                    item.Prearmed = false;
                }
                else
                    return false;
            }

            return result;
        }

        /// <summary>
        /// Marks the item and every descendant Prearmed without setting Armed, children before
        /// parents. There is no forced mode, so an active child at any depth stops it. The command
        /// type is recorded as AreaCommand.ArmTimed even for panels.
        /// </summary>
        public static bool ArmTimed(AvmDbContext dbContext, List<Item> items, out string message)
        {
            message = string.Empty;

            foreach (Item item in items)
            {
                item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();
                item.Properties[Item.PropertyKeys.LastArmCommandType.ToString()] = AreaCommand.ArmTimed.ToString();

                List<Item> childrenItemList = dbContext.Items.Where(e => e.ParentId == item.Id).ToList();

                // Cannot arm with active zones
                if (childrenItemList.Any(e => e.Status == Item.StatusType.Active))
                {
                    message = UIMessagesAndLabels.MSG_ACTIVE_ZONE;
                    return false;
                }
                
                if (ArmTimed(dbContext, childrenItemList, out message) == true)
                    item.Prearmed = true;
                else
                    return false;

                item.Prearmed = true;
            }
            return true;
        }
        public static bool ArmPartial(AvmDbContext dbContext, Item item, out string message)
        {
            message = string.Empty;

            item.Properties[Item.PropertyKeys.LastArmCommandTime.ToString()] = DateTime.Now.ToString();
            item.Properties[Item.PropertyKeys.LastArmCommandType.ToString()] = AreaCommand.ArmPartial.ToString();

            // An item with an arm delay only becomes prearmed; its children are not armed and
            // PartialArmed stays false until the delay has passed.
            if (item.ArmDelaySeconds > 0)
            {
                item.Prearmed = true;
                return true;
            }

            // Only direct children flagged ArmOnPartialArm take part. For an area with zone A
            // flagged and zone B not, only A is armed and B is untouched, though Arm then walks
            // all of A's own descendants without this filter.
            List<Item> childrenItemList = dbContext.Items.Where(e => e.ParentId == item.Id && e.ArmOnPartialArm == true).ToList();

            if (!childrenItemList.Any())
            {
                // PartialArmed stays as it was when no child qualifies.
                message = UIMessagesAndLabels.MSG_ARM_PARTIAL_NO_ITEMS;
                return false;
            }

            // Active partial-arm children are inhibited, and the arm is forced, so they do not block.
            childrenItemList.Where(e => e.Status == Item.StatusType.Active).ToList().ForEach(e => e.Inhibited = true);
            bool result = Arm(dbContext, childrenItemList, out message, true);

            // The item itself gets PartialArmed; its Armed flag is not set.
            if (result == true)
                item.PartialArmed = true;

            return result;

        }

        /// <summary>
        /// Clears armed, partial and prearmed states and lifts every inhibit through the whole
        /// subtree; Isolated is left as it is.
        /// </summary>
        public static void Disarm(AvmDbContext dbContext, List<Item> items)
        {
            foreach (Item item in items)
            {
                List<Item> childrenItemList = dbContext.Items.Where(e => e.ParentId == item.Id).ToList();
                item.Armed = item.PartialArmed = item.Prearmed = false;

                // Only direct children have their inhibits lifted here; the recursive call handles
                // the next level and stops at items with no children.
                childrenItemList.Where(e => e.Inhibited == true).ToList().ForEach(e => e.Inhibited = false);

                Disarm(dbContext, childrenItemList);
            }
        }
    }

}
