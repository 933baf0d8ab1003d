/*
 * Prism interaction view for one-button messages. The interaction trigger sets Notification and
 * FinishInteraction, and OK only ends the interaction, which lets the raiser's callback run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Interactivity.InteractionRequest;

namespace Tools.Views
{
    /// <summary>
    ///     Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : UserControl, IInteractionRequestAware
    {
        public NotificationWindow()
        {
            InitializeComponent();
        }

        public NotificationWindow( Notification context ) : this()
        {
            DataContext = context;
        }

        public INotification Notification { get; set; }
        public Action FinishInteraction { get; set; }

        public void Close()
        {
            // Does nothing when no FinishInteraction has been assigned.
            FinishInteraction?.Invoke();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
