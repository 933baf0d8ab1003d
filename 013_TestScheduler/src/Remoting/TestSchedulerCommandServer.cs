/*
 * Runs a named-pipe server that reads messages from any number of clients at once and turns each
 * recognised message into an event. An accept loop keeps one pipe instance waiting, hands each
 * connected pipe to its own long-running reader and then opens the next. All open pipes and all
 * loops are tracked so Stop can close the pipes and wait for the loops to end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using TestSchedule.DTO.Events;
using TestSchedule.DTO.Remoting;

namespace TestScheduler
{
    /// <summary>
    /// Receives commands (stop all, stop one task, status report request) on the command pipe and
    /// raises an event for each; serves any number of clients until Stop.
    /// </summary>
    public class TestSchedulerCommandServer : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestSchedulerCommandServer));
        private readonly string _pipeName;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Every pipe not yet closed, whether waiting or connected; Stop disposes them, which ends
        /// both a pending wait and a blocked read.
        /// </summary>
        private readonly List<NamedPipeServerStream> _pipes = new List<NamedPipeServerStream>();
        /// <summary>
        /// The accept loop and each reader task, collected so Stop can wait for them all.
        /// </summary>
        private readonly List<Task> _tasks = new List<Task>();

        public event EventHandler<FullStopCommandEvent> FullStopReceived;
        public event EventHandler<TaskStopCommandEvent> TaskStopReceived;
        public event EventHandler StatusReportRequestReceived;

        public TestSchedulerCommandServer(Guid commandPipeToken)
        {
            _pipeName = PipeNames.Command(commandPipeToken);
        }

        public void Start()
        {
            lock (_tasks) _tasks.Add(Task.Run(Accept));
        }

        private async Task Accept()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                // A fresh instance for each client; MaxAllowedServerInstances lets several clients
                // stay connected while the next instance waits.
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                lock (_pipes) _pipes.Add(pipe);
                try
                {
                    await pipe.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A cancelled or failed wait ends the accept loop for good; only failures that
                    // happen while the server is still running are logged.
                    Close(pipe);
                    if (!_cancellation.IsCancellationRequested)
                        Log.Error("Command pipe failed", ex);
                    return;
                }
                lock (_tasks) _tasks.Add(Task.Factory.StartNew(() => Serve(pipe), TaskCreationOptions.LongRunning));
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            try
            {
                var reader = new StreamReader(pipe, Encoding.UTF8);
                PipeMessage message;
                // Reads until PipeMessage.Read yields null. Each message is logged, and one of the
                // three command types is raised as its event; any other type is ignored.
                while ((message = PipeMessage.Read(reader)) != null)
                {
                    Log.Info($"Command received: {message.Type}");
                    switch (message.Type)
                    {
                        case PipeMessageType.FullStop:
                            FullStopReceived?.Invoke(this, message.PayloadAs<FullStopCommandEvent>());
                            break;
                        case PipeMessageType.TaskStop:
                            TaskStopReceived?.Invoke(this, message.PayloadAs<TaskStopCommandEvent>());
                            break;
                        case PipeMessageType.StatusReportRequest:
                            StatusReportRequestReceived?.Invoke(this, EventArgs.Empty);
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            finally
            {
                // Runs however the loop ends, so a finished client's pipe leaves the list and is
                // disposed.
                Close(pipe);
            }
        }

        private void Close(NamedPipeServerStream pipe)
        {
            lock (_pipes) _pipes.Remove(pipe);
            pipe.Dispose();
        }

        public void Stop()
        {
            // Cancelling first lets the accept loop's catch see the stop and return without
            // logging an error.
            _cancellation.Cancel();
            lock (_pipes)
            {
                _pipes.ForEach(p => p.Dispose());
                _pipes.Clear();
            }
            // The loops end on their disposed pipes; the process may exit only once they have (under
            // Mono an exit while a thread is still unwinding can hang).
            Task[] tasks;
            lock (_tasks) tasks = _tasks.ToArray();
            // Waits at most five seconds for the snapshot of tasks; Stop then returns even if a
            // loop is still running.
            Task.WaitAny(new[] { Task.WhenAll(tasks) }, TimeSpan.FromSeconds(5));
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
