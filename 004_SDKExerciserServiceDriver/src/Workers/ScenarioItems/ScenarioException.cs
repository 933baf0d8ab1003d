/*
 * Exception subclass with no added state; its constructors only pass arguments to Exception.
 */
using System;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class ScenarioException : Exception
    {
        public ScenarioException(string msg) : base(msg)
        { }

        /// <summary>
        /// Keeps the causing exception as InnerException so its details survive wrapping.
        /// </summary>
        public ScenarioException(string msg, Exception innerException)
          : base(msg, innerException)
        { }
    }
}
