/*
 * Prism interaction view for yes/no prompts. The interaction request trigger supplies Notification
 * and FinishInteraction, and each button records the answer before finishing, so the raiser's
 * callback, such as SaveAll or RestoreAll in the settings view model, sees Confirmed already set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Interactivity.InteractionRequest;

namespace Tools.Views
{
    /// <summary>
    ///     Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow : UserControl, IInteractionRequestAware
    {
        public ConfirmationWindow()
        {
            InitializeComponent();
        }

        public ConfirmationWindow( Confirmation context ) : this()
        {
            DataContext = context;
        }

        public INotification Notification { get; set; }
        public Action FinishInteraction { get; set; }

        public void Close()
        {
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Notification must implement IConfirmation, or the cast throws.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ((IConfirmation)Notification).Confirmed = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((IConfirmation)Notification).Confirmed = false;
            Close();
        }
    }
}
