/*
 * Keeps a TCP link open to the host and port from configuration, retrying five seconds after any
 * failure, and carries status notifications and commands over it. After each connect it sends the
 * current status of stored items once, then runs two loops at the same time: one reads incoming
 * frames and answers the longer ones after handing them to database command handling, the other
 * drains a shared notification queue every 100 ms. Every send and receive method uses the client
 * and stream that ExecuteAsync opens for the current attempt, so none of them works until that has
 * happened.
 */
using DorveBex.Common.Data;
using DorveBex.Common.Models;
using LorneBex;
using LenelCommunication.Common;
using Microsoft.EntityFrameworkCore;
using System.Net.Sockets;
using System.Text;

namespace LenelCommunicationWorkerService
{
    public class LenelCommunicationWorker : BackgroundService
    {
        private readonly MessagingManager _messagingManager;
        private readonly ILogger<LenelCommunicationWorker> _logger;
        private readonly string _server;
        private readonly int _port;
        /// <summary>
        /// _client and _networkStream are replaced on each connection attempt and disposed in
        /// ExecuteAsync's finally block. Senders check them and log a warning instead of throwing
        /// when there is no link.
        /// </summary>
        private TcpClient _client;
        private NetworkStream _networkStream;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Lets one request/response exchange run at a time, so a reply that is read matches the
        /// request just written.
        /// </summary>
        private readonly SemaphoreSlim _sendSemaphore = new(1, 1);

        public LenelCommunicationWorker(MessagingManager messagingManager, ILogger<LenelCommunicationWorker> logger, IConfiguration configuration,
                                        IServiceProvider serviceProvider)
        {
            _messagingManager = messagingManager;
            _logger = logger;
            // GetValue gives null for a missing server key and 0 for a missing port key, and the
            // connect attempt then fails into the retry loop.
            _server = configuration.GetValue<string>("Socket:Server");
            _port = configuration.GetValue<int>("Socket:Port");
            _serviceProvider = serviceProvider;
        }

        private async Task DequeueAndSendMessagesAsync(CancellationToken cancellationToken)
        {
            // Empties the queue in one pass, sending every notification present before the next
            // 100 ms pause.
            while (_messagingManager.MessageQueue.TryDequeue(out NotificationMessage? n))
            {
                SendNotification(n.AreaId, n.ZoneId, n.EventId);
            }
        }

        public void SendNotification(int areaId, int zoneId, int eventType)
        {
            var code = LenelUtils.GetNotificationCode(eventType);
            // An event with no code is not reported.
            if (code == null)
            {
                return;
            }
            // Fixed-width frame: area is padded to two digits and zone to three, so area 7, zone
            // 12 gives "07012" after the code, and a carriage return ends it. Values wider than
            // that widen the frame rather than being cut.
            var message = $"5011 980002{code}{areaId:00}{zoneId:000}\r";

            SendMessageAsync(message);
        }

        /// <summary>
        /// Writes the text as UTF-8 and does not wait for a reply. With no link, the message is
        /// logged and dropped rather than queued again.
        /// </summary>
        public async Task SendMessageAsync(string message)
        {
            if (_networkStream != null && _client.Connected)
            {
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                await _networkStream.WriteAsync(messageBytes, 0, messageBytes.Length);
                _logger.LogInformation("Message sent: " + message);
            }
            else
            {
                _logger.LogWarning("Cannot send message, not connected to the server.");
            }
        }

