/*
 * A fresh VirtualMonitorLicenseManager that validates the Worker assembly with no license reports
 * Invalid, gives the "No license is available." message and refuses both a new area and a new
 * panel with zero remaining. DoExtraValidation on an entity is refused for a UID made elsewhere or
 * for an Unknown type. It is accepted for a Commercial license whose UID is generated on this
 * machine under APP_NAME.
 */
using DorveBex.Common.License;
using Microsoft.Extensions.Logging.Abstractions;
using QLicense;
using TORDABEX.License.VirtualMonitor;

namespace Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WithoutALicenceEverythingIsRefused()
        {
            var manager = new VirtualMonitorLicenseManager(NullLogger<VirtualMonitorLicenseManager>.Instance);
            manager.Validate(typeof(ZalleTix.Worker).Assembly);

            Assert.Equal(LicenseStatus.Invalid, manager.Status);
            Assert.False(manager.IsValid(out string message));
            Assert.Equal("No license is available.", message);
            // Both refusals also report 0 remaining, so nothing at all can be added without a
            // license.
            Assert.False(manager.IsValidAddNewArea(0, 1, out int remaining, out _));
            Assert.Equal(0, remaining);
            Assert.False(manager.IsValidAddNewPanel(0, out remaining, out _));
            Assert.Equal(0, remaining);
        }

        [Fact]
        public void ExtraValidationRefusesAnotherMachineAndUnknownTypes()
        {
            var license = new VirtualMonitorLicenseEntity { Type = LicenseTypes.Commercial, UID = "another machine" };
            Assert.Equal(LicenseStatus.Invalid, license.DoExtraValidation(out string message));
            Assert.Equal("The license is NOT for this copy!", message);

            // The UID now matches this machine, so in the next step the Unknown type is the only
            // reason left for refusal.
            license.UID = LicenseHandler.GenerateUID(VirtualMonitorLicenseEntity.APP_NAME);
            Assert.Equal(LicenseStatus.Valid, license.DoExtraValidation(out _));

            license.Type = LicenseTypes.Unknown;
            Assert.Equal(LicenseStatus.Invalid, license.DoExtraValidation(out message));
            Assert.Equal("Invalid license", message);
        }
    }
}
