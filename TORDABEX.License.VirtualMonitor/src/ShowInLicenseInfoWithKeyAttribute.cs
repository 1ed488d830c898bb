/*
 * Attribute that marks a license property for display, storing the show flag and format type and
 * resolving the display label from the project resources by key.
 */
using QLicense;
using System;
using TORDABEX.License.VirtualMonitor.Properties;

namespace TORDABEX.License.VirtualMonitor
{
    internal class ShowInLicenseInfoWithKeyAttribute : ShowInLicenseInfoAttribute
    {
       public ShowInLicenseInfoWithKeyAttribute
              (bool showInLicenseInfo,
               string displayAsKey,
               FormatType dataFormatType)
        {
			_showInLicenseInfo = showInLicenseInfo;
			_formatType = dataFormatType;
            string s = Resources.ResourceManager.GetString (displayAsKey);
            // A missing or empty resource string leaves the key itself as the label, so
            // "ActivatedKey" with no resource shows as "ActivatedKey".
            if (String.IsNullOrEmpty (s))
            {
                _displayAs = displayAsKey;
                return;
            }
            _displayAs = s;
		}
	} // ShowInLicenseInfoWithKeyAttribute
} // Namespace
