// Stand-in for the engine SDK: the JSON-RPC settings and error, the task extension and the
// map-components namespace that the driver names.
using System;
using System.Threading.Tasks;

namespace Qlik.Sense.JsonRpc
{
    public static class RpcConnection
    {
        /// <summary>Milliseconds a call may take before the driver's TimeoutTask gives up on it.</summary>
        public static int Timeout { get; set; } = 30000;
        public static int RetryCountLimit { get; set; }
    }

    public class InvocationError
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public class MethodInvocationException : Exception
    {
        public MethodInvocationException(int code, string message) : base(message)
        {
            InvocationError = new InvocationError { Code = code, Message = message };
        }

        public InvocationError InvocationError { get; }
    }
}

namespace Qlik.Sense.ExtendedFramework.Extensions
{
    public static class TaskExtensions
    {
        public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, TResult> next) => next(await task.ConfigureAwait(false));
        public static async Task<TResult> Then<T, TResult>(this Task<T> task, Func<T, Task<TResult>> next) => await next(await task.ConfigureAwait(false)).ConfigureAwait(false);
    }
}

namespace Qlik.Sense.Client.Visualizations.MapComponents
{
    /// <summary>Map layers as the map layout lists them.</summary>
    public class MapLayers : Qlik.Engine.AbstractStructure { }
}
