/*
 * Code-behind for the command-region buttons that open executor tabs. Each handler builds a new
 * ExecutorView with its own view model and publishes it through AddUserControlEvent for the host
 * to display. One handler starts the view empty; the other first asks for an existing JSON
 * scenario file and pre-fills its path.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Executor.Settings;
using ModuleComponents;
using ModuleComponents.Helpers;
using Prism.Events;
using static ModuleComponents.Helpers.ResourceHelper;

namespace Executor.Views
{
    /// <summary>
    ///     Interaction logic for ExecutorCommandView.xaml
    /// </summary>
    public partial class ExecutorCommandView
    {
        public ExecutorCommandView(IEventAggregator eventAggregator)
        {
            // Called before InitializeComponent; nothing it returns is kept here.
            ExecutorSettings.GetSettings();
            InitializeComponent();
            EventAggregator = eventAggregator;

            executorImageIcon.Source = GetBitmapFrame(IconImageEnum.ScriptingIcon);
            newExecutorImageIcon.Source = GetBitmapFrame(IconImageEnum.NewIcon);
        }

        IEventAggregator EventAggregator { get; }

        void Executor_OnClick(object sender, RoutedEventArgs e)
        {
            var executorView = new ExecutorView(new ViewModels.ExecutorViewModel());
            EventAggregator.GetEvent<AddUserControlEvent>().Publish(executorView);
        }

        void openSDKExerciserScenario_OnClick(object sender, RoutedEventArgs e)
        {
            var configFile = FileBrowser.OpenJsonFile("");
            // A cancelled dialog, or a path that no longer exists, opens no tab.
            if (string.IsNullOrWhiteSpace(configFile))
            {
                return;
            }

            var configFileInfo = new FileInfo(configFile);
            if (!configFileInfo.Exists)
            {
                return;
            }

            // Only ConfigFile is set, so unlike a spawned view no Timestamp is recorded for the
            // file.
            var executorView = new ExecutorView(new ViewModels.ExecutorViewModel
            {
                ConfigFile = configFileInfo.FullName
            });
            EventAggregator.GetEvent<AddUserControlEvent>().Publish(executorView);
        }

        void ExecutorImageIcon_OnLoaded(object sender, RoutedEventArgs e)
        {
            FixWin8Bug(executorImageIcon);
        }
    }
}
