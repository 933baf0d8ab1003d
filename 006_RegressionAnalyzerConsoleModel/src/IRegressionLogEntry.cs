namespace RegressionAnalyzerConsole.Model
{
    /// <summary>
    /// One line of a regression log: a ScenarioEventEntry or a RegressionLogEntry.
    /// </summary>
    public interface IRegressionLogEntry
    {
    }
}
