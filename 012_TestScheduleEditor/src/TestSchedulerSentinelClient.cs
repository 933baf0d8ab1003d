using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TestSchedule.DTO.Remoting;

namespace TestScheduleEditor
{
    /// <summary>
    /// Asks the well-known sentinel pipe, again and again until cancelled, which TestScheduler
    /// answers, and keeps each answer by process id.
    /// </summary>
    public class TestSchedulerSentinelClient
    {
        public const int ConnectTimeoutMs = 200;

        private readonly ConcurrentDictionary<int, ServerInfo> _runningInstances;

        public TestSchedulerSentinelClient(ConcurrentDictionary<int, ServerInfo> runningInstances)
        {
            _runningInstances = runningInstances;
        }

        /// <summary>
        /// Starts asking in the background and returns at once.
        /// </summary>
        public Task Run(CancellationToken token)
        {
            return Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        using (var pipe = new NamedPipeClientStream(".", PipeNames.Sentinel, PipeDirection.In))
                        {
                            pipe.Connect(ConnectTimeoutMs);
                            var message = PipeMessage.Read(new StreamReader(pipe, Encoding.UTF8));
                            if (message != null && message.Type == PipeMessageType.ServerInfo)
                            {
                                var info = message.PayloadAs<ServerInfo>();
                                _runningInstances[info.PID] = info;
                            }
                        }
                    }
                    catch (Exception e) when (e is TimeoutException || e is IOException)
                    {
                        // No scheduler answered in time: wait a little and ask again.
                        token.WaitHandle.WaitOne(ConnectTimeoutMs);
                    }
                }
            });
        }
    }
}
