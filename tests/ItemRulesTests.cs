/*
 * Checks item rules without a running server. The zone and area tests build items in memory and
 * call UpdateStatus or GetEvent directly, asserting which status wins when flags overlap and which
 * AVEvent each change yields. One test uses a ProgramHost database, because AvExecuteCommand works
 * on an area whose zones are linked to it by ParentId.
 */
using DorveBex.Common.Commands;
using DorveBex.Common.Models;
using static DorveBex.Common.CommonDefinitions;
using static DorveBex.Common.Models.Item;

namespace Tests
{
    public class ItemRulesTests
    {
        /// <summary>
        /// Builds a zone and lets the caller set its flags, so each case states only the flags that
        /// matter.
        /// </summary>
        private static Item Zone(Action<Item> set = null)
        {
            var zone = new Item { Type = ItemKind.Zone };
            set?.Invoke(zone);
            return zone;
        }

        [Fact]
        public void ZoneStatusFollowsItsFlagsInOrder()
        {
            // With Isolated, Armed and Alarmed all set, Isolated wins.
            Item zone = Zone(e => { e.Isolated = e.Armed = e.Alarmed = true; });
            zone.UpdateStatus(out _);
            Assert.Equal(StatusType.Isolated, zone.Status);

            // An armed zone whose alarm is unconfirmed shows Alarm even though Alarmed is not set.
            zone = Zone(e => { e.Armed = true; e.AlarmConfirmed = false; });
            zone.UpdateStatus(out _);
            Assert.Equal(StatusType.Alarm, zone.Status);

            // Alarmed without Armed gives Active rather than Alarm.
            zone = Zone(e => { e.Alarmed = e.Active = true; });
            zone.UpdateStatus(out _);
            Assert.Equal(StatusType.Active, zone.Status);

            // Enabled set to false outranks both Alarmed and Armed.
            zone = Zone(e => { e.Enabled = false; e.Alarmed = e.Armed = true; });
            zone.UpdateStatus(out _);
            Assert.Equal(StatusType.Disabled, zone.Status);
        }

        [Fact]
        public void AreaStatusPutsAlarmBeforeArmedAndPartial()
        {
            var area = new Item { Type = ItemKind.Area, Alarmed = true, Armed = true };
            // The bool result reports whether the status changed, and the out value is the event
            // for that change.
            Assert.True(area.UpdateStatus(out AVEvent avEvent));
            Assert.Equal(StatusType.Alarm, area.Status);
            Assert.Equal(AVEvent.Alarm, avEvent);

            area.Alarmed = false;
            area.UpdateStatus(out avEvent);
            Assert.Equal(StatusType.Armed, area.Status);
            // Leaving Alarm for Armed yields AlarmRecover.
            Assert.Equal(AVEvent.AlarmRecover, avEvent);

            area.Armed = false;
            area.PartialArmed = true;
            area.UpdateStatus(out avEvent);
            Assert.Equal(StatusType.Partial, area.Status);
            // Going from Armed to Partial yields no event.
            Assert.Equal(AVEvent.None, avEvent);
            // A second call with no flag changed returns false.
            Assert.False(area.UpdateStatus(out avEvent));
        }

        [Fact]
        public void PartialArmInhibitsItsActiveZonesAndArmsThem()
        {
            // StartServer is not called here; the test only uses the host's database.
            using var host = new ProgramHost();
            host.WithDb(db =>
            {
                var area = new Item { Type = ItemKind.Area, Name = "Area" };
                db.Items.Add(area);
                db.SaveChanges();
                // Both zones opt in with ArmOnPartialArm and differ only in Active, so the
                // assertions show what activity adds.
                var active = new Item { Type = ItemKind.Zone, Name = "Active", ParentId = area.Id, ArmOnPartialArm = true, Active = true, Status = StatusType.Active };
                var quiet = new Item { Type = ItemKind.Zone, Name = "Quiet", ParentId = area.Id, ArmOnPartialArm = true, Status = StatusType.Normal };
                db.Items.AddRange(active, quiet);
                db.SaveChanges();

                // The command goes in as its name in text, and problems come back in message. This
                // test expects an empty message.
                AvExecuteCommand.ExecuteCommand(db, area, AreaCommand.ArmPartial.ToString(), out string message);

                Assert.Equal("", message);
                Assert.True(area.PartialArmed);
                // The active zone is armed but inhibited, while the quiet one is armed and not
                // inhibited.
                Assert.True(active.Armed && active.Inhibited);
                Assert.True(quiet.Armed && !quiet.Inhibited);
                // WithDb is given a function with a result, so the block ends with 0.
                return 0;
            });
        }

        [Theory]
        [InlineData(StatusType.Normal, StatusType.Armed, AVEvent.Armed)]
        [InlineData(StatusType.Armed, StatusType.Normal, AVEvent.Disarmed)]
        [InlineData(StatusType.Normal, StatusType.Inhibited, AVEvent.Isolated)]
        [InlineData(StatusType.Isolated, StatusType.Active, AVEvent.Reintegrated)]
        [InlineData(StatusType.Isolated, StatusType.Alarm, AVEvent.Alarm)]
        [InlineData(StatusType.Prearmed, StatusType.Armed, AVEvent.None)]
        [InlineData(StatusType.Connection, StatusType.Normal, AVEvent.None)]
        public void EventsComeFromStatusChanges(StatusType oldStatus, StatusType status, AVEvent expected)
        {
            // GetEvent compares the new Status with the old one. Normal to Inhibited yields
            // Isolated and Isolated to Active yields Reintegrated, while Prearmed to Armed and
            // Connection to Normal yield no event.
            Assert.Equal(expected, new Item { Status = status }.GetEvent(oldStatus));
        }
    }
}
