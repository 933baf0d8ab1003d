namespace TestScheduleEditor.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TimeOffsetTriggerSettingsView.xaml
    /// </summary>
    public partial class TimeOffsetTriggerSettingsView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOffsetTriggerSettingsView" /> class.
        /// </summary>
        public TimeOffsetTriggerSettingsView()
        {
            // InitializeComponent loads the XAML layout and must run before any named element is
            // used.
            this.InitializeComponent();
        }
    }
}
