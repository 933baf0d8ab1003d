using System.Threading.Tasks;

namespace TestSchedule.DTO
{
    /// <summary>
    /// Interface declaring that a DTO must adjust relative paths if the base directory changes.
    /// </summary>
    interface IBaseDirectoryChangeListener
    {
        // Directory containing the test schedule file (absolute path).
        string BaseDirectory { get; set; }

        // Set a new base directory for all RELATIVE paths referenced by this test schedule settings file. All others are left as is.
        void SetBaseDirectory(string newBaseDirectory);
    }

    /// <summary>
    /// The Description text is a readable label for each status; the values cover the states from
    /// not started through started to the end states.
    /// </summary>
    public enum TaskStatus
    {
        [System.ComponentModel.Description("Not started")] NotStarted,
        [System.ComponentModel.Description("Completed successfully")] Success,
        [System.ComponentModel.Description("Failed")] Faulted,
        [System.ComponentModel.Description("Cancelled")] Cancelled,
        [System.ComponentModel.Description("Timed out")] TimedOut,
        [System.ComponentModel.Description("Started")] Started
    }
}
