/*
 * Offers fire-and-forget entry points for scenario errors, exceptions, info and status lines. Each
 * public method either queues a Task.Run that calls the Log4NetExtensions methods on this class's
 * logger or forwards to one that does. The caller therefore returns at once, and events from
 * separate calls may be written in any order. LogError also bumps the shared warning or error
 * counter in GlobalValues before logging.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using log4net.Core;
using SDKExerciserService.Driver.Exceptions;

namespace SDKExerciserService.Driver.Logging
{
    public static class ScenarioLogger
    {
        public enum ErrorLevel
        {
            WARNING = 0x00000000,
            ERROR = 0x00000001
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void LogError(string errormsg, ErrorLevel errorLevel = ErrorLevel.ERROR, string userName = "",
            string appSessionName = "", string applicationName = "", string virtualUserId = "", string action = "",
            int actionId = -1, string objectId = "", string objectType = "", string stack = "")
        {
            // Counting happens inside the task too, so the GlobalValues counters may not yet
            // include this error when LogError returns.
            Task.Run(() =>
                    {
                        Level level = null;
                        // An undefined ErrorLevel value leaves level null, so no counter moves and
                        // Scenario falls back to SCENARIO.
                        switch (errorLevel)
                        {
                            case ErrorLevel.WARNING:
                                GlobalValues.IncrementWarningCount();
                                level = Log4NetExtensions.ScenarioWarningLevel;
                                break;
                            case ErrorLevel.ERROR:
                                GlobalValues.IncrementErrorCount();
                                level = Log4NetExtensions.ScenarioErrorLevel;
                                break;
                        }
                        // The level name ("WARNING" or "ERROR") becomes the message, the text goes
                        // into Error, and the timestamp is taken when the task runs, not when
                        // LogError was called.
                        _log.Scenario(userName, appSessionName, applicationName, action, actionId, "", "", errorLevel.ToString(), -1, objectId,
                            objectType, 0, 0, Stopwatch.GetTimestamp(), errormsg, virtualUserId, level, 0, stack);
                    });
        }

        public static void LogError(this Workers.ScenarioItems.SessionState state, string errormsg, ErrorLevel errorLevel = ErrorLevel.ERROR, string action = "",
            int actionId = -1, string objectId = "", string objectType = "", string stack = "")
        {
            // Copies the session's identity fields into the matching arguments.
            LogError(errormsg, errorLevel, state.UserName, state.AppSessionName, state.ApplicationName, state.VirtualUserId, action, actionId, objectId,
                objectType, stack);
        }

        public static void LogException(Exception exception, string errorMsgSeed = "", string userName = "",
            string appSessionName = "", string applicationName = "", string virtualUserId = "", string action = "", int actionId = -1,
            string objectId = "", string objectType = "")
        {
            var errorMsg = errorMsgSeed;
            var ae = exception as AggregateException;
            if (ae != null)
            {
                // Up to three distinct messages from the flattened inner exceptions are appended
                // straight after the seed with no separator; inner messages "A", "B", "A" with
                // seed "Load: " give "Load: A ---> B".
                errorMsg += string.Join(" ---> ",
                    ae.Flatten().InnerExceptions.Select(e => e.Message).Distinct().Take(3));
            }
            else
            {
                var e = exception;
                // Walks at most three levels down the InnerException chain; " ---> " goes before a
                // message only when text already exists, so an empty seed with "X" wrapping "Y"
                // gives "X ---> Y".
                for (var i = 0; i < 3 && e != null; e = e.InnerException, ++i)
                {
                    if (!string.IsNullOrWhiteSpace(errorMsg))
                    {
                        errorMsg += " ---> ";
                    }
                    errorMsg += e.Message;
                }
            }
            var saex = ScenarioActionException.GetScenarioActionException(exception);
            if (saex != null)
            {
                // Arguments left at their defaults (blank or -1) are filled from the scenario
                // action exception; explicit values win.
                if (string.IsNullOrWhiteSpace(action))
                {
                    action = saex.Action;
                }
                if (actionId == -1)
                {
                    actionId = saex.ActionId;
                }
                if (string.IsNullOrWhiteSpace(objectId))
                {
                    objectId = saex.ObjectId;
                }
                if (string.IsNullOrWhiteSpace(objectType))
                {
                    objectType = saex.ObjectType;
                }
                // The full exception text, including its stack trace, is passed as the stack
                // column.
                LogError(errorMsg, ErrorLevel.ERROR, userName, appSessionName, applicationName, virtualUserId, action, actionId,
                    objectId, objectType, exception.ToString());
              
                return;
            }

            // there is no scenario action exception, just do our best
            LogError(errorMsg, ErrorLevel.ERROR, userName, appSessionName, applicationName, virtualUserId, action, actionId,
                objectId, objectType, exception.ToString());
        }

        public static void LogInfo(string msgType, string details, string app = "", string virtualUser = "")
        {
            var appName = app;

            var action = msgType;
            var details1 = details;
            var level = Log4NetExtensions.ScenarioLevel;
            // Through the positional arguments msgType lands in the message column, while Action
            // stays empty.
            ScenarioMessage(virtualUser, "", appName, "", -1, "", details1, action, -1, level: level);
        }

        public static void LogStatus(int workers, int errors, int warnings, long requests, long sessions, string scheduler = "")
        {
            // The counts are the values passed in, fixed when LogStatus is called, even though the
            // write happens later.
            Task.Run(() =>
                    {
                        _log.Status(scheduler, workers, errors, warnings, requests, sessions);
                    });
        }

        public static void ScenarioMessage(string virtualUser = "", string sessionName = "",
            string appName = "", string action = "", int actionId = -1, string label = "", string details = "",
            string message = "", double responseTime = -1, string objectId = "", string objectType = "", long totMsgLengthRecieved = 0,
            long totMsgLengthSent = 0, long ticks = -1, string error = "", string vu = "", long requestsSent = 0, Level level = null)
        {
            // ticks defaults to -1, so Scenario stamps the time when this task runs; no stack is
            // passed, so that column stays empty.
            Task.Run(() =>
                   {
                       if (level == null)
                       {
                           level = Log4NetExtensions.ScenarioLevel;
                       }
                       _log.Scenario(virtualUser, sessionName, appName, action, actionId, label, details, message,
                           responseTime, objectId,
                           objectType, totMsgLengthRecieved, totMsgLengthSent,
                           ticks, error, vu, level, requestsSent);
                   });
        }

    }
}
