using System;
using System.Diagnostics;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// Tells how long to wait after an iteration, by the configured AfterIterationWait mode and
    /// wait time (ms).
    /// </summary>
    public class IterationWaiter
    {
        private readonly Config.AfterIterationWaitEnum _mode;
        private readonly int _waitTime;
        private readonly Stopwatch _iteration = new Stopwatch();

        public IterationWaiter(Config.AfterIterationWaitEnum mode, int waitTime)
        {
            _mode = mode;
            _waitTime = waitTime;
        }

        public void StartIteration()
        {
            _iteration.Restart();
        }

        /// <summary>
        /// ConstantWait always waits the wait time, WaitOnError only after a failed iteration, and
        /// IterationMinimumDuration waits what is left of the wait time since StartIteration.
        /// </summary>
        public TimeSpan TimeToWaitAfterIteration(bool failed)
        {
            switch (_mode)
            {
                case Config.AfterIterationWaitEnum.ConstantWait:
                    return TimeSpan.FromMilliseconds(_waitTime);
                case Config.AfterIterationWaitEnum.WaitOnError:
                    return failed ? TimeSpan.FromMilliseconds(_waitTime) : TimeSpan.Zero;
                case Config.AfterIterationWaitEnum.IterationMinimumDuration:
                    return TimeSpan.FromMilliseconds(Math.Max(0, _waitTime - _iteration.ElapsedMilliseconds));
                default:
                    return TimeSpan.Zero;
            }
        }
    }
}
