/*
 * Broadcasts scheduler events to every connected client of an outbound named pipe.
 * Event-aggregator subscriptions serialize each event into a line and queue it in a blocking
 * outbox. One background thread takes the lines in queue order and writes each to every client,
 * while an async accept loop adds newly connected pipes to the client list. Stop unsubscribes,
 * drains the queue, then ends accepting and closes the clients.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Prism.Events;
using TestSchedule.DTO;
using TaskStatus = TestSchedule.DTO.TaskStatus;
using TestSchedule.DTO.Events;
using TestSchedule.DTO.Remoting;
using TestScheduler.Events;

namespace TestScheduler
{
    /// <summary>
    /// Turns the plan's events into messages for every client of the notification pipe: task started
    /// and completed become TaskStatusChangeEvent messages, a status report one message per task, and
    /// the plan's end the plan-completed message. Messages are sent in the order they were published.
    /// </summary>
    public class TestSchedulerNotificationServer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestSchedulerNotificationServer));
        private readonly string _pipeName;
        private readonly IEventAggregator _eventAggregator;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Serialized messages waiting to be sent; a single consumer thread keeps them in the order
        /// they were added.
        /// </summary>
        private readonly BlockingCollection<string> _outbox = new BlockingCollection<string>();
        private readonly List<SubscriptionToken> _subscriptionTokens = new List<SubscriptionToken>();
        /// <summary>
        /// Each connected pipe with its writer, under a lock shared by the accept loop, the sender
        /// and Stop.
        /// </summary>
        private readonly List<KeyValuePair<NamedPipeServerStream, StreamWriter>> _clients = new List<KeyValuePair<NamedPipeServerStream, StreamWriter>>();
        /// <summary>
        /// The pipe now waiting for a client, kept so Stop can dispose it and end the wait.
        /// </summary>
        private NamedPipeServerStream _waitingPipe;
        private Thread _sender;
        private Task _accepting;

        public TestSchedulerNotificationServer(Guid notificationPipeToken, IEventAggregator eventAggregator)
        {
            _pipeName = PipeNames.Notification(notificationPipeToken);
            _eventAggregator = eventAggregator;
        }

        public void Start()
        {
            // Subscriptions are made before the sender starts; lines queued in between simply wait
            // in the outbox.
            _subscriptionTokens.Add(_eventAggregator.GetEvent<TaskStartedEvent>().Subscribe(e => SendStatus(e.TaskId, TaskStatus.Started)));
            _subscriptionTokens.Add(_eventAggregator.GetEvent<TaskCompletedEvent>().Subscribe(e => SendStatus(e.TaskId, e.TaskStatus)));
            _subscriptionTokens.Add(_eventAggregator.GetEvent<StatusReportEvent>().Subscribe(OnStatusReport));
            _subscriptionTokens.Add(_eventAggregator.GetEvent<TaskPlanCompletedEvent>().Subscribe(e => _outbox.Add(PipeMessage.Serialize(PipeMessageType.TaskPlanCompleted))));
            _sender = new Thread(SendMessages) { IsBackground = true };
            _sender.Start();
            _accepting = Task.Run(Accept);
        }

        private void SendStatus(int taskId, TaskStatus status)
        {
            _outbox.Add(PipeMessage.Serialize(PipeMessageType.TaskStatusChange, new TaskStatusChangeEvent(taskId, status)));
        }

        /// <summary>
        /// The report holds one "id: Status" line per task (TaskPlan.ReportStatus).
        /// </summary>
        private void OnStatusReport(StatusReportPayload e)
        {
            // Example: "3: Success\r\n5: Started" gives two lines and sends status changes for
            // tasks 3 and 5. A line that does not split into exactly two parts, or whose id or
            // status does not parse, is skipped.
            foreach (var line in e.StatusReport.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(':');
                if (parts.Length == 2 && int.TryParse(parts[0], out var id) && Enum.TryParse(parts[1].Trim(), out TaskStatus status))
                    SendStatus(id, status);
            }
        }

        private async Task Accept()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    _waitingPipe = new NamedPipeServerStream(_pipeName, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await _waitingPipe.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                    // Only connected pipes join the list, so a client gets just the lines written
                    // after it joined; the writer emits no byte-order mark.
                    lock (_clients) _clients.Add(new KeyValuePair<NamedPipeServerStream, StreamWriter>(_waitingPipe, new StreamWriter(_waitingPipe, new UTF8Encoding(false))));
                }
                catch (Exception ex)
                {
                    // Disposes the waiting pipe and ends the accept loop; while the server is
                    // still running, the failure is also logged.
                    _waitingPipe?.Dispose();
                    if (!_cancellation.IsCancellationRequested)
                        Log.Error("Notification pipe failed", ex);
                    return;
                }
            }
        }

        private void SendMessages()
        {
            foreach (var message in _outbox.GetConsumingEnumerable())
            {
                lock (_clients)
                {
                    // Iterates a copy so a client whose write fails can be removed from the list
                    // inside the loop.
                    foreach (var client in _clients.ToArray())
                    {
                        try
                        {
                            client.Value.WriteLine(message);
                            // Flushing after each line sends every message at once instead of
                            // leaving it in the writer's buffer.
                            client.Value.Flush();
                        }
                        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                        {
                            // The client went away.
                            _clients.Remove(client);
                            client.Key.Dispose();
                        }
                    }
                }
            }
        }

        public void Stop()
        {
            _subscriptionTokens.ForEach(t => t.Dispose());
            _subscriptionTokens.Clear();
            // CompleteAdding lets GetConsumingEnumerable finish once the queue is empty, which
            // ends the sender thread.
            if (!_outbox.IsAddingCompleted)
                _outbox.CompleteAdding();
            // Messages already queued (the plan-completed one included) go out before the pipes close.
            _sender?.Join(TimeSpan.FromSeconds(5));
            // Cancelling only after the join keeps the pipes open while the queued messages are
            // written.
            _cancellation.Cancel();
            _waitingPipe?.Dispose();
            // As in the command server: the process exits only after the accept loop has ended.
            _accepting?.Wait(TimeSpan.FromSeconds(5));
            lock (_clients)
            {
                _clients.ForEach(c => c.Key.Dispose());
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
