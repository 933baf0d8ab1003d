/*
 * Reads CPU time and memory figures for the Engine.exe process on the machine named by Server
 * through WMI. It reports them as the details of the end notification. The blocking WMI query runs
 * on a task created with Task.Factory.StartNew, which is enqueued in State and awaited. Any
 * failure is logged as a warning and yields zero values instead of failing the item.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_GetEngineStats")]
    public class GetEngineStats: ScenarioItem
    {
        public string Server { get; set; }

        public override string Action
        {
            get { return "GetEngineStats"; }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);
            var result = await Task
                .Factory.StartNew(FetchEngineStats)
                .EnqueueTask(State).ConfigureAwait(false);
            DoNotifyEndAction(itemNumber, actionId, details: result);
        }

        private string FetchEngineStats()
        {
            // These zero defaults are reported when no process is found or the query throws.
            var totalCPUTime = TimeSpan.Zero;
            var workingSetSize = 0L;
            var peakWorkingSetSize = 0L;
            try
            {
                var connection = new ConnectionOptions();
                // Targets the root\cimv2 namespace on Server with default connection options.
                var scope = new ManagementScope("\\\\" + Server + "\\root\\cimv2", connection);

                scope.Connect();

                const string query =
                    "SELECT * " +
                    "FROM Win32_Process " +
                    "WHERE Name='Engine.exe'";

                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
                {
                    var result = searcher.Get();
                    if (result.Count > 0)
                    {
                        // Only the first matching process is read; the break skips any further
                        // Engine.exe entries.
                        foreach (var managementBaseObject in result)
                        {
                            // Kernel and user times are summed and used as TimeSpan ticks of 100
                            // ns, so 30000000 plus 20000000 gives 00:00:05.
                            totalCPUTime = new TimeSpan(long.Parse(managementBaseObject["KernelModeTime"].ToString()) + long.Parse(managementBaseObject["UserModeTime"].ToString()));
                            workingSetSize = long.Parse(managementBaseObject["WorkingSetSize"].ToString());
                            peakWorkingSetSize = long.Parse(managementBaseObject["PeakWorkingSetSize"].ToString());
                            break;
                        }
                    }
                    else
                    {
                        ScenarioLogger.LogError("Failed to fetch the Engine.exe process info - no process found.", ScenarioLogger.ErrorLevel.WARNING);
                    }
                }
            }
            catch (Exception ex)
            {
                ScenarioLogger.LogError("Failed to fetch the Engine.exe process info: " + ex.Message + ".", ScenarioLogger.ErrorLevel.WARNING);
            }

            // Produces semicolon-separated key=value pairs such as
            // TotalCPUTime=00:00:05;WorkingSetSize=1024;PeakWorkingSetSize=2048.
            return string.Format("TotalCPUTime={0};WorkingSetSize={1};PeakWorkingSetSize={2}", totalCPUTime, workingSetSize, peakWorkingSetSize);
        }

    }
}
