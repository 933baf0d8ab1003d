using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using TestSchedule.DTO.Remoting;

namespace TestScheduler
{
    /// <summary>
    /// Answers every client of the well-known sentinel pipe with one ServerInfo message (this
    /// process's id, its pipe tokens and the schedule path), so an editor can find running schedulers.
    /// </summary>
    public class TestSchedulerSentinelServer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestSchedulerSentinelServer));
        private readonly string _answer;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private NamedPipeServerStream _pipe;
        private Task _serving;

        public TestSchedulerSentinelServer(int pid, string scheduleFullPath, Guid notificationPipeToken, Guid commandPipeToken)
        {
            _answer = PipeMessage.Serialize(PipeMessageType.ServerInfo, new ServerInfo(pid, notificationPipeToken, commandPipeToken, scheduleFullPath));
        }

        public void Run()
        {
            _serving = Task.Run(Serve);
        }

        private async Task Serve()
        {
            var warned = false;
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = _pipe = new NamedPipeServerStream(PipeNames.Sentinel, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                        var writer = new StreamWriter(pipe, new UTF8Encoding(false));
                        writer.WriteLine(_answer);
                        writer.Flush();
                    }
                }
                catch (Exception) when (_cancellation.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // E.g. another scheduler holds the well-known name where pipes cannot be shared.
                    if (!warned)
                        Log.Warn("Sentinel pipe is not available, retrying", ex);
                    warned = true;
                    await Task.Delay(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
                }
            }
        }

        public void Stop()
        {
            _cancellation.Cancel();
            // Mono does not cancel a pending wait for a client; closing the pipe ends it. As in the
            // command server, the process exits only after the loop has ended.
            _pipe?.Dispose();
            _serving?.Wait(TimeSpan.FromSeconds(5));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