        /// <summary>
        /// The result is whatever a single read of up to 1024 bytes returns. It is null when there
        /// is no link or when the read returns zero bytes.
        /// </summary>
        public async Task<string> SendMessageAndWaitForResponseAsync(string message, CancellationToken cancellationToken)
        {
            await _sendSemaphore.WaitAsync(cancellationToken);
            try
            {
                if (_networkStream != null && _client.Connected)
                {
                    byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                    await _networkStream.WriteAsync(messageBytes, 0, messageBytes.Length, cancellationToken);
                    _logger.LogInformation("Message sent: " + message);

                    byte[] buffer = new byte[1024];
                    var bytesRead = await _networkStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    if (bytesRead > 0)
                    {
                        string receivedMessage = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        _logger.LogInformation("Response received: " + receivedMessage);
                        return receivedMessage;
                    }
                }
                else
                {
                    _logger.LogWarning("Cannot send message, not connected to the server.");
                }
            }
            finally
            {
                // Released in finally, so a cancelled wait for the write or the read does not
                // leave the semaphore held.
                _sendSemaphore.Release();
            }
            return null;
        }
        /// <summary>
        /// Each message gets its own DI scope, and so its own database context. Success means
        /// ManageCommand left the error text null or empty.
        /// </summary>
        private bool ManageReceivedMessage(string message)
        {
            string error = string.Empty;
            using (var scope = _serviceProvider.CreateScope())
            {
                var dbContext = scope.ServiceProvider.GetRequiredService<AvmDbContext>();                
                LenelUtils.ManageCommand(dbContext, message, out error);
            }

            return string.IsNullOrEmpty(error);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Each pass is one connection attempt. A pass ends when both loops stop after the link
            // drops, or when an exception reaches the catch.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    _client = new TcpClient();
                    _logger.LogInformation($"Connecting to server at {_server}:{_port}...");

                    await _client.ConnectAsync(_server, _port, stoppingToken);
                    _networkStream = _client.GetStream();
                    _logger.LogInformation("Connected to the server.");

                    // Runs to completion before either loop starts, so queued notifications wait
                    // until the status of every item has been sent.
                    NotifyItemsStatus(stoppingToken);

                    // Start the background tasks for receiving messages and processing the queue
                    var receiveTask = ListenForMessagesAsync(stoppingToken);
                    var processQueueTask = ProcessQueueAsync(stoppingToken);

                    // Ends when both loops stop. After a clean disconnect no delay applies, and
                    // the next pass reconnects at once.
                    await Task.WhenAll(receiveTask, processQueueTask);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error connecting to the server. Retrying in 5 seconds...");
                    // If shutdown is requested during this wait, the delay throws. The finally
                    // block still runs before the exception leaves ExecuteAsync.
                    await Task.Delay(5000, stoppingToken);
                }
                finally
                {
                    _networkStream?.Dispose();
                    _client?.Close();
                }
            }
        }

        private async Task ListenForMessagesAsync(CancellationToken stoppingToken)
        {
            byte[] buffer = new byte[1024];
            // Read errors are logged and the loop continues. A zero-byte read means the peer has
            // closed the link: the client is closed, which ends both loops.
            while (!stoppingToken.IsCancellationRequested && _client.Connected)
            {
                try
                {
                    int bytesRead = await _networkStream.ReadAsync(buffer, 0, buffer.Length, stoppingToken);
                    if (bytesRead == 0)
                    {
                        _logger.LogWarning("The server closed the connection.");
                        _client.Close();
                        break;
                    }
                    if (bytesRead > 0)
                    {
                        string message = Encoding.UTF8.GetString(buffer, 0, bytesRead);
                        _logger.LogInformation("Message received from server: " + message);

                        // Here can process incoming message and respond back                        
                        if (message.Length > 20)
                        {
                            string response = string.Empty;
                            if (ManageReceivedMessage(message))
                            {
                                // The reply is sent as the characters "6" or "15", not as single
                                // control bytes.
                                response = "6"; // ACK
                            }
                            else
                            {
                                response = "15"; // NAK
                            }
                            var responseBytes = Encoding.UTF8.GetBytes(response);
                            await _networkStream.WriteAsync(responseBytes, 0, responseBytes.Length, stoppingToken);
                            _logger.LogInformation("ACK sent.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error in communication with the server.");
                }
            }
        }

        private async Task ProcessQueueAsync(CancellationToken stoppingToken)
        {
            // Stops once the receive loop closes the client. On shutdown, the delay throws, and
            // the exception reaches ExecuteAsync through Task.WhenAll.
            while (!stoppingToken.IsCancellationRequested && _client.Connected)
            {
                // Dequeue and send queued messages
                await DequeueAndSendMessagesAsync(stoppingToken);

                await Task.Delay(100, stoppingToken); // Adjust delay as needed
            }
        }

        /// <summary>
        /// Only items with a nonzero CustomId and a nonzero connection status are reported. Areas
        /// go out with zone 0. A zone goes out under its parent area's CustomId and is skipped if
        /// no parent is found. Items of other kinds are not sent.
        /// </summary>
        private void NotifyItemsStatus(CancellationToken stoppingToken)
        {
            using (var scope = _serviceProvider.CreateScope())
            {
                var dbContext = scope.ServiceProvider.GetRequiredService<AvmDbContext>();
                var items = dbContext.Items.Where(e => e.CustomId != 0);
                foreach (var item in items)
                {
                    int status = (int)item.GetEvent(Item.StatusType.Connection);
                    if (status != 0)
                    {
                        if (item.Type == Item.ItemKind.Area)
                        {
                            SendNotification(item.CustomId, 0, status);
                        }
                        else if (item.Type == Item.ItemKind.Zone)
                        {
                            var area = dbContext.Items.FirstOrDefault(e => e.Id == item.ParentId);
                            if (area != null)
                            {
                                SendNotification(area.CustomId, item.CustomId, status);
                            }
                        }
                        // The pause runs for every item with a nonzero status, whatever its kind.
                        // Ten such items hold up the start of both loops by about one second.
                        Thread.Sleep(100);
                    }
                }
            }
        }

    }
}
