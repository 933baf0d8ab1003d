/*
 * Helpers for Lazy<T>. They force evaluation, fetch the value through Scheduler.TaskRun, or wrap
 * an existing value in a Lazy that has already been evaluated.
 */
using System.Threading.Tasks;
using SDKExerciserService.Driver.Schedulers;

namespace System
{
    public static class LazyExtensions
    {
        public static Lazy<T> Force<T>(this Lazy<T> lazy)
        {
            var x = lazy.Value;
            return lazy;
        }

        public static Task<T> GetValueAsync<T>(this Lazy<T> lazy)
        {
            return Scheduler.TaskRun(() =>
            {
                return lazy.Value;
            });
        }

        /// <summary>
        /// Passing false makes the Lazy not thread-safe; Force evaluates it immediately anyway.
        /// </summary>
        public static Lazy<T> Create<T>(T value) => new Lazy<T>(() => value, false).Force();
    }
}
