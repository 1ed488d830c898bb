using System.Net;
using System.Net.Http.Json;
using DorveBex.Common.Models;

namespace Tests
{
    public class WebhookTests
    {
        private static object Message(string type, string cameraId) => new
        {
            type = "EVENT",
            notifications = new[] { new { type, @event = new { type, cameraId, analyticEventName = "Line 1", timestamp = DateTime.Now } } }
        };

        [Fact]
        public async Task AnalyticsStartAndStopSetAndClearTheMatchingZone()
        {
            using var host = new ProgramHost();
            int zoneId = host.WithDb(db =>
            {
                // The zone's CameraId is what the events match; its Name equals the
                // analyticEventName that Message sends.
                var zone = new Item { Type = Item.ItemKind.Zone, CameraId = "cam-1", Name = "Line 1" };
                db.Items.Add(zone);
                db.SaveChanges();
                return zone.Id;
            });
            Item Zone() => host.WithDb(db => db.Items.Single(e => e.Id == zoneId));
            var client = host.CreateClient();

            // The start event is re-posted until the zone reads active, and every attempt must
            // still get a 200 reply.
            Assert.True(await ProgramHost.WaitFor(() =>
            {
                var response = client.PostAsJsonAsync("/api/Webhook/NotifyEvent", Message("DEVICE_ANALYTICS_START", "cam-1")).Result;
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return Zone().Active;
            }));
            Assert.True(Zone().Alarmed);

            // A stop for cam-2 leaves the cam-1 zone active.
            await client.PostAsJsonAsync("/api/Webhook/NotifyEvent", Message("DEVICE_ANALYTICS_STOP", "cam-2"));
            Assert.True(Zone().Active);

            // After the matching stop, Active and Alarmed are read right after the reply, with no
            // polling.
            await client.PostAsJsonAsync("/api/Webhook/NotifyEvent", Message("DEVICE_ANALYTICS_STOP", "cam-1"));
            Assert.False(Zone().Active);
            Assert.False(Zone().Alarmed);
        }
    }
}
