/*
 * Publishes one TimeOffsetEvent for each distinct offset once that much time has passed since the
 * background loop began. Start launches the loop on a worker task, and Shutdown clears the running
 * flag and wakes the loop.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TestScheduler.Events;

namespace TestScheduler
{
    public class TimeEventEmitter
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly List<TimeSpan> _timeOffsets;
        private readonly AutoResetEvent _emitter;
        private readonly TimeSpan _minimumTimeSpan;
        private volatile bool _isRunning;
        private DateTime _start;

        public bool IsRunning => _isRunning;

        public TimeEventEmitter(IEventAggregator eventAggregator, IEnumerable<TimeSpan> timeOffsets)
        {
            _eventAggregator = eventAggregator;
            // Duplicates are dropped and the list is sorted, so each offset fires once and First()
            // is always the soonest pending offset.
            _timeOffsets = new List<TimeSpan>(timeOffsets.Distinct());
            _timeOffsets.Sort();
            _emitter = new AutoResetEvent(false);
            _minimumTimeSpan = TimeSpan.FromMilliseconds(0);
        }

        public void Start()
        {
            _isRunning = true;
            Task.Factory.StartNew(RunEmitter);
        }

        private void RunEmitter()
        {
            // The clock starts when the loop begins on the worker, not at construction.
            _start = DateTime.Now;

            while (_isRunning && _timeOffsets.Count > 0)
            {
                // Sleeps until the next offset is due or until Shutdown signals the event.
                _emitter.WaitOne(GetWaitInterval());

                var elapsed = DateTime.Now - _start;
                // Collects every offset that is already due, including several that share a time
                // or were overrun. These are published in parallel, so within one batch the order
                // of events is not fixed.
                var emittingOffsets = _timeOffsets.Where(t => t <= elapsed).ToList();
                Parallel.ForEach(emittingOffsets, t =>
                {
                    _eventAggregator.GetEvent<TimeOffsetEvent>().Publish(new TimeOffsetPayload(t, _eventAggregator));
                });
                _timeOffsets.RemoveAll(t => t <= elapsed);
            }
            _isRunning = false;
        }

        /// <summary>
        /// For example, with offsets of 5 s and 10 s and 3.2 s elapsed, this waits 1.8 s.
        /// </summary>
        private TimeSpan GetWaitInterval()
        {
            if (_timeOffsets.Count == 0)
            {
                return _minimumTimeSpan;
            }
            var elapsed = DateTime.Now - _start;
            var nextOffset = _timeOffsets.First();

            if (nextOffset <= elapsed)
            {
                return _minimumTimeSpan;
            }
            return nextOffset - elapsed;
        }

        public void Shutdown()
        {
            _isRunning = false;
            // Setting the event wakes the wait so the loop sees the cleared flag without waiting
            // out the interval.
            _emitter.Set();
        }
    }
}
