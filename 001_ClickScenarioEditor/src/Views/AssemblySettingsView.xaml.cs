using System.Linq;
using System.Windows.Controls;
using ClickScenarioEditor.Helpers;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;

namespace ClickScenarioEditor.Views
{
    /// <summary>
    /// The config settings, one expander per settings area (ClickScenarioEditorSettings
    /// SettingsAreas); settings no area names go under "Other Settings".
    /// </summary>
    public partial class AssemblySettingsView
    {
        public AssemblySettingsView(AssemblyObjectViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;

            var areas = ClickScenarioEditorSettings.GetSettings().SettingsAreas.ToList();
            var other = ViewModel.Children.Where(c => !areas.Any(a => a.Value.Items.Contains(c.Key))).ToList();
            foreach (var area in areas)
            {
                AddArea(area.Key, area.Value.Expanded, ViewModel.Children.Where(c => area.Value.Items.Contains(c.Key)).ToList());
            }
            if (other.Any())
            {
                AddArea("Other Settings", false, other);
            }
        }

        public AssemblyObjectViewModel ViewModel { get; }

        private void AddArea(string header, bool expanded, System.Collections.Generic.List<Abstractions.AbstractAssemblyViewModel> children)
        {
            var panel = new WrapPanel { Orientation = Orientation.Horizontal };
            AssemblyViewChildPopulator.PopulateChildren(children, panel);
            // The show/hide rules of "Settings" are applied per area; each rule's fields share one.
            ViewComponents.ApplyDependencyHider(ViewModel, panel);
            settingsStackPanel.Children.Add(new Expander { Header = header, IsExpanded = expanded, Content = panel });
        }
    }
}
