namespace RegressionAnalyzerConsole.Model
{
    /// <summary>
    /// A "SCENARIODATA;&lt;item&gt;;&lt;action&gt;;&lt;details&gt;" line: the start of a scenario step.
    /// </summary>
    public class ScenarioEventEntry : IRegressionLogEntry
    {
        public string Id { get; set; }
        public string Action { get; set; }
        public string Details { get; set; }
    }
}
