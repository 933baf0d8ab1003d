using Prism.Interactivity.InteractionRequest;

using System.Collections.ObjectModel;
using System.Dynamic;
using System.Windows.Controls;
using TestScheduleEditor.ViewModels;

namespace TestScheduleEditor.Interactions
{
    /// <summary>
    /// Provides an interaction that provides Find and Replace capabilites.
    /// </summary>
    public class FindReplaceInteraction : Notification
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public FindReplaceMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        /// <value>The grid.</value>
        public DataGrid Grid { get; set; }

        /// <summary>
        /// Gets or sets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        public ObservableCollection<ExpandoObject> SelectedItems { get; set; }


        /// <summary>
        /// Gets or sets the parent closed.
        /// </summary>
        /// <value>The parent closed.</value>
        public TestScheduleViewModel.OnParentClosed ParentClosed { get; set; } = (a, b) => { };

    }
}
