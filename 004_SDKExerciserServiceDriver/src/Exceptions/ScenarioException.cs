/*
 * An exception type with a message and an optional inner exception; it adds no members of its own.
 */
using System;

namespace SDKExerciserService.Driver.Exceptions
{
    public class ScenarioException : Exception
    {
        public ScenarioException(string msg) : base(msg)
        {
        }

        public ScenarioException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
