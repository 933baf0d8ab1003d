/*
 * Defines an exception type that carries only a message, which is passed unchanged to the base
 * Exception.
 */
using System;

namespace SDKExerciserService.Driver.Workers
{
    public class AppstructureException : Exception
    {
        public AppstructureException(string msg) : base(msg)
        {
        }
    }
}
