/*
 * Builds a menu of scenario commands from the exerciser list returned by ExerciserHelper, adding
 * each exerciser twice: once under the new submenu and once under the open submenu, both bound to
 * that exerciser's driver assembly. The new entry builds a ScenarioView from the driver path
 * alone. The open entry asks for a JSON file, parses it with the driver assembly, and builds a
 * view from the result. Either way the finished view is published through the Prism
 * AddUserControlEvent, so whichever part of the application subscribes can host it. The event
 * aggregator given to the constructor is stored and reused by both handlers.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ModuleComponents;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;
using Prism.Events;

namespace ClickScenarioEditor.Views
{
    /// <summary>
    /// Interaction logic for ScenarioCommandView.xaml
    /// </summary>
    public partial class ScenarioCommandView : MenuItem
    {
        public ScenarioCommandView(IEventAggregator eventAggregator)
        {
            ClickScenarioEditorSettings.GetSettings();
            InitializeComponent();

            EventAggregator = eventAggregator;

            editorImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Cs); ;
            newImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.NewScenario);
            openImageIcon.Source = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Open);

            var iconImage = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Scenario);
            var iconImageCustom = ResourceHelper.GetBitmapFrame(ResourceHelper.IconImageEnum.Custom);

            var custom = false;

            foreach (var exerciser in GetExerciserList())
            {
                // Only one separator is added to each submenu, just before the first custom
                // exerciser. Any exerciser that comes after it in the list lands below the
                // separator, whether or not it is custom.
                if (!custom && exerciser.IsCustom)
                {
                    custom = true;
                    newMenuItem.Items.Add(new Separator());
                    openMenuItem.Items.Add(new Separator());
                }

                // A WPF element can have only one logical parent, so the open submenu gets its own
                // MenuItem rather than sharing this one.
                var menuItem = new MenuItem
                {
                    Header = exerciser.Name,
                    Style = FindResource("SubMenuItemStyle") as Style,
                    Icon = new Image
                    {
                        Source = exerciser.IsCustom ? iconImageCustom : iconImage
                    },
                };

                // The lambda captures the foreach variable, which in C# 5 and later is fresh on
                // each iteration, so each item keeps its own exerciser's driver.
                menuItem.Click += (sender, args) => AddScenarioView_OnClick(exerciser.Driver);
                newMenuItem.Items.Add(menuItem);

                menuItem = new MenuItem
                {
                    Header = exerciser.Name,
                    Style = FindResource("SubMenuItemStyle") as Style,
                    Icon = new Image
                    {
                        Source = exerciser.IsCustom ? iconImageCustom : iconImage
                    },
                };

                menuItem.Click += (sender, args) => OpenScenario_OnClick(exerciser.Driver);
                openMenuItem.Items.Add(menuItem);
            }
        }

        private IEventAggregator EventAggregator { get; set; }

        private void AddScenarioView_OnClick(FileInfo driverAssembly)
        {
            // An exerciser without a driver assembly makes its menu item do nothing.
            if (driverAssembly == null)
            {
                return;
            }

            try
            {
                var scenarioView = new ScenarioView(new ScenarioViewModel(driverAssembly.FullName, EventAggregator));

                EventAggregator.GetEvent<AddUserControlEvent>().Publish(scenarioView);
            }
            catch (Exception exception)
            {
                // Failures from the view model or view constructor are shown to the user. Unlike
                // the open path, they are not logged.
                MessageBox.Show($"Failed to create scenario view, Exception: {exception}");
            }
        }

        private static IEnumerable<ExerciserDescription> GetExerciserList()
        {
            return ExerciserHelper.GetExerciserList();
        }

        private void OpenScenario_OnClick(FileInfo driverAssembly)
        {
            if (driverAssembly == null)
            {
                return;
            }

            // If the dialog returns no path, or the chosen file does not exist, the command ends
            // without any message.
            var filePath = FileBrowser.OpenJsonFile();
            if (string.IsNullOrEmpty(filePath)) return;

            var file = new FileInfo(filePath);
            if (!file.Exists) return;
            // The driver's assembly wrapper both parses the config and is handed on to the view
            // model, so the view works with the same instance that read the file.
            var assembly = new SdkExerciserAssembly(driverAssembly.FullName);
            var config = assembly.ParseConfig(file);

            if (config == null)
            {
                MessageBox.Show(@"Not a valid config file", @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            try
            {
                var scenarioView = new ScenarioView(new ScenarioViewModel(assembly, EventAggregator, config, file));

                EventAggregator.GetEvent<AddUserControlEvent>().Publish(scenarioView);
            }
            catch (Exception exception)
            {
                Log.Exception(exception, "ScenarioEditor: Failed to create scenario view");
                MessageBox.Show($"Failed to create scenario view.{Environment.NewLine} Exception:{Environment.NewLine}{exception}");
            }
        }

        private void EditorImageIcon_OnLoaded(object sender, RoutedEventArgs e)
        {
            ResourceHelper.FixWin8Bug(editorImageIcon);
        }
    }
}
