/*
 * Maps dimension indices to DataCellList instances for a single data-page id, creating a list the
 * first time a dimension receives a cell. Its lock covers only the dictionary. Cells are added to
 * a list and read from it after the lock is released, so how the list behaves is up to
 * DataCellList.
 */
using System.Collections.Generic;
using System.Linq;
using Qlik.Engine;

namespace SDKExerciserService.Driver.Collections
{
    internal class DimensionCollection
    {
        internal DimensionCollection()
        {
            this.DimensionDictionary = new Dictionary<int, DataCellList>();
        }

        internal void AddOrUpdate(int dim, IDataCell cell)
        {
            // Negative dimensions are silently dropped; this is how top-level stacked pivot cells
            // are discarded.
            if (dim < 0) { return; }
            
            // The key is checked under the lock so that only one list is created per
            // dimension.
            DataCellList cellList;
            lock (this._syncObject)
            {
                if (!this.DimensionDictionary.ContainsKey(dim))
                {
                    this.DimensionDictionary.Add(dim, new DataCellList());
                }
                cellList = this.DimensionDictionary[dim];
            }
            cellList.AddOrUpdate(cell);
        }

        /// <summary>
        /// State defaults to All, which GetAll relies on. A negative or never-seen dimension gives
        /// an empty sequence.
        /// </summary>
        internal IEnumerable<IDataCell> GetElementGroup(int dim, DataPageCollection.SelectionState state = DataPageCollection.SelectionState.All)
        {
            if (dim < 0) { return Enumerable.Empty<IDataCell>(); }

            DataCellList cellList;

            lock (this._syncObject)
            {
                if (!this.DimensionDictionary.ContainsKey(dim))
                {
                    return Enumerable.Empty<IDataCell>();
                }

                cellList = this.DimensionDictionary[dim];
            }

            return cellList.GetElementGroup(state);
        }

        /// <summary>
        /// Counts the dimensions that have received at least one cell, which is not the same as the
        /// highest index plus one.
        /// </summary>
        internal int Count()
        {
            lock (this._syncObject)
            {
                return this.DimensionDictionary.Count;
            }
        }

        private readonly object _syncObject = new object();

        private Dictionary<int, DataCellList> DimensionDictionary { get; set; }
    }
}
