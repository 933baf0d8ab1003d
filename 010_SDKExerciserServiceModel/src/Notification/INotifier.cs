/*
 * Contract for sending text, datapoints, errors, warnings and scheduler counts to a notification
 * target, with a readable and writable global status string and a Stop call.
 */
using SDKExerciserService.Model.DTO;

namespace SDKExerciserService.Model.Notification
{
    public interface INotifier
    {
        void Notify(string message);
        void Notify(string message, string subject);
        void Notify(Datapoint dp);
        void NotifyError(string message);
        void NotifyWarning(string message);
        void NotifyStatus(string scheduler, int workers, int errors, int warnings, long requests);
        string GlobalStatus { get; set; }
        void Stop();
    }
}
