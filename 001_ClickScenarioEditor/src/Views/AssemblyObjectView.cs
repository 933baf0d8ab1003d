/*
 * A WPF view for one assembly object: it binds its view model, fills in its child controls, sizes
 * its expander, and for scenario items adds a delete button and disabled styling. Sibling views in
 * a StackPanel are reordered or copied by drag and drop, and the ScenarioView found by the name
 * "scenarioView" does the actual remove, copy and move. The _isDraggingThis flag marks the one
 * sibling being dragged, so sibling handlers can hide it and show a placeholder beneath the drop
 * target. Drag handling only starts after MakeDraggable is called, and each drag handler first
 * checks _isDraggable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ClickScenarioEditor.Common;
using ClickScenarioEditor.Dialogs;
using ClickScenarioEditor.Helpers;
using ClickScenarioEditor.Settings;
using ClickScenarioEditor.ViewModels;
using ModuleComponents;
using ModuleComponents.Converters;
using ModuleComponents.Helpers;
using ModuleComponents.Logging;


namespace ClickScenarioEditor.Views
{
    /// <summary>
    /// Interaction logic for AssemblyObjectView.xaml
    /// </summary>
    public partial class AssemblyObjectView
    {
        /// <summary>
        /// Background captured at construction, or the red gradient for unsupported actions;
        /// DisabledFeedback puts it back on the expander when the item is not disabled.
        /// </summary>
        private readonly Brush _originalBackground;
        /// <summary>
        /// True while this view is showing its drop placeholder; IndicateBelowDrag and
        /// RestoreBelowDrag use it so each only acts once per enter/leave pair.
        /// </summary>
        private bool _isBelowDrag;
        /// <summary>
        /// Set once by MakeDraggable; until then the mouse-move, feedback and drop handlers return
        /// at once.
        /// </summary>
        private bool _isDraggable;
        private bool _isDragging;
        /// <summary>
        /// Marks this view as the item currently being dragged; sibling views find it through
        /// FindDraggingItem.
        /// </summary>
        private bool _isDraggingThis;

        public AssemblyObjectView(AssemblyObjectViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            DataContext = viewModel;

            // Must be read before the unsupported-action branch below, which may replace it, and
            // before DisabledFeedback uses it.
            _originalBackground = Background;

            // Now populate our view's contents
            AssemblyViewChildPopulator.PopulateChildren(this);

            // Scenario and settings items take their expander width from the nearest
            // ModuleUserControl ancestor's ActualWidth, passed through DoubleAdjustConverter with
            // parameter -50; other items only get a small margin.
            if (ViewModel.IsScenarioItem || viewModel.IsSettingsItem)
            {
                var fixedWidthBinding = new Binding("ActualWidth")
                {
                    Mode = BindingMode.OneWay,
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                        typeof(ModuleUserControl), 1),
                    Converter = new DoubleAdjustConverter(), ConverterParameter = -50
                };
                AssemblyObjectExpander.SetBinding(WidthProperty, fixedWidthBinding);
            }
            else
            {
                AssemblyObjectExpander.Margin = new Thickness(3, 1, 3, 1);
            }


            ViewComponents.ApplyDependencyHider(ViewModel, AssemblyObjectStackPanel);


            // Everything after this (delete button, header width, disabled styling) applies only
            // to scenario items.
            if (!ViewModel.IsScenarioItem)
            {
                return;
            }

            // Unsupported actions have their item views disabled and get a red gradient as their
            // normal background.
            if (viewModel is UnsupportedActionViewModel)
            {
                    foreach (AssemblyItemView item in AssemblyObjectStackPanel.Children.OfType<AssemblyItemView>())
                    {
                        item.IsEnabled = false;
                    }

                _originalBackground = new LinearGradientBrush(Colors.Red, Colors.DarkRed, 45);
            }

            Button button = ViewComponents.RemoveButton("Delete " + ViewModel.Key);
            button.Click += DeleteItemOnClick;
            AddRemoveButton(button);

            // The header grid width follows the enclosing Expander's ActualWidth through
            // DoubleAdjustConverter with parameter -60.
            var widthBinding = new Binding("ActualWidth")
            {
                Mode = BindingMode.OneWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor,
                    typeof(Expander), 1),
                Converter = new DoubleAdjustConverter(),
                ConverterParameter = -60
            };
            HeaderGrid.SetBinding(WidthProperty, widthBinding);

            // Applies the disabled or normal look for the initial IsDisabled state; callers can
            // call it again after the state changes.
            DisabledFeedback();
        }

        public AssemblyObjectViewModel ViewModel { get; }

        public void DisabledFeedback()
        {
            // Disabled items get a gray gradient and the "DisabledBorder" style; otherwise the
            // stored background and "EnabledBorder" style are restored.
            AssemblyObjectExpander.Background = ViewModel.IsDisabled ? new LinearGradientBrush(Colors.LightGray, Colors.DarkGray, 45) : _originalBackground;
            var disabled = Resources["DisabledBorder"] as Style;
            var enabled = Resources["EnabledBorder"] as Style;
            AssemblyObjectExpander.Style = ViewModel.IsDisabled ? disabled : enabled; 
        }

        public void AddRemoveButton(Button button)
        {
            // Places the button in column 1 of the header grid, beside the header content.
            Grid.SetColumn(button, 1);
            button.HorizontalAlignment = HorizontalAlignment.Left;
            HeaderGrid.Children.Add(button);
            button.Margin = new Thickness(3, 1, 3, 1);
        }

        private void DeleteItemOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Removal goes through the ScenarioView found by name from the parent StackPanel; if
            // the parent is not a StackPanel or no such view is found, nothing is deleted.
            var sview = ((this.Parent as StackPanel)?.FindName("scenarioView")) as ScenarioView;

            if (null == sview)
            {
                return;
            }

            bool deleteIt = true;
            // check if we are showing confirm delete, if we are, display dialog
            if(ClickScenarioEditorSettings.GetSettings().ConfirmDeleteScenarioAction)
            {
                ConfirmRemoveScenarioAction confirmScenarioDelete = new ConfirmRemoveScenarioAction();
                var result = confirmScenarioDelete.ShowDialog();
                // A dialog result of false or null (closed without confirming) keeps the item.
                if( false == (result ?? false))
                { // user said they don't want to delete, keep going
                    deleteIt = false;
                }
                else
                {
                    if(null != confirmScenarioDelete.alwaysShow.IsChecked)
                    {// if we want to stop showing, do it now

                        // When the confirmation is accepted with the alwaysShow box unchecked, the
                        // setting becomes false and later deletes skip the dialog; a checked box
                        // leaves it unchanged.
                        if (!((bool)confirmScenarioDelete.alwaysShow.IsChecked))
                        {
                            ClickScenarioEditorSettings.GetSettings().ConfirmDeleteScenarioAction = (bool)confirmScenarioDelete.alwaysShow.IsChecked;
                        }
                    }
                }
            }

            if (deleteIt)
            {
                sview.RemoveScenarioItem(this);
            }
        }

        private void AssemblyObjectView_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Clears the override set at mouse-down on the drag handle, so later cursor changes
            // can show.
            Mouse.OverrideCursor = null;

            if (!_isDraggable)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // While a drag is already flagged, further moves with the button held do not start
                // another one.
                if (_isDragging)
                {
                    return;
                }
                // Clears the flag on every sibling so that only this view is marked as the dragged
                // item.
                ResetAllDraggingItems();
                _isDraggingThis = true;
                // Collapses the item before dragging, so the dragged item is compact.
                AssemblyObjectExpander.IsExpanded = false;
                var data = new DataObject();
                data.SetData(this);
                // DoDragDrop returns only after the drag finishes, so the lines after it run once
                // the drop or cancel has happened.
                DragDrop.DoDragDrop(this, data, DragDropEffects.Copy | DragDropEffects.Move);
                _isDragging = true;
                Mouse.SetCursor(ResourceHelper.GetCursor());
                e.Handled = true;
            }
            else
            {
                // A move without the left button ends the drag state and shows the hand cursor.
                _isDragging = false;
                Mouse.SetCursor(ResourceHelper.GetCursor(ResourceHelper.CursorEnum.EditorHand));
            }
        }

        private void AssemblyObjectView_OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {

            if (!_isDraggable)
            {
                return;
            }
            OnGiveFeedback(e);

            Cursor moveCursor = ResourceHelper.GetCursor();

            // Copy is tested first, so an Effects value with both Copy and Move set shows the
            // cross cursor.
            if (e.Effects.HasFlag(DragDropEffects.Copy))
            {
                Mouse.SetCursor(Cursors.Cross);
            }
            else if (e.Effects.HasFlag(DragDropEffects.Move))
            {
                Mouse.SetCursor(moveCursor);
            }
            else
            {
                Mouse.SetCursor(Cursors.No);
            }

            e.Handled = true;
        }


        public void MakeDraggable()
        {
            // Guards against subscribing the handlers and adding a second drag handle on repeat
            // calls.
            if (_isDraggable)
            {
                // Already draggable
                return;
            }

            ObjectViewGrid.DragEnter += IndicateBelowDrag;
            ObjectViewGrid.DragLeave += RestoreBelowDrag;
            // Mouse leave also restores, so the placeholder is hidden even without a matching
            // DragLeave.
            ObjectViewGrid.MouseLeave += RestoreBelowDrag;

            // Dragging starts only from this small label in column 0 of ObjectViewGrid, not from
            // the whole view.
            var dragHandle = new Label {Content = "o"};
            dragHandle.MouseMove += AssemblyObjectView_OnMouseMove;
            dragHandle.DragEnter += (sender, args) =>
                {
                    _isDragging = true;
                };

            dragHandle.PreviewMouseLeftButtonDown += LabelOnMouseLeftButtonDown;
            dragHandle.PreviewMouseUp += LabelOnPreviewMouseUp;

            Grid.SetColumn(dragHandle, 0);
            ObjectViewGrid.Children.Add(dragHandle);


            Drop += OnDrop;

            GiveFeedback += AssemblyObjectView_OnGiveFeedback;

            _isDraggable = true;
        }

        private static void LabelOnPreviewMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            Mouse.OverrideCursor = null;
        }

        private static void LabelOnMouseLeftButtonDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Forces the drag cursor as soon as the left button goes down on the handle; mouse up
            // or the next mouse move clears it.
            Mouse.OverrideCursor = ResourceHelper.GetCursor();
        }

        private void OnDrop(object sender, DragEventArgs dragEventArgs)
        {
            if (!_isDraggable)
            {
                return;
            }

            // Hides this view's placeholder and makes the hidden dragged item visible again before
            // the drop is handled.
            RestoreBelowDrag(null, null);

            var droppedData = dragEventArgs.Data.GetData(typeof(AssemblyObjectView)) as AssemblyObjectView;
            if (null == droppedData)
            {
                return;
            }

            // restore visibility so it gets a new style
            droppedData._isDraggingThis = false;
            // The dragged item may have been hidden by IndicateBelowDrag, so both views are made
            // visible again.
            droppedData.Visibility = Visibility.Visible;
            this.Visibility = Visibility.Visible;

            var targetData = this;

            // Copy is true only when the Ctrl key flag is in KeyStates; otherwise the drop is a
            // move.
            bool copy = !((dragEventArgs.KeyStates & DragDropKeyStates.ControlKey) != DragDropKeyStates.ControlKey);
            // Moving an item onto itself does nothing.
            if (!copy
                && droppedData.Equals(targetData))
            {
                return;
            }


            // A move is only allowed between views in the same parent panel; copies may come from
            // any parent.
            if (!copy && !this.Parent.Equals(droppedData.Parent))
            {
                return;
            }
            var sview = ((this.Parent as StackPanel)?.FindName("scenarioView")) as ScenarioView;

            if (null == sview)
            {
                return;
            }

            //if copy and copy failed, show messge
            if (copy && !sview.CopyScenarioItem(droppedData, targetData))
            {
                Log.Error("ScenarioEditor: Copy scenario failed");
                MessageBox.Show("Copy scenario item failed!!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            // The move result is checked separately; a failure is logged and shown in a message
            // box, as with copy.
            if(!copy)
            { // are we not copying, but actually moving
                if (!sview.MoveScenarioItem(droppedData, targetData))
                {
                    Log.Error("ScenarioEditor: Drag and drop position failed");
                    MessageBox.Show("Drag and drop position failed!!", "ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

        }

        private void AssemblyObjectExpander_OnExpanded(object sender, RoutedEventArgs e)
        {
            BringIntoView();
        }

        private AssemblyObjectView FindDraggingItem()
        {
            var stackPanel = Parent as StackPanel;
            // Searches the siblings in the parent StackPanel for the first one flagged
            // _isDraggingThis; returns null if none is flagged.
            return stackPanel.Children.Cast<object>().OfType<AssemblyObjectView>().FirstOrDefault(aItem => aItem._isDraggingThis);
        }

        private void ResetAllDraggingItems()
        {
            var stackPanel = Parent as StackPanel;
            foreach (var item in stackPanel.Children.OfType<AssemblyObjectView>())
            {
                item._isDraggingThis = false;
            }
        }

        private void IndicateBelowDrag(object sender, object e)
        {
            // Skips the dragged item itself and a placeholder that is already showing.
            if (_isBelowDrag || _isDraggingThis)
            {
                return;
            }

            // Default content (in case there is no dragged item which can happen)
            var content = "Drop action here";

            // Get the actually dragged item - set its visibility
            AssemblyObjectView dragItem = FindDraggingItem();
            if (null != dragItem)
            {
                // Use content of the dragged item
                content = dragItem.HeaderLabel.Content.ToString();

                //Dragged over our dragged item - do nothing
                if (dragItem == this)
                {
                    return;
                }

                // Actually dragged over another item - hide the dragged item
                dragItem.Visibility = Visibility.Hidden;
            }

            // Set content and show
            PlaceholderLabel.Content = content;
            PlaceholderGrid.Visibility = Visibility.Visible;

            // We're all good, mark as _isBelowDrag
            _isBelowDrag = true;
        }

        private void RestoreBelowDrag(object sender, object e)
        {
            if (!_isBelowDrag)
            {
                return;
            }

            // Cleared first, so a second leave or drop event returns at the check above.
            _isBelowDrag = false;

            PlaceholderGrid.Visibility = Visibility.Hidden;

            AssemblyObjectView dragItem = FindDraggingItem();

            if(null != dragItem)
            {
                // Brings back the dragged item that IndicateBelowDrag hid while it hovered over
                // this view.
                dragItem.Visibility = Visibility.Visible;
            }

            
        }
    }
}
