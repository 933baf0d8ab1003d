using System;
using System.Threading.Tasks;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Type of trigger (current support for Time Offset, Task Startup, and Task Completion).
    /// </summary>
    public enum TriggerType { TimeOffset, TaskStartup, TaskCompletion }
}
