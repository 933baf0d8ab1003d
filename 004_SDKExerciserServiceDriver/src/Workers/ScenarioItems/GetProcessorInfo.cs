/*
 * Queries WMI on the machine named by Server for Win32_Processor entries and reports their
 * properties as the end notification's details. The blocking query runs in FetchProcessorInfo on a
 * task started with Task.Factory.StartNew, which is enqueued in State and awaited.
 * ProcessorInfoString turns each processor into one semicolon-separated key=value string, and
 * entries for several processors are joined with a pipe. GetArchitecture and GetCPUStatus turn the
 * numeric architecture and status codes into text. Failures are logged as warnings, and a string
 * with empty values is still returned.
 */
using System;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class GetProcessorInfo : ScenarioItem
    {
        public override string Action
        {
            get { return "GetProcessorInfo"; }
        }

        public string Server { get; set; }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);
            var result = await Task
                .Factory.StartNew(FetchProcessorInfo)
                .EnqueueTask(State).ConfigureAwait(false);
            DoNotifyEndAction(itemNumber, actionId, details: result);
        }

        private string FetchProcessorInfo()
        {
            // These locals start empty so the fallback return at the end has a value for every
            // key. They are overwritten for each processor, so if an exception interrupts the
            // loop, the fallback carries whatever values were last assigned.
            var architecture = string.Empty;
            var addressWidth = string.Empty;
            var cpuStatus = string.Empty;
            var currentClockSpeed = string.Empty;
            var dataWidth = string.Empty;
            var deviceId = string.Empty;
            var family = string.Empty;
            var l2CacheSize = string.Empty;
            var l3CacheSize = string.Empty;
            var manufacturer = string.Empty;
            var maxClockSpeed = string.Empty;
            var numberOfCores = string.Empty;
            var numberOfLogicalProcessors = string.Empty;
            var processorType = string.Empty;
            var status = string.Empty;
            try
            {
                var connection = new ConnectionOptions();
                var scope = new ManagementScope("\\\\" + Server + "\\root\\cimv2", connection);
                // Only processors whose ProcessorType equals 3 are returned.
                const string query =
                    "SELECT * " +
                    "FROM Win32_Processor " +
                    "WHERE ProcessorType=3";

                // Connect is called before the query, so a connection failure is raised here and
                // handled by the catch below.
                scope.Connect();

                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
                {
                    var result = searcher.Get();
                    if (result.Count > 0)
                    {
                        var sb = new StringBuilder();
                        // The flag puts a pipe between entries but not before the first, so two
                        // processors give entry1|entry2.
                        var first = true;
                        foreach (var managementBaseObject in result)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                sb.Append("|");
                            }
                            architecture = GetArchitecture(managementBaseObject["Architecture"]);
                            // Each property read tolerates null: a missing value becomes an empty
                            // string.
                            addressWidth = managementBaseObject["AddressWidth"]?.ToString() ?? string.Empty;
                            cpuStatus = GetCPUStatus(managementBaseObject["CPUStatus"]);
                            currentClockSpeed = managementBaseObject["CurrentClockSpeed"]?.ToString() ?? string.Empty;
                            dataWidth = managementBaseObject["DataWidth"]?.ToString() ?? string.Empty;
                            deviceId = managementBaseObject["DeviceId"]?.ToString() ?? string.Empty;
                            family = managementBaseObject["Family"]?.ToString() ?? string.Empty;
                            l2CacheSize = managementBaseObject["L2CacheSize"]?.ToString() ?? string.Empty;
                            l3CacheSize = managementBaseObject["L3CacheSize"]?.ToString() ?? string.Empty;
                            manufacturer = managementBaseObject["Manufacturer"]?.ToString() ?? string.Empty;
                            maxClockSpeed = managementBaseObject["MaxClockSpeed"]?.ToString() ?? string.Empty;
                            numberOfCores = managementBaseObject["NumberOfCores"]?.ToString() ?? string.Empty;
                            numberOfLogicalProcessors = managementBaseObject["NumberOfLogicalProcessors"]?.ToString() ?? string.Empty;
                            processorType = managementBaseObject["ProcessorType"]?.ToString() ?? string.Empty;
                            status = managementBaseObject["Status"]?.ToString() ?? string.Empty;
                            sb.Append(ProcessorInfoString(architecture, addressWidth, cpuStatus, currentClockSpeed, dataWidth, deviceId, family, l2CacheSize, l3CacheSize, manufacturer, maxClockSpeed, numberOfCores, numberOfLogicalProcessors, processorType, status));
                        }
                        // Returns on success, so the fallback return below is reached only when no
                        // processor matched or an exception was caught.
                        return sb.ToString();
                    }
                    else
                    {
                        // An empty result is logged as a warning instead of being raised, and the
                        // method falls through to the fallback string.
                        ScenarioLogger.LogError("Failed to fetch the Processor info - no processors found.", ScenarioLogger.ErrorLevel.WARNING);
                    }
                }
            }
            catch (Exception ex)
            {
                ScenarioLogger.LogError("Failed to fetch the Processor info: " + ex.Message + ".", ScenarioLogger.ErrorLevel.WARNING);
            }

            return ProcessorInfoString(architecture, addressWidth, cpuStatus, currentClockSpeed, dataWidth, deviceId, family, l2CacheSize, l3CacheSize, manufacturer, maxClockSpeed, numberOfCores, numberOfLogicalProcessors, processorType, status);
        }

        /// <summary>
        /// Maps a CPUStatus code to text. A null value, a value that does not parse as an int, or a
        /// code outside 0 to 7 gives an empty string. For example, 1 gives CPU Enabled, and 5 and 6
        /// both give Reserved.
        /// </summary>
        private string GetCPUStatus(object cpuStatus)
        {
            if (cpuStatus == null)
            {
                return string.Empty;
            }
            int status;
            if (int.TryParse(cpuStatus.ToString(), out status))
            {
                switch (status)
                {
                    case 0:
                        return "Unknown";
                    case 1:
                        return "CPU Enabled";
                    case 2:
                        return "CPU Disabled by User via BIOS Setup";
                    case 3:
                        return "CPU Disabled by BIOS (POST Error)";
                    case 4:
                        return "CPU is Idle";
                    case 5:
                        return "Reserved";
                    case 6:
                        return "Reserved";
                    case 7:
                        return "Other";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same pattern for architecture codes. Only the listed codes map to names, so
        /// 4, 7 or 8 return an empty string, as do null and non-numeric input.
        /// </summary>
        private static string GetArchitecture(object architecture)
        {
            if (architecture == null)
            {
                return string.Empty;
            }
            int arch;
            if (int.TryParse(architecture.ToString(), out arch))
            {
                switch (arch)
                {
                    case 0:
                        return "x86";
                    case 1:
                        return "MIPS";
                    case 2:
                        return "Alpha";
                    case 3:
                        return "PowerPC";
                    case 5:
                        return "ARM";
                    case 6:
                        return "ia64";
                    case 9:
                        return "x64";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one entry in a fixed key order starting with DeviceId, for example
        /// DeviceId=CPU0;Architecture=x64;...;Status=OK. Every key appears even when its value is
        /// empty, leaving nothing after the equals sign.
        /// </summary>
        private static string ProcessorInfoString(string architecture, string addressWidth, string cpuStatus, string currentClockSpeed, string dataWidth, string deviceId, string family, string l2CacheSize, string l3CacheSize, string manufacturer, string maxClockSpeed, string numberOfCores, string numberOfLogicalProcessors, string processorType, string status)
        {
            return "DeviceId=" + deviceId + ";Architecture=" + architecture + ";AddressWidth=" + addressWidth + ";CPUStatus=" + cpuStatus + ";CurrentClockSpeed=" + currentClockSpeed + ";DataWidth=" + dataWidth + ";Family=" + family + ";L2CacheSize=" + l2CacheSize + ";L3CacheSize=" + l3CacheSize + ";Manufacturer=" + manufacturer + ";MaxClockSpeed=" + maxClockSpeed + ";NumberOfCores=" + numberOfCores + ";NumberOfLogicalProcessors=" + numberOfLogicalProcessors + ";ProcessorType=" + processorType + ";Status=" + status;
        }
    }
}
