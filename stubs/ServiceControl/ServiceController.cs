// Stand-in for the framework's System.ServiceProcess (ServiceController): the Windows service manager
// of a remote analytics server is a host this machine lacks. Only the members RestartQSSTask calls.
// Which services a machine has comes from the environment variable SERVICECONTROL_SERVICES, e.g.
// "localhost=EngineService,RepositoryService;myhost=EngineService"; only this machine (localhost, "."
// or its own name) can be reached. Service states are kept in memory per machine (all start Running);
// Stop and Start change the state and log the change.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace System.ServiceProcess
{
    /// <summary>
    /// Every controller for a machine shares one in-memory state dictionary built on first use from
    /// the settings variable; Refresh copies its service's entry, and Stop and Start rewrite it
    /// under a lock.
    /// </summary>
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4 }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        public const string ServicesSetting = "SERVICECONTROL_SERVICES";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ServiceController));
        private static readonly Dictionary<string, Dictionary<string, ServiceControllerStatus>> Machines =
            new Dictionary<string, Dictionary<string, ServiceControllerStatus>>(StringComparer.OrdinalIgnoreCase);

        private readonly string _machineName;
        private ServiceControllerStatus _status;

        public ServiceController(string name, string machineName)
        {
            ServiceName = name;
            _machineName = machineName;
            Refresh();
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status => _status;

        /// <summary>
        /// True only while Running here; the real property reports whether the service accepts stop
        /// requests.
        /// </summary>
        public bool CanStop => _status == ServiceControllerStatus.Running;

        public static ServiceController[] GetServices(string machineName)
        {
            return ServicesOf(machineName).Keys.ToArray().Select(s => new ServiceController(s, machineName)).ToArray();
        }

        public void Refresh()
        {
            var services = ServicesOf(_machineName);
            lock (services)
            {
                if (!services.TryGetValue(ServiceName, out _status))
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '{_machineName}'.");
            }
        }

        /// <summary>
        /// Goes straight to Stopped with no StopPending, whereas the real Stop only sends the
        /// request and returns before the service has stopped.
        /// </summary>
        public void Stop() => Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);

        public void Start() => Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            for (Refresh(); _status != desiredStatus; Refresh())
            {
                if (DateTime.UtcNow >= until)
                    throw new TimeoutException($"Time out has expired and the operation has not been completed.");
                Thread.Sleep(50);
            }
        }

        public void Dispose() { }

        private void Change(ServiceControllerStatus from, ServiceControllerStatus to)
        {
            var services = ServicesOf(_machineName);
            lock (services)
            {
                if (services[ServiceName] != from)
                    throw new InvalidOperationException($"Cannot change service {ServiceName} on computer '{_machineName}' from {services[ServiceName]} to {to}.");
                services[ServiceName] = to;
                _status = to;
            }
            Log.Info($"Service {ServiceName} on {_machineName}: {from} -> {to}");
        }

        private static Dictionary<string, ServiceControllerStatus> ServicesOf(string machineName)
        {
            var machine = string.IsNullOrEmpty(machineName) ? "." : machineName;
            if (!new[] { "localhost", ".", Environment.MachineName }.Contains(machine, StringComparer.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Cannot open Service Control Manager on computer '{machine}'.");
            lock (Machines)
            {
                if (!Machines.TryGetValue(machine, out var services))
                {
                    var entry = (Environment.GetEnvironmentVariable(ServicesSetting) ?? "").Split(';')
                        .Select(e => e.Split('='))
                        .FirstOrDefault(e => e.Length == 2 && string.Equals(e[0].Trim(), machine, StringComparison.OrdinalIgnoreCase));
                    services = (entry?[1] ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).Distinct()
                        .ToDictionary(s => s, s => ServiceControllerStatus.Running);
                    Machines.Add(machine, services);
                }
                return services;
            }
        }
    }
}
