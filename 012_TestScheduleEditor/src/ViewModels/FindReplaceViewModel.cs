/*
 * Drives a find-and-replace dialog over the cells of a WPF DataGrid whose rows are ExpandoObjects.
 * When the interaction notification arrives, the grid and its selection are captured, and
 * BuildSearchSet flattens the rows into one SearchableItem per text-bound column. _currentIndex
 * points into that flat list. FindItem scans from it with wrap-around, then selects and scrolls to
 * the matching row and puts the matching cell into edit mode. Replace and ReplaceAll write through
 * SearchableItem.Text, and the list is rebuilt whenever the grid's items or columns change, until
 * OnWindowUnload detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Interactivity.InteractionRequest;
using IxriZo.Styles.Behaviors;
using TestScheduleEditor.Interactions;
using TestScheduleEditor.Model;

namespace TestScheduleEditor.ViewModels
{
	public class FindReplaceViewModel : BindableBase, IInteractionRequestAware
	{
		/// <summary>
		/// Flattened searchable cells, grouped by row in the order the task source yields rows,
		/// with one entry per mapped column of each row.
		/// </summary>
		private readonly List<SearchableItem> _searchList = new List<SearchableItem>();

		/// <summary>
		/// Position in _searchList where searches start; reset to 0 when a search finds nothing,
		/// and not reset when the list is rebuilt.
		/// </summary>
		private int _currentIndex;
		/// <summary>
		/// Result of the last FindItem call; the find and replace commands stay disabled while it
		/// is false.
		/// </summary>
		private bool _matchFound;
		/// <summary>
		/// Cell put into edit mode by the last successful find; editing is ended before each new
		/// search and on unload.
		/// </summary>
		private DataGridCell _selectedCell;
		private FindReplaceInteraction _interaction;
		private DataGrid _tasksGrid;
		private IEnumerable<ExpandoObject> _tasks;
		private ObservableCollection<ExpandoObject> _selectedTasks;
		private bool _matchCase;
		private bool _matchWholeWord;
		private string _searchString;
		private string _replaceString;
		private string _selectedColumn;

		public FindReplaceMode Mode { get; set; }

		public bool IsReplace
		{
			get { return Mode == FindReplaceMode.Replace; }
		}

		public bool MatchCase
		{
			get { return _matchCase; }
			set { SetProperty(ref _matchCase, value); }
		}

		public bool MatchWholeWord
		{
			get { return _matchWholeWord; }
			set { SetProperty(ref _matchWholeWord, value); }
		}

		public string SearchString
		{
			get { return _searchString; }
			set
			{
				SetProperty(ref _searchString, value);
				// Each edit reruns a Forward search that includes the current entry, so typing
				// stays on the current match if it still matches; the commands are then re-queried
				// because _matchFound may have changed.
				FindItem(SearchType.Forward);
				((DelegateCommand)FindNextCommand).RaiseCanExecuteChanged();
				((DelegateCommand)FindPrevCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReplaceCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReplaceAllCommand).RaiseCanExecuteChanged();
			}
		}

		public string ReplaceString
		{
			get { return _replaceString; }
			set
			{
				SetProperty(ref _replaceString, value);
				((DelegateCommand)ReplaceCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReplaceAllCommand).RaiseCanExecuteChanged();
			}
		}

		public string SelectedColumn
		{
			get { return _selectedColumn; }
			set
			{
				SetProperty(ref _selectedColumn, value);
				// Changing the column filter searches again from the current position.
				FindItem(SearchType.Forward);
				((DelegateCommand)FindNextCommand).RaiseCanExecuteChanged();
				((DelegateCommand)FindPrevCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReplaceCommand).RaiseCanExecuteChanged();
				((DelegateCommand)ReplaceAllCommand).RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Filter choices: "All" followed by the string headers of columns that BuildSearchSet
		/// could map to a row property.
		/// </summary>
		public ObservableCollection<string> Columns { get; } = new ObservableCollection<string>();

		public ICommand FindNextCommand { get; }
		public ICommand FindPrevCommand { get; }
		public ICommand ReplaceCommand { get; }
		public ICommand ReplaceAllCommand { get; }
		public ICommand CloseWindowCommand { get; }

		public FindReplaceViewModel()
		{
			FindNextCommand = new DelegateCommand(FindNext, CanFindNext);
			FindPrevCommand = new DelegateCommand(FindPrev, CanFindPrev);
			ReplaceCommand = new DelegateCommand(Replace, CanReplace);
			// ReplaceAll shares CanReplace, so it also needs a current match and a non-empty
			// replacement.
			ReplaceAllCommand = new DelegateCommand(ReplaceAll, CanReplace);
			CloseWindowCommand = new DelegateCommand(OnWindowClose);
		}

		private void ReplaceAll()
		{
			// Replaces in every matching entry regardless of _currentIndex; the selection and
			// _matchFound are left as they are.
			foreach (SearchableItem item in _searchList.Where(i => SearchItemMatch(i, SearchString, MatchCase, MatchWholeWord, SelectedColumn)))
			{
				ReplaceInItem(item);
			}
		}

		private void Replace()
		{
			// Does nothing if _currentIndex lies outside the list, as can happen after the list is
			// rebuilt with fewer entries.
			if (_currentIndex < 0 || _searchList.Count - 1 < _currentIndex)
				return;

			SearchableItem item = _searchList[_currentIndex];
			// The current entry is checked again because the text or options may have changed
			// since it was found; the search then moves past it, so repeated Replace walks through
			// the matches.
			if (SearchItemMatch(item, SearchString, MatchCase, MatchWholeWord, SelectedColumn))
				ReplaceInItem(item);
			FindItem(SearchType.ForwardSkipCurrent);
		}

		private void ReplaceInItem(SearchableItem searchableItem)
		{
			// Read-only columns are never changed, even by ReplaceAll.
			if (searchableItem.Column.IsReadOnly)
				return;

			// Whole-word mode replaces only when the entire cell text equals the search string;
			// for example, "Run" matches "run" with MatchCase off but not "Run test".
			if (MatchWholeWord)
			{
				if (searchableItem.Text.Equals(SearchString, MatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase))
				{
					searchableItem.Text = ReplaceString;
				}
			}
			else
			{
				int index = 0;
				string text = searchableItem.Text;
				bool dirty = false;

				int where = CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, SearchString, index, MatchCase ? CompareOptions.None : CompareOptions.IgnoreCase);

				// Replaces occurrences left to right and resumes just past the inserted text, so
				// the replacement is never rescanned: "abab" with "ab" to "aab" becomes "aabab"
				// (next scan from 3), then "aabaab".
				while (where >= 0)
				{
					dirty = true;
					text = text.Remove(where, SearchString.Length).Insert(where, ReplaceString);

					index = where + ReplaceString.Length;

					where = CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, SearchString, index, MatchCase ? CompareOptions.None : CompareOptions.IgnoreCase);
				}

				// The setter is called only if at least one occurrence was replaced.
				if (dirty)
					searchableItem.Text = text;
			}
		}

		private bool CanReplace()
		{
			// An empty replacement keeps both replace commands disabled.
			return !string.IsNullOrEmpty(ReplaceString)
			       && !string.IsNullOrEmpty(SearchString)
			       && _matchFound;
		}

		private void OnWindowClose()
		{
			FinishInteraction?.Invoke();
		}

		/// <summary>
		/// Requires that Notification was set first, since it dereferences the grid and selection
		/// captured there; it removes the three handlers that setter added.
		/// </summary>
		public void OnWindowUnload()
		{
			if (_selectedCell != null)
				_selectedCell.IsEditing = false;

			((INotifyCollectionChanged)_tasksGrid.Items).CollectionChanged -= RebuildSearchSet;
			_tasksGrid.Columns.CollectionChanged -= RebuildSearchSet;
			_selectedTasks.CollectionChanged -= ResetCurrentIndex;
		}

		private bool CanFindPrev()
		{
			return !string.IsNullOrEmpty(SearchString) && _matchFound;
		}

		private void FindPrev()
		{
			FindItem(SearchType.Backward);
		}

		private bool CanFindNext()
		{
			return !string.IsNullOrEmpty(SearchString) && _matchFound;
		}

		private void FindNext()
		{
			FindItem(SearchType.ForwardSkipCurrent);
		}

		/// <summary>
		/// Ends editing of the previous match, picks the next matching entry for searchType, then
		/// selects the row, scrolls to it and puts its cell into edit mode.
		/// </summary>
		private void FindItem(SearchType searchType)
		{
			if (_selectedCell != null)
				_selectedCell.IsEditing = false;

			SearchableItem rowToSelect = null;

			switch (searchType)
			{
				case SearchType.Forward:
				{
					// Includes the current entry, then wraps: with 10 entries and _currentIndex 7
					// it scans 7..9, then 0..7.
					rowToSelect = FindItem(_currentIndex, _searchList.Count - 1)
								?? FindItem(0, _currentIndex);
					break;
				}
				case SearchType.ForwardSkipCurrent:
				{
					// Starts after the current entry (8..9 in the same example), but the wrap
					// range 0..7 still ends on it, so a sole match is found again.
					rowToSelect = FindItem(_currentIndex + 1, _searchList.Count - 1)
								?? FindItem(0, _currentIndex);
					break;
				}
				case SearchType.Backward:
				{
					// Scans 6..0 and then 9..7. At index 0 the first range is rejected as out of
					// bounds, so only 9..0 runs.
					rowToSelect = FindItemReverse(_currentIndex - 1, 0)
								?? FindItemReverse(_searchList.Count - 1, _currentIndex);
					break;
				}
			}

			if (rowToSelect == null)
			{
				// With no match the index returns to the start, and the commands become disabled
				// once their CanExecute is re-queried.
				_currentIndex = 0;
				_matchFound = false;
			}
			else
			{
				_currentIndex = _searchList.IndexOf(rowToSelect);
				_matchFound = true;

				// The selection handler is detached while the grid selection is set, so any
				// selection-collection change this causes does not run SetCurrentIndex and move
				// _currentIndex to the row's first entry.
				_selectedTasks.CollectionChanged -= ResetCurrentIndex;
				_tasksGrid.SelectedItem = rowToSelect.Item;
				_selectedTasks.CollectionChanged += ResetCurrentIndex;
				// Scrolling before the container lookup lets a virtualized row be generated. If
				// the cell still cannot be found, the match is kept but no cell enters edit mode.
				_tasksGrid.ScrollIntoView(rowToSelect.Item, rowToSelect.Column);

				var cellsPresenter = CustomVisualTreeHelper<DataGridCellsPresenter>.FindChildrenRecursive(_tasksGrid.ItemContainerGenerator.ContainerFromItem(rowToSelect.Item)).FirstOrDefault();
				int columnIndex = _tasksGrid.Columns.IndexOf(rowToSelect.Column);
				_selectedCell = cellsPresenter?.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;

				if (_selectedCell == null)
					return;

				_selectedCell.IsEditing = true;
			}
		}

		/// <summary>
		/// Returns the first match in the inclusive range startIndex..endIndex. It returns null for
		/// an empty search string, for either bound outside the list, or for a reversed range.
		/// </summary>
		private SearchableItem FindItem(int startIndex, int endIndex)
		{
			if (string.IsNullOrEmpty(SearchString))
				return null;

			if (startIndex < 0 || _searchList.Count <= startIndex
			    || endIndex < 0 || _searchList.Count <= endIndex
			    || startIndex > endIndex)
				return null;

			for (int i = startIndex; i <= endIndex; i++)
			{
				if (SearchItemMatch(_searchList[i], SearchString, MatchCase, MatchWholeWord, SelectedColumn))
					return _searchList[i];
			}

			return null;
		}

		/// <summary>
		/// Scans downward from startIndex to endIndex inclusive; a range with startIndex below
		/// endIndex yields null.
		/// </summary>
		private SearchableItem FindItemReverse(int startIndex, int endIndex)
		{
			if (string.IsNullOrEmpty(SearchString))
				return null;

			if (startIndex < 0 || _searchList.Count <= startIndex
			    || endIndex < 0 || _searchList.Count <= endIndex
			    || startIndex < endIndex)
				return null;

			for (int i = startIndex; i >= endIndex; i--)
			{
				if (SearchItemMatch(_searchList[i], SearchString, MatchCase, MatchWholeWord, SelectedColumn))
					return _searchList[i];
			}

			return null;
		}

		public INotification Notification
		{
			get { return _interaction; }
			set
			{
				// Any other notification type is ignored and the previous state is kept.
				if (!(value is FindReplaceInteraction))
					return;

				_interaction = (FindReplaceInteraction)value;
				_interaction.ParentClosed = OnParentClose;

				_tasksGrid = _interaction.Grid;
				// The ItemsSource must be a sequence of ExpandoObject, otherwise this cast throws.
				_tasks = (IEnumerable<ExpandoObject>)_interaction.Grid.ItemsSource;

				((INotifyCollectionChanged)_tasksGrid.Items).CollectionChanged += RebuildSearchSet;
				_tasksGrid.Columns.CollectionChanged += RebuildSearchSet;

				BuildSearchSet();

				// The search list is built before the selection is read, because SetCurrentIndex
				// looks up the selected row in that list.
				_selectedTasks = _interaction.SelectedItems;
				_selectedTasks.CollectionChanged += ResetCurrentIndex;
				SetCurrentIndex();

				Mode = _interaction.Mode;
				// Assigned through the field so the SelectedColumn setter's search does not run;
				// OnPropertyChanged(null) then refreshes every binding.
				_selectedColumn = "All";

				OnPropertyChanged(null);
			}
		}

		private void OnParentClose(object sender, EventArgs e)
		{
			OnWindowClose();
		}

		public Action FinishInteraction { get; set; }

		private void ResetCurrentIndex(object sender, NotifyCollectionChangedEventArgs args)
		{
			SetCurrentIndex();
		}

		private void SetCurrentIndex()
		{
			// Moves to the first search entry of the first selected row. A row with no entries
			// gives 0, and an empty selection leaves _currentIndex unchanged.
			if (!_selectedTasks.Any())
				return;

			int itemIndex = _searchList.FindIndex(si => si.Item == _selectedTasks.FirstOrDefault());
			_currentIndex = itemIndex >= 0 ? itemIndex : 0;
		}

		private void RebuildSearchSet(object sender, NotifyCollectionChangedEventArgs args)
		{
			BuildSearchSet();
		}

		/// <summary>
		/// Uses one sample row, the one at the grid's vertical offset or else the first task. Each
		/// column's cell content for that row is checked for a TextBlock or TextBox Text binding,
		/// whose path names the row property the column shows.
		/// </summary>
		private void BuildSearchSet()
		{
			_searchList.Clear();
			Columns.Clear();
			Columns.Add("All");
			var firstVisibleItem = _tasks.FirstOrDefault();

			var scrollViewer = CustomVisualTreeHelper<ScrollViewer>.FindChildrenRecursive(_tasksGrid).FirstOrDefault();
			if (scrollViewer != null)
			{
				// The vertical offset is used as a row index; past the end, the first task stays
				// as the sample.
				int firsttVisibleItemIndex = (int)scrollViewer.VerticalOffset;

				if (firsttVisibleItemIndex < _tasksGrid.Items.Count)
					firstVisibleItem = _tasksGrid.Items[firsttVisibleItemIndex] as ExpandoObject;
			}

			// With no tasks the search list stays empty and "All" is the only column choice.
			if (firstVisibleItem == null)
				return;

			var tdcs = new Dictionary<string, DataGridColumn>();
			foreach (DataGridColumn col in _tasksGrid.Columns)
			{
				FrameworkElement content = col.GetCellContent(firstVisibleItem);
				if (content == null)
					continue;

				var contentBinding = GetBindingFromTextBlock(content) ?? GetBindingFromTextBox(content);
				if (contentBinding == null)
					continue;

				string bindingPath = contentBinding.ParentBinding.Path.Path;
				string[] bindingPathPart = bindingPath.Split('.');
				string propertyName = string.Empty;
				// A path of "Name" maps to Name and "Name.Value" also maps to Name. A bare
				// "Value", or a multi-part path not ending in Value, is skipped.
				if (bindingPathPart.Length == 1 && !bindingPathPart[0].Equals("Value", StringComparison.OrdinalIgnoreCase))
				{
					propertyName = bindingPath;
				}
				else if (bindingPathPart.Length > 1 && bindingPathPart[bindingPathPart.Length - 1].Equals("Value", StringComparison.OrdinalIgnoreCase))
				{
					propertyName = bindingPathPart[bindingPathPart.Length - 2];
				}

				if (string.IsNullOrEmpty(propertyName))
					continue;

				// Two columns bound to the same property make Dictionary.Add throw. Columns with
				// non-string headers are still searched but cannot be picked in the filter.
				tdcs.Add(propertyName, col); // propertyName, column
				if (col.Header is string)
					Columns.Add(col.Header as string);
			}

			foreach (IDictionary<string, object> row in _tasks.AsEnumerable())
			{
				foreach (var propertyName in tdcs.Keys)
				{
					// Each row must contain every mapped property, or the ExpandoObject indexer
					// throws KeyNotFoundException.
					_searchList.Add(new SearchableItem(row[propertyName], row as ExpandoObject, tdcs[propertyName]));
				}
			}
		}

		/// <summary>
		/// Takes the Text binding of the content itself or of the first TextBlock found below it;
		/// returns null if there is no TextBlock.
		/// </summary>
		private static BindingExpression GetBindingFromTextBlock(DependencyObject cellContents)
		{
			var textBlock = cellContents as TextBlock ??
			                CustomVisualTreeHelper<TextBlock>.FindChildrenRecursive(cellContents).ToList().FirstOrDefault();
			if (textBlock == null)
				return null;

			return textBlock.GetBindingExpression(TextBlock.TextProperty);
		}

		private static BindingExpression GetBindingFromTextBox(DependencyObject cellContents)
		{
			var textBox = cellContents as TextBox ??
			              CustomVisualTreeHelper<TextBox>.FindChildrenRecursive(cellContents).ToList().FirstOrDefault();
			if (textBox == null)
				return null;

			return textBox.GetBindingExpression(TextBox.TextProperty);
		}

		/// <summary>
		/// An empty or "All" filter matches every column, a string header must equal the filter
		/// ignoring case, and a non-string header always passes. Substring mode uses
		/// invariant-culture IndexOf, while whole-word mode compares the full text ordinally.
		/// </summary>
		private static bool SearchItemMatch(SearchableItem item, string searchString, bool matchCase, bool matchWholeWord, string searchInColumn)
		{
			bool searchColumn;

			if (string.IsNullOrEmpty(searchInColumn) || searchInColumn.Equals("All", StringComparison.InvariantCultureIgnoreCase))
				searchColumn = true;
			else if (item.Column.Header is string)
				searchColumn = (item.Column.Header as string).Equals(searchInColumn, StringComparison.InvariantCultureIgnoreCase);
			else
				searchColumn = true;

			if (!matchWholeWord)
			{
				if (searchColumn)
					return CultureInfo.InvariantCulture.CompareInfo.IndexOf(item.Text, searchString, matchCase ? CompareOptions.None : CompareOptions.IgnoreCase) >= 0;
			}
			else
				if (searchColumn)
					return item.Text.Equals(searchString, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);

			return false;
		}

		/// <summary>
		/// Class used for storing a one item data and cell that contains it for easier find-replace action.
		/// </summary>
		private class SearchableItem
		{
			private readonly object _source;

			public string Text
			{
				get
				{
					// A ValueHolder yields its Value, any other source yields itself, as a string,
					// with null giving an empty string.
					if (_source is ValueHolder)
						return (_source as ValueHolder).Value?.ToString() ?? string.Empty;

					return _source?.ToString() ?? string.Empty;
				}
				set
				{
					// Writes take effect only when the source is a ValueHolder; for any other
					// source the assignment is ignored.
					if (_source is ValueHolder)
						(_source as ValueHolder).Value = value;
				}
			}

			public ExpandoObject Item { get; }
			public DataGridColumn Column { get; }

			public SearchableItem(object source, ExpandoObject item, DataGridColumn column)
			{
				_source = source;
				Item = item;
				Column = column;
			}
		}

		private enum SearchType
		{
			Forward,
			ForwardSkipCurrent,
			Backward,
		}
	}
}
