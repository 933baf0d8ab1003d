using Prism.Interactivity.InteractionRequest;

namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Provides an interaction that displays a 3rd completion option for the user to select.
    /// </summary>
    public class Confirmation3WayInteraction : Confirmation
    {
        /// <summary>
        /// Gets or sets a value indicating whether [yes selected].
        /// </summary>
        /// <value><c>true</c> if [yes selected]; otherwise, <c>false</c>.</value>
        public bool YesSelected { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [no selected].
        /// </summary>
        /// <value><c>true</c> if [no selected]; otherwise, <c>false</c>.</value>
        public bool NoSelected { get; set; }
    }
}
