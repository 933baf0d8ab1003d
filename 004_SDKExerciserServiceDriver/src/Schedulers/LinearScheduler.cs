/*
 * Starts workers at a fixed spacing of rampupDelay seconds, adding one worker per factory in each
 * loop. It stops after _maxSessions loops or when cancellation is requested. The constructor only
 * stores settings and hands the optional execution time to the base class's StartDisposeTimer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Schedulers
{
    public class LinearScheduler : Scheduler
    {
        readonly int _maxSessions;
        readonly double _rampupDelay;

        public LinearScheduler(double rampupDelay, int maxSessions = int.MaxValue, TimeSpan? executionTime = null)
        {
            _rampupDelay = rampupDelay;
            _maxSessions = maxSessions;
            StartDisposeTimer(executionTime);
        }
        
        protected override async Task Schedule(IWorker[] factories)
        {
            // Example: a rampupDelay of 0.5 gives 500 ms, so with 2 factories a new worker starts
            // every half second. TimeSpan.FromSeconds throws for NaN, and that exception is raised
            // here, outside the try.
            var betweenNewTasks = TimeSpan.FromSeconds(_rampupDelay);
            try
            {
                for (var currentLoop = 0; currentLoop < _maxSessions && !CancellationToken.IsCancellationRequested; currentLoop++)
                {
                    foreach (var factory in factories)
                    {
                        CancellationToken.ThrowIfCancellationRequested();

                        AddWorker(factory);

                        // Sub-second spacing blocks with Thread.Sleep and is not interrupted by
                        // cancellation. Longer spacing awaits Task.Delay, which cancellation ends
                        // with an exception that is caught below.
                        if (betweenNewTasks.TotalSeconds < 1)
                        {
                            Thread.Sleep(betweenNewTasks);
                        }
                        else
                        {
                            await Task.Delay(betweenNewTasks, CancellationToken);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                var exception = CommonMethods.HandleExceptions(e);
                if (exception != null)
                    ScenarioLogger.LogError(exception.ToString());
            }
        }
    }
}
