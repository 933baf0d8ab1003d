/*
 * Prism's interaction request fills Notification and FinishInteraction on this popup content; each
 * button records its choice on the notification and then closes the popup.
 */
using System;
using System.Windows;
using ClickScenarioEditor.Interactions;
using Prism.Interactivity.InteractionRequest;

namespace ClickScenarioEditor.Views
{
    /// <summary>
    /// Popup content for a Confirmation3WayInteraction: Yes and No confirm (with YesSelected or
    /// NoSelected), Cancel leaves Confirmed false.
    /// </summary>
    public partial class Confirmation3WayView : IInteractionRequestAware
    {
        public Confirmation3WayView()
        {
            InitializeComponent();
        }

        public INotification Notification { get; set; }
        public Action FinishInteraction { get; set; }

        private void Finish(bool yes, bool no)
        {
            // Any other notification type is left unchanged, but the popup still closes.
            if (Notification is Confirmation3WayInteraction confirmation)
            {
                // Both flags are written on every click, so a reused notification keeps no earlier
                // choice.
                confirmation.YesSelected = yes;
                confirmation.NoSelected = no;
                confirmation.Confirmed = yes || no;
            }
            // When this is null, a click only sets the flags.
            FinishInteraction?.Invoke();
        }

        private void Yes_OnClick(object sender, RoutedEventArgs e) => Finish(true, false);
        private void No_OnClick(object sender, RoutedEventArgs e) => Finish(false, true);
        private void Cancel_OnClick(object sender, RoutedEventArgs e) => Finish(false, false);
    }
}
