/*
 * Event arguments with no data; raising the event is the entire signal.
 */
using System;

namespace TestSchedule.DTO.Events
{
    public class FullStopCommandEvent : EventArgs
    {
        public FullStopCommandEvent() { }
    }
}
