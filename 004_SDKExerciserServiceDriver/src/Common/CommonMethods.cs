/*
 * Sorts exceptions into legal ones and illegal ones that must surface. Legal ones are
 * cancellations and engine calls aborted with LOCERR_GENERIC_ABORTED.
 * ThrowIfContainsIllegalException and the single-exception HandleExceptions both rely on the
 * recursive AggregateException overload, which walks nested aggregates and returns the illegal
 * exceptions with their count. Callers then throw or return a single exception alone, several
 * wrapped in a new AggregateException, or nothing. The other helpers stand apart: a JSON-RPC retry
 * setting, stopwatch-tick conversion to milliseconds, and a delayed failure for a
 * TaskCompletionSource.
 */
using Qlik.Engine;
using SDKExerciserService.Driver.Schedulers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Common
{
    public static class CommonMethods
    {
        /// <summary>
        /// Throws the illegal exceptions contained in the given aggregate exception, if any
        /// </summary>
        public static void ThrowIfContainsIllegalException(AggregateException exception, CancellationToken cancellationToken)
        {
            int illegalCount;
            var illegalExceptions = HandleExceptions(exception, cancellationToken.IsCancellationRequested, out illegalCount);

            // A single illegal exception is thrown by itself and several are wrapped together.
            // With none, the method returns normally.
            if (illegalCount == 1)
            {
                throw illegalExceptions.First();
            }

            if (illegalCount > 1)
            {
                throw new AggregateException(illegalExceptions);
            }
        }

        /// <summary>
        /// Returns the illegal part of the given exception, or null if all of it is legal
        /// </summary>
        public static Exception HandleExceptions(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            var aggregateException = ex as AggregateException;
            if (aggregateException == null)
            {
                // A non-aggregate exception is returned unchanged unless it is legal, in which
                // case the result is null.
                return IsLegalException(ex) ? null : ex;
            }

            int illegalCount;
            var illegalExceptions = HandleExceptions(aggregateException, Scheduler.IsCancelled, out illegalCount);

            // Example: an aggregate holding an OperationCanceledException and an
            // InvalidOperationException gives a count of 1, so only the InvalidOperationException
            // is returned.
            switch (illegalCount)
            {
                case 1:
                    return illegalExceptions.First();
                case 0:
                    return null;
            }

            return new AggregateException(illegalExceptions);
        }

        /// <summary>
        /// Collects all illegal exceptions from the given aggregate exception, including nested aggregates
        /// </summary>
        public static IEnumerable<Exception> HandleExceptions(AggregateException ex, bool isCancelled, out int illegalExceptionCount)
        {
            illegalExceptionCount = 0;
            var exceptions = new List<Exception>();

            if (ex == null)
            {
                return exceptions;
            }

            var localCount = 0;
            // Handle calls the predicate for every inner exception, and because it always returns
            // true, Handle never rethrows. Nested aggregates recurse, so their illegal exceptions
            // join this one flat list and their counts are added.
            ex.Handle(e =>
            {
                var innerAggregate = e as AggregateException;
                if (innerAggregate != null)
                {
                    int innerCount;
                    exceptions.AddRange(HandleExceptions(innerAggregate, isCancelled, out innerCount));
                    localCount += innerCount;
                }
                else if (!IsLegalException(e))
                {
                    exceptions.Add(e);
                    localCount++;
                }

                return true;
            });

            // The count is kept in localCount because an out parameter cannot be used inside the
            // lambda.
            illegalExceptionCount = localCount;
            return exceptions;
        }

        /// <summary>
        /// Collects the illegal exceptions as above; handled is Yes when there is at least one
        /// </summary>
        public static IEnumerable<Exception> HandleExceptions(AggregateException ex, bool isCancelled, out ErrorHandled handled)
        {
            var exceptions = HandleExceptions(ex, isCancelled, out int illegalExceptionCount);
            // Yes means at least one illegal exception was collected, not that it was dealt with.
            handled = illegalExceptionCount > 0 ? ErrorHandled.Yes : ErrorHandled.No;
            return exceptions;
        }

        /// <summary>
        /// An exception is legal if it comes from cancellation or an aborted engine call
        /// </summary>
        public static bool IsLegalException(Exception ex)
        {
            // Cancellations are legal at once. An aggregate is legal only if every exception in
            // its flattened tree is a cancellation or an aborted call. Any other exception is
            // legal only when it is itself an aborted call.
            if (IgnoreException(ex))
            {
                return true;
            }

            var ae = ex as AggregateException;
            if (ae != null)
            {
                return !ae.Flatten().InnerExceptions.Any(x => !IgnoreException(x) && !IsAborted(x));
            }

            return IsAborted(ex);
        }

        private static bool IsAborted(Exception ex)
        {
            // Both the engine SDK and the JSON-RPC layer have a MethodInvocationException, and
            // either counts as aborted when it carries the aborted error code.
            var engineException = ex as Qlik.Engine.MethodInvocationException;
            if (engineException != null &&
                engineException.InvocationError.Code == NxLocalizedErrorCode.LOCERR_GENERIC_ABORTED)
            {
                return true;
            }

            var rpcException = ex as Qlik.Sense.JsonRpc.MethodInvocationException;
            if (rpcException != null)
            {
                // If reading or casting the JSON-RPC code throws, the failure is wrapped in a new
                // exception that propagates out of IsAborted and the methods that call it.
                try
                {
                    if ((NxLocalizedErrorCode)rpcException.InvocationError.Code == NxLocalizedErrorCode.LOCERR_GENERIC_ABORTED)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("JsonRpc.MethodInvocation error code is no longer castable to NxLocalizedErrorCode, code change needed", e);
                }
            }

            return false;
        }

        private static bool IgnoreException(Exception ex)
        {
            return ex is TaskCanceledException || ex is OperationCanceledException;
        }

        public static void SetWebsocketRetryAttemps(int retries = 0)
        {
            // This writes a static member of RpcConnection, not a per-connection value. Calling
            // with no argument sets it to 0.
            Qlik.Sense.JsonRpc.RpcConnection.RetryCountLimit = retries;
        }

        /// <summary>
        /// Elapsed time in milliseconds between two stopwatch ticks
        /// </summary>
        public static double GetElapsedTime(long startTick, long endTick)
        {
            // Example: with a Stopwatch.Frequency of 10,000,000 ticks per second, 25,000,000
            // elapsed ticks give 2500 ms.
            return (endTick - startTick) * 1000d / Stopwatch.Frequency;
        }

        /// <summary>
        /// Fails the given task completion source with a timeout (or cancellation) if it has not completed in time
        /// </summary>
        public static void SetTaskCompleteTimout<T>(TaskCompletionSource<T> tcs, int timeout, CancellationToken token)
        {
            // The continuation has no options, so it also runs when the token ends the delay
            // early. In that case it sets TaskCanceledException, and after the full timeout it
            // sets TimeoutException. A source that has already finished is left as it is.
            Task.Delay(timeout, token).ContinueWith(t =>
            {
                if (tcs.Task.IsFaulted || tcs.Task.IsCanceled || tcs.Task.IsCompleted)
                {
                    return;
                }

                if (token.IsCancellationRequested)
                {
                    tcs.SetException(new TaskCanceledException());
                    return;
                }

                tcs.SetException(new TimeoutException());
            });
        }
    }

    /// <summary>
    /// No is the first member, so it is the default value of this enum.
    /// </summary>
    public enum ErrorHandled
    {
        No,
        Yes
    }
}
