/*
 * Starts workers at intervals drawn from an arrival distribution, cycling through the given worker
 * factories once per loop. The constructor rejects a missing or Undefined pattern, derives the
 * per-instance distribution and passes the optional execution time to the base class's
 * StartDisposeTimer. Schedule then alternates AddWorker and a wait until _maxSessions loops finish
 * or cancellation is requested. Any exception, cancellation included, stops scheduling and is not
 * rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.ArrivalPattern;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Schedulers
{
    public class DistributedScheduler : Scheduler
    {
        /// <summary>
        /// Counts loops, not workers: each loop adds one worker per factory, so 3 factories and a
        /// limit of 10 start up to 30 workers.
        /// </summary>
        readonly int _maxSessions;
        readonly ArrivalDistributionPattern _arrivalDistributionPattern;

        public DistributedScheduler(ArrivalPattern.ArrivalPattern arrivalPattern, int maxSessions = int.MaxValue, TimeSpan? executionTime = null, int instanceNumber = 1)
        {
            _maxSessions = maxSessions;

            if (arrivalPattern == null || arrivalPattern.DistributionType == ArrivalPattern.ArrivalPattern.DistributionTypeEnum.Undefined)
                throw new ScenarioException("No arrivalpattern defined for Distributed scheduler");

            // The distribution depends on instanceNumber, so separate instances built from the
            // same pattern can draw different intervals.
            _arrivalDistributionPattern = arrivalPattern.GetArrivalDistributionPattern(instanceNumber);
            
            StartDisposeTimer(executionTime);
        }
        
        protected override async Task Schedule(IWorker[] factories)
        {
            try
            {
                for (var currentLoop = 0; currentLoop < _maxSessions && !CancellationToken.IsCancellationRequested; currentLoop++)
                {
                    foreach (var factory in factories)
                    {
                        CancellationToken.ThrowIfCancellationRequested();

                        AddWorker(factory);
                        // The wait is drawn after the worker is added, so the first worker starts
                        // immediately.
                        var timeToWait = _arrivalDistributionPattern.NextTimeSpan();

                        // Waits under one second block the thread with Thread.Sleep, which ignores
                        // the token. Longer waits use Task.Delay, which throws
                        // OperationCanceledException on cancellation, and the catch below handles
                        // that.
                        if (timeToWait.TotalSeconds < 1)
                        {
                            Thread.Sleep(timeToWait);
                        }
                        else
                        {
                            await Task.Delay(timeToWait, CancellationToken);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only exceptions for which HandleExceptions returns non-null are logged; the rest
                // end the schedule silently.
                var exception = CommonMethods.HandleExceptions(e);
                if (exception != null)
                    ScenarioLogger.LogError(exception.ToString());
            }
        }
    }
}
