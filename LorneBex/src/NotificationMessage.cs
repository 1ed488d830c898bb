/*
 * A plain data carrier that names an area, zone and event by integer id. All three properties stay
 * writable after construction.
 */
namespace LorneBex;

public class NotificationMessage
{
    public int AreaId { get; set; }
    public int ZoneId { get; set; }
    public int EventId { get; set; }

    public NotificationMessage(int areaId, int zoneId, int eventId)
    {
        AreaId = areaId;
        ZoneId = zoneId;
        EventId = eventId;
    }
}
