using System.Reflection;
using log4net;

namespace SDKExerciserService.Driver.Logging
{
    /// <summary>
    /// Writes regression lines in the order of the calls: the regression log is read in file order.
    /// </summary>
    public static class RegressionLogger
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Log(string content)
        {
            // Null or empty content is dropped.
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            _log.Regression(content);
        }

        public static void LogAction(int itemNumber, string action, string details)
        {
            // Produces, for example, "SCENARIODATA;3;click;x" for item 3.
            _log.Regression(string.Format("SCENARIODATA;{0};{1};{2}", itemNumber, action, details));
        }
    }
}
