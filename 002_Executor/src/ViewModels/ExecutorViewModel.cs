/*
 * Drives one external exerciser process at a time from a bound view. A config file path selects a
 * JSON script, and its parsed RunSettings are reloaded when the file changes on disk. DoExecute
 * checks the inputs, asks for confirmations, launches the chosen executable with redirected
 * output, and collects each line into DataReceivedList for the Output property. Executing has
 * three states: false when stopped, true while running and null while cancelling; it gates both
 * new runs and file reloads. DoStop runs the cancel action built at launch, which tries a
 * named-pipe cancel before killing the process.
 */
namespace Executor.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Annotations;
    using Helpers;
    using Interactions;
    using ModuleComponents.Helpers;
    using ModuleComponents.Logging;
    using ModuleComponents.NamedPipe;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Prism.Interactivity.InteractionRequest;
    using Settings;

    public sealed class ExecutorViewModel : INotifyPropertyChanged
    {
        #region Instance variables

        private string _arguments;

        /// <summary>
        /// Built by TriggerExecute at each launch; while it is still null, DoStop falls back to
        /// KillProcess.
        /// </summary>
        private Action _cancelExecution;

        private string _configFile;

        private FileInfo _configFileInfo;

        private FileSystemWatcher _configFileSystemWatcher;

        /// <summary>
        /// Null while a cancel is in progress, so all three states share one bound property.
        /// </summary>
        private bool? _executing;

        private string _logDir;

        private int _outputLinesShown;

        /// <summary>
        /// Replaced at each launch, so the delayed kill compares process ids to tell whether its
        /// own run is still the current one.
        /// </summary>
        private Process _process;

        private RunSettings _runSettings;

        private string _status;

        private Timestamp _timestamp;

        /// <summary>
        /// Set when the config file changes while a run is active or cancelling, so that the
        /// Executing setter can replay the reload later.
        /// </summary>
        private bool deferredFileUpdate;

        /// <summary>
        /// Serialises DoExecute, so a second call waits and then finds Executing already true.
        /// </summary>
        private readonly object _bounceLock = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the exerciser list once and preselects its first entry, which is null when the
        /// list is empty. The initial line count comes from the stored settings.
        /// </summary>
        public ExecutorViewModel()
        {
            WarningNotification = new InteractionRequest<INotification>();
            YesNoConfirmationRequest = new InteractionRequest<Confirmation3WayInteraction>();
            deferredFileUpdate = false;
            _process = null;
            _arguments = string.Empty;
            SdkExerciserFiles = new ObservableCollection<ExerciserDescription>(GetSdkExerciserExecutables());
            SdkExerciserExecutable = SdkExerciserFiles.FirstOrDefault();
            DataReceivedList = new List<string>();
            _cancelExecution = null;
            _outputLinesShown = ExecutorSettings.GetSettings().DefaultOutputLine;
            _executing = false;
        }

        #endregion

        #region Bindable Public Properties

        public InteractionRequest<INotification> WarningNotification { get; }

        public InteractionRequest<Confirmation3WayInteraction> YesNoConfirmationRequest { get; }

        public string ConfigFile
        {
            get { return _configFile; }
            set
            {
                _configFile = value;
                // A blank or whitespace path clears ConfigFileInfo. Any other text goes through
                // the ConfigFileInfo setter, which reloads RunSettings and watches the new file.
                ConfigFileInfo = string.IsNullOrWhiteSpace(_configFile) ? null : new FileInfo(_configFile);
                OnPropertyChanged();
            }
        }

        public FileInfo ConfigFileInfo
        {
            get { return _configFileInfo; }
            set
            {
                _configFileInfo = value;

                // The old watcher is unhooked before a new one is built, so events from a
                // previously chosen file stop reaching the handler.
                if (_configFileSystemWatcher != null)
                {
                    _configFileSystemWatcher.Changed -= ConfigFileSystemWatcherOnChanged;
                    _configFileSystemWatcher.Deleted -= ConfigFileSystemWatcherOnChanged;
                    _configFileSystemWatcher.Renamed -= ConfigFileSystemWatcherOnChanged;

                    _configFileSystemWatcher = null;
                }

                OnPropertyChanged();
                // Runs before the existence check, so a missing file still resets RunSettings to
                // the defaults ParseJsonFile returns for it.
                UpdateRunSettings();

                // A missing file is stored as null and gets no watcher, so creating that file
                // later is not picked up.
                if (_configFileInfo == null || !_configFileInfo.Exists)
                {
                    _configFileInfo = null;
                    return;
                }

                // Watches only the chosen file's name within its directory; Changed, Deleted and
                // Renamed all lead to the same reload handler.
                _configFileSystemWatcher = new FileSystemWatcher { Path = _configFileInfo.DirectoryName, Filter = _configFileInfo.Name };
                _configFileSystemWatcher.Changed += ConfigFileSystemWatcherOnChanged;
                _configFileSystemWatcher.Deleted += ConfigFileSystemWatcherOnChanged;
                _configFileSystemWatcher.Renamed += ConfigFileSystemWatcherOnChanged;
                _configFileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        public string Arguments
        {
            get { return _arguments; }
            set
            {
                _arguments = value;
                OnPropertyChanged();
            }
        }

        public Timestamp Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged();
            }
        }

        public bool? Executing
        {
            get { return _executing; }
            private set
            {
                _executing = value;
                OnPropertyChanged();
                SetStatus();

                // Replays a file change that arrived during a run; the handler reloads only once
                // Executing is false again.
                if (deferredFileUpdate)
                    ConfigFileSystemWatcherOnChanged(null, null);
            }
        }

        public string Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                OnPropertyChanged();
            }
        }

        public string LogDir
        {
            get { return _logDir; }
            private set
            {
                _logDir = value;
                OnPropertyChanged();
            }
        }

        public RunSettings RunSettings
        {
            get { return _runSettings; }
            private set
            {
                _runSettings = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ExerciserDescription> SdkExerciserFiles { get; }

        public ExerciserDescription SdkExerciserExecutable { get; set; }

        public int OutputLinesShown
        {
            get { return _outputLinesShown; }
            set
            {
                _outputLinesShown = value;
                OnPropertyChanged();
                // Output is computed from this count, so its change is raised too and bound views
                // refresh.
                OnPropertyChanged(nameof(Output));
            }
        }

        public string Output
        {
            get
            {
                // Locked because the process reader threads add lines while the view reads them.
                lock (DataReceivedList)
                {
                    // Takes the last OutputLinesShown lines. With 150 lines and 100 shown, start
                    // is 50 and the range covers entries 50 to 149. With 30 lines, start clamps to
                    // 0 and the range length to 30.
                    int count = DataReceivedList.Count;
                    int start = count - OutputLinesShown;
                    start = start < 0
                        ? 0
                        : start;
                    int end = OutputLinesShown;
                    end = end > count
                        ? count
                        : end;
                    List<string> lines = DataReceivedList.GetRange(start, end);
                    return string.Join(Environment.NewLine, lines);
                }
            }
        }

        /// <summary>
        /// Filled by the process output callbacks, which run off the UI thread, under a lock on
        /// the list. It is cleared at the start of each run.
        /// </summary>
        public readonly List<string> DataReceivedList;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reloads at once only when Executing is false; while running or cancelling, the reload is
        /// deferred to the Executing setter. The setter passes null arguments, and the handler
        /// never reads them.
        /// </summary>
        private void ConfigFileSystemWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            if (Executing.HasValue && !Executing.Value)
                UpdateRunSettings();
            else
                deferredFileUpdate = true;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Attempts to kill any process still held when the view model is collected.
        /// </summary>
        ~ExecutorViewModel()
        {
            KillProcess();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// With no text, the status is built from Executing: null gives "Cancelling...", true gives
        /// "Executing" and false gives "Stopped", followed by the current time in parentheses. Any
        /// non-blank text is used unchanged.
        /// </summary>
        private void SetStatus(string status = "")
        {
            var time = DateTime.Now;
            if (string.IsNullOrWhiteSpace(status))
            {
                Status = Executing.HasValue == false
                    ? "Cancelling..."
                    : Executing.Value
                        ? "Executing"
                        : "Stopped";
                Status = string.Format("{0} ({1})", Status, time);
            }
            else
            {
                Status = status;
            }
        }

        public static IEnumerable<ExerciserDescription> GetSdkExerciserExecutables()
        {
            // The constructor copies this list into SdkExerciserFiles once, so later changes to
            // the exercisers are not seen.
            return ExerciserHelper.GetExerciserList();
        }

        #endregion

        #region Public Methods

        public void DoExecute()
        {
            lock (_bounceLock)
                TriggerExecute();
        }

        /// <summary>
        /// Runs its checks in order and returns after the first failure with an error notification.
        /// It needs a selected exerciser whose file exists, then a config path that resolves to an
        /// existing file. Next come the optional prompts, directory creation and the launch.
        /// </summary>
        private void TriggerExecute()
        {
            // Does nothing while a run is active or cancelling.
            if (Executing.HasValue == false || Executing.Value)
            {
                return;
            }

            // Clears the previous run's output even when a later check aborts this launch.
            lock (DataReceivedList)
                DataReceivedList.Clear();

            if (SdkExerciserExecutable == null)
            {
                Log.Error("Executor:No SDKExerciser version defined, aborting!");
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "No SDKExerciser version defined, aborting!",
                    IsError = true
                });
                return;
            }
            if (!SdkExerciserExecutable.Executable.Exists)
            {
                Log.Error("Executor: SDKExerciser <{0}> does not exist", SdkExerciserExecutable.Executable.FullName);
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "SDKExerciser " + SdkExerciserExecutable.Executable.FullName + " does not exit, aborting!",
                    IsError = true
                });
                return;
            }
            if (ConfigFile == null)
            {
                Log.Error("Executor: Empty config file");
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Config file is empty, aborting!",
                    IsError = true
                });
                return;
            }

            // Remove all <">-characters from the script name
            ConfigFile = ConfigFile.Replace("\"", "");
            FileInfo scriptFile;
            try
            {
                // The FileInfo constructor throws for malformed paths, for example ones with
                // invalid characters; this is reported instead of propagated.
                scriptFile = new FileInfo(ConfigFile);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Cannot resolve <{0}> to a file: {1}", ConfigFile, e));
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Cannot resolve <" + ConfigFile + "> to a file!",
                    IsError = true
                });
                return;
            }

            if (!scriptFile.Exists)
            {
                Log.Error("Executor: Config file <{0}> does not exist", scriptFile.FullName);
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Config file " + scriptFile.FullName + " does not exist, aborting!",
                    IsError = true
                });
                return;
            }

            // Compares only when a timestamp was set. Accepting the change re-stamps the file, so
            // the next run does not ask again.
            if (Timestamp != null && Timestamp.HasChanged(scriptFile))
            {
                Log.Info("Executor: Timestamp changed on file <{0}>", scriptFile);
                var confirm = new Confirmation3WayInteraction
                {
                    Title = "Scenario changed",
                    Content = "Config file " + scriptFile.FullName + " has changed since executor started, continue anyway?",
                };
                // The answer is read right after Raise. Confirmed false aborts, Confirmed with
                // NoSelected aborts, and only a yes continues.
                YesNoConfirmationRequest.Raise(confirm);
                // Ignore execution
                if (confirm.Confirmed)
                {
                    if (confirm.NoSelected)
                        return;
                }
                else
                    return;

                Timestamp = new Timestamp(scriptFile);
            }

            // Create working directory if missing
            var workingDir = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Executions"));
            // The working directory is the Executions folder under the application base directory,
            // and it is created only if the user agrees.
            if (!workingDir.Exists)
            {
                var confirm = new Confirmation3WayInteraction
                {
                    Title = "Working directory",
                    Content = "Working directory " + workingDir.FullName + " does not exit. Create?"
                };
                YesNoConfirmationRequest.Raise(confirm);
                // Ignore execution
                if (confirm.Confirmed)
                {
                    if (confirm.NoSelected)
                        return;
                }
                else
                    return;

                Log.Info("Executor: Creating working directory <{0}>", workingDir.FullName);
                workingDir.Create();
            }

            // A fresh pipe name for each run. It is passed to the process and captured by the
            // cancel action, so that action reaches only this run's pipe.
            var pipename = Guid.NewGuid().ToString();

            // Create new result directory if missing
            var resultsFolder = FileBrowser.GetFullPathFor(ExecutorSettings.GetSettings().ResultsFolder);
            // Logs go to a subfolder named in yyyy-MM-dd form under the configured results folder,
            // so runs on the same day share one folder.
            LogDir = Path.Combine(resultsFolder, DateTime.Now.ToString("yyyy-MM-dd"));
            var logDir = new DirectoryInfo(LogDir);
            if (!logDir.Exists)
            {
                Log.Info("Executor: Creating directory <{0}>", logDir.FullName);
                logDir.Create();
            }

            _process = new Process();
            _process.StartInfo.WorkingDirectory = workingDir.FullName;
            _process.StartInfo.FileName = SdkExerciserExecutable.Executable.FullName;
            // User arguments come last. With script a.json and arguments x=1 the line is c="<full
            // path of a.json>" pipecmd=1 pipename=<guid> logdir="<LogDir>" x=1.
            _process.StartInfo.Arguments = string.Format("c=\"{0}\" pipecmd=1 pipename={2} logdir=\"{3}\" {1}", scriptFile.FullName, Arguments, pipename, LogDir);
            // Shell execute must be off for output redirection; no window is shown, since the
            // output appears in the view.
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            _process.EnableRaisingEvents = true;

            Log.Debug("Executor: Starting SDKExerciser process...");
            // Reading starts only after the handlers are attached, so no line is read before a
            // handler exists.
            if (_process.Start())
            {
                Executing = true;
                _process.OutputDataReceived += ProcessOnOutputDataReceived;
                _process.ErrorDataReceived += ProcessOnErrorDataReceived;
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // Exited is raised because EnableRaisingEvents is set. Setting Executing back to
                // false refreshes the status and replays any deferred reload.
                _process.Exited += (sender, args) => Executing = false;
            }
            else
            {
                Log.Error("Executor: Failed to execute scenario <{0}>", scriptFile.FullName);
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Failed to execute scenario " + scriptFile.FullName,
                    IsError = true
                });
            }

            // Stop sets Executing to null, then tries a pipe cancel, falling back to a kill. After
            // TimeoutBeforeProcessKilled ms it kills anyway, unless _process now holds a different
            // pid because a newer run replaced it. A run that has already ended is left as it is.
            _cancelExecution = () =>
            {
                // A run that has already ended needs no cancel.
                if (_process.HasExited)
                    return;
                // The cancel runs off the calling thread, so connecting to the pipe does not block
                // the caller. Setting Executing to null makes the status show Cancelling, and new
                // runs are refused.
                Task.Run(() =>
            {
                Log.Info("Executor: Trying to cancel sdkexericser process");
                Executing = null;
                // Try graceful cancel
                if (ConnectCancelPipeAndCancel(pipename) == false)
                    KillProcess();
            }).ContinueWith(async task =>
            {
                var pid = _process.Id;
                await Task.Delay(ExecutorSettings.GetSettings().TimeoutBeforeProcessKilled);    // Try graceful cancel, wait 5 minutes before killing the process
                if (pid == _process.Id)
                    KillProcess();
            });
            };
        }

        /// <summary>
        /// Both streams feed the same list, so stderr and stdout lines are interleaved in the order
        /// they arrive.
        /// </summary>
        private void ProcessOnErrorDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
        {
            AddDataToOutput(dataReceivedEventArgs.Data);
        }

        private void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
        {
            AddDataToOutput(dataReceivedEventArgs.Data);
        }

        /// <summary>
        /// Called on the process reader threads; the lock keeps Output and SaveOutputToFile from
        /// reading mid-add. A null Data, which marks the end of a stream, is stored as an entry
        /// too.
        /// </summary>
        private void AddDataToOutput(string data)
        {
            try
            {
                lock (DataReceivedList)
                    DataReceivedList.Add(data);
                // Raised outside the lock, on the reader thread. Any exception is logged here, so
                // it does not escape into the process reader.
                OnPropertyChanged(nameof(Output));
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to add Data to executor output data<{0}> exception: {1}", data, e));
            }
        }

        /// <summary>
        /// Returns whether the pipe connected. "Cancel" is sent only in that case, and the client
        /// is closed either way. A false result makes the cancel action kill the process at once.
        /// </summary>
        private bool ConnectCancelPipeAndCancel(string pipename)
        {
            Log.Debug("Executor: Sending cancel command through named pipe to pid<{0}>", _process.Id);

            var client = new NamedPipeClient();
            var connected = client.TryCreateAndConnectNamedPipe(pipename, _process.Id, FileVersionInfo.GetVersionInfo(_process.StartInfo.FileName));
            if (connected)
                client.SendMsg("Cancel");

            client.Close();
            return connected;
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Button Command Methods

        /// <summary>
        /// Before the first launch there is no cancel action and no process, so nothing happens.
        /// </summary>
        public void DoStop()
        {
            if (_cancelExecution != null)
            {
                _cancelExecution();
            }
            else
            {
                KillProcess();
            }
        }

        /// <summary>
        /// Swallows every exception, for instance when the process has already exited. This lets it
        /// run repeatedly, after a run has ended, or from the finalizer.
        /// </summary>
        private void KillProcess()
        {
            if (_process == null)
                return;

            try
            {
                Log.Warn("Executor: Process pid<{0}> not cancelled, force kill", _process.Id);
                _process.Kill();
            }
            catch
            {
                // Ignored exception
            }
        }

        /// <summary>
        /// Writes every collected line, not only the shown ones, one per line. Any failure,
        /// including opening the chosen path, is logged and reported in a notification.
        /// </summary>
        public void SaveOutputToFile()
        {
            var targetPath = FileBrowser.GetSaveFilePath(new SaveFileDialog
            {
                InitialDirectory = FileBrowser.GetDefaultExecutionsFolder(),
                DefaultExt = "*.txt",
                Filter = "TXT Files (*.txt)|*.txt|All Files|*.*",
                OverwritePrompt = true
            });
            try
            {
                using (var file = new StreamWriter(targetPath))
                lock (DataReceivedList)
                    DataReceivedList.ForEach(file.WriteLine);
            }
            catch (Exception e)
            {
                Log.Exception(e, "Error writing output to file");
                WarningNotification.Raise(new InformationInteraction
                {
                    Title = "Error!",
                    Content = "Error writing output to file " + targetPath,
                    IsError = true
                });
            }
        }

        private void UpdateRunSettings()
        {
            // Replaces RunSettings on every call, with defaults when the file is missing, empty or
            // unparsable.
            RunSettings = JsonScriptHelper.ParseJsonFile(ConfigFileInfo);
        }

        #endregion
    }
}
