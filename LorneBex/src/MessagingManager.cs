/*
 * Keeps notification messages in a thread-safe first-in first-out queue that callers fill through
 * Enqueue and drain through Dequeue. The hosted background loop never touches the queue; it only
 * logs a heartbeat about once a second until the host stops.
 */
using System.Collections.Concurrent;

namespace LorneBex;

public class MessagingManager : BackgroundService
{
    private readonly ILogger<MessagingManager> _logger;
    public ConcurrentQueue<NotificationMessage> MessageQueue { get; }
    
    public MessagingManager(ILogger<MessagingManager> logger)
    {
        _logger = logger;
        MessageQueue = new ConcurrentQueue<NotificationMessage>();
    }

    public void Enqueue(int areaId, int zoneId, int eventId)
    {
        MessageQueue.Enqueue(new NotificationMessage(areaId, zoneId, eventId));
    }
    
    public NotificationMessage Dequeue()
    {
        // On an empty queue TryDequeue returns false and leaves the out value at its default, so
        // callers get null rather than an exception.
        MessageQueue.TryDequeue(out var notificationMessage);
        return notificationMessage;
    }
    
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("MessagingManager Worker running at: {time}", DateTimeOffset.Now);
            }
            // Passing the token lets a stop request interrupt the wait immediately by throwing a
            // cancellation exception, instead of waiting for the loop condition to be checked.
            await Task.Delay(1000, stoppingToken);
        }
    }
}
