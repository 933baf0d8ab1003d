/*
 * Edits the settings of a task that restarts services on a server. Each field of a
 * RestartQSSTaskSettingsDTO is exposed as a bindable property that writes straight through to it.
 * Every setter ignores unchanged values and otherwise raises change notification and sets IsDirty.
 * Validation rules require a non-empty Server and at least one selected service, and commands
 * select or clear all services or apply the default timeout and account settings.
 */
using System.Windows.Input;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using TestSchedule.DTO.TaskSettings;

namespace TestScheduleEditor.ViewModels
{
	public class RestartQSSTaskSettingsViewModel : ValidatableViewModel
	{
		private RestartQSSTaskSettingsDTO _settings;
		private readonly DelegateCommand _selectAllCommand;
		private readonly DelegateCommand _unselectAllCommand;
		private readonly DelegateCommand _setToDefaultsCommand;
		private string _serviceAccount;

		public RestartQSSTaskSettingsDTO Settings
		{
			get { return _settings; }

			// Replacing the DTO raises a notification for all properties, since they read from it;
			// IsDirty is not touched.
			set
			{
				_settings = value;
				OnPropertyChanged(null);
			}
		}

		public ICommand SelectAllCommand
		{
			get
			{
				return _selectAllCommand;
			}
		}

		public ICommand UnselectAllCommand
		{
			get
			{
				return _unselectAllCommand;
			}
		}

		public ICommand SetToDefaultsCommand
		{
			get
			{
				return _setToDefaultsCommand;
			}
		}

		/// <summary>
		/// Set by any setter that changes a value and never cleared here, so it stays true even if
		/// the value is later changed back.
		/// </summary>
		public bool IsDirty { get; private set; }

		public RestartQSSTaskSettingsViewModel()
		{
			// Settings must exist before the rules are added, because the rule lambdas read Server
			// and the service flags, which dereference it.
			Settings = new RestartQSSTaskSettingsDTO();

			_selectAllCommand = new DelegateCommand(OnSelectAll);
			_unselectAllCommand = new DelegateCommand(OnUnselectAll);
			_setToDefaultsCommand = new DelegateCommand(OnSetToDefaults);

			AddRule(nameof(Server), new ValidationRule(nameof(Server), () => !string.IsNullOrEmpty(Server), "Server is required"));
			AddRule(nameof(IsAnyServiceSelected), new ValidationRule(nameof(IsAnyServiceSelected), () => IsAnyServiceSelected, "At least one service should be selected"));
		}

		public string Server
		{
			get
			{
				return Settings.Server;
			}

			set
			{
				if (value == Settings.Server)
					return;

				Settings.Server = value;
				OnPropertyChanged(() => Server);
				IsDirty = true;
			}
		}

		public bool IsAnyServiceSelected
		{
			get
			{
				// Derived from the five flags, so each flag setter also raises a change for this
				// property to refresh its bindings.
				return IsEngineSelected || IsProxySelected || IsSchedulerSelected || IsPrintingSelected || IsRepositorySelected;
			}
		}

		public bool IsEngineSelected
		{
			get
			{
				return Settings.RestartEngine;
			}

			set
			{
				if (value == Settings.RestartEngine)
					return;

				Settings.RestartEngine = value;
				OnPropertyChanged(nameof(IsEngineSelected));
				OnPropertyChanged(nameof(IsAnyServiceSelected));
				IsDirty = true;
			}
		}

		public bool IsProxySelected
		{
			get
			{
				return Settings.RestartProxy;
			}

			set
			{
				if (value == Settings.RestartProxy)
					return;

				Settings.RestartProxy = value;
				OnPropertyChanged(nameof(IsProxySelected));
				OnPropertyChanged(nameof(IsAnyServiceSelected));
				IsDirty = true;
			}
		}

		public bool IsSchedulerSelected
		{
			get
			{
				return Settings.RestartScheduler;
			}

			set
			{
				if (value == Settings.RestartScheduler)
					return;

				Settings.RestartScheduler = value;
				OnPropertyChanged(nameof(IsSchedulerSelected));
				OnPropertyChanged(nameof(IsAnyServiceSelected));
				IsDirty = true;
			}
		}

		public bool IsPrintingSelected
		{
			get
			{
				return Settings.RestartPrinting;
			}

			set
			{
				if (value == Settings.RestartPrinting)
					return;

				Settings.RestartPrinting = value;
				OnPropertyChanged(nameof(IsPrintingSelected));
				OnPropertyChanged(nameof(IsAnyServiceSelected));
				IsDirty = true;
			}
		}

		public bool IsRepositorySelected
		{
			get
			{
				return Settings.RestartRepository;
			}

			set
			{
				if (value == Settings.RestartRepository)
					return;

				Settings.RestartRepository = value;
				OnPropertyChanged(nameof(IsRepositorySelected));
				OnPropertyChanged(nameof(IsAnyServiceSelected));
				IsDirty = true;
			}
		}

		public int TimeoutSeconds
		{
			get
			{
				return Settings.RestartTimeoutSeconds;
			}

			set
			{
				if (value == Settings.RestartTimeoutSeconds)
					return;

				Settings.RestartTimeoutSeconds = value;
				OnPropertyChanged(() => TimeoutSeconds);
				IsDirty = true;
			}
		}

		public bool UseCurrentUserAsSvcAccount
		{
			get
			{
				return Settings.UseCurrentUserAsServiceAccount;
			}

			set
			{
				if (value == Settings.UseCurrentUserAsServiceAccount)
					return;

				Settings.UseCurrentUserAsServiceAccount = value;
				OnPropertyChanged(() => UseCurrentUserAsSvcAccount);
				IsDirty = true;
			}
		}

		/// <summary>
		/// Unlike the other fields, this value is kept only in the view model and is not written to
		/// Settings.
		/// </summary>
		public string ServiceAccount
		{
			get { return _serviceAccount; }

			set
			{
				if (value == _serviceAccount)
					return;

				_serviceAccount = value;
				OnPropertyChanged(() => ServiceAccount);
				IsDirty = true;
			}
		}

		private void OnSetToDefaults()
		{
			// Goes through the setters, so a value already at its default, such as a timeout of
			// 120, raises nothing and does not mark the settings dirty.
			TimeoutSeconds = 120;
			UseCurrentUserAsSvcAccount = true;
		}

		private void OnUnselectAll()
		{
			ToggleServices(false);
		}

		private void OnSelectAll()
		{
			ToggleServices(true);
		}

		/// <summary>
		/// Each setter skips flags that are already at the given value, so only the flags that
		/// change raise notifications and set IsDirty.
		/// </summary>
		private void ToggleServices(bool value)
		{
			IsEngineSelected = value;
			IsProxySelected = value;
			IsSchedulerSelected = value;
			IsPrintingSelected = value;
			IsRepositorySelected = value;
		}
	}
}
