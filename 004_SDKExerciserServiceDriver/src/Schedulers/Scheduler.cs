using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Schedulers
{
    /// <summary>
    /// Base of the schedulers that start one worker session at a time (Linear, Distributed): a
    /// subclass decides in Schedule when to call AddWorker, and each added worker runs its New until
    /// it ends or the scheduler is cancelled. Also holds the statics shared by every scheduler.
    /// </summary>
    public abstract class Scheduler : IScheduler
    {
        public static IScheduler WorkScheduler { get; set; }
        public static bool IsCancelled { get; set; }
        public static TaskScheduler TaskScheduler { get; set; }
        public static TaskFactory TaskFactory { get; set; }

        private readonly CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        private readonly ConcurrentDictionary<int, Task> _workers = new ConcurrentDictionary<int, Task>();
        private int _workerId;
        private Task _scheduling = Task.CompletedTask;
        private Timer _tickTimer;
        private System.Timers.Timer _disposeTimer;
        private bool _disposed;

        protected Scheduler()
        {
            WorkScheduler = this;
        }

        protected CancellationToken CancellationToken => _cancellationSource.Token;

        protected abstract Task Schedule(IWorker[] workers);

        public void Start(params IWorker[] workers)
        {
            _scheduling = Task.Run(() => Schedule(workers));
        }

        /// <summary>
        /// Starts one session of the worker; it is counted until its task ends.
        /// </summary>
        protected void AddWorker(IWorker worker)
        {
            var id = Interlocked.Increment(ref _workerId);
            GlobalValues.IncrementWorkerCounter();
            var task = Task.Run(() => worker.New(CancellationToken));
            _workers[id] = task;
            task.ContinueWith(t =>
            {
                _workers.TryRemove(id, out _);
                GlobalValues.DecrementWorkerCounter();
                var exception = CommonMethods.HandleExceptions(t.Exception);
                if (exception != null)
                    ScenarioLogger.LogException(exception, "");
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Completes when scheduling has ended and every started session has finished.
        /// </summary>
        public async Task AsyncWaitAll()
        {
            await _scheduling.ConfigureAwait(false);
            Task[] running;
            while ((running = _workers.Values.Where(t => !t.IsCompleted).ToArray()).Any())
            {
                await Task.WhenAll(running).ContinueWith(t => { }).ConfigureAwait(false);
            }
        }

        public void StartTickTimer()
        {
            _tickTimer = new Timer(tick => ScenarioLogger.LogStatus(_workers.Count, GlobalValues.ErrorCount, GlobalValues.WarningCount,
                GlobalValues.RequestCount, GlobalValues.SessionCount, GetType().Name), null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
        }

        public CancellationToken GetCancellationToken()
        {
            return CancellationToken;
        }

        /// <summary>
        /// Ends the run through Dispose once the execution time has passed; no time means no limit.
        /// </summary>
        protected void StartDisposeTimer(TimeSpan? executionTime)
        {
            if (!executionTime.HasValue)
                return;
            _disposeTimer = new System.Timers.Timer { AutoReset = false, Interval = executionTime.Value.TotalMilliseconds };
            _disposeTimer.Elapsed += (sender, args) =>
            {
                Console.WriteLine("Execution end time reached, disposing");
                try
                {
                    Dispose();
                }
                catch { }
            };
            _disposeTimer.Enabled = true;
        }

        /// <summary>
        /// Cancels scheduling and every session, then gives them at most five minutes to finish.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            IsCancelled = true;
            _cancellationSource.Cancel();
            _tickTimer?.Dispose();
            _disposeTimer?.Dispose();
            Task.WaitAny(AsyncWaitAll(), Task.Delay(300000));
        }

        public static Task TaskRun(Action action, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(action, cancellationToken, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        public static Task<T> TaskRun<T>(Func<T> func)
        {
            return Task.Factory.StartNew(func, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
        }

        /// <summary>
        /// The thread pool's scheduler, which the sessions' awaits continue on, so it is not
        /// limited: a session scheduler's own task blocks one of its threads while users run.
        /// </summary>
        public static TaskScheduler CreateIoCompletionScheduler(int maxConcurrency)
        {
            return TaskScheduler.Default;
        }

        public static TaskFactory CreateTaskFactoryWithScheduler(TaskScheduler scheduler, CancellationToken cancellationToken,
            TaskCreationOptions creationOptions, TaskContinuationOptions continuationOptions)
        {
            return new TaskFactory(cancellationToken, creationOptions, continuationOptions, scheduler);
        }
    }
}
