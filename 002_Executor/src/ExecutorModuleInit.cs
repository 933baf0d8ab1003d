/*
 * Hooks the executor into a Prism module: OnInitialized puts ExecutorCommandView in
 * "commandRegion", and the constructor subscribes to DoExecute so that each qualifying request
 * spawns a pre-filled ExecutorView. Spawned views reach the host only through AddUserControlEvent,
 * the same event that carries views made by the command view.
 */
using System;
using ModuleComponents;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Unity;
using Executor.Views;

namespace Executor
{
    public class ExecutorModuleInit : IModule
    {
        readonly IUnityContainer _container;

        readonly IRegionManager _regionManager;

        public ExecutorModuleInit(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _container = container;
            _regionManager = regionManager;
            EventAggregator = eventAggregator;

            // Listening starts at construction, before OnInitialized has registered any view.
            EventAggregator.GetEvent<DoExecute>().Subscribe(SpawnExecutor);
        }

        public IEventAggregator EventAggregator { get; set; }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _regionManager.RegisterViewWithRegion("commandRegion", () => _container.Resolve<ExecutorCommandView>());
        }

        void SpawnExecutor(ExecuteInfo executeInfo)
        {
            Log.Debug("Spawning Executor");

            // Only the exact, case-sensitive scenario type "SDKExerciser" is handled; any other
            // type, or a missing config file, spawns nothing.
            if (!executeInfo.ScenarioType.Equals("SDKExerciser"))
            {
                return;
            }

            if (executeInfo.ConfigFile == null)
            {
                return;
            }

            var info = new ExecutorView(new ViewModels.ExecutorViewModel
            {
                ConfigFile = executeInfo.ConfigFile.FullName,
                SdkExerciserExecutable = new ExerciserDescription("Spawned", executeInfo.Executable),
                Timestamp = new Timestamp(executeInfo.ConfigFile)
            });

            // The view re-raises these notifications as its own ScenarioChanged event, so
            // listeners can attach to the view instead of the event source.
            executeInfo.ScenarioChanged += info.OnScenarioChanged;

            EventAggregator.GetEvent<AddUserControlEvent>().Publish(info);
        }
    }
}
