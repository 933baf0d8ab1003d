/*
 * Edits the settings of one SDK exerciser task by wrapping a SDKExerciserTaskSettingsDTO and
 * exposing each of its fields as a bindable property. Each property raises change notification and
 * marks IsDirty only when the value actually changes. Assigning Settings swaps in a whole DTO,
 * expands its exerciser path against BaseDirectory and refreshes every binding. Choosing a script
 * file, by browsing or by setting ScriptFile, checks the path relative to BaseDirectory, reads the
 * script on a worker task and copies its values over the current Settings; the reset command
 * repeats that load for the current file. The dictionary of available exercisers is filled at
 * construction and again by the refresh command.
 */
using Prism.Commands;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TestSchedule.DTO.TaskSettings;

namespace TestScheduleEditor.ViewModels
{
    public class SDKExerciserTaskSettingsViewModel : ValidatableViewModel
    {
        #region SDKExerciserTaskSettingsViewModel

        #region Fields

        /// <summary>
        /// The DTO being edited. Every proxy property reads and writes it directly, so edits land
        /// in the very object that was assigned to Settings.
        /// </summary>
        private SDKExerciserTaskSettingsDTO _settings;

        private readonly DelegateCommand _scriptFileBrowseCommand;
        private readonly DelegateCommand _resetOverridesCommand;
        private readonly DelegateCommand _refreshExercisersCommand;

        #endregion Fields

        #region Properties

        #region Notifications

        /// <summary>
        /// Raised when a script file cannot be read, carrying the title and text of the warning to
        /// show.
        /// </summary>
        public InteractionRequest<INotification> WarningNotification { get; }

        #endregion

        public SDKExerciserTaskSettingsDTO Settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;

                // Update the SDK exerciser path to be a full path
                if (!String.IsNullOrEmpty(_settings.BaseDirectory))
                {
                    // Runs only when BaseDirectory is set, and rewrites the path inside the
                    // assigned DTO itself. Example: BaseDirectory "C:\Tests" with path
                    // "Exerciser\" becomes "C:\Tests\Exerciser".
                    _settings.SDKExerciserPath = ExpandSDKExerciserPath(_settings.BaseDirectory, _settings.SDKExerciserPath);
                }
                
                // Null tells listeners that every property changed, which is needed because each
                // proxy now reads from a different DTO.
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Removes one trailing directory separator, then combines the path with baseDirectory and
        /// normalises it. A rooted sdkExerciserPath replaces baseDirectory in Path.Combine, and
        /// GetFullPath resolves segments such as "..". Example: "C:\Base" with "..\Tools\" becomes
        /// "..\Tools", then "C:\Base\..\Tools", then "C:\Tools".
        /// </summary>
        public static string ExpandSDKExerciserPath(string baseDirectory, string sdkExerciserPath)
        {
            string path = sdkExerciserPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? sdkExerciserPath.Remove(sdkExerciserPath.Length - 1) : sdkExerciserPath;
            return Path.GetFullPath(Path.Combine(baseDirectory, path));
        }

        public ICommand ScriptFileBrowseCommand
        {
            get
            {
                return _scriptFileBrowseCommand;
            }
        }

        public ICommand ResetOverridesCommand
        {
            get
            {
                return _resetOverridesCommand;
            }
        }

        public ICommand RefreshExercisersCommand
        {
            get
            {
                return _refreshExercisersCommand;
            }
        }

        #endregion Properties

        #region Constructors

        public SDKExerciserTaskSettingsViewModel()
        {
            // Settings is assigned first so the DTO exists before the commands, the exerciser list
            // and the validation rule are set up, all of which later read from it.
            Settings = new SDKExerciserTaskSettingsDTO();

            _scriptFileBrowseCommand = DelegateCommand.FromAsyncHandler(OnScriptFileBrowseCommandAsync);
            // Reset is enabled only while the current script file exists. SetScriptFileAsync
            // raises CanExecuteChanged after each load so that the button state follows the file.
            _resetOverridesCommand = DelegateCommand.FromAsyncHandler(OnResetOverridesAsync, CanResetOverrides);
            _refreshExercisersCommand = new DelegateCommand(OnRefreshExercisers);

            // Starts out empty so the property is not null when the exerciser list cannot be
            // obtained.
            SDKExerciserPaths = new Dictionary<string, string>();

            PopulateSDKExerciserPaths();

            // ScriptFile passes only when it names an existing file, resolved against
            // BaseDirectory when relative. An empty value fails.
            AddRule("ScriptFile", new ValidationRule("ScriptFile", () =>
            {
                return ValidateFilePath(ScriptFile);
            },
            "Invalid file path"));

            WarningNotification = new InteractionRequest<INotification>();
        }

