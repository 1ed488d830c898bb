/*
 * Drives the program's Lenel socket link end to end. LenelPeer listens on a port and Socket:Port
 * points the host at it, so the program opens the connection and the test accepts it. Each test
 * then sends command frames and reads the replies, or waits for frames the program sends on its
 * own, and checks the items in the database.
 */
using DorveBex.Common.Models;
using LorneBex;
using Microsoft.Extensions.DependencyInjection;
using static DorveBex.Common.CommonDefinitions;

namespace Tests
{
    public class LenelLinkTests
    {
        [Fact]
        public async Task CommandsAreAppliedAndAnsweredAndQueuedEventsAreSentAsFrames()
        {
            // Using declarations dispose in reverse order, so the host is disposed before the peer
            // it connects to.
            using var peer = new LenelPeer();
            // Socket:Port aims the program at the peer's listening port, so the program dials out
            // and the peer's AcceptAsync picks up the connection.
            using var host = new ProgramHost(new() { ["Socket:Port"] = peer.Port.ToString() });
            int areaId = host.WithDb(db =>
            {
                var area = new Item { Type = Item.ItemKind.Area, CustomId = 1, Name = "Area 1" };
                db.Items.Add(area);
                db.SaveChanges();
                return area.Id;
            });
            host.StartServer();

            await peer.AcceptAsync();
            await peer.SendAsync("5011 980002C50001000<cr>");
            // The reply "6" and the area now being Armed show that the command was applied.
            Assert.Equal("6", await peer.ReadUntilAsync("6"));
            Assert.True(host.WithDb(db => db.Items.Single(e => e.Id == areaId).Armed));

            // Frames that differ from the accepted one are answered "15", and the check after them
            // shows the area still Armed.
            await peer.SendAsync("5011 980002C59901000<cr>");
            Assert.Equal("15", await peer.ReadUntilAsync("15"));
            await peer.SendAsync("5011 980002C50007000<cr>");
            Assert.Equal("15", await peer.ReadUntilAsync("15"));
            // Digits in the command field are no command, though "0001" is C510's number.
            await peer.SendAsync("5011 980002000101000<cr>");
            Assert.Equal("15", await peer.ReadUntilAsync("15"));
            Assert.True(host.WithDb(db => db.Items.Single(e => e.Id == areaId).Armed));

            // An event with no Lenel code is not sent, and the queue goes on.
            var messagingManager = host.Services.GetRequiredService<MessagingManager>();
            // Both events are queued on the program's own MessagingManager, taken from the host's
            // services, so they go out over the same link. The one frame read back is the Armed
            // event.
            messagingManager.Enqueue(1, 12, (int)AVEvent.None);
            messagingManager.Enqueue(1, 12, (int)AVEvent.Armed);
            Assert.Equal("5011 980002E40101012\r", await peer.ReadUntilAsync("\r"));
        }

        [Fact]
        public async Task ZoneCommandsDisableAndEnableTheZone()
        {
            using var peer = new LenelPeer();
            using var host = new ProgramHost(new() { ["Socket:Port"] = peer.Port.ToString() });
            int zoneId = host.WithDb(db =>
            {
                var zone = new Item { Type = Item.ItemKind.Zone, CustomId = 5, Name = "Zone 5", CameraId = "cam" };
                db.Items.Add(zone);
                db.SaveChanges();
                return zone.Id;
            });
            host.StartServer();

            await peer.AcceptAsync();
            // The first frame isolates the zone and the second, which differs from it by one
            // digit, reintegrates it. Each is answered "6".
            await peer.SendAsync("5011 980002C11100005<cr>");
            Assert.Equal("6", await peer.ReadUntilAsync("6"));
            Assert.True(host.WithDb(db => db.Items.Single(e => e.Id == zoneId).Isolated));

            await peer.SendAsync("5011 980002C11000005<cr>");
            Assert.Equal("6", await peer.ReadUntilAsync("6"));
            Assert.False(host.WithDb(db => db.Items.Single(e => e.Id == zoneId).Isolated));
        }

        [Fact]
        public async Task AfterTheReceiverClosesTheLinkItReconnectsAndPushesStatuses()
        {
            using var peer = new LenelPeer();
            using var host = new ProgramHost(new() { ["Socket:Port"] = peer.Port.ToString() });
            host.WithDb(db =>
            {
                var area = new Item { Type = Item.ItemKind.Area, CustomId = 1, Name = "Area 1" };
                db.Items.Add(area);
                db.SaveChanges();
                // The zone is stored already Isolated, which gives the program a status to push
                // when the link comes up.
                db.Items.Add(new Item { Type = Item.ItemKind.Zone, CustomId = 5, Name = "Zone 5", ParentId = area.Id, Status = Item.StatusType.Isolated });
                return db.SaveChanges();
            });
            host.StartServer();

            await peer.AcceptAsync();
            // Right after the connection is accepted, the program sends this status frame without
            // any command from the peer.
            Assert.Equal("5011 980002R57001005\r", await peer.ReadUntilAsync("\r"));
            // CloseClient drops the link from the receiver's side. The second AcceptAsync succeeds
            // only if the program connects again, and the same frame must follow.
            peer.CloseClient();

            await peer.AcceptAsync();
            Assert.Equal("5011 980002R57001005\r", await peer.ReadUntilAsync("\r"));
        }
    }
}
