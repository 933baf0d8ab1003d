/*
 * Keeps a list of data cells that can be shared across threads, with at most one DataCell per
 * element number, and returns the cells in a chosen selection group. AddOrUpdate replaces an older
 * cell for the same element, and GetElementGroup filters by engine state through a static map from
 * each group to its states.
 */
using Qlik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SDKExerciserService.Driver.Collections
{
    internal class DataCellList
    {
        /// <summary>
        /// Any accepts both S and L cells. All has no entry here, so GetElementGroup handles All
        /// before it looks anything up.
        /// </summary>
        private static readonly Dictionary<DataPageCollection.SelectionState, IEnumerable<StateEnumType>>
            _selectionGroupStateMap =
                new Dictionary<DataPageCollection.SelectionState, IEnumerable<StateEnumType>>
                {
                    {DataPageCollection.SelectionState.Selected, new List<StateEnumType> {StateEnumType.S}},
                    {
                        DataPageCollection.SelectionState.SelectedAlternativeOptions,
                        new List<StateEnumType> {StateEnumType.L}
                    },
                    {DataPageCollection.SelectionState.NotSelected, new List<StateEnumType> {StateEnumType.XL}},
                    {
                        DataPageCollection.SelectionState.NotSelectedAlternativeOptions,
                        new List<StateEnumType> {StateEnumType.XS}
                    },
                    {
                        DataPageCollection.SelectionState.NoSelectionOptions,
                        new List<StateEnumType> {StateEnumType.O}
                    },
                    {
                        DataPageCollection.SelectionState.Any,
                        new List<StateEnumType> {StateEnumType.S, StateEnumType.L}
                    }
                };

        private List<IDataCell> CellList { get; }

        /// <summary>
        /// Every change to CellList and the filtering in GetElementGroup take this lock.
        /// </summary>
        private readonly object _syncObject = new object();

        internal DataCellList()
        {
            CellList = new List<IDataCell>();
        }

        internal void Clear()
        {
            lock (_syncObject)
            {
                CellList.Clear();
            }
        }

        internal void AddOrUpdate(IDataCell cell)
        {
            if (cell == null)
                return;

            lock (_syncObject)
            {
                // Remove relies on the cell's Equals, which for DataCell compares only ElementNum.
                // The older cell for that element is dropped and the new one is appended, so an
                // updated cell moves to the end of the list.
                CellList.Remove(cell);
                CellList.Add(cell);
            }
        }

        internal IEnumerable<IDataCell> GetElementGroup(DataPageCollection.SelectionState state)
        {
            // An empty list gives an empty sequence without taking the lock.
            if (CellList == null || !CellList.Any())
                return Enumerable.Empty<IDataCell>();

            IEnumerable<IDataCell> result;

            // The result is a copy, so callers can enumerate it without holding the lock. Example:
            // for cells in states S, L and XL, Any gives the S and L cells, NotSelected gives the
            // XL cell, and All gives all three.
            lock(_syncObject)
            {
                // The query is materialized here, so the list is read while the lock is held.
                result = CellList.Where(cell =>
                        state == DataPageCollection.SelectionState.All ||
                        _selectionGroupStateMap[state].Contains(cell.State)).ToList();
            }

            return result;
        }
    }
}
