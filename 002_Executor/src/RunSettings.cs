/*
 * Plain settings holder with no logic; the numeric values are nullable, so an unset count, time,
 * delay or instance number stays distinct from zero.
 */
namespace Executor
{
    public class RunSettings
    {
        public string Server { get; set; }

        public string App { get; set; }

        public string HeaderName { get; set; }

        public string ConnectionType { get; set; }

        public string VirtualProxyPrefix { get; set; }

        public int? ConcurrentUsers { get; set; }

        public int? Iterations { get; set; }

        public int? ExecutionTime { get; set; }

        public double? RampupDelay { get; set; }

        public int? InstanceNumber { get; set; }

    }
}
