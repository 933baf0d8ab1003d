namespace TestScheduleEditor.ViewModels
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Prism.Commands;
    using Prism.Mvvm;

    using Prism.Interactivity.InteractionRequest;

    using TestSchedule.DTO.Remoting;

    using TestScheduleEditor.Interactions;

    /// <summary>
    /// A view model for selecting a test scheduler instance to connect to.
    /// </summary>
    public class ConnectViewModel : BindableBase, IInteractionRequestAware, IDisposable
    {
        /// <summary>
        /// The cancellation token source for the discovery process.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The <see cref="ConnectInteraction"/> being handled.
        /// </summary>
        ConnectInteraction _interaction;

        /// <summary>
        /// Backing store for <see cref="RunningInstances"/>.
        /// </summary>
        ObservableCollection<RunningInstance> _runningInstances;

        /// <summary>
        /// Backing store for <see cref="SelectedInstance"/>.
        /// </summary>
        RunningInstance _selectedInstance;

        /// <summary>
        /// Backing store for <see cref="Scanning"/>.
        /// </summary>
        bool _scanning;

        /// <summary>
        /// A command to handle selecting an instance.
        /// </summary>
        public ICommand SelectCommand { get; }

        /// <summary>
        /// A command to handle the cancelling of an instance selection.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// A command to handle the refreshing of an instance selection.
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectViewModel"/> class.
        /// </summary>
        public ConnectViewModel()
        {
            // The property setters call RaiseCanExecuteChanged on these commands, so the commands
            // are created before any property is set.
            SelectCommand = new DelegateCommand(OnSelect, CanSelect);
            CancelCommand = new DelegateCommand(OnCancel);
            // FromAsyncHandler lets the refresh command await the whole scan.
            RefreshCommand = DelegateCommand.FromAsyncHandler(OnRefresh, CanRefresh);

            RunningInstances = new ObservableCollection<RunningInstance>();
            Scanning = false;
            SelectedInstance = null;
        }

        /// <summary>
        /// Determines whether a refresh can be run.
        /// </summary>
        /// <returns>
        /// <c>true</c> if a scan is not running.
        /// </returns>
        bool CanRefresh()
        {
            // Refresh stays disabled while a scan runs, so overlapping scans cannot replace each
            // other's token source.
            return !Scanning;
        }

        /// <summary>
        /// Handles the refresh of the possible connections
        /// </summary>
        /// <returns>
        /// A Task that can be used to await the refresh.
        /// </returns>
        async Task OnRefresh()
        {
            // The selection is cleared first because the list is about to be replaced, and
            // clearing it disables Select during the scan.
            SelectedInstance = null;
            // Setting this disables Refresh until the scan completes.
            Scanning = true;
            var runningInstances = await ScanForRunningInstances();

            // This resumes on the context that called OnRefresh, so bound controls receive the
            // collection changes on that thread.
            RunningInstances.Clear();
            foreach (var item in runningInstances)
            {
                RunningInstances.Add(item);
            }

            Scanning = false;
        }

        /// <summary>
        /// Scans for instances of the test scheduler running
        /// </summary>
        /// <returns>
        /// An async Task which on result will have a collection of all possible running instances.
        /// </returns>
        async Task<IEnumerable<RunningInstance>> ScanForRunningInstances()
        {
            // A new source is made for each scan. It is kept in a field so OnCancel can stop the
            // scan.
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            var runningInstances = new ConcurrentDictionary<int, ServerInfo>();

            try
            {
                var clients = new List<TestSchedulerSentinelClient>();
                // This starts nine clients in total, three per pass over three passes. All of them
                // share one dictionary and one token.
                for (var i = 0; i < 3; i++)
                {
                    var client = new TestSchedulerSentinelClient(runningInstances);
                    clients.Add(client);
                    client.Run(cancellationTokenSource.Token);

                    client = new TestSchedulerSentinelClient(runningInstances);
                    clients.Add(client);
                    client.Run(cancellationTokenSource.Token);

                    client = new TestSchedulerSentinelClient(runningInstances);
                    clients.Add(client);
                    client.Run(cancellationTokenSource.Token);
                }

                // The scan lasts three seconds unless OnCancel cancels the token first.
                // ConfigureAwait(false) lets the rest of this method run off the calling context.
                await Task.Delay(TimeSpan.FromSeconds(3), cancellationTokenSource.Token).ConfigureAwait(false);
                // Cancelling after the delay tells every client started above to stop.
                cancellationTokenSource.Cancel();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // This runs whether the delay finished or was cancelled. Clearing the field makes
                // later OnCancel and Dispose calls skip the disposed source.
                cancellationTokenSource.Dispose();
                Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
            }

            // The dictionary is keyed by PID, so an instance reported by several clients yields
            // one entry. A cancelled scan still returns whatever was found so far.
            var instances = runningInstances.Select(
                                kv => new RunningInstance
                                          {
                                              PID = kv.Key,
                                              FileName = Path.GetFileName(kv.Value.ScriptFile),
                                              FullPath = kv.Value.ScriptFile,
                                              NotificationPipeToken = kv.Value.NotificationPipeToken,
                                              CommandPipeToken = kv.Value.CommandPipeToken
                                          }).ToList();
            return instances;
        }

        /// <summary>
        /// Handles the view model load.
        /// </summary>
        public async void OnLoad()
        {
            // As async void, this returns to its caller at the first await, before the scan
            // finishes.
            await OnRefresh();
        }

        /// <summary>
        /// Handles the cancellation of the dialog.
        /// </summary>
        void OnCancel()
        {
            // This stops a scan still in progress. The field is null when no scan is running.
            _cancellationTokenSource?.Cancel();
            // _interaction comes from Notification and must be assigned before either command
            // runs.
            _interaction.Confirmed = false;
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Determines whether the user can select the instance.
        /// </summary>
        /// <returns>
        /// <c>true</c> if there is a <see cref="SelectedInstance"/>.
        /// </returns>
        bool CanSelect()
        {
            return SelectedInstance != null;
        }

        /// <summary>
        /// Handles the selection of the instance to connect to.
        /// </summary>
        void OnSelect()
        {
            // CanSelect keeps this command disabled while SelectedInstance is null. All fields are
            // copied before Confirmed is set, so the requester sees complete data.
            _interaction.SelectedPID = SelectedInstance.PID;
            _interaction.FullPath = SelectedInstance.FullPath;
            _interaction.NotificationPipeToken = SelectedInstance.NotificationPipeToken;
            _interaction.CommandPipeToken = SelectedInstance.CommandPipeToken;

            _interaction.Confirmed = true;
            FinishInteraction?.Invoke();
        }

        /// <summary>
        /// Gets or sets the collection of running instances of test scheduler.
        /// </summary>
        public ObservableCollection<RunningInstance> RunningInstances
        {
            get { return _runningInstances; }
            set
            {
                SetProperty(ref _runningInstances, value);
            }
        }

        /// <summary>
        /// Gets or sets the selected test scheduler instance.
        /// </summary>
        public RunningInstance SelectedInstance
        {
            get { return _selectedInstance; }
            set
            {
                if (_selectedInstance != value)
                {
                    _selectedInstance = value;
                    // Select's availability depends on the selection, so the command is told to
                    // re-query CanSelect.
                    OnPropertyChanged(nameof(SelectedInstance));
                    
                    ((DelegateCommand)SelectCommand).RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether currently scanning.
        /// </summary>
        public bool Scanning
        {
            get { return _scanning; }
            set
            {
                if (_scanning == value)
                {
                    return;
                }

                _scanning = value;
                // Refresh's availability depends on Scanning, so the commands re-query their
                // CanExecute state.
                OnPropertyChanged(nameof(Scanning));
                ((DelegateCommand)RefreshCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SelectCommand).RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="INotification"/> used to raise the event.
        /// </summary>
        public INotification Notification
        {
            get
            {
                return _interaction;
            }

            set
            {
                // Assigning a notification of any other type throws InvalidCastException. A null
                // value passes the cast unchanged.
                SetProperty(ref _interaction, (ConnectInteraction)value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Action"/> that must be executed when the <see cref="IInteractionRequestAware.FinishInteraction"/> completes.
        /// </summary>        
        public Action FinishInteraction { get; set; }

        /// <summary>
        /// Disposes the contained (and resolved resources).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles the cleanup of contained resources.
        /// </summary>
        /// <param name="disposing">
        /// If set to <c>true</c> the method is called from <see cref="Dispose()"/>, else it's called from the destructor.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed resources are held, so nothing is done when disposing is false.
            if (!disposing)
                return;
            // The field is non-null only while a scan is running.
            var cancellationTokenSource = Interlocked.Exchange(ref _cancellationTokenSource, null);
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }
        }
    }
}
