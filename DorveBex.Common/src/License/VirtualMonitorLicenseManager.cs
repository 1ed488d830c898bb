/*
 * Loads a signed license file from the folder of a given assembly, verifies it against a
 * certificate embedded in that assembly, and caches the resulting status and licensed counts.
 * Validate must run before the other members give meaningful answers, because it fills the license
 * entity, status and limits that they read. IsValid decides activation and expiry, and the panel,
 * area and zone checks build on it to say how many more items fit. GetLicenseInfo renders the
 * license properties flagged for display as text through reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using QLicense;
using Microsoft.Extensions.Logging;
using System.Reflection;
using TORDABEX.License.VirtualMonitor;
using DorveBex.Common.Properties;
using System.Threading;

namespace DorveBex.Common.License
{
    public class VirtualMonitorLicenseManager
    {
        private ILogger<VirtualMonitorLicenseManager> _logger;

        /// <summary>
        /// Put into remaining before the quota comparison. The below-quota and over-quota branches
        /// replace it, so it is returned only when the quota is exactly full.
        /// </summary>
        private const int MAX_ITEMS_PER_LICENSE = 1;

        private int _diasActiva;
        /// <summary>
        /// Result of IsValid, captured at the end of a successful Validate. It is not recomputed,
        /// so expiry that happens later shows here only after Validate runs again.
        /// </summary>
        private bool _licenciaActiva;
        private byte[] _certPubicKeyData;
        private bool _licenciado;
        private int _numPanelsLicensed;
        private int _numAreasLicensed;
        private int _numZonesLicensed;
        /// <summary>
        /// Holds the parser's message after Validate, then IsValid's message; IsValid formats it
        /// into the Cracked, Undefined and Invalid messages.
        /// </summary>
        private string _lastmessage;

        private LicenseStatus _status;

        private VirtualMonitorLicenseEntity _license;

        public int LicensedPanels
        {
            get { return _numPanelsLicensed; }
        }

        public int LicensedAreas
        {
            get { return _numAreasLicensed; }
        }

        public int LicensedZones
        {
            get { return _numZonesLicensed; }
        }

        public VirtualMonitorLicenseEntity License
        {
            get { return _license; }
        }

        public LicenseStatus Status
        {
            get { return _status; }
        }


        public bool LicenciaActiva
        {
            get { return _licenciaActiva; }
        }
        

        /// <summary>
        /// Starts as construction time and is overwritten with the license's creation time when a
        /// parse comes back Valid.
        /// </summary>
        private DateTime _FechaCreacion = DateTime.Now;
        /// <summary>
        /// Taken only by Validate, around reading and parsing the file and copying the limits.
        /// </summary>
        private object lockObject = new object();


        public VirtualMonitorLicenseManager(ILogger<VirtualMonitorLicenseManager> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds one "DisplayAs: value" line per public license property whose ShowInLicenseInfo
        /// attribute is set to true, ending each line with CRLF; a null value prints only the
        /// label. An error on one property skips that property. An error outside the loop, such as
        /// no license having been loaded yet, returns the exception message instead of the text.
        /// </summary>
        public string GetLicenseInfo()
        {
            try
            {
                var sb = new StringBuilder(512);

                var props = this._license.GetType().GetProperties();

                object propValue = null;
                string value = string.Empty;
                foreach (var prop in props)
                {
                    try
                    {
                        var att = (ShowInLicenseInfoAttribute)Attribute.GetCustomAttribute(prop, typeof(ShowInLicenseInfoAttribute));

                        if (att != null && att.ShowInLicenseInfo)
                        {
                            propValue = prop.GetValue(this._license, null);

                            sb.Append(att.DisplayAs);
                            sb.Append(": ");

                            if (propValue != null)
                            {
                                // The UI culture of the calling thread decides how dates appear,
                                // so the same license can print differently for different callers.
                                var ci = System.Threading.Thread.CurrentThread.CurrentUICulture;

                                switch (att.DataFormatType)
                                {
                                    case ShowInLicenseInfoAttribute.FormatType.Integer: value = propValue.ToString(); break;
                                    case ShowInLicenseInfoAttribute.FormatType.Date:
                                        {
                                            // Date and DateTime are formatted alike: the culture's
                                            // default pattern for DateTime values, plain ToString
                                            // for any other type.
                                            if (prop.PropertyType == typeof(DateTime)) value = ((DateTime)propValue).ToString(ci);
                                            else value = propValue.ToString();
                                        }
                                        break;
                                    case ShowInLicenseInfoAttribute.FormatType.DateTime:
                                        {
                                            if (prop.PropertyType == typeof(DateTime)) value = ((DateTime)propValue).ToString(ci);
                                            else value = propValue.ToString();
                                        }
                                        break;

                                    case ShowInLicenseInfoAttribute.FormatType.Enum:
                                        {
                                            // Enum values show their Description attribute text
                                            // when present; a value matching no single named
                                            // member falls back to ToString.
                                            string name = Enum.GetName(prop.PropertyType, propValue);
                                            if (name != null)
                                            {
                                                var fi = prop.PropertyType.GetField(name);

                                                var att2 = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                                                if (att2 != null) value = att2.Description; else value = propValue.ToString();
                                            }
                                            else value = propValue.ToString();
                                        }
                                        break;
                                }

                                sb.Append(value);
                            }
                            sb.Append("\r\n");
                        }
                    }
                    catch { }
                }

                return sb.ToString();
            }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Resets the cached license and status, then reads licencia.lic from the folder of the
        /// given assembly. It parses the file with the public key from the embedded certificate
        /// resource. Exceptions, such as a missing resource, are logged and leave the status
        /// Undefined or whatever the parser set.
        /// </summary>
        public void Validate(Assembly _assembly)
        {
            _license = null;
            _lastmessage = string.Empty;
            _status = LicenseStatus.Undefined;

            try
            {
                lock (lockObject)
                {
                    using (var s = new MemoryStream())
                    {
                        // Public key bytes used to check the license signature. If the resource is
                        // absent the stream is null, CopyTo throws, and validation stops.
                        _assembly.GetManifestResourceStream("DorveBexServer.LicenseVerify.cer").CopyTo(s);
                        _certPubicKeyData = s.ToArray();
                    }
                    var _licenseFileName = _assembly.Location;
                    // Keeps the path up to and including the last backslash and appends the file
                    // name; with no backslash the index is -1, so the result is the bare file
                    // name.
                    _licenseFileName = _licenseFileName.Substring(0, _licenseFileName.LastIndexOf('\\') + 1) + @"licencia.lic";

                    LogInfo("Reading license from file: " + _licenseFileName);

                    if (File.Exists(_licenseFileName))
                    {
                        // The parser sets _status and _lastmessage through its out parameters. The
                        // following log line is written whatever status it returned.
                        _license = 
                            (VirtualMonitorLicenseEntity) LicenseHandler.ParseLicenseFromBASE64String(
                                typeof(VirtualMonitorLicenseEntity), File.ReadAllText(_licenseFileName), _certPubicKeyData, out _status, out _lastmessage);
                        
                        LogInfo("License parsed ok");
                    }
                    else
                    {
                        // A missing file is marked Invalid, but IsValid reports the not-available
                        // message first because _license is still null.
                        _status = LicenseStatus.Invalid;
                        _lastmessage = "El plugin no está activado.";
                        LogInfo("License is invalid");
                    }

                    // Only a Valid parse refreshes the counts, creation time and active days;
                    // after a failed revalidation the getters keep their earlier values.
                    if (_status == LicenseStatus.Valid)
                    {
                        _licenciado = _license.Activada;
                        _numPanelsLicensed = _license.NumPaneles;
                        _numAreasLicensed = _license.NumAreas;
                        _numZonesLicensed = _license.NumZones;

                        _FechaCreacion = _license.CreateDateTime;

                        _diasActiva = _license.NumDiasActivo;
                        _licenciaActiva = this.IsValid(out _lastmessage);

                        LogInfo("License status: " + _lastmessage);
                    }
                    else
                    {
                        LogInfo($"No se ha podido validar la licencia. Status: {_status}, File: {_licenseFileName}, LastMessage: {_lastmessage}");
                    }
                }
            }
            catch (Exception ex) { LogException(ex); }
        }

        /// <summary>
        /// Checks run in a fixed order: no license, then parser status Cracked, Undefined or
        /// Invalid, then an inactive license, then a non-temporary license, which passes at once.
        /// Only temporary licenses reach the expiry test. Any other status falls through to these
        /// license checks.
        /// </summary>
        public bool IsValid(out string message)
        {
            if (_license == null)
            {
                message = LicenseResources.MSG_NotAvailable;
                return false;
            }
            else if (Status == LicenseStatus.Cracked)
            {
                message = string.Format(LicenseResources.MSG_LicenseCracked, _lastmessage);
                return false;
            }
            else if (Status == LicenseStatus.Undefined)
            {
                message = string.Format(LicenseResources.MSG_LicenseUndefined, _lastmessage);
                return false;
            }
            else if (Status == LicenseStatus.Invalid)
            {
                message = string.Format(LicenseResources.MSG_LicenseInvalid, _lastmessage);
                return false;
            }
            else if (_license.Activada == false)
            {
                message = LicenseResources.MSG_IsNotActive;
                return false;
            }
            else if (_license.Temporal == false)
            {
                message = LicenseResources.MSG_IsActive;
                return true;
            }
            else if (DateTime.Today.AddDays(-_license.NumDiasActivo) > _license.CreateDateTime.Date)
            {
                message = LicenseResources.MSG_Expired;
                return false;
            }

            message = LicenseResources.MSG_IsActive;
            return true;
        }

        /// <summary>
        /// Passes false for editing, so a full quota always refuses. No count to add is given, so
        /// any single free slot is enough.
        /// </summary>
        public bool IsValidAddNewPanel(int panelItemsCount, out int remaining, out string message)
        {
            return this.IsValidPanel(panelItemsCount, _numPanelsLicensed, false, out remaining, out message);
        }

        /// <summary>
        /// Area and zone checks share IsValidToAddItem and differ only in the kind name used in
        /// messages and the licensed limit passed in.
        /// </summary>
        public bool IsValidAddNewArea(int areaItemsCount, int areaToAddCount, out int remaining, out string message)
        {
            return this.IsValidToAddItem(Models.Item.ItemKind.Area.ToString(), areaItemsCount, areaToAddCount, _numAreasLicensed, false, out remaining, out message);
        }

        public bool IsValidAddNewZone(int itemsCount, int itemsToAddCount, out int remaining, out string message)
        {
            return this.IsValidToAddItem(Models.Item.ItemKind.Zone.ToString(), itemsCount, itemsToAddCount, _numZonesLicensed, false, out remaining, out message);
        }

        /// <summary>
        /// Requires IsValid first; if it fails, remaining is 0 and the message is IsValid's reason.
        /// Otherwise it compares the monitored count with the licensed count. Example: 5 licensed
        /// and 3 monitored gives remaining 2 and true; 5 of 5 refuses; 6 of 5 refuses with
        /// remaining 0.
        /// </summary>
        private bool IsValidPanel(int hubsMonitoredCount, int hubsLicensed, bool isTryingToEdit,
            out int remaining, out string message)
        {
            if (IsValid(out message))
            {
                var currrentItems = hubsMonitoredCount;
                remaining = MAX_ITEMS_PER_LICENSE;

                // cupo lleno
                if (currrentItems == hubsLicensed)
                {
                    // At a full quota the message shows 0 available while the out value remaining
                    // keeps MAX_ITEMS_PER_LICENSE.
                    message = string.Format(LicenseResources.MSG_ItemsAvailable, 0, Models.Item.ItemKind.Panel);

                    // With isTryingToEdit set, a full quota returns true; every caller in this
                    // class passes false.
                    if (isTryingToEdit == true) return true;

                    return false;
                }

                // se pueden agregar mas elementos
                else if (currrentItems < hubsLicensed)
                {
                    remaining = hubsLicensed - currrentItems;
                    message = string.Format(LicenseResources.MSG_ItemsAvailable, remaining, Models.Item.ItemKind.Panel);
                    return true;
                }

                // error
                else
                {
                    remaining = 0;
                    message = string.Format(LicenseResources.MSG_NoItemsAvailable, Models.Item.ItemKind.Panel);
                    return false;
                }
            }

            // error
            remaining = 0;
            return false;
        }

        /// <summary>
        /// Works like IsValidPanel, but the free space must also cover itemsToAdd; at a full quota,
        /// itemsToAdd is not consulted. Example: 10 licensed, 7 present and 5 to add gives
        /// remaining 3, which is less than 5, so it returns false with the not-enough message.
        /// Adding 3 instead returns true.
        /// </summary>
        private bool IsValidToAddItem(string itemKind, int itemsCurrent, int itemsToAdd, int itemsLicensed, bool isTryingToEdit,
            out int remaining, out string message)
        {
            if (IsValid(out message))
            {
                var currrentItems = itemsCurrent;
                remaining = MAX_ITEMS_PER_LICENSE;

                // cupo lleno
                if (currrentItems == itemsLicensed)
                {
                    message = string.Format(LicenseResources.MSG_ItemsAvailable, 0, itemKind);

                    if (isTryingToEdit == true) return true;

                    return false;
                }

                // se pueden agregar mas elementos
                else if (currrentItems < itemsLicensed)
                {
                    remaining = itemsLicensed - currrentItems;

                    if (remaining >= itemsToAdd)
                    {
                        message = string.Format(LicenseResources.MSG_ItemsAvailable, remaining, itemKind);
                        return true;
                    }
                    else
                    {
                        message = string.Format(LicenseResources.MSG_NoEnoughtItemsAvailable, itemsToAdd, itemKind, remaining);
                        return false;
                    }

                }

                // error
                else
                {
                    remaining = 0;
                    message = string.Format(LicenseResources.MSG_NoItemsAvailable, itemKind);
                    return false;
                }
            }

            // error
            remaining = 0;
            return false;
        }

        private void LogException(Exception ex)
        {
            _logger.LogError(ex.Message, ex);
        }

        private void LogInfo(string message)
        {
            _logger.LogInformation(message);
        }
    }
}
