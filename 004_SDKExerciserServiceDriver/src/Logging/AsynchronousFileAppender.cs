/*
 * Buffers log events in a concurrent queue and writes them to the file from a thread-pool task
 * rather than on the logging thread. ActivateOptions creates the queue and starts the background
 * loop, Append only enqueues, and the loop hands each dequeued event to the base FileAppender.
 * OnClose sets the shutdown flag and waits for the loop to drain the queue and signal the reset
 * event. If the queue will not empty in time, OnClose forces a stop.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Core;

namespace SDKExerciserService.Driver.Logging
{
    public class AsynchronousFileAppender : FileAppender
    {
        /// <summary>
        /// Created in ActivateOptions, so it stays null until then; OnClose checks for that before
        /// polling it.
        /// </summary>
        private ConcurrentQueue<LoggingEvent> _pendingAppends;
        private readonly ManualResetEvent _manualResetEvent;
        private bool _shuttingDown;
        private bool _hasFinished;
        /// <summary>
        /// When OnClose gives up waiting, this ends the background final drain so the remaining
        /// events are not written.
        /// </summary>
        private bool _forceStop = false;
        private bool _firstOpen = true;

        public AsynchronousFileAppender()
        {
            this._manualResetEvent = new ManualResetEvent(false);
        }


        protected override void OpenFile(string fileName, bool append)
        {
            // The first call returns without opening a file; every later call opens through the
            // base class.
            if (_firstOpen)
            {
                _firstOpen = false;
                return;
            }
            base.OpenFile(fileName, append);
        }

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            this._pendingAppends = new ConcurrentQueue<LoggingEvent>();
            StartAppendTask();
        }

        /// <summary>
        /// Adds a log event to the queue for writing to the file asynchronously (really on a separate thread)
        /// </summary>
        /// <param name="loggingEvent"></param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            // Events rejected by the appender's filters never reach the queue.
            if (!this.FilterEvent(loggingEvent))
                 return;

            this._pendingAppends.Enqueue(loggingEvent);
        }

        protected override void OnClose()
        {
            this._shuttingDown = true;
            // Gives the loop up to 5 seconds to finish its drain; if it has, _hasFinished is true
            // and the polling below is skipped.
            this._manualResetEvent.WaitOne(TimeSpan.FromSeconds(5));
            if (this._pendingAppends != null && !this._hasFinished)
            {
                // Polls every 10 ms for at most 30000 ticks, about 300 seconds of sleep, while the
                // queue still holds events.
                int tick = 0;
                while (_pendingAppends.Any() || !_pendingAppends.IsEmpty)
                {
                    Thread.Sleep(10);
                    if (++tick > 30000)
                        break;
                }

                if (!this._pendingAppends.IsEmpty)
                {
                    System.Console.Error.WriteLine("Unable to clear out the AsynchronousFileAppender buffer in the allotted time, forcing a shutdown");
                    // Makes the background drain loop stop, then writes one error event straight
                    // through the base appender, bypassing the queue.
                    this._forceStop = true;


                    var systemIdentity = WindowsIdentity.GetCurrent();
                    var evt = new LoggingEvent(
                        new LoggingEventData
                            {
                                Level = Level.Error,
                                Message = "Unable to clear out the AsynchronousFileAppender buffer in the allotted time, forcing a shutdown",
                                TimeStamp = DateTime.Now,
                                Identity = "",
                                ExceptionString = "",
                                UserName = systemIdentity.Name,
                                Domain = AppDomain.CurrentDomain.FriendlyName,
                                ThreadName = Thread.CurrentThread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                LocationInfo = new LocationInfo(this.GetType().Name, "OnClose", "AsynchronousFileAppender.cs", "89"),
                                LoggerName = this.GetType().FullName, 
                                Properties = new log4net.Util.PropertiesDictionary(),
                            });

                    base.Append(evt);
                }
            }
            base.OnClose();
        }

        private void StartAppendTask()
        {
            if (_shuttingDown)
                return;

            // The second continuation is attached to the fault handler with default options, so it
            // runs whether or not the loop faulted and restarts it; after a normal return, which
            // happens only once shutdown is set, the check above ends the chain.
            Task.Run(() =>
                         {
                             AppendLoggingEvents();
                         }).
                ContinueWith((task) =>
                             {
                                System.Console.Error.WriteLine("LOGGING FAILED! Exceptions: {0}", task.Exception);
                             }, TaskContinuationOptions.OnlyOnFaulted).
                ContinueWith(x => StartAppendTask());

        }

        private void AppendLoggingEvents()
        {
            LoggingEvent loggingEvent;
            while (!this._shuttingDown)
            {
                // Waits in 10 ms steps for an event; on shutdown the wait is abandoned with
                // loggingEvent left null, which the check below skips.
                while (!_pendingAppends.TryDequeue(out loggingEvent))
                {
                    Thread.Sleep(10);
                    if (this._shuttingDown)
                        break;
                }

                if (loggingEvent != null)
                {
                    // A failed write is reported to standard error and the loop carries on with
                    // the next event.
                    try
                    {
                        lock (loggingEvent) //just to be extra safe
                        {
                            base.Append(loggingEvent);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.Error.WriteLine("Exception while appending logging event: {0}", e);
                    }
                }
            }

            // After shutdown, writes whatever is still queued unless OnClose has forced a stop.
            while (_pendingAppends.TryDequeue(out loggingEvent) && !_forceStop)
            {
                try
                {
                    lock (loggingEvent)
                    {
                        base.Append(loggingEvent);
                    }
                }
                catch (Exception e)
                {
                    System.Console.Error.WriteLine("Exception while appending logging event: {0}", e);
                }
            }
            this._hasFinished = true;
            this._manualResetEvent.Set();

        }
    }


}
