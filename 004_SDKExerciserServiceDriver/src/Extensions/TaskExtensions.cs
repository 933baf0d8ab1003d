using Qlik.Sense.JsonRpc;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Registers the task with the session state and returns the same task, so the call can be
        /// chained.
        /// </summary>
        public static Task<T> EnqueueTask<T>(this Task<T> task, SessionState state)
        {
            state.EnqueueTask(task);
            return task;
        }

        public static Task EnqueueTask(this Task task, SessionState state)
        {
            state.EnqueueTask(task);
            return task;
        }

        /// <summary>
        /// If the given tasks runs beyond the timeout count, a timeout exception will be thrown
        /// </summary>
        /// <typeparam name="T"> generic return type</typeparam>
        /// <param name="task">task to await</param>
        /// <param name="cancellationToken">cancellation Token</param>
        /// <returns></returns>
        public static async Task<T> TimeoutTask<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            await TimeoutTaskInner(task, cancellationToken);
            // The task has already finished here, so GetResult does not block; it returns the
            // value or rethrows the fault.
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }
        /// <summary>
        /// If the given tasks runs beyond the timeout count, a timeout exception will be thrown
        /// </summary>
        /// <param name="task">task to await</param>
        /// <param name="cancellationToken">cancellation Token</param>
        /// <returns></returns>
        public static async Task TimeoutTask(this Task task, CancellationToken cancellationToken)
        {
            await TimeoutTaskInner(task, cancellationToken);
        }

        private static async Task TimeoutTaskInner(Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The timeout is RpcConnection.Timeout; the caller's token is linked in, so cancelling
            // it also ends the wait early.
            using (var cancellationSource = new CancellationTokenSource(RpcConnection.Timeout))
            using (cancellationToken.Register(cancellationSource.Cancel))
            using (cancellationSource.Token.Register(() => tcs.SetResult(true)))
            {
                // Whichever comes first wins: the task finishing, or the timeout or cancellation
                // completing tcs.
                await Task.WhenAny(task, tcs.Task);

                // A timeout is reported only when the caller did not cancel and the task is still
                // running.
                if (!cancellationToken.IsCancellationRequested &&
                    !task.Status.Equals(TaskStatus.RanToCompletion) &&
                    !task.Status.Equals(TaskStatus.Canceled) &&
                    !task.Status.Equals(TaskStatus.Faulted))
                {
                    // The abandoned task may still fault later; this continuation observes its
                    // exception so it is not raised as unobserved.
                    task.ContinueWith((t, o) =>
                        t.Exception?.Handle(exception =>
                        {
                            return true;
                        }), null, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Current);

                    throw new TimeoutException();
                }
                // The task has finished or the caller cancelled,
                // so we must await the task otherwise we run the risk of an
                // Unobserved exception
                await task;
            }
        }
    }
}
