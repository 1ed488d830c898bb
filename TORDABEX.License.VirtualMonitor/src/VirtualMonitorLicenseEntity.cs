/*
 * Note: To enable string localization the ShowInLicenseInfoWithKey
 *       attributes are used instead of the ShowInLicenseInfo attributes.
 *       The DisplayAsKey properties reference resource keys.
 */

using System.ComponentModel;
using System.Xml.Serialization;
using QLicense;
using TORDABEX.License.VirtualMonitor.Properties;

namespace TORDABEX.License.VirtualMonitor
{
	/// <summary>
	/// License data for the VirtualMonitor application: each option is serialized as an XML element
	/// of the given name and shown in license info under a label looked up from resources by its
	/// key.
	/// </summary>
	public class VirtualMonitorLicenseEntity : LicenseEntity
	{
		public const string APP_NAME = "VirtualMonitor";

        public VirtualMonitorLicenseEntity
        ()
        {
		    // Sets AppName so that the UID check in DoExtraValidation generates the UID for this
		    // application name.
		    AppName = APP_NAME;
		}

		[DisplayName ("Activada")]
		[Category ("License Options")]
		[XmlElement ("Activada")]
		[ShowInLicenseInfoWithKey (true, "ActivatedKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public bool Activada { get; set; }

		[DisplayName ("Temporal")]
		[Category ("License Options")]
		[XmlElement ("Temporal")]
		[ShowInLicenseInfoWithKey (true, "TemporalKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public bool Temporal { get; set; }

		/// <summary>
		/// The XML element and display name are NumPanels while the property is NumPaneles, so
		/// serialized licenses use the element name.
		/// </summary>
		[DisplayName ("NumPanels")]
		[Category ("License Options")]
		[XmlElement ("NumPanels")]
		[ShowInLicenseInfoWithKey (true, "NumberOfPanelsKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public int NumPaneles { get; set; }

		[DisplayName ("NumAreas")]
		[Category ("License Options")]
		[XmlElement ("NumAreas")]
		[ShowInLicenseInfoWithKey (true, "NumberOfAreasKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public int NumAreas { get; set; }

		[DisplayName ("NumZones")]
		[Category ("License Options")]
		[XmlElement ("NumZones")]
		[ShowInLicenseInfoWithKey (true, "NumberOfZonesKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public int NumZones { get; set; }

		[DisplayName ("DiasActiva")]
		[Category ("License Options")]
		[XmlElement ("DiasActiva")]
		[ShowInLicenseInfoWithKey (true, "ValidDaysKey", ShowInLicenseInfoAttribute.FormatType.Text)]
		public int NumDiasActivo { get; set; }

        public override LicenseStatus DoExtraValidation (out string validationMsg)
        {
           // Stays empty when the license is valid, as only the invalid branches assign a message.
           validationMsg=string.Empty;
		   LicenseStatus licStatus;
		   switch(Type)
		   {
				case LicenseTypes.Commercial:
				   // A commercial license is valid only when its stored UID equals the one
				   // LicenseHandler generates for AppName; any mismatch gives Invalid.
				   if(UID == LicenseHandler.GenerateUID (AppName))
						licStatus=LicenseStatus.Valid;
					else
					{
						validationMsg = "The license is NOT for this copy!";
						licStatus=LicenseStatus.Invalid;
					}
					break;
				case LicenseTypes.Trial:
					licStatus=LicenseStatus.Valid;
					break;
				// Any license type other than Commercial or Trial is rejected.
				default:
					validationMsg = "Invalid license";
					licStatus=LicenseStatus.Invalid;
					break;
		   }
		  
		   return licStatus;
		}
	}
}// Namespace
