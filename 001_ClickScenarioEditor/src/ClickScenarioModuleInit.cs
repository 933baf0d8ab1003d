/*
 * Registers the scenario command view in the "commandRegion" region when the module initializes,
 * and installs an assembly-resolve hook when it is constructed. The hook acts only for requests
 * coming from assemblies whose file name is in GlobalVariables.ExernalAssemblies, which
 * SdkExerciserAssembly fills from the driver folder. For those, it first tries "<short name>.dll"
 * next to the requesting assembly. If that fails, it takes an already loaded assembly with the
 * same short name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ClickScenarioEditor.Views;
using ModuleComponents;
using ModuleComponents.Logging;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace ClickScenarioEditor
{
	public class ClickScenarioModuleInit : IModule
	{
		readonly IUnityContainer _container;
		readonly IRegionManager _regionManager;
		public IEventAggregator EventAggregator { get; set; }

		public ClickScenarioModuleInit(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
		{
			_container = container;
			_regionManager = regionManager;
			EventAggregator = eventAggregator;
			// The handler is static, but it is subscribed once per constructed instance.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
		}

		public void RegisterTypes(Prism.Ioc.IContainerRegistry containerRegistry)
		{
		}

		public void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
		{
			// The factory runs when the region asks for the view, and it resolves from the Unity
			// container given to the constructor rather than from containerProvider.
			_regionManager.RegisterViewWithRegion("commandRegion", () => _container.Resolve<ScenarioCommandView>());
		}

		private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			if (args.RequestingAssembly == null)
				return null;

			// Returning null leaves any other request to the default probing and to other resolve
			// handlers.
			if (!GlobalVariables.ExernalAssemblies.Contains(args.RequestingAssembly.ManifestModule.Name))
				return null;

			Assembly assembly = null;
			try
			{
				var dir = Path.GetDirectoryName(args.RequestingAssembly.Location);
				var shortName = args.Name.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
				var fileInfo = new FileInfo(Path.Combine(dir ?? string.Empty, $"{shortName}.dll"));
				if (fileInfo.Exists)
				{
					assembly = Assembly.LoadFile(fileInfo.FullName);
				}
			}
			catch (Exception ex)
			{
				// A load failure is only logged; resolution then continues with the
				// loaded-assembly fallback.
				Log.Exception(ex, "Error loading assembly: {0}", args.Name);
			}
			if (assembly == null)
			{
				// try and find it in a loaded assembly
				assembly = AppDomain.CurrentDomain.GetAssemblies()
					.FirstOrDefault(ass => ass.FullName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Equals(args.Name.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0]));
			}

			if (assembly == null)
				Log.Warn("ScenarioEditor:Assembly <{0}> not resolved", args.RequestingAssembly);

			return assembly;
		}

	}
}
