/*
 * Prism module that adds the tools menu to the shell. On initialization it registers
 * ToolsCommandView with the Unity container and attaches a factory for it to the "commandRegion"
 * region, so the container builds the view when that region is populated. The constructor also
 * subscribes to the DoExecute event, and its handler only writes a debug log entry.
 */
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Unity;
using Tools.Views;
using Prism.Modularity;
using ModuleComponents;
using ModuleComponents.Logging;

namespace Tools
{
    public class ToolsInit : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;


        public ToolsInit(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator) 
        {
            _container = container;
            _regionManager = regionManager;
            EventAggregator = eventAggregator;

            EventAggregator.GetEvent<DoExecute>().Subscribe(SpawnTab);

        }

        public IEventAggregator EventAggregator { get; set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            _container.RegisterType<ToolsCommandView, ToolsCommandView>();
            _regionManager.RegisterViewWithRegion("commandRegion", () => _container.Resolve<ToolsCommandView>());
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        private void SpawnTab( ExecuteInfo executeInfo )
        {
            Log.Debug("Burger click");
        }
    }
}
