// Stand-in for the QLicense library, which no package registry serves: a small working
// replacement written from its callers. A licence is the Base64 of the entity's XML, signed with
// an enveloped XML signature; the signature is checked against the public key of the certificate
// that the caller hands in. No key, certificate or licence ships with it.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QLicense
{
    public enum LicenseTypes
    {
        Unknown,
        Trial,
        Commercial
    }

    public enum LicenseStatus
    {
        Undefined,
        Valid,
        Invalid,
        Cracked
    }

    public abstract class LicenseEntity
    {
        [XmlIgnore]
        public string AppName { get; protected set; }

        [XmlElement("UID")]
        public string UID { get; set; }

        [XmlElement("Type")]
        public LicenseTypes Type { get; set; }

        [XmlElement("CreateDateTime")]
        public DateTime CreateDateTime { get; set; }

        public abstract LicenseStatus DoExtraValidation(out string validationMsg);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ShowInLicenseInfoAttribute : Attribute
    {
        public enum FormatType
        {
            Text,
            Integer,
            Date,
            DateTime,
            Enum
        }

        protected bool _showInLicenseInfo = true;
        protected string _displayAs = string.Empty;
        protected FormatType _formatType = FormatType.Text;

        public bool ShowInLicenseInfo => _showInLicenseInfo;
        public string DisplayAs => _displayAs;
        public FormatType DataFormatType => _formatType;
    }

    public static class LicenseHandler
    {
        /// <summary>
        /// A stable id of this machine and the given application.
        /// </summary>
        public static string GenerateUID(string appName)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{Environment.MachineName}|{Environment.ProcessorCount}|{appName}"));
            return Convert.ToHexString(hash);
        }

        public static LicenseEntity ParseLicenseFromBASE64String(Type licenseObjType, string licenseString,
            byte[] certPubKeyData, out LicenseStatus licStatus, out string validationMsg)
        {
            licStatus = LicenseStatus.Undefined;
            validationMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(licenseString))
            {
                return null;
            }

            try
            {
                var xmlDoc = new XmlDocument { PreserveWhitespace = true };
                xmlDoc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(licenseString.Trim())));

                var signature = xmlDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                using var cert = X509CertificateLoader.LoadCertificate(certPubKeyData);
                using RSA publicKey = cert.GetRSAPublicKey();
                var signedXml = new SignedXml(xmlDoc);
                if (signature.Count != 1 || publicKey == null)
                {
                    licStatus = LicenseStatus.Cracked;
                    validationMsg = "The license is not signed.";
                    return null;
                }
                signedXml.LoadXml((XmlElement)signature[0]);
                if (!signedXml.CheckSignature(publicKey))
                {
                    licStatus = LicenseStatus.Cracked;
                    validationMsg = "The license signature is not valid.";
                    return null;
                }

                xmlDoc.DocumentElement.RemoveChild(signature[0]);
                using var reader = new StringReader(xmlDoc.OuterXml);
                var license = (LicenseEntity)new XmlSerializer(licenseObjType).Deserialize(reader);
                licStatus = license.DoExtraValidation(out validationMsg);
                return license;
            }
            catch (Exception ex)
            {
                licStatus = LicenseStatus.Invalid;
                validationMsg = ex.Message;
                return null;
            }
        }
    }
}
