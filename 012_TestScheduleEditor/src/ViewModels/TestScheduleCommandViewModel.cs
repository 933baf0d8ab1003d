/*
 * Opens existing or new test schedule editors. Each command resolves a fresh view model and view
 * from the Unity container and links them. It then copies the view model's Title and FileName
 * changes onto the view's Title and Tooltip, and publishes the view through the event aggregator
 * to be added. A RequestClose from that view model publishes a removal event for the same view.
 */
using System.IO;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Events;
using Unity;
using ModuleComponents;
using ModuleComponents.Helpers;
using TestSchedule.DTO;
using TestScheduleEditor.Views;

namespace TestScheduleEditor.ViewModels
{
	public class TestScheduleCommandViewModel : BindableBase
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IUnityContainer _container;
		private int _untitledCounter = 0;
		/// <summary>
		/// Post-increment: each read returns the current value and then advances it, so the first
		/// read gives 0 and the next gives 1. Any read, even a binding, uses up a number.
		/// </summary>
		public int NextUntitledCounter => _untitledCounter++;

		public ICommand NewTestScheduleCommand { get; private set; }
		public ICommand OpenTestScheduleCommand { get; private set; }

		public TestScheduleCommandViewModel(IEventAggregator eventAggregator, IUnityContainer container)
		{
			this._container = container;
			this._eventAggregator = eventAggregator;
			NewTestScheduleCommand = new DelegateCommand(OnNewTestSchedule);
			OpenTestScheduleCommand = new DelegateCommand(OnOpenTestSchedule);
        }

		private void OnOpenTestSchedule()
		{
			string fileName = FileBrowser.OpenJsonFile(TestScheduleDTO.GetDefaultScheduleFolder());
			if (string.IsNullOrEmpty(fileName)) return;

			FileInfo fi = new FileInfo(fileName);
			// Returns silently if the chosen path does not exist as a file.
			if(!fi.Exists) return;

			var viewModel = _container.Resolve<TestScheduleViewModel>();
			viewModel.FileName = fileName;
			viewModel.IsNew = false;
			var view = _container.Resolve<TestScheduleView>();
			view.ViewModel = viewModel;
			//Update UserControl UI from ViewModel properties values
			viewModel.PropertyChanged += (sender, args) =>
			{
				// A null or empty PropertyName is skipped, so a change notification for all
				// properties does not update the view.
				if (string.IsNullOrEmpty(args.PropertyName)) return;
				if (args.PropertyName.Equals("Title")) view.Title = viewModel.Title;
				if (args.PropertyName.Equals("FileName")) view.Tooltip = viewModel.FileName;
			};
			// The lambda captures this view, so closing removes exactly the instance published
			// below.
			viewModel.RequestClose += (s, e) => { _eventAggregator.GetEvent<RemoveUserControlEvent>().Publish(view); };
			_eventAggregator.GetEvent<AddUserControlEvent>().Publish(view);
		}

		private void OnNewTestSchedule()
		{
			int idx = NextUntitledCounter;
			// Index 0 gives "Untitled.json" and index 2 gives "Untitled2.json".
			string newFileName = $"Untitled{(idx == 0 ? string.Empty : idx.ToString())}.json";

			var viewModel = _container.Resolve<TestScheduleViewModel>();
			viewModel.FileName = Path.Combine(TestScheduleDTO.GetDefaultScheduleFolder(),newFileName);
			viewModel.IsNew = true; //Indicate here as it is not reliable to check the file existence in the ViewModel constructor
			var view = _container.Resolve<TestScheduleView>();
			view.ViewModel = viewModel;
			//Update UserControl UI from ViewModel properties values
			viewModel.PropertyChanged += (sender, args) =>
			{
				if (string.IsNullOrEmpty(args.PropertyName)) return;
				if (args.PropertyName.Equals("Title")) view.Title = viewModel.Title;
				if (args.PropertyName.Equals("FileName")) view.Tooltip = viewModel.FileName;
			};
			viewModel.RequestClose += (s, e) => { _eventAggregator.GetEvent<RemoveUserControlEvent>().Publish(view); };
			_eventAggregator.GetEvent<AddUserControlEvent>().Publish(view);
		}
	}
}
