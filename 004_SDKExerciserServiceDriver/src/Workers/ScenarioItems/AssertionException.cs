/*
 * An exception that carries a message and, optionally, an inner exception, both passed straight to
 * Exception.
 */
using System;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class AssertionException : Exception
    {
        public AssertionException(string msg) : base(msg)
        {
        }

        public AssertionException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
