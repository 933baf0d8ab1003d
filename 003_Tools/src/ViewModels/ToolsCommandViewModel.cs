/*
 * Exposes the settings, help and about actions as bindable commands. Settings resolves a settings
 * window through the Unity container and shows it without blocking. Help and about first switch
 * the working directory to the executable's folder, so relative paths resolve there. They then
 * open the manual PDF or a modal about dialog.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Tools.Views;
using Unity;

namespace Tools.ViewModels
{
    public class ToolsCommandViewModel : BindableBase
    {
        private readonly IUnityContainer _container;
        private readonly IEventAggregator _eventAggregator;
        private int _untitledCounter;

        public ToolsCommandViewModel(IEventAggregator eventAggregator, IUnityContainer container)
        {
            _eventAggregator = eventAggregator;
            _container = container;

            SettingsCommand = new DelegateCommand(Settings);

            HelpCommand = new DelegateCommand(Help);
            AboutCommand = new DelegateCommand(About);
        }

        /// <summary>
        /// Post-increment: the first read returns 0, the next 1, and so on.
        /// </summary>
        public int NextUntitledCounter => _untitledCounter++;

        public ICommand SettingsCommand { get; }

        public ICommand HelpCommand { get; }

        public ICommand AboutCommand { get; }

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI, and unescaping turns sequences such as %20 back into
                // spaces before the folder is taken.
                string codeBase = Assembly.GetEntryAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        private void Settings()
        {
            var settings = _container.Resolve<SettingsView>();
            settings.Show();
        }

        public static void Help()
        {
            Directory.SetCurrentDirectory(AssemblyDirectory);
            try
            {
                // The inner quotes keep the path, which contains spaces, as one argument. Any
                // start failure is reported in a message box instead of propagating.
                System.Diagnostics.Process.Start(@"""Documentation\Garvovex Scalability Tool User Manual.pdf""");
            }
            catch (Exception)
            {
                MessageBox.Show("Documentation file could not be opened.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }

        private static void About()
        {
            Directory.SetCurrentDirectory(AssemblyDirectory);
            var about = new About();
            about.ShowDialog();
        }

    }
}
