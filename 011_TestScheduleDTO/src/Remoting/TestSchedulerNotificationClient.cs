using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using TestSchedule.DTO.Events;

namespace TestSchedule.DTO.Remoting
{
    /// <summary>
    /// Listens to a running TestScheduler's notification pipe (token given with -N) and raises an event
    /// for each task status change and for the end of the plan.
    /// </summary>
    public class TestSchedulerNotificationClient : IDisposable
    {
        public const int ConnectTimeoutMs = 1000;

        private readonly object _sync = new object();
        private NamedPipeClientStream _pipe;

        public event EventHandler<TaskStatusChangeEvent> NotificationReceived;

        public event EventHandler TaskPlanCompletedReceived;

        /// <summary>
        /// Connects (waiting up to ConnectTimeoutMs, throwing on failure) and starts reading in the
        /// background until Stop or the end of the pipe.
        /// </summary>
        public void Start(Guid notificationPipeToken)
        {
            lock (_sync)
            {
                Stop();
                var pipe = new NamedPipeClientStream(".", PipeNames.Notification(notificationPipeToken), PipeDirection.In);
                try
                {
                    pipe.Connect(ConnectTimeoutMs);
                }
                catch
                {
                    pipe.Dispose();
                    throw;
                }
                _pipe = pipe;
                Task.Factory.StartNew(() => Read(pipe), TaskCreationOptions.LongRunning);
            }
        }

        private void Read(NamedPipeClientStream pipe)
        {
            try
            {
                var reader = new StreamReader(pipe, Encoding.UTF8);
                PipeMessage message;
                while ((message = PipeMessage.Read(reader)) != null && pipe == _pipe)
                {
                    if (message.Type == PipeMessageType.TaskStatusChange)
                        NotificationReceived?.Invoke(this, message.PayloadAs<TaskStatusChangeEvent>());
                    else if (message.Type == PipeMessageType.TaskPlanCompleted)
                        TaskPlanCompletedReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _pipe?.Dispose();
                _pipe = null;
            }
        }

        public void Dispose() => Stop();
    }
}
