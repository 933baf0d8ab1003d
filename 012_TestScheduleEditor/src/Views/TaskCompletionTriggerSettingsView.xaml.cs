namespace TestScheduleEditor.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TaskCompletionTriggerSettingsView.xaml
    /// </summary>
    public partial class TaskCompletionTriggerSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskCompletionTriggerSettingsView" /> class.
        /// </summary>
        public TaskCompletionTriggerSettingsView()
        {
            // InitializeComponent loads the XAML layout and must run before any named element is
            // used.
            this.InitializeComponent();
        }
    }
}
