/*
 * Runs a saved test schedule in an external scheduler process and shows each task's live status in
 * a window. Loading reads the schedule file on a worker thread, builds one dynamic row per task,
 * and then starts the executable with the script path and two fresh pipe tokens. Two clients
 * connect to those pipes: a notification client whose events update row statuses on the UI thread,
 * and a command client that sends status-report and stop requests. CurrentState moves from
 * NotRunning to Running to Connected, returns to NotRunning when the process exits or the window
 * asks to close, and gates which commands are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using TestSchedule.DTO;
using TestSchedule.DTO.Events;
using TestSchedule.DTO.Remoting;
using Prism.Events;
using ModuleComponents.Logging;
using Prism.Interactivity.InteractionRequest;
using TestScheduleEditor.Model;
using TaskStatus = TestSchedule.DTO.TaskStatus;

namespace TestScheduleEditor.ViewModels
{
    /// <summary>
    /// View model for the execution window: it owns the scheduler process and both pipe clients,
    /// and it exposes the task rows, the selection and the user commands.
    /// </summary>
    public class ExecuteTestScheduleViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Properties of the task settings types; MakeTask turns each one into a dynamic row member
        /// so every row carries the same settings keys.
        /// </summary>
        private readonly List<PropertyInfo> _taskSettingsProperties;
        /// <summary>
        /// Read and written through CurrentState so that each change also refreshes the Execute and
        /// Stop commands.
        /// </summary>
        private ExecutionState _currentState;
        /// <summary>
        /// Passed as maxTries; it counts total connection attempts, the first one included, so 5
        /// means at most five tries per client.
        /// </summary>
        public const int MAX_CONNECT_RETRIES = 5;
        private FileInfo _scriptFileInfo;
        /// <summary>
        /// Holds the closing event args while the close confirmation is pending, because the
        /// confirmation callback sets Cancel on them.
        /// </summary>
        private CancelEventArgs _cancelEventArgs;

        /// <summary>
        /// Running means the process has started but the pipes are not yet connected; Connected
        /// means both clients connected successfully.
        /// </summary>
        public enum ExecutionState
        {
            NotRunning,
            Running,
            Connected
        };

        protected Process _testSchedulerProcess;
        protected TestSchedulerCommandClient _commandClient;
        protected TestSchedulerNotificationClient _notificationClient;
        protected readonly IEventAggregator _eventAggregator;
        protected TestScheduleDTO _testSchedule;
        /// <summary>
        /// Set once the script file has loaded successfully; DoLoadAndExecute returns early while
        /// it is true.
        /// </summary>
        protected bool _isLoaded;

        /// <summary>
        /// Every state change also re-evaluates the Execute, StopAll and StopSelected commands,
        /// since their CanExecute checks depend on this state.
        /// </summary>
        public ExecutionState CurrentState
        {
            get { return _currentState; }
            set
            {
                SetProperty(ref _currentState, value);
                InvalidateCanExecuteCommands();
            }
        }

        /// <summary>
        /// Both Title and ScriptFile read ScriptFileInfo directly, so it must be set before either
        /// is bound or read.
        /// </summary>
        public string Title
        {
            get { return $"Execute - {ScriptFileInfo.Name}"; }
        }

        public string ScriptFile
        {
            get { return ScriptFileInfo.FullName; }
        }

        /// <summary>
        /// Title and ScriptFile are derived from this value, so change notifications are raised for
        /// them as well.
        /// </summary>
        public FileInfo ScriptFileInfo
        {
            get { return _scriptFileInfo; }
            set
            {
                SetProperty(ref _scriptFileInfo, value);
                OnPropertyChanged(() => ScriptFile);
                OnPropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// The scheduler executable that OnExecute starts; its FullName becomes the process file
        /// name.
        /// </summary>
        public FileInfo ExecutableInfo { get; set; }

        /// <summary>
        /// First load and run of the window; it does real work only while _isLoaded is still false.
        /// </summary>
        public virtual async void OnLoad()
        {
            await DoLoadAndExecute();
        }

        /// <summary>
        /// Returns true when the schedule has been read and the rows rebuilt; on any failure it
        /// logs the error, warns the user, and returns false.
        /// </summary>
        protected virtual async Task<bool> LoadScriptFile()
        {
            try
            {
                // Deserialization runs on a worker thread, and LoadScheduledTasks then continues
                // after the await in the captured context.
                _testSchedule = await System.Threading.Tasks.Task.Run(()=> TestScheduleDTO.Deserialize(ScriptFile));
                LoadScheduledTasks();
            }
            catch (Exception e)
            {
                Log.Exception(e, "Failed to deserialize the test schedule", ScriptFile);
                // Acknowledging the warning closes the window through OnRequestClose.
                WarningNotification.Raise(
                                          new Notification()
                                          {
                                              Title = "Failed to open the file",
                                              Content = $"Failed to open {ScriptFile}. Please check that the path is correct and the file is a valid test schedule file."
                                          },
                                          n =>
                                          {
                                              OnRequestClose();
                                          });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds ScheduledTasks from _testSchedule, creating one row per task through MakeTask.
        /// </summary>
        private void LoadScheduledTasks()
        {
            ScheduledTasks.Clear();
            // Duplicate task ids make ToDictionary throw, and a CustomOrder id with no matching
            // task throws KeyNotFoundException. Both are caught by the try in LoadScriptFile.
            var tasks = _testSchedule.ScheduledTasks.ToDictionary(t => t.Id, MakeTask);
            // A non-empty CustomOrder decides both which rows appear and their order: with tasks
            // 1, 2 and 3 and CustomOrder [3, 1], the rows are 3 then 1, and task 2 gets no row.
            if (_testSchedule.Settings.CustomOrder != null && _testSchedule.Settings.CustomOrder.Count > 0)
            {
                foreach (var taskId in _testSchedule.Settings.CustomOrder)
                {
                    ScheduledTasks.Add(tasks[taskId]);
                }
            }
            else
            {
                // Without a custom order, rows follow the order of the tasks in the file.
                foreach (var taskId in _testSchedule.ScheduledTasks.Select(t => t.Id))
                {
                    ScheduledTasks.Add(tasks[taskId]);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only while an execution is in progress; when nothing is running,
        /// the window closes without a prompt.
        /// </summary>
        public virtual void OnWindowClose(object eventArgs)
        {
            if (CurrentState == ExecutionState.NotRunning)
            {
                return;
            }

            // Only a cancelable closing event can be held back, so any other argument lets the
            // close go ahead.
            _cancelEventArgs = eventArgs as CancelEventArgs;
            if (_cancelEventArgs == null)
            {
                return;
            }

            // Setting Cancel has an effect only if the callback runs before the closing event
            // handler returns.
            CloseConfirmationRequest.Raise(
                new Confirmation
                {
                    Title = "Close the execution window",
                    Content = "The current execution has not finished yet. Are you sure you want to close the execution window (the execution will continue in the background)?"
                },
                OnWindowCloseConfirmed);
        }

        /// <summary>
        /// A confirmed close leaves Cancel unset, so the window closes; nothing here stops the
        /// scheduler process.
        /// </summary>
        private void OnWindowCloseConfirmed(Confirmation confirmation)
        {
            if (!confirmation.Confirmed)
            {
                _cancelEventArgs.Cancel = true;
                return;
            }
        }

        public InteractionRequest<Confirmation> CloseConfirmationRequest { get; }

        public InteractionRequest<Confirmation> StopAllConfirmationRequest { get; }

        public InteractionRequest<Confirmation> StopSelectedConfirmationRequest { get; }

        public InteractionRequest<INotification> WarningNotification { get; }

        public ICommand ExecuteCommand { get; }

        public ICommand StopAllCommand { get; }

        public ICommand StopSelectedCommand { get; }

        public ICommand SelectAllCommand { get; }

        public ICommand DeselectAllCommand { get; }

        /// <summary>
        /// These settings getters read _testSchedule, and DoLoadAndExecute raises a change for all
        /// properties after a load so the bindings pick up the new values.
        /// </summary>
        public string LogFolder => _testSchedule.Settings.LogFolder;

        public FailureHandlingMode FailureHandlingMode => _testSchedule.Settings.FailureBehavior;

        public Dictionary<FailureHandlingMode, string> FailureHandlingModes => TestScheduleViewModel.FAILURE_HANDLING_MODES;

        public int MaxDurationHours => _testSchedule.Settings.MaxDurationHours;

        /// <summary>
        /// One dynamic row per task, built by MakeTask; UpdateTaskStatus and ResetTasksStatus
        /// change the Status member of the rows in place.
        /// </summary>
        public TrulyObservableCollection<ExpandoObject> ScheduledTasks { get; }

        /// <summary>
        /// Rows currently selected in the view; StopSelected, SelectAll and DeselectAll depend on
        /// it.
        /// </summary>
        public ObservableCollection<ExpandoObject> SelectedItems { get; }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event EventHandler RequestClose = (a, b) => { };

        /// <summary>
        /// Creates the commands, interaction requests, collections and both pipe clients once;
        /// OnExecute later reuses the same clients.
        /// </summary>
        public ExecuteTestScheduleViewModel(IEventAggregator eventAggregator)
        {
            _isLoaded = false;
            _currentState = ExecutionState.NotRunning;
            _taskSettingsProperties = Common.GetTaskSettingsProperties();
            _eventAggregator = eventAggregator;
            // Gives _testSchedule a non-null value before any file has been loaded.
            _testSchedule = new TestScheduleDTO();
            // Clearing _isLoaded first forces the script file to be read again from disk before
            // each new run.
            ExecuteCommand = DelegateCommand.FromAsyncHandler(async () =>
                                                              {
                                                                  _isLoaded = false;
                                                                  await DoLoadAndExecute();
                                                              }, CanExecute);
            StopAllCommand = new DelegateCommand(OnStopAll, CanStopAll);
            StopSelectedCommand = new DelegateCommand(OnStopSelected, CanStopSelected);
            SelectAllCommand = new DelegateCommand(OnSelectAll, CanSelectAll);
            DeselectAllCommand = new DelegateCommand(OnDeselectAll, CanDeselectAll);
            CloseConfirmationRequest = new InteractionRequest<Confirmation>();
            StopAllConfirmationRequest = new InteractionRequest<Confirmation>();
            StopSelectedConfirmationRequest = new InteractionRequest<Confirmation>();
            WarningNotification = new InteractionRequest<INotification>();
            ScheduledTasks = new TrulyObservableCollection<ExpandoObject>();
            SelectedItems = new ObservableCollection<ExpandoObject>();
            // Any change in the selection re-evaluates the commands whose CanExecute depends on
            // SelectedItems.
            SelectedItems.CollectionChanged += (s, e) =>
                                               {
                                                   ((DelegateCommand)StopSelectedCommand).RaiseCanExecuteChanged();
                                                   ((DelegateCommand)SelectAllCommand).RaiseCanExecuteChanged();
                                                   ((DelegateCommand)DeselectAllCommand).RaiseCanExecuteChanged();
                                               };
            _commandClient = new TestSchedulerCommandClient();
            _notificationClient = new TestSchedulerNotificationClient();
            // Status events from the scheduler flow into the rows through UpdateTaskStatus.
            _notificationClient.NotificationReceived += (sender, args) =>
                                                        {
                                                            UpdateTaskStatus(args);
                                                        };
        }

        private void OnDeselectAll()
        {
            SelectedItems.Clear();
        }

        /// <summary>
        /// Clears the selection before adding every row, so no row is listed twice.
        /// </summary>
        private void OnSelectAll()
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(ScheduledTasks);
        }

        private bool CanDeselectAll()
        {
            return SelectedItems.Count > 0;
        }

        /// <summary>
        /// Enabled while at least one row is unselected; with 3 rows and 2 selected it returns
        /// true.
        /// </summary>
        private bool CanSelectAll()
        {
            return SelectedItems.Count < ScheduledTasks.Count;
        }

        /// <summary>
        /// Each row holds the DTO, its prerequisites, a NotStarted status, the basic task fields,
        /// and one member for each known settings property.
        /// </summary>
        private ExpandoObject MakeTask(TaskDTO task)
        {
            dynamic eo = new ExpandoObject();
            eo.TaskDTO = task;
            eo.Prerequisites = PrerequisitesInfo.GetPrerequisites(task);
            eo.Status = TaskStatus.NotStarted;
            eo.IsEnabled = task.IsEnabled;
            eo.Id = task.Id;
            eo.Name = task.Name;
            eo.Type = task.Type;
            // A key that only another settings type declares gets null, while a key the task's own
            // settings type declares gets the real value.
            foreach (var property in _taskSettingsProperties)
            {
                // The check needs an exact type match, so a property is read only when its
                // declaring type is the task's settings type.
                if (task.Settings.GetType() == property.DeclaringType)
                {
                    // A null placeholder added earlier for the same name is replaced. For example,
                    // if types A and B both declare Timeout and the task uses A, the row holds A's
                    // value whether B's Timeout is visited first or second.
                    if (((IDictionary<string, object>)eo).ContainsKey(property.Name))
                    {
                        ((IDictionary<string, object>)eo).Remove(property.Name);
                    }
                    ((IDictionary<string, object>)eo).Add(property.Name, property.GetValue(task.Settings));
                }
                else if (!((IDictionary<string, object>)eo).ContainsKey(property.Name))
                {
                    ((IDictionary<string, object>)eo).Add(property.Name, null);
                }
            }
            return eo;
        }

        /// <summary>
        /// Loads the file once and then starts execution; a failed load stops here without starting
        /// anything.
        /// </summary>
        private async Task DoLoadAndExecute()
        {
            if (_isLoaded)
            {
                return;
            }
            // The result is stored so that later OnLoad calls skip both loading and executing.
            _isLoaded = await LoadScriptFile();
            if (!_isLoaded)
            {
                return;
            }
            // A null property name tells bindings that every property has changed, which refreshes
            // the settings getters and the title.
            OnPropertyChanged(null);
            await OnExecute();
        }

        /// <summary>
        /// Only a task still NotStarted or Started takes a new status. Once it reaches a final
        /// status, its status stays fixed for this run until ResetTasksStatus. For example, Success
        /// then Started keeps Success, and Started then NotStarted is refused.
        /// </summary>
        private bool IsValidTransition(TaskStatus oldStatus, TaskStatus newStatus)
        {
            switch (oldStatus)
            {
                case TaskStatus.NotStarted:
                case TaskStatus.Started:
                    if (oldStatus == TaskStatus.Started && newStatus == TaskStatus.NotStarted)
                    {
                        return false;
                    }

                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called from the notification client's event, and it applies a status only when
        /// IsValidTransition accepts it.
        /// </summary>
        private void UpdateTaskStatus(TaskStatusChangeEvent e)
        {
            // Invoke runs the update on the UI thread, where the bound ScheduledTasks and
            // SelectedItems are changed.
            Application.Current.Dispatcher.Invoke(
                                                  () =>
                                                  {
                                                      // Notifications for ids with no matching row are
                                                      // ignored.
                                                      var task = ((IEnumerable<dynamic>)ScheduledTasks).FirstOrDefault(t => t.Id == e.Id);
                                                      if (task == null)
                                                      {
                                                          return;
                                                      }

                                                      // Whether the row was selected is recorded before
                                                      // the status change so that the selection can be
                                                      // restored afterward.
                                                      var wasSelected = SelectedItems.Contains(task);
                                                      if (IsValidTransition(task.Status, e.Status))
                                                      {
                                                          task.Status = e.Status;
                                                      }
                                                      // A row that was selected before the update but is
                                                      // missing from SelectedItems afterward is added
                                                      // back, which keeps the user's selection through
                                                      // status changes.
                                                      if (wasSelected && !SelectedItems.Contains(task))
                                                      {
                                                          SelectedItems.Add(task);
                                                      }
                                                  });
        }

        private bool CanStopSelected()
        {
            return SelectedItems.Count > 0 && CurrentState == ExecutionState.Connected && _commandClient != null;
        }

        /// <summary>
        /// The confirmation text names the task when exactly one row is selected and gives the
        /// count otherwise.
        /// </summary>
        private void OnStopSelected()
        {
            // The copy fixes the set of tasks to stop at the moment of the request, so selection
            // changes while the dialog is open have no effect on it.
            var snapshot = SelectedItems.ToList();
            // Reading index 0 relies on CanStopSelected requiring at least one selected row.
            dynamic firstTask = snapshot[0];
            if (snapshot.Count == 1)
            {
                StopSelectedConfirmationRequest.Raise(
                    new Confirmation
                    {
                        Title = "Stop selected task",
                        Content = $"Do you really want to stop \"{firstTask.Id} - {firstTask.Name}\"?"
                    },
                    c =>
                    {
                        OnStopSelectedConfirmed(c, snapshot);
                    });
                return;
            }
            StopSelectedConfirmationRequest.Raise(
                new Confirmation
                {
                    Title = "Stop selected tasks",
                    Content = $"Do you really want to stop selected {snapshot.Count} tasks?"
                },
                c =>
                {
                    OnStopSelectedConfirmed(c, snapshot);
                });
        }

        private void OnStopSelectedConfirmed(IConfirmation confirmation, IEnumerable<ExpandoObject> tasksToStop)
        {
            if (!confirmation.Confirmed)
            {
                return;
            }
            // Sends one stop request per task, using each row's Id.
            foreach (dynamic t in tasksToStop)
            {
                _commandClient.SendStopTask(t.Id);
            }
        }

        /// <summary>
        /// Stopping needs a live command connection, so the command stays disabled until
        /// CurrentState reaches Connected.
        /// </summary>
        private bool CanStopAll()
        {
            return ScheduledTasks.Count > 0 && CurrentState == ExecutionState.Connected && _commandClient != null;
        }

        private void OnStopAll()
        {
            StopAllConfirmationRequest.Raise(
                new Confirmation
                {
                    Title = "Stop all tasks",
                    Content = "Do you really want to stop all scheduled tasks?"
                },
                OnStopAllConfirmed);
        }

        private void OnStopAllConfirmed(Confirmation confirmation)
        {
            if (!confirmation.Confirmed)
            {
                return;
            }
            _commandClient.SendStopAll();
        }

        /// <summary>
        /// The first run comes through OnLoad, because rows exist only after a load; afterward this
        /// enables rerunning once the state returns to NotRunning.
        /// </summary>
        protected virtual bool CanExecute()
        {
            return ScheduledTasks.Count > 0 && CurrentState == ExecutionState.NotRunning;
        }

        /// <summary>
        /// Starts a new scheduler process, connects both clients, and then asks for a status
        /// report; any exception leads to a logged warning and then closes the window.
        /// </summary>
        protected virtual async Task OnExecute()
        {
            // Releases the Process object left from the previous run; disposing it does not end
            // that process.
            _testSchedulerProcess?.Dispose();
            ResetTasksStatus();
            // New tokens for each run are passed in "N" format, 32 hex digits without hyphens, as
            // the -N and -C arguments so that the clients can find this run's pipes.
            var notificationPipeToken = Guid.NewGuid();
            var commandPipeToken = Guid.NewGuid();
            _testSchedulerProcess = new Process
                                    {
                                        StartInfo = new ProcessStartInfo
                                                    {
                                                        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                                                        FileName = ExecutableInfo.FullName,
                                                        Arguments =
                                                            $"-F \"{ScriptFile}\" -N {notificationPipeToken.ToString("N")} -C {commandPipeToken.ToString("N")}",
                                                        UseShellExecute = false,
                                                        RedirectStandardError = false,
                                                        RedirectStandardOutput = false,
                                                        CreateNoWindow = true,
                                                        WindowStyle = ProcessWindowStyle.Hidden
                                                    },
                                        EnableRaisingEvents = true
                                    };
            try
            {
                // When the process fails to start or has already exited, the method returns and
                // CurrentState stays NotRunning.
                if (!_testSchedulerProcess.Start() || _testSchedulerProcess.HasExited)
                {
                    return;
                }
                // The state becomes Running before the connection attempts, which keeps Execute
                // disabled while they run.
                CurrentState = ExecutionState.Running;
                await TryConnectClients(notificationPipeToken, commandPipeToken, MAX_CONNECT_RETRIES);

                // This line is reached only when TryConnectClients did not throw, so both clients
                // are connected.
                CurrentState = ExecutionState.Connected;
                // The status report request lets the scheduler send the current task statuses over
                // the notification pipe.
                _commandClient.SendStatusReportRequest();
                // The Exited event fires because EnableRaisingEvents is set, and it returns the
                // view model to NotRunning and shuts down both clients.
                _testSchedulerProcess.Exited += (sender, args) =>
                                                {
                                                    StopExecution();
                                                };
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Failed to start/connect the test scheduler", ScriptFile);
                WarningNotification.Raise(
                    new Notification()
                    {
                        Title = "Failed to start/connect the test scheduler",
                        Content = $"Failed to start/connect the test scheduler. See logs for details."
                    },
                    n =>
                    {
                        OnRequestClose();
                    });
            }
        }

        /// <summary>
        /// Sets NotRunning, which refreshes the commands, then disposes the command client and
        /// stops the notification client before disposing it.
        /// </summary>
        protected void StopExecution()
        {
            CurrentState = ExecutionState.NotRunning;
            // The null checks cover fields that Dispose has already cleared.
            _commandClient?.Dispose();
            _notificationClient?.Stop();
            _notificationClient?.Dispose();
        }

        /// <summary>
        /// Throws ApplicationException if either client fails to connect, and OnExecute catches
        /// that exception.
        /// </summary>
        protected virtual async Task TryConnectClients(Guid notificationPipeToken, Guid commandPipeToken, int maxTries)
        {
            // Both connection attempts run at the same time; the results follow the argument
            // order, with index 0 for notification and index 1 for command.
            var connectSuccessful =
                await System.Threading.Tasks.Task.WhenAll(TryConnectNotificationClient(notificationPipeToken, maxTries),
                                                          TryConnectCommandClient(commandPipeToken, maxTries));
            // When both clients fail, the notification client's failure is the one reported.
            if (!connectSuccessful[0])
            {
                throw new ApplicationException($"Failed to connect the notification client after {maxTries} attempts");
            }
            if (!connectSuccessful[1])
            {
                throw new ApplicationException($"Failed to connect the command client after {maxTries} attempts");
            }
        }

        /// <summary>
        /// Calls Start repeatedly on a thread pool task until one call succeeds or maxTries
        /// attempts have failed.
        /// </summary>
        protected virtual Task<bool> TryConnectNotificationClient(Guid notificationPipeToken, int maxTries)
        {
            return System.Threading.Tasks.Task<bool>.Factory.StartNew(
                () =>
                {
                    var tries = 0;
                    var connectSuccessful = false;
                    // Failures are logged and retried at once, with no wait between attempts. With
                    // maxTries 5, two failures followed by a success make three attempts and
                    // return true.
                    while (tries < maxTries)
                    {
                        tries++;
                        try
                        {
                            _notificationClient.Start(notificationPipeToken);
                            connectSuccessful = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, "Failed to connect the notification client");
                            continue;
                        }
                        break;
                    }
                    return connectSuccessful;
                });
        }

        /// <summary>
        /// Uses the same retry loop as the notification client, but calls Connect with the command
        /// pipe token and the value 1000 on each attempt.
        /// </summary>
        protected virtual Task<bool> TryConnectCommandClient(Guid commandPipeToken, int maxTries)
        {
            return System.Threading.Tasks.Task<bool>.Factory.StartNew(
                () =>
                {
                    var tries = 0;
                    var connectSuccessful = false;
                    while (tries < maxTries)
                    {
                        tries++;
                        try
                        {
                            _commandClient.Connect(commandPipeToken, 1000);
                            connectSuccessful = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(ex, "Failed to connect the command client");
                            continue;
                        }
                        break;
                    }
                    return connectSuccessful;
                });
        }

        /// <summary>
        /// These three commands depend on CurrentState, so every state change must call this
        /// method.
        /// </summary>
        private void InvalidateCanExecuteCommands()
        {
            ((DelegateCommand)ExecuteCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)StopAllCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)StopSelectedCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets every row back to NotStarted so that IsValidTransition accepts the statuses of the
        /// new run; otherwise final statuses from the last run would stay fixed.
        /// </summary>
        private void ResetTasksStatus()
        {
            foreach (dynamic task in ScheduledTasks)
            {
                task.Status = TaskStatus.NotStarted;
            }
            // Raises a change for the collection property after its rows have been reset in place.
            OnPropertyChanged(() => ScheduledTasks);
        }

        /// <summary>
        /// Runs the managed cleanup and then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the Process object and both clients, and nulls each field so that later
        /// StopExecution calls skip them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Disposing the Process object releases its handle but leaves the scheduler process
            // running.
            _testSchedulerProcess?.Dispose();
            _testSchedulerProcess = null;

            _notificationClient?.Dispose();
            _notificationClient = null;

            _commandClient?.Dispose();
            _commandClient = null;
        }

        /// <summary>
        /// Shuts down the clients and sets NotRunning before asking the view to close.
        /// </summary>
        protected virtual void OnRequestClose()
        {
            StopExecution();
            // Listeners of RequestClose perform the actual closing of the window.
            RequestClose(this, EventArgs.Empty);
        }
    }
}
