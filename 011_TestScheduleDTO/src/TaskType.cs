namespace TestSchedule.DTO
{
    /// <summary>
    /// The type of the task. Currently supports SDKExerciser and RestartQS.
    /// </summary>
    public enum TaskType { SDKExerciserTask, RestartGarvovexSenseServices }
}
