/*
 * Static entry point that parts of the driver use to report events. Callers first set Notifier,
 * and set CancellationToken for status reports. Each method hands its work to Scheduler.TaskRun
 * instead of calling the notifier inline. ScenarioMessage packs its arguments into Datapoint tags
 * whose keys LogNotifier.Notify(Datapoint) reads back.
 */
using System.Threading;
using System.Globalization;
using System;
using SDKExerciserService.Driver.Schedulers;
using SDKExerciserService.Model.Notification;
using SDKExerciserService.Model.DTO;

using static System.Environment;


namespace SDKExerciserService.Driver.Logging
{
    public static class Notify
    {
        public static INotifier Notifier { get; set; }
        public static CancellationToken CancellationToken { get; set; }

        public static void ScenarioMessage(string virtualUser, string sessionName, string appName, 
            string action, int actionId = -1, string label = "", string details = "", string message = "",
            double responseTime = -1, string objectId = "", string objectType = "", 
            string totMsgLengthRecieved = "", string totMsgLengthSent = "",
            long ticks = -1, string error = "",
            string vu = "", string requestsSent = "")
        {
            // This check runs on the caller's thread before anything is scheduled, so scenario
            // messages are silently dropped until a notifier is set.
            if (Notifier == null) return;
            
            Scheduler.TaskRun(
                () =>
                {
                    var dp = new Datapoint
                    {
                        Name = action,
                        StringValue = message,
                        NumericValue = responseTime
                    };
                    
                    // The machine name is read once and then cached in a static field for later
                    // messages.
                    if (string.IsNullOrEmpty(_machineName))
                        _machineName = MachineName;
                    
                    dp.Tags.Add(new Tag("MachineName", _machineName));
                    dp.Tags.Add(new Tag("VirtualUser", virtualUser));
                    dp.Tags.Add(new Tag("SessionName", sessionName));
                    dp.Tags.Add(new Tag("AppName", appName));
                    dp.Tags.Add(new Tag("Label", label));
                    dp.Tags.Add(new Tag("ObjectId", objectId));
                    dp.Tags.Add(new Tag("ObjectType", objectType));
                    // The byte counts and requestsSent arrive as strings and are passed through
                    // unchanged. On the logging side, non-numeric text ends up as the default
                    // count.
                    dp.Tags.Add(new Tag("Recieved", totMsgLengthRecieved));
                    dp.Tags.Add(new Tag("Sent", totMsgLengthSent));
                    dp.Tags.Add(new Tag("Details", details));
                    // Invariant culture keeps the text parseable by LogNotifier's TryParse calls;
                    // for example, -1 becomes "-1".
                    dp.Tags.Add(new Tag("Ticks", ticks.ToString(CultureInfo.InvariantCulture)));
                    dp.Tags.Add(new Tag("ActionId", actionId.ToString(CultureInfo.InvariantCulture)));
                    dp.Tags.Add(new Tag("Error", error));
                    dp.Tags.Add(new Tag("Vu", vu));
                    dp.Tags.Add(new Tag("RequestsSent", requestsSent));

                    Notifier.Notify(dp);
                }
            , CancellationToken.None
            );
        }

        public static void Error(string message)
        {
            Scheduler.TaskRun(() => Notifier.NotifyError(message), CancellationToken.None);
        }

        private static string _machineName = "";

        public static void Warning(string message)
        {
            Scheduler.TaskRun(() => Notifier.NotifyWarning(message), CancellationToken.None);
        }

        public static void Status(string scheduler, int workers, int errors, int warnings, long requests)
        {
            // Unlike the other methods, status reports use the configured CancellationToken, so
            // they can be cancelled along with that token.
            Scheduler.TaskRun(() => Notifier.NotifyStatus(
                scheduler,
                workers,
                    errors,
                    warnings,
                    requests
            ), CancellationToken);
        }
    }

}
