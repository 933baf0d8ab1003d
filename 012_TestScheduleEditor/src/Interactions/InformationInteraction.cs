/*
 * Extends Prism's Notification with a settable flag marking it an error.
 */
using Prism.Interactivity.InteractionRequest;

namespace TestScheduleEditor.Interactions
{
    public class InformationInteraction : Notification
    {
        public bool IsError { get; set; }
    }
}
