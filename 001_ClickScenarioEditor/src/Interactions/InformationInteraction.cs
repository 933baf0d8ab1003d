/*
 * Extends Prism's Notification with a settable IsError flag.
 */
using Prism.Interactivity.InteractionRequest;

namespace ClickScenarioEditor.Interactions
{
    public class InformationInteraction : Notification
    {
        public bool IsError { get; set; }
    }
}