        /// <summary>
        /// PopulateSDKExerciserPaths assigns a new dictionary instance. Without the explicit
        /// notification, bindings would keep showing the old one.
        /// </summary>
        private void OnRefreshExercisers()
        {
            PopulateSDKExerciserPaths();
            OnPropertyChanged(nameof(SDKExerciserPaths));
        }

        /// <summary>
        /// Maps each exerciser's driver directory, as a full path, to its name, replacing the
        /// previous dictionary. If the helper returns null, the previous dictionary is kept. Driver
        /// directories must be distinct, because ToDictionary rejects duplicate keys.
        /// </summary>
        private void PopulateSDKExerciserPaths()
        {
            var list = ExerciserHelper.GetExerciserList();
            if (list == null)
            {
                return;
            }

            SDKExerciserPaths = list.ToDictionary(
                k => k.Driver.Directory?.FullName,
                k => k.Name);
        }
        #endregion Constructors

        #region Commands

        /// <summary>
        /// Applies the same test as the ScriptFile validation rule: reset is disabled when there is
        /// no script file or when the file is missing.
        /// </summary>
        private bool CanResetOverrides()
        {
            if (String.IsNullOrEmpty(ScriptFile))
            {
                return false;
            }

            return ValidateFilePath(ScriptFile);
        }

        /// <summary>
        /// Relative paths are resolved against Settings.BaseDirectory before the existence check.
        /// Example: BaseDirectory "D:\Runs" with "scripts\a.json" checks "D:\Runs\scripts\a.json".
        /// A directory does not count, because FileInfo.Exists is false for directories.
        /// </summary>
        private bool ValidateFilePath(string filePath)
        {
            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }

