/*
 * One executor tab. The view model owns the run, and this code-behind forwards Execute, Stop,
 * save-output and close to it. It also keeps the title and tooltip in step with the config file
 * and accepts a JSON file that is dropped or browsed in. Closing while a run may be active asks
 * for confirmation, and every completed close stops the view model.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Executor.Interactions;
using ModuleComponents;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;

namespace Executor.Views
{
    /// <summary>
    ///     Interaction logic for ExecutorView.xaml
    /// </summary>
    public partial class ExecutorView : ModuleUserControl
    {
        /// <summary>
        ///     Constructor for Executor Info Window.
        /// </summary>
        public ExecutorView(ViewModels.ExecutorViewModel viewModel)
        {
            Log.Debug("Instantiating Executor view...");
            InitializeComponent();
            DataContext = viewModel;
            Icon = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.NewIcon);

            ViewModel = viewModel;
            // Only ConfigFileInfo changes touch the header; with no file the title falls back to
            // "ᐅ Executor" and the tooltip reads "Execute " with nothing after it.
            ViewModel.PropertyChanged += (sender, args) =>
            {
                if (!args.PropertyName.Equals("ConfigFileInfo"))
                    return;
                var file = ViewModel.ConfigFileInfo != null ? ViewModel.ConfigFileInfo.FullName : null;
                var name = ViewModel.ConfigFileInfo != null ? ViewModel.ConfigFileInfo.Name : "Executor";
                Title = "ᐅ " + name;
                ToolTip = "Execute " + file;
            };
        }

        public ViewModels.ExecutorViewModel ViewModel { get; set; }

        public event EventHandler<EventArgs> ScenarioChanged;

        public void OnScenarioChanged(object sender, EventArgs args)
        {
            Log.Debug("Executor: Scenario changed triggered.");
            // Raised with the original sender, so handlers see the event source rather than this
            // view; with no handlers the call does nothing.
            if (ScenarioChanged != null)
                ScenarioChanged(sender, args);
        }

        void btnExecute_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("Executor: Execute triggered");
            ViewModel.DoExecute();
        }

        void btnStop_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("Executor: Cancel triggered");
            ViewModel.DoStop();
        }

        void ExecutorView_OnClosing(object sender, CancelEventArgs e)
        {
            Log.Debug("Executor: Closing.");

            // A null Executing state is treated like a running one and still prompts; only an
            // explicit false closes without asking.
            if (ViewModel.Executing != null)
            {
                bool executing = ViewModel.Executing.Value;
                if (!executing) return;
            }

            var confirmation = new Confirmation3WayInteraction
            {
                Title = "Stop execution?",
                Content = "Scenario still executing, stop and exit?"
            };

            // Dispatcher.Invoke blocks until Raise returns, and Confirmed and NoSelected are read
            // straight afterwards.
            Dispatcher.Invoke(() => { ViewModel.YesNoConfirmationRequest.Raise(confirmation); });

            // Outcomes: confirmed without NoSelected lets the close go ahead; confirmed with
            // NoSelected, or not confirmed at all, cancels the close and keeps the tab open.
            if (confirmation.Confirmed)
            {
                if (confirmation.NoSelected)
                {
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        void ExecutorView_OnClosed(object sender, EventArgs e)
        {
            Log.Debug("Executor: Closed");

            // Runs whenever the tab actually closes, including after a confirmed close during
            // execution.
            ViewModel.DoStop();
        }

        /// <summary>
        /// Takes the first dropped file path; when there is no file drop or it holds no entries,
        /// falls back to dropped text, and returns an empty string when neither is present.
        /// </summary>
        static string TxtCopyFirstDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop, true);
                if (files.Length > 0)
                {
                    return files[0];
                }
            }
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                return (string) e.Data.GetData(DataFormats.Text, true);
            }
            return string.Empty;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            TxtAllowDrop(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            Log.Debug("Executor: object drag and dropped");

            base.OnDrop(e);

            var file = TxtCopyFirstDrop(e);

            // The dropped path is assigned as is; unlike browsing, no Timestamp is recorded.
            if (!string.IsNullOrWhiteSpace(file))
            {
                ViewModel.ConfigFile = file;
            }
        }

        static void TxtAllowDrop(DragEventArgs e)
        {
            var file = string.Empty;

            // Text is consulted only when no FileDrop format is present, whereas TxtCopyFirstDrop
            // also falls back to text when the file list is empty.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[]) e.Data.GetData(DataFormats.FileDrop, true);
                if (files.Length > 0)
                {
                    file = files[0];
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                file = (string) e.Data.GetData(DataFormats.Text, true);
            }

            if (!string.IsNullOrWhiteSpace(file))
            {
                var fileInfo = new FileInfo(file);
                if (fileInfo.Exists)
                {
                    // Only an existing file whose extension is ".json" in any letter case, e.g.
                    // "Run.JSON", shows the copy cursor; anything else shows no-drop.
                    if (fileInfo.Extension.ToLowerInvariant().Equals(".json"))
                    {
                        e.Effects = DragDropEffects.Copy;
                        e.Handled = true;
                        return;
                    }
                }
            }
            e.Effects = DragDropEffects.None;

            e.Handled = true;
        }

        /// <summary>
        /// Applies the same JSON-only rule during the tunnelling preview phase on the config file
        /// element.
        /// </summary>
        void ConfigFile_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            TxtAllowDrop(e);
        }

        void ConfigFile_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("Executor: Opening Json file");

            var configFile = FileBrowser.OpenJsonFile("");
            if (string.IsNullOrWhiteSpace(configFile))
            {
                return;
            }

            var configFileInfo = new FileInfo(configFile);
            if (!configFileInfo.Exists)
            {
                return;
            }

            ViewModel.ConfigFile = configFile;
            // Browsing records the file's times, unlike drag and drop, giving a baseline for
            // Timestamp.HasChanged.
            ViewModel.Timestamp = new Timestamp(configFileInfo);
        }

        void OutputBlock_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            outputScrollViewer.ScrollToBottom();
        }

        void MenuItemSaveOutput_OnClick(object sender, RoutedEventArgs e)
        {
            Log.Debug("Executor: Saving output to file");
            ViewModel.SaveOutputToFile();
        }
    }
}
