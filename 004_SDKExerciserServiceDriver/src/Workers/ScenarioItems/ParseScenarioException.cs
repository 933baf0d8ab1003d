/*
 * Exception type that carries only a message, for scenario parsing failures.
 */
using System;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class ParseScenarioException : Exception
    {
        public ParseScenarioException(string msg) : base(msg)
        {
        }
    }
}
