/*
 * Main window that collects generation settings, shows the editor control for the selected
 * distribution, and writes samples to the chosen output file on a background task. One
 * GenerateSettings instance is the window's DataContext. It also supplies the pattern object given
 * to each editor control, so edits made in any control end up in Settings. btnGenerate_OnClick
 * passes Settings and the _cancel field, by reference, to GenerateData.GenerateDataFile inside
 * Task.Run. When the task ends, ShowBusy(false) runs through the dispatcher to hide the indicator
 * and clear the flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using generateAPData;
using generateAPData.ArrivalPattern;
using Microsoft.Win32;

namespace generateAPDataGUI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The Cancel button sets this flag, and ShowBusy(false) is the only code that resets it.
        /// During a run it also decides whether a false result from the generator is reported as an
        /// error.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Built once in the constructor, so choosing a type again shows the same control instance.
        /// </summary>
        private readonly Dictionary<ArrivalPattern.DistributionTypeEnum, UserControl> _arrivalPatterns =
            new Dictionary<ArrivalPattern.DistributionTypeEnum, UserControl>();
        /// <summary>
        /// Help page for each distribution type. Constant has a blank entry, which
        /// Hyperlink_OnClick skips.
        /// </summary>
        private readonly Dictionary<ArrivalPattern.DistributionTypeEnum, string> _wikipediaLinks =
            new Dictionary<ArrivalPattern.DistributionTypeEnum, string>();

        private GenerateSettings Settings { get; }

        public MainWindow()
        {
            InitializeComponent();
            
            var stream = new MemoryStream();
            Properties.Resources.ArrivalPatternGui.Save(stream); 
            // Saving leaves the stream at its end. Rewinding it lets BitmapFrame.Create decode
            // from the first byte.
            stream.Position = 0;
            Icon = BitmapFrame.Create(stream);

            DataContext = Settings = new GenerateSettings();
            // Each control receives the matching sub-pattern of Settings. A type with no entry
            // here makes the lookup in cbDistributionType_OnSelectionChanged throw.
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.Constant, new DistributionControls.Constant(Settings.ArrivalPattern.Constant));
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.Uniform, new DistributionControls.Uniform(Settings.ArrivalPattern.Uniform));
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.Exponential, new DistributionControls.Exponential(Settings.ArrivalPattern.Exponential));
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.Poisson, new DistributionControls.Poisson(Settings.ArrivalPattern.Poisson));
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.Pareto, new DistributionControls.Pareto(Settings.ArrivalPattern.Pareto));
            _arrivalPatterns.Add(ArrivalPattern.DistributionTypeEnum.LogNormal, new DistributionControls.LogNormal(Settings.ArrivalPattern.LogNormal));

            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.Constant, string.Empty);
            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.Uniform, "https://en.wikipedia.org/wiki/Uniform_distribution_%28continuous%29");
            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.Exponential, "https://en.wikipedia.org/wiki/Exponential_distribution");
            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.Poisson, "https://en.wikipedia.org/wiki/Poisson_distribution");
            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.Pareto, "https://en.wikipedia.org/wiki/Pareto_distribution");
            _wikipediaLinks.Add(ArrivalPattern.DistributionTypeEnum.LogNormal, "https://en.wikipedia.org/wiki/Log-normal_distribution");
        }

        private void btnBrowseOutputfile_OnClick(object sender, RoutedEventArgs e)
        {
            var currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Starts the dialog in a Data folder under the base directory, or in the base
            // directory itself when that folder is missing.
            var diadtionaryToOpen = new DirectoryInfo(currentDirectory + "Data");
            if (!diadtionaryToOpen.Exists) diadtionaryToOpen = new DirectoryInfo(currentDirectory ?? "");
            // The dialog does not ask about overwriting. btnGenerate_OnClick asks that question
            // before writing.
            var dialog = new SaveFileDialog
            {
                DefaultExt = "*.csv",
                Filter = "CSV Files (*.csv)|*.csv|All Files|*.*",
                OverwritePrompt = false,
                InitialDirectory = diadtionaryToOpen.FullName
            };;
                
            try
            {
                // ShowDialog returns bool?. For false, !false is true, and for null, null ?? true
                // is true, so both return; only true goes on.
                if (!dialog.ShowDialog() ?? true) return;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error chosing file. Exception:{Environment.NewLine} {ex}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (string.IsNullOrWhiteSpace(dialog.FileName)) return;
            Settings.OutputFile = new FileInfo(dialog.FileName);
        }

        private void cbDistributionType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type is read from Settings, not from the event arguments.
            GroupBoxDistributionSettings.Content = _arrivalPatterns[Settings.DistributionType];
        }

        private void btnGenerate_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Settings.OutputFilePath))
            {
                MessageBox.Show("No output file set", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            ShowBusy(true);
            // The indicator is already visible while this question is open. Answering No hides it
            // again, and nothing is written.
            if (Settings.OutputFile.Exists && MessageBox.Show($"Overwrite file {Settings.OutputFile.Name}?", "Overwrite?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                ShowBusy(false);
                return;
            }
            // Generation runs on a thread-pool task, so the window stays responsive and Cancel can
            // be clicked meanwhile.
            Task.Run(() =>
            {
                // A false result while _cancel is set counts as a cancelled run, so no error
                // message is shown.
                if (GenerateData.GenerateDataFile(Settings.ArrivalPattern, Settings.OutputFile, Settings.Samples, ref _cancel) == false
                    && _cancel == false)
                {
                    MessageBox.Show($"Failed to generate data to {Settings.OutputFile}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // ShowBusy changes UI elements, so it is marshalled back to the dispatcher thread.
                Dispatcher.Invoke(() => ShowBusy(false));
            });
        }

        private void ShowBusy(bool show)
        {
            if(show) BusyIndicator.Visibility = Visibility.Visible;
            else
            {
                // Clearing the flag here stops the next run from starting already cancelled.
                _cancel = false;
                BusyIndicator.Visibility = Visibility.Hidden;
            }
        }

        private void btnCancelGenerate_OnClick(object sender, RoutedEventArgs e)
        {
            // This only raises the flag. The generator's ref parameter refers to this same field.
            _cancel = true;
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty catch swallows any error from the lookup or from the launch, so
                // failures end without feedback.
                var link = _wikipediaLinks[Settings.DistributionType];
                if (string.IsNullOrWhiteSpace(link)) return;
                Process.Start(new ProcessStartInfo(link));
            }
            catch { }
        }
    }
}
