/*
 * Prism interaction payloads: an error flag for notifications, and a yes/no answer carried on top
 * of Confirmed.
 */
using Prism.Interactivity.InteractionRequest;

namespace Executor.Interactions
{
    public class InformationInteraction : Notification
    {
        public bool IsError { get; set; }
    }

    public class Confirmation3WayInteraction : Confirmation
    {
        public bool YesSelected { get; set; }

        public bool NoSelected { get; set; }
    }
}
