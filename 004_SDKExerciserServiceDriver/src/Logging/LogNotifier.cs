/*
 * Turns notifier calls into log4net entries. Warnings and errors are logged directly. A
 * Datapoint's tags are unpacked into typed fields and passed to the Scenario log extension, at a
 * level chosen from the datapoint's string value. Status reports also carry
 * GlobalValues.SessionCount. The tag keys matched here must match the keys that
 * Notify.ScenarioMessage writes, including the spelling "Recieved".
 */
using System;
using System.Reflection;
using log4net;
using log4net.Core;
using SDKExerciserService.Model.DTO;
using SDKExerciserService.Model.Notification;


namespace SDKExerciserService.Driver.Logging
{
    public class LogNotifier : INotifier
    {
        /// <summary>
        /// The logger is named after the LogNotifier type, so log4net configuration for that logger
        /// name controls all output here.
        /// </summary>
        static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Both plain-message overloads and Stop throw NotSupportedException, so callers must use
        /// the warning, error, datapoint or status methods instead.
        /// </summary>
        public void Notify(string message)
        {
            throw new NotSupportedException();
        }

        public void Notify(string message, string subject)
        {
            throw new NotSupportedException();
        }

        public void NotifyWarning(string message)
        {
            _log.Warn(message);
        }

        public string GlobalStatus { get; set; }

        public void Stop() => throw new NotSupportedException();

        public void Notify(Datapoint dp)
        {
            // These are the values logged when a tag is missing or cannot be parsed: empty
            // strings, zero byte counts and request count, and -1 for ticks and actionId.
            var virtualUser = string.Empty;
            var sessionName = string.Empty;
            var appName = String.Empty;
            var label = String.Empty;
            var details = String.Empty;
            var objectId = String.Empty;
            var objectType = String.Empty;
            var totMsgLengthRecieved = 0;
            var totMsgLengthSent = 0;
            var ticks = -1L;
            var actionId = -1;
            var error = String.Empty;
            var vu = String.Empty;
            var requestsSent = 0L;
            // If a key appears more than once, the later tag wins. Keys not listed, such as
            // MachineName, are ignored.
            dp.Tags.ForEach(tag =>
            {
                switch (tag.Key)
                {
                    case "VirtualUser":
                        virtualUser = tag.Value; 


                            break;
                    case "SessionName":
                        sessionName = tag.Value;
                        break;
                    case "AppName":
                        appName = tag.Value;
                        break;
                    case "Label":
                        label = tag.Value;
                        break;
                    case "Details":
                        details = tag.Value;
                        break;
                    case "ObjectId":
                        objectId = tag.Value;
                        break;
                    case "ObjectType":
                        objectType = tag.Value;
                        break;
                    case "Recieved":
                        // If parsing fails, the previous value stays. For example, "1500" gives
                        // 1500, while "abc" or an empty string leaves 0.
                        if (int.TryParse(tag.Value, out var tmp))
                            totMsgLengthRecieved = tmp;
                        break;
                    case "Sent":
                        if (int.TryParse(tag.Value, out var tmp2))
                            totMsgLengthSent = tmp2;
                        break;
                    case "Ticks":
                        if (long.TryParse(tag.Value, out var tmp3))
                            ticks = tmp3;
                        break;
                    case "ActionId":
                        if (int.TryParse(tag.Value, out var tmp4))
                            actionId = tmp4;
                        break;
                    case "Error":
                        error = tag.Value;
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            // Flattens multi-line error text onto one log line. For example,
                            // "a\r\nb\tc" becomes a, a literal backslash-n, b, two spaces, then c.
                            error = error.Replace("\n", "\\n").Replace("\t", "  ").Replace("\r", "");
                        }
                        break;
                    case "RequestsSent":
                        if (long.TryParse(tag.Value, out var tmp5))
                            requestsSent = tmp5;
                        break;

                    case "Vu":
                        vu = tag.Value;
                        break;
                }
            });

            // The match is exact and case-sensitive. Any other value, including null or "error",
            // falls to ScenarioLevel.
            var level = dp.StringValue switch
            {
                "ERROR" => Log4NetExtensions.ScenarioErrorLevel,
                "WARNING" => Log4NetExtensions.ScenarioWarningLevel,
                "SocketCommunication" => Log4NetExtensions.TrafficLevel,
                _ => Log4NetExtensions.ScenarioLevel
            };

            // dp.Name is logged as the action, and the numeric value is logged as the response
            // time.
            _log.Scenario(virtualUser, sessionName, appName, dp.Name, actionId,
                label, details, dp.StringValue, dp.NumericValue,
                objectId, objectType,
                totMsgLengthRecieved, totMsgLengthSent,
                ticks, error, vu, level, requestsSent
            );
        }

        public void NotifyError(string message)
        {
            _log.Error(message);
        }

        public void NotifyStatus(string scheduler, int workers, int errors, int warnings, long requests)
        {
            _log.Status(scheduler, workers, errors, warnings, requests, GlobalValues.SessionCount);
        }
    }
}
