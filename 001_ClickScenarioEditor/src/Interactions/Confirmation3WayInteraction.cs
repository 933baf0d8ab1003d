/*
 * Extends Prism's Confirmation with two separate settable flags, YesSelected and NoSelected.
 */
using Prism.Interactivity.InteractionRequest;

namespace ClickScenarioEditor.Interactions
{
    public class Confirmation3WayInteraction : Confirmation
    {
        public bool YesSelected { get; set; }
        public bool NoSelected { get; set; }
    }
}
