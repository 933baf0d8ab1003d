namespace TestScheduleEditor.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TaskStartupTriggerSettingsView.xaml
    /// </summary>
    public partial class TaskStartupTriggerSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStartupTriggerSettingsView" /> class.
        /// </summary>
        public TaskStartupTriggerSettingsView()
        {
            // InitializeComponent loads the XAML layout and must run before any named element is
            // used.
            this.InitializeComponent();
        }
    }
}
