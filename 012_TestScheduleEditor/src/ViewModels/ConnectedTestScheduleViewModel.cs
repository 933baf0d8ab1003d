/*
 * Attaches the execution view to a scheduler instance that is identified by a process ID and two
 * pipe tokens, with no process object of its own. On load it reads the script file, refreshes
 * every binding and connects the notification and command clients. It then marks the state
 * Connected and requests a status report. If the connection fails, a warning is shown and the view
 * closes once the warning is dismissed. Closing the window while execution is not idle asks for
 * confirmation.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using ModuleComponents;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;
using Prism.Interactivity.InteractionRequest;
using IxriZo.Styles;

namespace TestScheduleEditor.ViewModels
{
	public class ConnectedTestScheduleViewModel : ExecuteTestScheduleViewModel
	{
		public int PID { get; set; }
		public Guid NotificationPipeToken { get; set; }
		public Guid CommandPipeToken { get; set; }

		/// <summary>
		/// Loading runs once: _isLoaded stays false when the script file fails to load, so a later
		/// OnLoad tries again.
		/// </summary>
		public override async void OnLoad() {
			if (_isLoaded)
				return;
			_isLoaded = await LoadScriptFile();
			if (!_isLoaded)
				return;
			// A null property name signals that all properties changed, so every binding re-reads
			// after the file loads.
			OnPropertyChanged((string)null);
			await DoConnect();
		}

		private async Task DoConnect() {
			_testSchedulerProcess = null;
			// The state leaves NotRunning before connecting, so closing the window during the
			// connect attempt already asks for confirmation.
			CurrentState = ExecutionState.Running;
			_notificationClient.TaskPlanCompletedReceived += (s, e) => StopExecution();
			try {
				// A connection failure arrives as an ApplicationException.
				await TryConnectClients(NotificationPipeToken, CommandPipeToken, MAX_CONNECT_RETRIES).ConfigureAwait(true);
				CurrentState = ExecutionState.Connected;
			}
			catch (ApplicationException exception) {
				Log.Exception(exception, $"Failed to establish connection with {PID}");

				WarningNotification.Raise(
					new Notification {
						Title = "Failed to establish connection with TestScheduler",
						Content = $"Failed to connect to {PID}. Please check that the specified TestScheduler instance is stil running."
					},
					n => OnRequestClose());
				return;
			}
			// The first status request is sent only after both clients connected; the failure path
			// returns before this line.
			_commandClient.SendStatusReportRequest();
		}

		/// <summary>
		/// Holds the close event's arguments until the confirmation callback runs, because that
		/// callback receives only the Confirmation.
		/// </summary>
		private CancelEventArgs _cancelEventArgs;
		public override void OnWindowClose(object eventArgs) {
			if (CurrentState == ExecutionState.NotRunning)
				return;
			_cancelEventArgs = eventArgs as CancelEventArgs;
			if (_cancelEventArgs == null)
				return;
			CloseConfirmationRequest.Raise(new Confirmation {
				Title = "Close the execution window",
				Content = "The current execution has not finished yet. Are you sure you want to close the execution window (the execution will continue in the background)?"
			}, OnWindowCloseConfirmed);
		}

		private void OnWindowCloseConfirmed(Confirmation confirmation) {
			if (!confirmation.Confirmed)
				_cancelEventArgs.Cancel = true;
		}

		public ConnectedTestScheduleViewModel(IEventAggregator eventAggregator) : base(eventAggregator) {
		}
	}
}