            var filePathToCheck = Path.IsPathRooted(filePath) ? filePath : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, filePath));

            FileInfo file = new FileInfo(filePathToCheck);
            return file.Exists;
        }

        #endregion Commands

        #region ScriptFile Event Methods

        /// <summary>
        /// Opens the file picker in the folder of the current script, or with an empty initial
        /// directory when there is none. The chosen name goes to SetScriptFileAsync, which ignores
        /// any name that does not point to an existing file.
        /// </summary>
        private async Task OnScriptFileBrowseCommandAsync()
        {
            var initialDirectory = "";
            if (!string.IsNullOrEmpty(ScriptFile))
            {
                initialDirectory = Path.GetDirectoryName(Path.IsPathRooted(ScriptFile)
                    ? ScriptFile
                    : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, ScriptFile)));
            }

            var fileName = FileBrowser.OpenJsonFile(initialDirectory);

            await SetScriptFileAsync(fileName);
        }

        /// <summary>
        /// When the path is valid, marks the task dirty and stores the path exactly as given, so a
        /// relative path stays relative. It then loads the script's values from the resolved full
        /// path. An invalid path leaves everything unchanged.
        /// </summary>
        private async Task SetScriptFileAsync(string scriptFile)
        {
            if (!ValidateFilePath(scriptFile))
            {
                // Not a valid file path
                return;
            }
            IsDirty = true;

            Settings.ScriptFile = scriptFile;

            await LoadSettingsFromFileAsync(Path.IsPathRooted(scriptFile)
                ? scriptFile
                : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, scriptFile)));
            // CanResetOverrides depends on ScriptFile, which has just changed, so the command has
            // to query it again.
            _resetOverridesCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reloads the current script, overwriting any edits made through the proxy properties with
        /// the values from the file.
        /// </summary>
        private async Task OnResetOverridesAsync()
        {
            var filePath = Path.IsPathRooted(ScriptFile)
                ? ScriptFile
                : Path.GetFullPath(Path.Combine(Settings.BaseDirectory, ScriptFile));

            await LoadSettingsFromFileAsync(filePath);
        }

        private async Task LoadSettingsFromFileAsync(string scriptFile)
        {
            // The script is read on a thread-pool task so the calling thread is not blocked. The
            // reader signals failure with a null DTO and puts the exception in its out parameter,
            // so both values travel back together as a tuple.
            var result = await Task<Tuple<SDKExerciserTaskSettingsDTO, Exception>>.Factory.StartNew(() =>
                    {
                        Exception readException;
                        var dto = SDKExerciserTaskSettingsDTO.ReadFromSDKExerciserScript(scriptFile, out readException);
                        return new Tuple<SDKExerciserTaskSettingsDTO, Exception>(dto, readException);
                    });

            // On failure, Settings is left exactly as it was; the error is logged and the warning
            // request is raised.
            if (result.Item1 == null)
            {
                Log.Exception(result.Item2, "Failed to deserialize the scenario", scriptFile);
                WarningNotification.Raise(new Notification { Title = "Failed to open the file", Content = $"Failed to open {scriptFile}. Please check that the path is correct and the file is a valid scenario file." });
                return;
            }

            var settings = result.Item1;

            // Fields are copied one by one into the existing DTO instead of replacing it. This
            // keeps the caller's reference, and it leaves ScriptFile and BaseDirectory untouched.
            Settings.Server = settings.Server;
            Settings.App = settings.App;
            Settings.Header = settings.Header;
            Settings.SSL = settings.SSL;
            Settings.VirtualProxy = settings.VirtualProxy;

            Settings.Iterations = settings.Iterations;
            Settings.UsernamePrefix = settings.UsernamePrefix;
            Settings.ConcurrentUsers = settings.ConcurrentUsers;
            Settings.RampupSeconds = settings.RampupSeconds;
            Settings.DurationSeconds = settings.DurationSeconds;
            Settings.InstanceNumber = settings.InstanceNumber;
            // The path from the script is stored as read, without the ExpandSDKExerciserPath step
            // that the Settings setter applies.
            Settings.SDKExerciserPath = settings.SDKExerciserPath;
            Settings.AppMode = settings.AppMode;
            Settings.NewUserForEachIteration = settings.NewUserForEachIteration;
            Settings.AfterIterationWait = settings.AfterIterationWait;
            Settings.AfterIterationWaitTime = settings.AfterIterationWaitTime;
            Settings.MaxNumberOfErrors = settings.MaxNumberOfErrors;

            // Every copied field backs a proxy property, so all bindings are refreshed at once.
            OnPropertyChanged(null);
        }

        #endregion ScriptFile Event Methods

        #endregion SDKExerciserTaskSettingsViewModel

        #region Proxies

        /// <summary>
        /// Set by any proxy change and by choosing a valid script file. Nothing in this class
        /// clears it again, and a reset alone does not set it.
        /// </summary>
        public bool IsDirty { get; private set; }

        #region Script file

        /// <summary>
        /// Setting a different value starts SetScriptFileAsync without awaiting it. The path check
        /// and the assignment to Settings run before the setter returns, while the load continues
        /// in the background. A path to a missing file is dropped, and the old value stays.
        /// </summary>
        public string ScriptFile
        {
            get { return Settings.ScriptFile; }
            set
            {
                if (value != Settings.ScriptFile)
                {
                    SetScriptFileAsync(value).ConfigureAwait(false);
                }
            }
        }

        #endregion Script file

        #region SDK exerciser

        /// <summary>
        /// This and the following proxies share one pattern: ignore an equal value, write through
        /// to Settings, raise notification, then mark the task dirty.
        /// </summary>
        public int ConcurrentUsers
        {
            get { return Settings.ConcurrentUsers; }
            set
            {
                if (value == Settings.ConcurrentUsers)
                {
                    return;
                }
                Settings.ConcurrentUsers = value;
                OnPropertyChanged(nameof(ConcurrentUsers));
                IsDirty = true;
            }
        }

        public decimal RampupSeconds
        {
            get { return Settings.RampupSeconds; }
            set
            {
                if (value == Settings.RampupSeconds)
                {
                    return;
                }
                Settings.RampupSeconds = value;
                OnPropertyChanged(nameof(RampupSeconds));
                IsDirty = true;
            }
        }

        public int Iterations
        {
            get { return Settings.Iterations; }
            set
            {
                if (value == Settings.Iterations)
                {
                    return;
                }
                Settings.Iterations = value;
                OnPropertyChanged(nameof(Iterations));
                IsDirty = true;
            }
        }

        public int DurationSeconds
        {
            get { return Settings.DurationSeconds; }
            set
            {
                if (value == Settings.DurationSeconds)
                {
                    return;
                }
                Settings.DurationSeconds = value;
                OnPropertyChanged(nameof(DurationSeconds));
                IsDirty = true;
            }
        }

        public string Server
        {
            get { return Settings.Server; }
            set
            {
                if (value == Settings.Server)
                {
                    return;
                }
                Settings.Server = value;
                OnPropertyChanged(nameof(Server));
                IsDirty = true;
            }
        }

        public string App
        {
            get { return Settings.App; }
            set
            {
                if (value == Settings.App)
                {
                    return;
                }
                Settings.App = value;
                OnPropertyChanged(nameof(App));
                IsDirty = true;
            }
        }

        public string VirtualProxy
        {
            get { return Settings.VirtualProxy; }
            set
            {
                if (value == Settings.VirtualProxy)
                {
                    return;
                }
                Settings.VirtualProxy = value;
                OnPropertyChanged(nameof(VirtualProxy));
                IsDirty = true;
            }
        }

        public string Header
        {
            get { return Settings.Header; }
            set
            {
                if (value == Settings.Header)
                {
                    return;
                }
                Settings.Header = value;
                OnPropertyChanged(nameof(Header));
                IsDirty = true;
            }
        }

        public string UsernamePrefix
        {
            get { return Settings.UsernamePrefix; }
            set
            {
                if (value == Settings.UsernamePrefix)
                {
                    return;
                }
                Settings.UsernamePrefix = value;
                OnPropertyChanged(nameof(UsernamePrefix));
                IsDirty = true;
            }
        }

        public int InstanceNumber
        {
            get { return Settings.InstanceNumber; }
            set
            {
                if (value == Settings.InstanceNumber)
                {
                    return;
                }
                Settings.InstanceNumber = value;
                OnPropertyChanged(nameof(InstanceNumber));
                IsDirty = true;
            }
        }

        /// <summary>
        /// Exposes the DTO's SSL field under a different name, so the notification uses UseSSL.
        /// </summary>
        public bool UseSSL
        {
            get { return Settings.SSL; }
            set
            {
                if (value == Settings.SSL)
                {
                    return;
                }
                Settings.SSL = value;
                OnPropertyChanged(nameof(UseSSL));
                IsDirty = true;
            }
        }

        /// <summary>
        /// Keys are full driver directory paths and values are exerciser names, as filled by
        /// PopulateSDKExerciserPaths. The whole dictionary is replaced on refresh, never edited in
        /// place.
        /// </summary>
        public Dictionary<string, string> SDKExerciserPaths { get; private set; }

        /// <summary>
        /// Unlike the Settings setter, a value set here is stored without ExpandSDKExerciserPath.
        /// </summary>
        public string SDKExerciserPath
        {
            get { return Settings.SDKExerciserPath; }
            set
            {
                if (value == Settings.SDKExerciserPath)
                {
                    return;
                }
                Settings.SDKExerciserPath = value;
                OnPropertyChanged(nameof(SDKExerciserPath));
                IsDirty = true;
            }
        }

        /// <summary>
        /// The choices offered for AppMode. A new list is built on every read.
        /// </summary>
        public static List<string> AppModes => new List<string>() { "Open", "NoHub" };

        public string AppMode
        {
            get { return Settings.AppMode; }
            set
            {
                if (value == Settings.AppMode)
                {
                    return;
                }
                Settings.AppMode = value;
                OnPropertyChanged(nameof(AppMode));
                IsDirty = true;
            }
        }

        public bool NewUserForEachIteration
        {
            get { return Settings.NewUserForEachIteration; }
            set
            {
                if (value == Settings.NewUserForEachIteration)
                {
                    return;
                }
                Settings.NewUserForEachIteration = value;
                OnPropertyChanged(nameof(NewUserForEachIteration));
                IsDirty = true;
            }
        }

        public string AfterIterationWait
        {
            get { return Settings.AfterIterationWait; }
            set
            {
                if (value == Settings.AfterIterationWait)
                {
                    return;
                }
                Settings.AfterIterationWait = value;
                OnPropertyChanged(nameof(AfterIterationWait));
                IsDirty = true;
            }
        }

        /// <summary>
        /// The choices offered for AfterIterationWait. As with AppModes, a new list is built each
        /// time it is read.
        /// </summary>
        public static List<string> WaitModes => new List<string>() { "NoWait", "ConstantWait", "WaitOnError", "IterationMinimumDuration" };


        public int AfterIterationWaitTime
        {
            get { return Settings.AfterIterationWaitTime; }
            set
            {
                if (value == Settings.AfterIterationWaitTime)
                {
                    return;
                }
                Settings.AfterIterationWaitTime = value;
                OnPropertyChanged(nameof(AfterIterationWaitTime));
                IsDirty = true;
            }
        }

        public int MaxNumberOfErrors
        {
            get { return Settings.MaxNumberOfErrors; }
            set
            {
                if (value == Settings.MaxNumberOfErrors)
                {
                    return;
                }
                Settings.MaxNumberOfErrors = value;
                OnPropertyChanged(nameof(MaxNumberOfErrors));
                IsDirty = true;
            }
        }

        #endregion SDK exerciser

        #endregion Proxies
    }
}
