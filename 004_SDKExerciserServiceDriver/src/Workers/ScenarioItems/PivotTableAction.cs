/*
 * Runs one pivot-table step of a scenario against a sheet object found by Name in
 * State.SheetObjects. It checks that the object is a Pivottable, reads its layout, and then
 * expands, collapses or selects cells on the left or top dimension tree: at fixed positions, at
 * random, or for the whole table. The random operations first flatten the first pivot data page
 * into (row, column, canExpand, canCollapse) tuples with FlattenCells, then pick from that list.
 * Engine calls are queued on State and awaited through State.WaitAll before the end notification,
 * which carries a details string naming the cells touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_PivotTableAction")]
    public class PivotTableAction : ScenarioItem
    {
        /// <summary>
        /// Cached map from CellTypeEnum to the engine's selection cell type. It is filled on the
        /// first read of CellTypeDict and shared by every instance after that.
        /// </summary>
        private static IDictionary<CellTypeEnum, NxSelectionCellType> _cellTypeDict;

        public enum CellTypeEnum
        {
            [TranslatableDescription("ScenarioItems_PivotTableAction_CellTypeEnum_Left")]
            Left,
            [TranslatableDescription("ScenarioItems_PivotTableAction_CellTypeEnum_Top")]
            Top
        }

        public enum OperationEnum
        {
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_Expand")]
            ExpandCell,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_ExpandRandom")]
            ExpandRandom,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_ExpandAll")]
            ExpandAll,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_Collapse")]
            CollapseCell,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_CollapseRandom")]
            CollapseRandom,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_CollapseAll")]
            CollapseAll,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_Select")]
            SelectCells,
            [TranslatableDescription("ScenarioItems_PivotTableAction_OperationEnum_SelectRandomCells")]
            SelectRandomCells

        }

        public override string Action => "PivotTableAction";

        [TranslatableDescription("ScenarioItems_PivotTableAction_Name")]
        public string Name { get; set; }

        [TranslatableDescription("ScenarioItems_PivotTableAction_Operation")]
        public OperationEnum Operation { get; set; }

        [TranslatableDescription("ScenarioItems_PivotTableAction_Cells")]
        public List<Cell> Cells { get; set; }

        [TranslatableDescription("ScenarioItems_PivotTableAction_CellType")]
        public CellTypeEnum CellType { get; set; }

        /// <summary>
        /// Min and Max bound how many cells SelectRandomCells picks. Both are clamped to the number
        /// of cells on the chosen level before use.
        /// </summary>
        [TranslatableDescription("ScenarioItems_PivotTableAction_Min")]
        public int Min { get; set; }
        [TranslatableDescription("ScenarioItems_PivotTableAction_Max")]
        public int Max { get; set; }
        /// <summary>
        /// Row and Col address the single cell used by ExpandCell and CollapseCell, while Cells is
        /// read only by SelectCells.
        /// </summary>
        [TranslatableDescription("ScenarioItems_PivotTableAction_Row")]
        public int Row { get; set; }
        [TranslatableDescription("ScenarioItems_PivotTableAction_Col")]
        public int Col { get; set; }

        /// <summary>
        /// Builds the dictionary only while the field is still null, so later reads return the same
        /// instance: Left maps to NxLeftCell and Top to NxTopCell.
        /// </summary>
        private static IDictionary<CellTypeEnum, NxSelectionCellType> CellTypeDict
        {
            get
            {
                if (_cellTypeDict != null)
                {
                    return _cellTypeDict;
                }

                _cellTypeDict = new Dictionary<CellTypeEnum, NxSelectionCellType>
                {
                    {CellTypeEnum.Left, NxSelectionCellType.NxLeftCell},
                    {CellTypeEnum.Top, NxSelectionCellType.NxTopCell},
                };

                return _cellTypeDict;
            }
        }

        /// <summary>
        /// With one selection cell at (0,0) and Min = Max = 1, SelectRandomCells picks exactly one
        /// cell by default.
        /// </summary>
        public PivotTableAction()
        {
            Name = string.Empty;
            Operation = OperationEnum.ExpandCell;
            Cells = new List<Cell>
            {
                new Cell
                {
                    Col = 0, Row = 0
                }
            };
            Min = 1;
            Max = 1;
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            // Name must be a key of the objects loaded for the current sheet. A missing key or a
            // non-pivot object stops the step with a ScenarioException before any start
            // notification is sent.
            if (!State.SheetObjects.ContainsKey(Name))  
            {
                throw new ScenarioException($"Sheet <{State.CurrentSheet.Id}> does not contain object <{Name}>"); 
            }

            var genericObject = State.SheetObjects[Name];

            if(genericObject is Pivottable == false)  
            {
                throw new ScenarioException($"Defined object id <{Name}> is not a Pivot table"); 
            }

            var pivotTable = genericObject as Pivottable;
           

            var actionId = DoNotifyStartAction(itemNumber, Name, "pivot-table");

            // An empty Cells list is refilled with cell (0,0) here, so SelectCells falls back to
            // selecting that cell.
            if (!Cells.Any())
            {
                Cells.Add(new Cell
                {
                    Row = 0,
                    Col = 0
                });
            }

            // The layout is fetched through the State queue and awaited before branching, because
            // the random operations read their candidates from its first pivot data page. A layout
            // without a data page fails the step for every operation.
            var pivotLayout = (PivottableLayout)await State.GetLayoutAndUpdateDataAsync(pivotTable).EnqueueTask(State).ConfigureAwait(false);

            var dataPage = pivotLayout.HyperCube.PivotDataPages.FirstOrDefault();

            if (dataPage == null)
            {
                throw new ScenarioException($"Pivot table <{Name}> does not contain any datapage");
            }

            var details = string.Empty;

            switch (Operation)
            {
                // Fixed-position expand and collapse use Row and Col directly, and CellType
                // chooses between the left and top trees.
                case OperationEnum.ExpandCell:
                    switch (CellType)
                    {
                        case CellTypeEnum.Left:
                            State.EnqueueTask(pivotTable.ExpandLeftAsync("/qHyperCubeDef", Row, Col));
                            break;
                        case CellTypeEnum.Top:
                            State.EnqueueTask(pivotTable.ExpandTopAsync("/qHyperCubeDef", Row, Col));
                            break;
                        default:
                            throw new ScenarioException($"Cell type <{CellType}> unsupported in {Action} for Operation <{Operation}>");
                    }
                    details = $"[{Row},{Col}]";
                    break;
                case OperationEnum.CollapseCell:
                    switch (CellType)
                    {
                        case CellTypeEnum.Left:
                            State.EnqueueTask(pivotTable.CollapseLeftAsync("/qHyperCubeDef", Row, Col));
                            break;
                        case CellTypeEnum.Top:
                            State.EnqueueTask(pivotTable.CollapseTopAsync("/qHyperCubeDef", Row, Col));
                            break;
                        default:
                            throw new ScenarioException($"Cell type <{CellType}> unsupported in {Action} for Operation <{Operation}>");
                    }
                    details = $"[{Row},{Col}]";
                    break;
                // Each configured cell becomes an NxSelectionCell of the chosen CellType. The
                // whole list goes out in one SelectCellsAsync call, which throws if the engine
                // reports failure.
                case OperationEnum.SelectCells:
                    if (!Cells.Any())
                    {
                        throw new ScenarioException("No cells defined for SelectCells operation");
                    }

                    var selectionCells = Cells.Select(cell =>
                        new NxSelectionCell()
                        {
                            Col = cell.Col,
                            Row = cell.Row,
                            Type = CellTypeDict[CellType]
                        }).ToList();

                    State.EnqueueTask(SelectCellsAsync(pivotTable, selectionCells));
                    details = "[" + string.Join(",", Cells) + "]";
                    break;
                // All picked cells share one depth of the tree: for Left the level is the tuple's
                // column (Item2), for Top its row (Item1). Each distinct level is equally likely,
                // whatever its cell count.
                case OperationEnum.SelectRandomCells:
                    var flatCells = FlattenCells(dataPage);
                    if (!flatCells.Any())
                    {
                        LogNoValidValues(actionId, "pivot-table");
                        break;
                    }

                    var isLeft = CellType == CellTypeEnum.Left;

                    var levelSelectMemberFunc = new Func<Tuple<int, int, bool, bool>, int>(c => (isLeft ? c.Item2 : c.Item1));
                    var levels = flatCells.Select(levelSelectMemberFunc).Distinct().ToArray();

                    var selectLevel = levels.ElementAt(State.Random.Next(0, levels.Length));

                    var filteredCells = flatCells.Where(c => (isLeft ? c.Item2 : c.Item1) == selectLevel).ToList();

                    // Clamp example: with 5 cells on the level, Min = 2 and Max = 10 give maxCnt
                    // 5, minCnt 2, and a selectCount drawn from 2 to 5 inclusive. With Min = 7,
                    // minCnt drops to 5 and exactly 5 cells are chosen.
                    var cellsCount = filteredCells.Count;
                    var maxCnt = (Max > cellsCount) ? cellsCount : Max;
                    var minCnt = (Min > maxCnt) ? maxCnt : Min;
                    var selectCount = (minCnt == maxCnt) ? minCnt : State.Random.Next(minCnt, maxCnt + 1);

                    var selectionCellList = new List<NxSelectionCell>();

                    // Each chosen tuple is removed from filteredCells, so no cell is picked twice
                    // and every index is drawn from the shrinking list.
                    for (var i = 0; i < selectCount; ++i)
                    {
                        var selectIndex = State.Random.Next(0, filteredCells.Count);
                        var selectPos = filteredCells.ElementAt(selectIndex);
                        filteredCells.Remove(selectPos);
                        selectionCellList.Add(new NxSelectionCell() { Row = selectPos.Item1, Col = selectPos.Item2, Type=CellTypeDict[CellType]});
                    }

                    // A Min of zero or less can leave the list empty. That case is logged as a
                    // warning and not sent to the engine.
                    if (!selectionCellList.Any())
                    {
                        LogNoValidValues(actionId, "pivot-table");
                        break;
                    }

                    State.EnqueueTask(SelectCellsAsync(pivotTable, selectionCellList));

                    details = "[" + string.Join(",",
                                selectionCellList.ConvertAll(NxSelectionCellToString))+ "]";
                    break;
                // Candidates are the flattened cells whose CanExpand flag (ExpandRandom) or
                // CanCollapse flag (CollapseRandom) is set. One is picked at random, and
                // PerformExpandCollapseActionAsync chooses the left or top call for it.
                case OperationEnum.ExpandRandom:
                case OperationEnum.CollapseRandom:
                    var allValidCells = FlattenCells(dataPage)
                                                .Where(c => Operation == OperationEnum.ExpandRandom ? c.Item3 : c.Item4)
                                                .ToList();
                    if (!allValidCells.Any())
                    {
                        LogNoValidValues(actionId, "pivot-table");
                        break;
                    }

                    var exCollapCellIndex = State.Random.Next(0, allValidCells.Count);
                    var exCollapCell = allValidCells.ElementAt(exCollapCellIndex);
                    var exCollapRow = exCollapCell.Item1;
                    var exCollapCol = exCollapCell.Item2;

                    State.EnqueueTask(PerformExpandCollapseActionAsync(pivotTable, exCollapRow, exCollapCol));
                    details = $"[{exCollapRow},{exCollapCol}]";

                    break;
                // The trailing true is the engine call's all flag, so each tree is collapsed or
                // expanded as a whole and not at one node. Both calls are queued before the single
                // wait below.
                case OperationEnum.CollapseAll:
                    State.EnqueueTask(pivotTable.CollapseLeftAsync("/qHyperCubeDef", 0, 0, true));
                    State.EnqueueTask(pivotTable.CollapseTopAsync("/qHyperCubeDef", 0, 0, true));
                    details = "all";
                    break;
                case OperationEnum.ExpandAll:
                    State.EnqueueTask(pivotTable.ExpandLeftAsync("/qHyperCubeDef", 0, 0, true));
                    State.EnqueueTask(pivotTable.ExpandTopAsync("/qHyperCubeDef", 0, 0, true));
                    details = "all";
                    break;
                default:
                    throw new ScenarioException($"Type <{Operation}> unsupported in {Action}");
            }

            // Branches that found no candidates also reach this wait, and they send the end
            // notification with details still empty.
            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId, Name, "pivot-table", details);
        }

        /// <summary>
        /// Formats a selection cell as [row,col] for the details string, and a null entry becomes
        /// an empty string.
        /// </summary>
        private static string NxSelectionCellToString(INxSelectionCell cell) =>
            cell == null ? string.Empty : $"[{cell.Row},{cell.Col}]";

        /// <summary>
        /// Maps CellType and Operation to the matching engine call and returns its task unawaited
        /// so the caller can queue it. Only ExpandRandom and CollapseRandom have a mapping; any
        /// other operation throws.
        /// </summary>
        private Task PerformExpandCollapseActionAsync(IGenericObject pivotTable, int row, int col)
        {
            switch (CellType)
            {
                case CellTypeEnum.Left:
                {
                    switch (Operation)
                    {
                        case OperationEnum.ExpandRandom:
                            return (pivotTable.ExpandLeftAsync("/qHyperCubeDef", row, col));
                        case OperationEnum.CollapseRandom:
                            return (pivotTable.CollapseLeftAsync("/qHyperCubeDef", row, col));
                        default:
                            throw new ScenarioException(
                                $"Operation<{Operation}> not supported for CellType<{CellType}>");
                    }
                }
                case CellTypeEnum.Top:
                {
                    switch (Operation)
                    {
                        case OperationEnum.ExpandRandom:
                            return (pivotTable.ExpandTopAsync("/qHyperCubeDef", row, col));
                        case OperationEnum.CollapseRandom:
                            return (pivotTable.CollapseTopAsync("/qHyperCubeDef", row, col));
                        default:
                            throw new ScenarioException(
                                $"Operation<{Operation}> not supported for CellType<{CellType}>");
                    }
                }
                default:
                    throw new ScenarioException($"Operation<{Operation}> not supported for {Action}");
            }
        }

        /// <summary>
        /// Awaits the selection through the State queue and turns a false result into a
        /// ScenarioActionException that lists the cells. For example, cells (0,1) and (2,3) give
        /// cells&lt;[0,1][2,3]&gt; Failed.
        /// </summary>
        private async Task SelectCellsAsync(Pivottable pivotTable, IList<NxSelectionCell> selectionCells)
        {
            var success = await pivotTable.SelectPivotCellsAsync("/qHyperCubeDef", selectionCells, false).EnqueueTask(State).ConfigureAwait(false);
            if (!success)
            {
                throw new ScenarioActionException(
                    $"Pivot table selection in cells<[" + string.Join("][", selectionCells.Select(c => $"{c.Row},{c.Col}")) + "]> Failed");
            }
        }

        /// <summary>
        /// Reports a case with no candidates as a WARNING through ScenarioLogger, not an exception,
        /// so the step still finishes normally.
        /// </summary>
        private void LogNoValidValues(int actionId, string objectType)
        {
            ScenarioLogger.LogError(State,
                $"No valid values for action<{Action}> Operation<{Operation}> CellType<{CellType}>",
                ScenarioLogger.ErrorLevel.WARNING, Action, actionId, Name, objectType);
        }

        /// <summary>
        /// Chooses the left or top tree of the data page by CellType and walks it depth first into
        /// one flat list. Row and col start at 0 and are advanced by the helpers through ref
        /// parameters.
        /// </summary>
        private List<Tuple<int, int, bool, bool>> FlattenCells(INxPivotPage dataPage)
        {
            var isLeft = CellType == CellTypeEnum.Left;
            var cells = isLeft ? dataPage.Left.ToList() : dataPage.Top.ToList();
            var row = 0;
            var col = 0;

            var flatList = new List<Tuple<int, int, bool, bool>>();
            if (isLeft)
            {
                FlattenCellsLeft(cells, null, ref row, col, ref flatList);
            }
            else
            {
                FlattenCellsTop(cells, row, ref col, ref flatList);
            }

            return flatList;
        }

        /// <summary>
        /// Top walk: row is the depth, and col is shared across the whole recursion. Every cell
        /// moves col on by one, but only discrete values are listed. The final col-- undoes the
        /// last step, so the parent's own col++ lands just after its last child. A with children
        /// a1, a2, then B, lists A (0,0), a1 (1,0), a2 (1,1), B (0,2).
        /// </summary>
        private static void FlattenCellsTop(IReadOnlyCollection<NxPivotDimensionCell> cells, int row, ref int col,
            ref List<Tuple<int, int, bool, bool>> flatList)
        {
            for (var i = 0; i < cells.Count; ++i)
            {
                var cell = cells.ElementAt(i);

                if (cell.Type == NxDimCellType.NxDimCellDiscreteValue)
                {
                    flatList.Add(new Tuple<int, int, bool, bool>(row, col, cell.CanExpand, cell.CanCollapse));
                }

                var subNodes = cell.SubNodes.ToList();
                if (subNodes.Any())
                {
                    FlattenCellsTop(subNodes, row + 1, ref col, ref flatList);
                }

                col++;
            }

            col--;
        }

        /// <summary>
        /// Left walk: col is the depth and row is shared. A discrete value takes its own row unless
        /// a child is a total; then that total takes the row one column left, with the parent's
        /// flags. A with a1, a2 and a total lists a1 (0,1), a2 (1,1), total (2,0); without the
        /// total it lists A (0,0), a1 (1,1), a2 (2,1).
        /// </summary>
        private static void FlattenCellsLeft(IReadOnlyCollection<NxPivotDimensionCell> cells, INxPivotDimensionCell parent,
            ref int row, int col, ref List<Tuple<int, int, bool, bool>> flatList)
        {
            for (var i = 0; i < cells.Count; ++i)
            {
                var currentCell = cells.ElementAt(i);

                var hasTotal = currentCell.SubNodes.Any(c => c.Type == NxDimCellType.NxDimCellTotal);

                if (currentCell.Type == NxDimCellType.NxDimCellDiscreteValue && !hasTotal)
                {
                    flatList.Add(new Tuple<int, int, bool, bool>(row++, col, currentCell.CanExpand, currentCell.CanCollapse));
                }
                else if (currentCell.Type == NxDimCellType.NxDimCellTotal)
                {
                    // A total row is listed at the parent's column (col - 1) and takes the
                    // parent's expand and collapse flags. A top-level total has no parent, so it
                    // only takes up its row.
                    if (parent != null)
                    {
                        flatList.Add(new Tuple<int, int, bool, bool>(row++, col - 1, parent.CanExpand, parent.CanCollapse));
                    }
                    else
                    {
                        row++;
                    }
                }

                var subNodes = currentCell.SubNodes.ToList();
                if (subNodes.Any())
                {
                    FlattenCellsLeft(subNodes, currentCell, ref row, col + 1, ref flatList);
                }
            }
        }
    }
}
