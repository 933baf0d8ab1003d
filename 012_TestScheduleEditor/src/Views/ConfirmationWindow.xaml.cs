namespace TestScheduleEditor.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using Prism.Interactivity.InteractionRequest;
    using TestScheduleEditor.Interactions;

    /// <summary>
    /// Interaction logic for ConfirmationWindow.xaml
    /// </summary>
    public partial class ConfirmationWindow : UserControl, IInteractionRequestAware
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmationWindow" /> class.
        /// </summary>
        public ConfirmationWindow()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmationWindow" /> class.
        /// </summary>
        /// <param name="context">The <see cref="IConfirmation"/> that defines the confirmation request being displayed.</param>
        public ConfirmationWindow(IConfirmation context)
            : this()
        {
            // The XAML binds against the confirmation passed in here. The parameterless
            // constructor leaves DataContext unset.
            this.DataContext = context;
        }

        /// <summary>
        /// Closes the containing window.
        /// </summary>
        public void Close()
        {
            // The delegate is copied to a local before the null check, so it cannot be reset
            // between the check and the call. Close does nothing until a host assigns
            // FinishInteraction.
            var fi = this.FinishInteraction;
            if (fi != null)
                fi();
        }

        private void YesClick(object sender, RoutedEventArgs e) => Answer(true, true, false);

        /// <summary>
        /// No goes on without (Confirmed) in a 3-way question and refuses a plain confirmation.
        /// </summary>
        private void NoClick(object sender, RoutedEventArgs e) => Answer(Notification is Confirmation3WayInteraction, false, true);

        private void CancelClick(object sender, RoutedEventArgs e) => Answer(false, false, false);

        private void Answer(bool confirmed, bool yes, bool no)
        {
            if (Notification is IConfirmation confirmation)
                confirmation.Confirmed = confirmed;
            if (Notification is Confirmation3WayInteraction threeWay)
            {
                threeWay.YesSelected = yes;
                threeWay.NoSelected = no;
            }
            Close();
        }

        /// <summary>
        /// Gets or sets the <see cref="INotification"/> used to raise the event.
        /// </summary>
        public INotification Notification { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="System.Action"/> that must be executed when the <see cref="IInteractionRequestAware.FinishInteraction"/> completes.
        /// </summary>       
        public Action FinishInteraction { get; set; }
    }
}
