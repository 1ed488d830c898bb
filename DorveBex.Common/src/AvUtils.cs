using DorveBex.Common.Definitions;
using DorveBex.Common.Models;

namespace DorveBex.Common
{
    public static class AvUtils
    {
        /// <summary>
        /// A zone with a custom kind uses "ICON_ZONE_{KIND}_{STATUS}" when that icon exists, else
        /// every item uses "ICON_{KIND}_{STATUS}".
        /// </summary>
        public static string GetIconBase64(Item.ItemKind itemKind, ZoneTypes customKind, Item.StatusType status)
        {
            string icon = string.Empty;
            if (itemKind == Item.ItemKind.Zone && Enum.IsDefined(customKind))
            {
                icon = GetIconBase64($"ICON_{itemKind}_{customKind}_{status}".ToUpperInvariant());
            }

            return string.IsNullOrEmpty(icon) ? GetIconBase64($"ICON_{itemKind}_{status}".ToUpperInvariant()) : icon;
        }

        /// <summary>
        /// Returns an empty string when the icon is missing.
        /// </summary>
        public static string GetIconBase64(string resourceName)
        {
            var iconBytes = Properties.Resources.ResourceManager.GetObject(resourceName) as byte[];
            return iconBytes == null ? string.Empty : Convert.ToBase64String(iconBytes);
        }
    }
}
