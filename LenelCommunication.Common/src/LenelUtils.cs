using static DorveBex.Common.CommonDefinitions;
using DorveBex.Common.Commands;
using DorveBex.Common.Data;
using DorveBex.Common.Models;
using static DorveBex.Common.Models.Item;

namespace LenelCommunication.Common
{
    /// <summary>
    /// Translates between the external protocol's four-character codes and the monitor's area and
    /// zone commands and events.
    /// </summary>
    public class LenelUtils
    {
        private enum LenelCommand
        {
            C500,
            C510,
            C110,
            C111
        }
        /// <summary>
        /// Nothing in this class reads this map; ManageCommand picks the command through its own
        /// switch, so a new code must be added to both places.
        /// </summary>
        private static Dictionary<LenelCommand, Enum> commands = new Dictionary<LenelCommand, Enum>()
        {
            { LenelCommand.C500, AreaCommand.Arm},
            { LenelCommand.C510, AreaCommand.Disarm},
            { LenelCommand.C110, ZoneCommand.Enable},
            { LenelCommand.C111, ZoneCommand.Disable},
        };
        private enum LenelNotification
        {
            E130,
            R130,
            E401,
            R401,
            E570,
            R570
        }
        /// <summary>
        /// Events with no entry here are not reported; GetNotificationCode returns null for them.
        /// </summary>
        private static Dictionary<AVEvent, LenelNotification> events = new Dictionary<AVEvent, LenelNotification>()
        {
            { AVEvent.AreaAlarmed, LenelNotification.E130 },
            { AVEvent.AreaAlarmCleared, LenelNotification.R130},
            { AVEvent.AreaArmed, LenelNotification.E401 },
            { AVEvent.AreaDisarmed, LenelNotification.R401 },
            { AVEvent.ZoneEnabled, LenelNotification.E570 },
            { AVEvent.ZoneDisabled, LenelNotification.R570 },
        };
        public static string GetNotificationCode(int eventId)
        {
            // Any int casts to AVEvent without a check, so an undefined id is only found missing
            // at the dictionary lookup.
            var avEvent = (AVEvent)eventId;
            return events.TryGetValue(avEvent, out LenelNotification notification) ? notification.ToString() : null;
        }

        public static void ManageCommand(AvmDbContext dbContext, string message, out string resultMessage)
        {
            int lenelItemId;
            resultMessage = string.Empty;
            // Characters 11 to 14 carry the command code, e.g. "C500". A message shorter than 15
            // characters throws ArgumentOutOfRangeException.
            string operatorCommand = message.Substring(11, 4);
            LenelCommand commandCode;
            // Enum.TryParse also accepts numeric text such as "0001" and maps it to an enum value,
            // defined or not, so the code must read back as the text itself.
            if (!Enum.TryParse(operatorCommand, out commandCode) || commandCode.ToString() != operatorCommand)
            {
                resultMessage = $"Unknown command {operatorCommand}";
                return;
            }
            string commandName = string.Empty;
            // Stays Unknown when the parsed value matches no case, which then takes the zone
            // branch below.
            ItemKind kind = ItemKind.Unknown;
            switch (commandCode)
            {
                case LenelCommand.C500:
                    commandName = AreaCommand.Arm.ToString();
                    kind = ItemKind.Area;
                    break;
                case LenelCommand.C510:
                    commandName = AreaCommand.Disarm.ToString();
                    kind = ItemKind.Area;
                    break;
                case LenelCommand.C110:
                    commandName = ZoneCommand.Enable.ToString();
                    kind = ItemKind.Zone;
                    break;
                case LenelCommand.C111:
                    commandName = ZoneCommand.Disable.ToString();
                    kind = ItemKind.Zone;
                    break;
            }
            string itemIdString;
            if (kind == ItemKind.Area)
            {
                // startPos = 11 main command  + 4 is area or zone command
                itemIdString = message.Substring(15, 2);
            }
            else
            {
                // Zone ids are three digits at position 17, so zone messages need at least 20
                // characters.
                itemIdString = message.Substring(17, 3);
            }
            if (!int.TryParse(itemIdString, out lenelItemId))
            {
                resultMessage = $"Invalid item id {itemIdString}";
                return;
            }

            // CustomId is the item's number in the external protocol, matched together with the
            // kind, so an area and a zone may share a number.
            var item = dbContext.Items.FirstOrDefault(e => e.Type == kind && e.CustomId == lenelItemId);
            if (item == null)
            {
                resultMessage = $"Can't find any item of kind '{kind}' with custom id '{lenelItemId}'";
                return;
            }
            AvExecuteCommand.ExecuteCommand(dbContext, item, commandName, out resultMessage);
        }
    }
}
