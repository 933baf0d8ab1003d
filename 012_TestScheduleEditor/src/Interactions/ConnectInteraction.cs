using Prism.Interactivity.InteractionRequest;

using System;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Provides an interaction that can get a connection to a running test schedule.
    /// </summary>
    public class ConnectInteraction : Confirmation
    {
        /// <summary>
        /// Gets or sets the selected pid.
        /// </summary>
        /// <value>The selected pid.</value>
        public int? SelectedPID { get; set; }
        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>The full path.</value>
        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets the notification pipe token.
        /// </summary>
        /// <value>The notification pipe token.</value>
        public Guid NotificationPipeToken { get; set; }

        /// <summary>
        /// Gets or sets the command pipe token.
        /// </summary>
        /// <value>The command pipe token.</value>
        public Guid CommandPipeToken { get; set; }
    }
}
