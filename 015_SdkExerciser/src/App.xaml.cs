using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ClickScenarioEditor;
using Executor;
using log4net.Config;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using TestScheduleEditor;
using Tools;
using Unity;

namespace IxriZo.SdkExerciser
{
    /// <summary>
    /// Builds the container, shows the main window and loads the modules: each one is resolved from
    /// the container, then all register their types and all are initialized, as IModule says.
    /// </summary>
    public partial class App : Application
    {
        // The modules handle events they subscribed to in their constructors, so they live as long as the program.
        private readonly List<IModule> _modules = new List<IModule>();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));

            // A UnityContainer resolves IUnityContainer as itself.
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IRegionManager>(new RegionManager());

            MainWindow = container.Resolve<MainWindow>();
            MainWindow.Show();

            _modules.Add(container.Resolve<ClickScenarioModuleInit>());
            _modules.Add(container.Resolve<TestScheduleModuleInit>());
            _modules.Add(container.Resolve<ExecutorModuleInit>());
            _modules.Add(container.Resolve<ToolsInit>());

            var extension = new UnityContainerExtension(container);
            foreach (var module in _modules)
                module.RegisterTypes(extension);
            foreach (var module in _modules)
                module.OnInitialized(extension);
        }
    }

    /// <summary>The container as the registry and provider that IModule's methods are handed.</summary>
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public UnityContainerExtension(IUnityContainer instance)
        {
            Instance = instance;
        }

        public IUnityContainer Instance { get; }
    }
}
