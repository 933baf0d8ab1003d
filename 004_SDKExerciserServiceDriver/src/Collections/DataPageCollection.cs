/*
 * Caches cells from engine data pages, keyed first by a string id and then by dimension index, and
 * answers queries for a dimension's elements by selection state. Add replaces whatever the id held
 * with a fresh DimensionCollection; AddOrUpdate keeps the existing one and merges into it.
 * Dimensions come from each cell's column position in straight pages, the page position in
 * columnized pages, and nesting depth in stacked pivot pages. _syncObject guards the dictionary,
 * and each DimensionCollection locks its own contents, so filling and querying run after this lock
 * is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qlik.Engine;

namespace SDKExerciserService.Driver.Collections
{
    public class DataPageCollection
    {
        /// <summary>
        /// Guards DataPages against concurrent adds, replacements, lookups and Clear.
        /// </summary>
        private readonly object _syncObject = new object();

        public DataPageCollection()
        {
            this.DataPages = new Dictionary<string, DimensionCollection>();
        }
        
        /// <summary>
        /// Merges stacked pivot pages into the id's existing cells, creating the entry first if
        /// needed. A null, empty or whitespace id is ignored.
        /// </summary>
        public void AddOrUpdate(string id, IEnumerable<NxStackPage> dataPages)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            // The second check inside the lock stops two callers that both saw the key missing
            // from both calling Dictionary.Add, which would throw for the second caller.
            if (!this.DataPages.ContainsKey(id))
            {
                lock (this._syncObject)
                {
                    if (!this.DataPages.ContainsKey(id))
                    {
                        this.DataPages.Add(id, new DimensionCollection());
                    }
                }
            }

            var collection = this.DataPages[id];

            this.Add(dataPages, collection);
        }

        /// <summary>
        /// Replaces whatever was stored for the id with only the cells of these stacked pages.
        /// </summary>
        public void Add(string id, IEnumerable<NxStackPage> dataPages)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            var collection = this.NewCollection(id);

            this.Add(dataPages, collection);
        }

        private void Add(IEnumerable<NxStackPage> dataPages, DimensionCollection dimensionCollection)
        {
            // Flattens the top-level cells of every page; each one is then walked down through its
            // subnodes.
            var stackpageCells = dataPages.SelectMany(nxStackPage => nxStackPage.Data);
            foreach (var cell in stackpageCells)
            {
                RecursiveSetDataFromStackedPivotCell(dimensionCollection, cell);
            }
        }

        public void AddOrUpdate(string id, IEnumerable<NxDataPage> dataPages)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            if (!this.DataPages.ContainsKey(id))
            {
                lock (this._syncObject)
                {
                    if (!this.DataPages.ContainsKey(id))
                    {
                        this.DataPages.Add(id, new DimensionCollection());
                    }
                }
            }

            var collection = this.DataPages[id];

            Add(dataPages, collection);
        }

        /// <summary>
        /// Replaces the id's entry. When columns is false, each column within a row is a dimension;
        /// when true, each page is a dimension.
        /// </summary>
        public void Add(string id, IEnumerable<NxDataPage> dataPages, bool columns = false)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }

            var collection = this.NewCollection(id);

            if (columns)
            {
                AddColumnized(dataPages, collection);
            }
            else
            {
                Add(dataPages, collection);
            }
        }

        /// <summary>
        /// Cell i of each row goes to dimension i. For example, rows [A, B] and [C, D] put A and C
        /// in dimension 0 and B and D in dimension 1.
        /// </summary>
        private static void Add(IEnumerable<NxDataPage> dataPages, DimensionCollection dimensionCollection)
        {

            foreach (var nxCellRows in dataPages.SelectMany(nxDataPage => nxDataPage.Matrix))
            {
                for (var i = 0; i < nxCellRows.Count; i++)
                {
                    dimensionCollection.AddOrUpdate(i, new DataCell
                    {
                        ElementNum = nxCellRows[i].ElemNumber,
                        State = nxCellRows[i].State,
                        Text = nxCellRows[i].Text
                    });
                }
            }
        }

        /// <summary>
        /// Each page becomes one dimension in enumeration order, starting at 0 because col starts
        /// at -1 and is raised before use. Only the first cell of each row is read, and rows with
        /// no cells are skipped.
        /// </summary>
        private static void AddColumnized(IEnumerable<NxDataPage> dataPages, DimensionCollection dimensionCollection)
        {
            var col = -1;
            foreach (var page in dataPages)
            {
                col++;
                var page1 = page;
                foreach (var nxCellRows in page1.Matrix)
                {
                    if (nxCellRows.Count >= 1)
                    {
                        dimensionCollection.AddOrUpdate(col, new DataCell
                        {
                            ElementNum = nxCellRows[0].ElemNumber,
                            State = nxCellRows[0].State,
                            Text = nxCellRows[0].Text
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only normal cells are stored, always with state OPTION, but the subnodes of every cell
        /// are still walked.
        /// </summary>
        private static void RecursiveSetDataFromStackedPivotCell(DimensionCollection dimensionCollection, INxStackedPivotCell cell, int dim = -2)
        {
            // Because dim starts at -2, a top-level cell lands at -1, which DimensionCollection
            // drops. Its subnodes go to dimension 0, their subnodes to 1, and so on.
            dim++;

            if (cell.Type == NxDimCellType.NX_DIM_CELL_NORMAL)
            {
                dimensionCollection.AddOrUpdate(dim, new DataCell
                {
                    ElementNum = cell.ElemNo,
                    State = StateEnumType.OPTION,
                    Text = cell.Text
                });
            }


            if (!cell.SubNodes.Any())
            {
                return;
            }

            foreach (var subNode in cell.SubNodes)
            {
                RecursiveSetDataFromStackedPivotCell(dimensionCollection, subNode, dim);
            }
        }

        /// <summary>
        /// Under the lock, puts a new empty collection at the id (replacing any old one) and
        /// returns it; the caller fills it outside the lock.
        /// </summary>
        private DimensionCollection NewCollection(string id)
        {
            lock (this._syncObject)
            {
                var collection = new DimensionCollection();
                if (this.DataPages.ContainsKey(id))
                {
                    this.DataPages[id] = collection;
                }
                else
                {
                    this.DataPages.Add(id, collection);
                }
                return collection;
            }
        }

        /// <summary>
        /// Returns every stored cell of the dimension whatever its state. An unknown id or
        /// dimension gives an empty sequence.
        /// </summary>
        public IEnumerable<IDataCell> GetAll(string id, int dimension)
        {
            return GetElements(id, dimension);
        }

        /// <summary>
        /// GetEnabled, GetExcluded and GetSelected return only element numbers; the filtering by
        /// state is done by DimensionCollection.
        /// </summary>
        public IEnumerable<int> GetEnabled(string id, int dimension)
        {
            return this.GetElementGroup(id, dimension, SelectionState.Enabled).Select(dc => dc.ElementNum);
        }

        public IEnumerable<int> GetExcluded(string id, int dimension)
        {
            return this.GetElementGroup(id, dimension, SelectionState.Excluded).Select(dc => dc.ElementNum);
        }

        public IEnumerable<int> GetSelected(string id, int dimension)
        {
            return this.GetElementGroup(id, dimension, SelectionState.Selected).Select(dc => dc.ElementNum);
        }

        /// <summary>
        /// Makes one group per dimension index from 0 to Count - 1, so it assumes the indices run
        /// without gaps from 0. An unknown id gives one empty group rather than no groups.
        /// </summary>
        private IEnumerable<IEnumerable<IDataCell>> GetElementGroups(string id, SelectionState state)
        {
            DimensionCollection dimensions;

            lock (this._syncObject)
            {
                if (!this.DataPages.ContainsKey(id))
                {
                    return new[] { Enumerable.Empty<IDataCell>() };
                }

                dimensions = this.DataPages[id];
            }

            var output = new List<IEnumerable<IDataCell>>();

            for (var i = 0; i < dimensions.Count(); i++)
            {
                output.Add(this.GetElementGroup(id, i, state));
            }
            
            return output;
        }

        private IEnumerable<IDataCell> GetElements(string id, int dim)
        {
            DimensionCollection dimensions;
            lock (this._syncObject)
            {
                if (!this.DataPages.ContainsKey(id))
                {
                    return Enumerable.Empty<IDataCell>();
                }

                dimensions = this.DataPages[id];
            }

            return dimensions.GetElementGroup(dim);
        }

        private IEnumerable<IDataCell> GetElementGroup(string id, int dim, DataPageCollection.SelectionState state)
        {
            DimensionCollection dimensions;

            lock (this._syncObject)
            {
                if (!this.DataPages.ContainsKey(id))
                {
                    return Enumerable.Empty<IDataCell>();
                }

                dimensions = this.DataPages[id];
            }

            return dimensions.GetElementGroup(dim, state);
        }

        /// <summary>
        /// Drops every id together with its cells.
        /// </summary>
        public void Clear()
        {
            lock (this._syncObject)
            {
                this.DataPages.Clear();
            }
        }

        private Dictionary<string, DimensionCollection> DataPages { get; set; }

        /// <summary>
        /// The last two members share the values of Enabled and Excluded, so they compare equal and
        /// cannot both appear as cases in one switch.
        /// </summary>
        public enum SelectionState
        {
            Enabled,
            Excluded,
            Selected,
            All,
            SelectedAlternativeOptions,
            NotSelectedAlternativeOptions,
            Any,
            NoSelectionOptions = Enabled,
            NotSelected = Excluded
        }
    }
}
