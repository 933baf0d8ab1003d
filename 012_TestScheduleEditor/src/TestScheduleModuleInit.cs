/*
 * Opens a test-schedule execution tab whenever a DoExecute or DoConnect event arrives for the
 * "TestSchedule" scenario type. The constructor subscribes both handlers. Each handler resolves a
 * new view and view model from the Unity container, copies the event data onto the view model,
 * binds the view model as the view's DataContext and publishes AddUserControlEvent so the host
 * shows the view. OnInitialized registers the command view model and adds the command view to
 * "commandRegion".
 */
using System;
using Prism.Modularity;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using ModuleComponents;
using TestScheduleEditor.ViewModels;
using TestScheduleEditor.Views;

namespace TestScheduleEditor
{
    public class TestScheduleModuleInit : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;

        public IEventAggregator EventAggregator { get; set; }

        public TestScheduleModuleInit(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _container = container;
            _regionManager = regionManager;
            EventAggregator = eventAggregator;
            // Subscriptions are made in the constructor, so only events published after this
            // module is constructed reach these handlers.
            EventAggregator.GetEvent<DoExecute>().Subscribe(SpawnExecutor);
            EventAggregator.GetEvent<DoConnect>().Subscribe(SpawnConnectedExecutor);
        }

        private void SpawnConnectedExecutor(ConnectInfo connectInfo)
        {
            // Events for any other scenario type, or events without a config file, are ignored and
            // no tab is created.
            if (connectInfo.ScenarioType != "TestSchedule")
                return;

            if (connectInfo.ConfigFile == null)
                return;

            var view = _container.Resolve<ExecuteTestScheduleView>();
            var vm = _container.Resolve<ConnectedTestScheduleViewModel>();
            // The lambda captures this particular view, so RequestClose removes exactly the tab
            // that this call added.
            vm.RequestClose += (s, e) => EventAggregator.GetEvent<RemoveUserControlEvent>().Publish(view);

            vm.ScriptFileInfo = connectInfo.ConfigFile;
            vm.ExecutableInfo = connectInfo.Executable;
            // Unlike SpawnExecutor, the connected view model also receives the process id and both
            // pipe tokens from the event.
            vm.PID = connectInfo.PID;
            vm.NotificationPipeToken = connectInfo.NotificationPipeToken;
            vm.CommandPipeToken = connectInfo.CommandPipeToken;

            view.DataContext = vm;
            EventAggregator.GetEvent<AddUserControlEvent>().Publish(view);
        }

        private void SpawnExecutor(ExecuteInfo executeInfo)
        {
            if (executeInfo.ScenarioType != "TestSchedule")
                return;

            if (executeInfo.ConfigFile == null)
                return;

            var view = _container.Resolve<ExecuteTestScheduleView>();
            var vm = _container.Resolve<ExecuteTestScheduleViewModel>();
            vm.RequestClose += (s, e) => EventAggregator.GetEvent<RemoveUserControlEvent>().Publish(view);

            vm.ScriptFileInfo = executeInfo.ConfigFile;
            vm.ExecutableInfo = executeInfo.Executable;

            view.DataContext = vm;
            EventAggregator.GetEvent<AddUserControlEvent>().Publish(view);
        }

        /// <summary>
        /// Nothing is registered here; the command view model is instead registered on the Unity
        /// container in OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _container.RegisterType<TestScheduleCommandViewModel, TestScheduleCommandViewModel>();
            // The delegate is given to the region manager, which calls it to resolve the command
            // view from the container.
            _regionManager.RegisterViewWithRegion("commandRegion", () => _container.Resolve<TestScheduleCommandView>());
        }
    }
}
