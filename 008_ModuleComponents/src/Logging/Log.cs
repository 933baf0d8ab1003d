using System;
using log4net;

namespace ModuleComponents.Logging
{
    /// <summary>
    /// Static log used by the modules, written over log4net. Messages given arguments are formatted
    /// like string.Format; a message without arguments is logged as it is.
    /// </summary>
    public static class Log
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Log));

        public static void Debug(string format, params object[] args)
        {
            if (Logger.IsDebugEnabled) Logger.Debug(Format(format, args));
        }

        public static void Info(string format, params object[] args)
        {
            if (Logger.IsInfoEnabled) Logger.Info(Format(format, args));
        }

        public static void Warn(string format, params object[] args)
        {
            if (Logger.IsWarnEnabled) Logger.Warn(Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            if (Logger.IsErrorEnabled) Logger.Error(Format(format, args));
        }

        /// <summary>Logs the message as an error, with the exception and its stack trace.</summary>
        public static void Exception(Exception exception, string format, params object[] args)
        {
            if (Logger.IsErrorEnabled) Logger.Error(Format(format, args), exception);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
