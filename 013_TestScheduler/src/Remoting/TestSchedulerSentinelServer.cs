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

        public TestSchedulerSentinelServer(int pid, string scheduleFullPath, Guid notificationPipeToken, Guid commandPipeToken)
        {
            _answer = PipeMessage.Serialize(PipeMessageType.ServerInfo, new ServerInfo(pid, notificationPipeToken, commandPipeToken, scheduleFullPath));
        }

        public void Run()
        {
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            var warned = false;
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(PipeNames.Sentinel, PipeDirection.Out, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                        var writer = new StreamWriter(pipe, new UTF8Encoding(false));
                        writer.WriteLine(_answer);
                        writer.Flush();
                    }
                }
                catch (OperationCanceledException)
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
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
