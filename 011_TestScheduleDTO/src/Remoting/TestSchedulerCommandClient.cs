using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using TestSchedule.DTO.Events;

namespace TestSchedule.DTO.Remoting
{
    /// <summary>
    /// Sends commands to a running TestScheduler over its command pipe (token given with -C).
    /// </summary>
    public class TestSchedulerCommandClient : IDisposable
    {
        private readonly object _sync = new object();
        private NamedPipeClientStream _pipe;
        private StreamWriter _writer;

        /// <summary>
        /// Connects to the command pipe of the given token; throws (TimeoutException, IOException) when
        /// no server answers within the timeout. A new call replaces an earlier connection.
        /// </summary>
        public void Connect(Guid commandPipeToken, int timeoutMs)
        {
            lock (_sync)
            {
                Close();
                var pipe = new NamedPipeClientStream(".", PipeNames.Command(commandPipeToken), PipeDirection.Out);
                try
                {
                    pipe.Connect(timeoutMs);
                }
                catch
                {
                    pipe.Dispose();
                    throw;
                }
                _pipe = pipe;
                _writer = new StreamWriter(pipe, new UTF8Encoding(false));
            }
        }

        public void SendStatusReportRequest() => Send(PipeMessageType.StatusReportRequest, null);

        public void SendStopTask(int id) => Send(PipeMessageType.TaskStop, new TaskStopCommandEvent(id));

        public void SendStopAll() => Send(PipeMessageType.FullStop, new FullStopCommandEvent());

        private void Send(PipeMessageType type, object payload)
        {
            lock (_sync)
            {
                if (_writer == null)
                    throw new InvalidOperationException("The command client is not connected.");
                PipeMessage.Write(_writer, type, payload);
            }
        }

        private void Close()
        {
            _writer = null;
            _pipe?.Dispose();
            _pipe = null;
        }

        public void Dispose()
        {
            lock (_sync)
            {
                Close();
            }
        }
    }
}
