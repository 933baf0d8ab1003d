/*
 * An exception type that adds nothing beyond its message.
 */
using System;

namespace SDKExerciserService.Driver.Exceptions
{
    public class ParseScenarioException : Exception
    {
        public ParseScenarioException(string msg) : base(msg)
        {
        }
    }
}
