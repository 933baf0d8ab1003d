/*
 * Prism notification that carries a flag marking the message as an error.
 */
using Prism.Interactivity.InteractionRequest;

namespace Tools.Interactions
{
    public class InformationInteraction : Notification
    {
        public bool IsError { get; set; }
    }
}
