/*
 * An integer counter, starting at -1, that is shared across threads; Interlocked updates it
 * atomically and returns the new value.
 */
using System.Threading;

namespace SDKExerciserService.Driver.Common
{
    public class NuclearInteger
    {
        private int _internalInteger = -1;

        public int Current => Volatile.Read(ref _internalInteger);

        /// <summary>
        /// Reading this property changes the counter, and the first Increment returns 0.
        /// </summary>
        public int Decrement => Interlocked.Decrement(ref _internalInteger);

        public int Increment => Interlocked.Increment(ref _internalInteger);

        public int Add(int value)
        {
            return Interlocked.Add(ref _internalInteger, value);
        }
    }
}
