/*
 * Performs one scenario step that makes a selection in a named sheet object of a Qlik Sense app.
 * ExecuteAction resolves the object, or the session object registered for it, and fetches its
 * layout. It reads the dimension's cardinality with GetCardinal and builds an array of element
 * numbers according to Type, using GetSelectQty and GetSelectionArray for the random modes.
 * DoSelection picks a hypercube or list-object path from the layout and stores it, with a
 * selection function, in a SelectionContext. PerformSelection enqueues that function on State's
 * task queue, with a continuation that logs a warning when the selection returns false.
 * ExecuteAction then awaits State.WaitAll and reports the end of the action with the chosen
 * element numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Collections;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Logging;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// ExecuteAction rewrites Min and Max in place when it normalizes them, so the normalized
    /// values stay on this item for any later run.
    /// </summary>
    [TranslatableDescription("ScenarioItems_Select")]
    public class SelectRandom : ScenarioItem
    {
        /// <summary>
        /// Chooses how the element numbers are produced; the switch in ExecuteAction handles each
        /// value.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Type")]
        public SelectionType Type { get; set; }

        /// <summary>
        /// Key into State.SheetObjects; an unknown key throws ScenarioException before anything is
        /// selected.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Name")]
        public string Name { get; set; }

        /// <summary>
        /// Lower bound on how many elements the random modes pick; values below 1 are raised to 1
        /// at execution.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Min")]
        public int Min { get; set; }

        /// <summary>
        /// Upper bound for the random modes; a value below 1 is replaced by Min, and a Max below
        /// Min is swapped with it.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Max")]
        public int Max { get; set; }

        /// <summary>
        /// Index into the hypercube's DimensionInfo for most charts and index of the layer for
        /// maps; listbox and boxplot cardinality ignore it.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Dimension")]
        public int Dimension { get; set; }

        /// <summary>
        /// Element numbers used unchanged by SelectionType.Values; null or an empty array throws
        /// ScenarioException.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_Values")]
        public int[] Values { get; set; }

        /// <summary>
        /// Matched with String.Equals, which is ordinal and case-sensitive, against element text in
        /// SelectString mode; only the first match is selected.
        /// </summary>
        [TranslatableDescription("ScenarioItems_Select_SelectionType_SelectString")]
        public string StringSelection { get; set; }

        /// <summary>
        /// Defaults select exactly one random element from all values of dimension 0.
        /// </summary>
        public SelectRandom() {
            Name = string.Empty;
            Type = SelectionType.RandomFromAll;
            Min = 1;
            Max = 1;
            Dimension = 0;
            Values = null;
            StringSelection = string.Empty;
        }

        /// <summary>
        /// The three Random modes draw from all, enabled, excluded or currently selected elements.
        /// The SelectAlternative, SelectExcluded and SelectPossible modes act on the whole list
        /// object and need a Listbox. SelectString picks one element by its text.
        /// </summary>
        public enum SelectionType
        {
            [TranslatableDescription("ScenarioItems_Select_SelectionType_Values")]
            Values,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_RandomFromAll")]
            RandomFromAll,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_RandomFromEnabled")]
            RandomFromEnabled,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_RandomFromExcluded")]
            RandomFromExcluded,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_RandomDeselect")]
            RandomDeselect,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_SelectAlternative")]
            SelectAlternative,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_SelectExcluded")]
            SelectExcluded,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_SelectPossible")]
            SelectPossible,
            [TranslatableDescription("ScenarioItems_Select_SelectionType_SelectString")]
            SelectString
        }

        /// <summary>
        /// Name of the action used in log entries and exception metadata.
        /// </summary>
        public override string Action { get { return "Select"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            // Find object
            if (!State.SheetObjects.ContainsKey(Name))
                throw new ScenarioException("Sheet <" + State.CurrentSheet.Id + "> does not contain object <" + Name + ">");

            // An object that does not implement IGenericObject cannot be selected in, so it is
            // reported as a failed action.
            IGenericObject selectInObject = State.SheetObjects[Name] as IGenericObject;
            if (selectInObject == null)
                throw new ScenarioActionException("") { Action = Action, ObjectId = Name };

            var objectId = Name;

            // Examples: Min=0, Max=0 becomes 1..1; Min=3, Max=0 becomes 3..3; Min=5, Max=2 is
            // swapped to 2..5.
            if (Min < 1)
                Min = 1;
            if (Max < 1)
                Max = Min;
            if (Min > Max) {
                var tmp = Min;
                Min = Max;
                Max = tmp;
            }

            // The layout is fetched through State's task queue and is the source for both the
            // cardinality and the selection paths.
            GenericObjectLayout objectLayout = await State.GetLayoutAndUpdateDataAsync(selectInObject).EnqueueTask(State).ConfigureAwait(false);

            // Check if this selection may need to be performed in a session object
            string sessionObjectId;
            // If a session object id is registered for this object's Info.Id, the layout, the
            // target object and objectId all switch to that object, so data dictionary lookups and
            // logs use it. If the mapped id is not in SheetObjects, sessionObj stays null and the
            // action fails.
            if (State.AutochartSessionObjects.TryGetValue(selectInObject.Info.Id, out sessionObjectId)) {
                IGenericObject sessionObj;
                if (State.SheetObjects.TryGetValue(sessionObjectId, out sessionObj))
                    objectLayout = await State.GetLayoutAndUpdateDataAsync(sessionObj).EnqueueTask(State).ConfigureAwait(false);
                selectInObject = sessionObj;
                if (selectInObject == null)
                    throw new ScenarioActionException("") { Action = Action, ObjectId = Name };
                objectId = selectInObject.Id;
            }

            // int.MaxValue and negative values are treated as an unusable cardinality.
            var cardinal = GetCardinal(objectLayout);
            if (cardinal == int.MaxValue || cardinal < 0)
                throw new ScenarioException(string.Format("Failed to set cardinal value in select function. id<{0}> object<{1}>", objectId, selectInObject));

            int[] selectPos;

            switch (Type)
            {
                case SelectionType.RandomFromAll:
                    // With an empty dimension there is nothing to draw from, so the one-element
                    // array holds element number 0.
                    if (cardinal < 1) {
                        selectPos = new int[1];
                    }
                    else {
                        var selectQty = GetSelectQty(cardinal);
                        selectPos = GetSelectionArray(selectQty, cardinal);
                    }
                    break;
                // The pool comes from State.CurrentDataDictionary for the resolved objectId and
                // Dimension. The count is bounded by the pool size, and GetSelectionArray returns
                // element numbers taken from the pool, not indexes into it.
                case SelectionType.RandomFromEnabled:
                case SelectionType.RandomFromExcluded:
                case SelectionType.RandomDeselect:
                    // Get elements from data collection of current sheet
                    var possible = new List<int>();
                    switch (Type) {
                        case SelectionType.RandomFromEnabled:
                            possible = State.CurrentDataDictionary.GetEnabled(objectId, Dimension).ToList();
                            break;
                        case SelectionType.RandomFromExcluded:
                            possible = State.CurrentDataDictionary.GetExcluded(objectId, Dimension).ToList();
                            break;
                        case SelectionType.RandomDeselect:
                            possible = State.CurrentDataDictionary.GetSelected(objectId, Dimension).ToList();
                            break;
                    }
                    var possibleCount = possible.Count;
                    var selectQuantity = GetSelectQty(possibleCount);
                    selectPos = GetSelectionArray(selectQuantity, cardinal, possible);
                    break;
                case SelectionType.Values:
                    if (Values == null || !Values.Any())
                        throw new ScenarioException("No values provided for values selection object<" + objectId + ">, Action<" + Action + ">");
                    selectPos = Values;
                    break;
                // These modes need no element numbers. Objects other than Listbox throw
                // NotImplementedException before the start of the action is reported.
                case SelectionType.SelectAlternative:
                case SelectionType.SelectExcluded:
                case SelectionType.SelectPossible:
                    if (!(selectInObject is Qlik.Sense.Client.Visualizations.Listbox))
                        throw new NotImplementedException(string.Format("Object type {0} not supported for selection type {1}", selectInObject.GetType().Name, Type));
                    selectPos = new int[0];
                    break;
                // When no text matches, the empty array still goes to PerformSelection, which logs
                // a "Nothing to select" warning.
                case SelectionType.SelectString:
                    var firstmatch = State.CurrentDataDictionary.GetAll(selectInObject.Id, Dimension).FirstOrDefault(dc => dc.Text.Equals(StringSelection));
                    selectPos = firstmatch == null ? new int[0] : new int[1] { firstmatch.ElementNum };
                    break;
                default:
                    throw new NotImplementedException(string.Format("Selection type {0} not yet implemented", Type));
            }

            // The start is reported only after the element numbers are known, so any exception
            // above produces no start notification.
            var actionId = DoNotifyStartAction(itemNumber, objectId, selectInObject.GetType().Name.ToLower());

            var context = new SelectionContext(selectInObject, objectLayout, actionId, selectPos);

            // Select
            DoSelection(context);
            // DoSelection only enqueues the selection task and its continuation; State.WaitAll is
            // awaited before the end is reported.
            await State.WaitAll();

            // Example result: "Type: Values;Element numbers: [1,3]"; the element part is left out
            // when the array is empty.
            var parameters = string.Format("Type: {0};", Type);

            if (selectPos.Any())
                parameters += "Element numbers: [" + string.Join(",", selectPos) + "]";
            DoNotifyEndAction(itemNumber, actionId, objectId, selectInObject.GetType().Name.ToLower(), parameters);
        }

        /// <summary>
        /// Logs at WARNING level with the action id, object id and object type, and lets execution
        /// continue.
        /// </summary>
        private void LogSelectionWarning(SelectionContext context, string msg)
        {
            ScenarioLogger.LogError(State, msg, ScenarioLogger.ErrorLevel.WARNING, Action, context.ActionId, context.Object.Id, context.ObjectType);
        }

        /// <summary>
        /// Carries what one selection needs between DoSelection, PerformSelection and the selection
        /// functions. SelectionFunc must be set before RunSelection, which passes the context
        /// itself to the function. DoSelection sets it together with SelectionObjectPath and, for
        /// hypercubes, HypercubeMode.
        /// </summary>
        protected class SelectionContext
        {
            public SelectionContext(IGenericObject selectInObject, GenericObjectLayout layout, int actionId, int[] selectPos)
            {
                this.Object = selectInObject;
                this.ObjectType = selectInObject.GetType().Name.ToLower();
                this.Layout = layout;
                this.ActionId = actionId;
                // A null array becomes empty, so later code can test SelectPos with Any().
                this.SelectPos = selectPos ?? new int[0];
            }

            public readonly IGenericObject Object;
            public GenericObjectLayout Layout;
            public readonly string ObjectType;
            public readonly int ActionId;
            public readonly int[] SelectPos;
            public string SelectionObjectPath { get; set; }
            public NxHypercubeMode HypercubeMode { get; set; }
            private Func<SelectionContext, Task<bool>> _selectionFunc;
            public Func<SelectionContext, Task<bool>> SelectionFunc { set { _selectionFunc = value; } }
            public Task<bool> RunSelection() { return _selectionFunc.Invoke(this); }
        }

        /// <summary>
        /// Virtual, so a derived item can choose paths and selection functions differently before
        /// calling PerformSelection.
        /// </summary>
        protected virtual void DoSelection(SelectionContext context)
        {
            string[] layoutPaths = context.Layout.GetAllPropertyPaths(true).ToArray();

            // Hypercubes under tooltip paths are left out as selection targets.
            var hyperCubePathIds = layoutPaths.Where(p => (p.EndsWith("qHyperCube") && !p.Contains("/tooltip"))).ToArray();
            var listObjectPathIds = layoutPaths.Where(p => p.EndsWith("qListObject")).ToArray();
            if (hyperCubePathIds.Length + listObjectPathIds.Length == 0) {
                LogSelectionWarning(context, "No hypercubes or list objects in object <" + context.Object.Id + ">");
            }
            // The /qUndoExclude/qHyperCube path is preferred when present: paths [/qHyperCube,
            // /qUndoExclude/qHyperCube] give index 1. When it is missing, IndexOf returns -1,
            // which becomes 0, so the first hypercube path is used.
            var hyperCubeIndex = hyperCubePathIds.ToList().IndexOf("/qUndoExclude/qHyperCube");
            hyperCubeIndex = hyperCubeIndex > 0 ? hyperCubeIndex : 0;
            // The list-object branch runs only when there are no hypercube paths; then the index
            // is 0 and the first list-object path is taken.
            if (hyperCubeIndex < hyperCubePathIds.Length)
            {
                var boxplotLayout = context.Layout as BoxplotLayout;
                // Appending Def turns the layout path into the matching properties path, e.g.
                // /qHyperCube into /qHyperCubeDef, which the select calls receive.
                context.SelectionObjectPath = hyperCubePathIds[hyperCubeIndex] + "Def";
                context.SelectionFunc = DoSelectionInHypercube;
                //first branch is boxplot hypercube, second branch is all other types of hypercubes
                context.HypercubeMode = boxplotLayout?.BoxplotDef.Get<VisualizationHyperCube>("qHyperCube").Mode ?? context.Layout.Get<VisualizationHyperCube>("qHyperCube").Mode;
            }
            else
            {
                // The index here is 0 - 0, so this is always the first list-object path.
                context.SelectionObjectPath = listObjectPathIds[hyperCubeIndex - hyperCubePathIds.Length] + "Def";
                context.SelectionFunc = DoSelectionInListObject;
            }

            PerformSelection(context);
        }

        protected void PerformSelection(SelectionContext context)
        {
            try
            {
                var selectPos = context.SelectPos;
                if (selectPos == null || !selectPos.Any()) {
                    // The three whole-list modes run with no element numbers, so only the other
                    // modes warn on an empty array.
                    if (!new[] { SelectionType.SelectAlternative, SelectionType.SelectExcluded, SelectionType.SelectPossible }.Contains(Type)) {
                        LogSelectionWarning(context, "Nothing to select in object <" + context.Object.Id + ">");
                    }
                }

                // The selection itself runs through State's task queue, not inline.
                var selectionTask = context.RunSelection().EnqueueTask(State);

                // The continuation is also enqueued. It checks the boolean the selection returned
                // and skips logging once State.CancellationToken is cancelled.
                State.EnqueueTask(selectionTask.ContinueWith(t =>
                {
                    if (State.CancellationToken.IsCancellationRequested)
                        return;

                    var selectInObject = context.Object;
                    // Falls back to Info.Id when the object's Id is null.
                    var objectId = selectInObject.Id ?? selectInObject.Info.Id;

                    if (!t.Result)
                        ScenarioLogger.LogError("Selection in object<" + objectId + "> failed", ScenarioLogger.ErrorLevel.WARNING, State.UserName, State.AppSessionName, State.ApplicationName, State.VirtualUserId, Action, context.ActionId, objectId, context.ObjectType);
                }
                         , State.CancellationToken
                         , TaskContinuationOptions.DenyChildAttach
                         , TaskScheduler.Current)
                       );
            }
            catch (Exception e)
            {
                // Exceptions raised while starting or enqueuing the selection are wrapped with the
                // action id, Name and object type.
                throw new ScenarioActionException(e, "") { Action = Action, ActionId = context.ActionId, ObjectId = Name, ObjectType = context.ObjectType };
            }
        }

        private async Task<bool> DoSelectionInHypercube(SelectionContext context)
        {
            var dim = Dimension;
            // Maps always select in dimension 0. This matches GetCardinal, which reads dimension 0
            // of the layer chosen by Dimension.
            if (context.Layout.Get<string>("visualization") == "map") {
                dim = 0;
            }

            var selectionObject = context.Object;
            var selectionObjectPath = context.SelectionObjectPath;
            // Both branches make the same call, so HypercubeMode does not yet change the result.
            switch (context.HypercubeMode)
            {
                case NxHypercubeMode.DATA_MODE_STRAIGHT:
                    {
                        return await selectionObject.SelectHyperCubeValuesAsync(selectionObjectPath, dim, context.SelectPos);
                    }
                default:
                    // Default selection algorithm
                    return await selectionObject.SelectHyperCubeValuesAsync(selectionObjectPath, dim, context.SelectPos);
            }
        }

        private Task<bool> DoSelectionInListObject(SelectionContext context)
        {
            var selectionObject = context.Object;
            var selectionObjectPath = context.SelectionObjectPath;

            // Values, the random modes and SelectString all fall to the default branch and select
            // by SelectPos.
            switch (Type)
            {
                case SelectionType.SelectAlternative:
                    {
                        return selectionObject.SelectListObjectAlternativeAsync(selectionObjectPath);
                    }
                case SelectionType.SelectExcluded:
                    {
                        return selectionObject.SelectListObjectExcludedAsync(selectionObjectPath);
                    }
                case SelectionType.SelectPossible:
                    {
                        return selectionObject.SelectListObjectPossibleAsync(selectionObjectPath);
                    }
                default:
                    {
                        return selectionObject.SelectListObjectValuesAsync(selectionObjectPath, context.SelectPos);
                    }
            }
        }

        /// <summary>
        /// max is the number of candidates. The result is clamped into Min..Max and also kept no
        /// larger than max. For example, Min=2, Max=10 and max=4 gives Random.Next(2, 5). If max is
        /// 0, the result is 0.
        /// </summary>
        private int GetSelectQty(int max)
        {
            // in case Max is greater than number of possibilities (cardinal or possible or enabled, etc)
            var maxOrPossible = Max > max ? max : Max;
            // in case Min is greater than number of possibilities
            var minOrPossible = Min > maxOrPossible ? maxOrPossible : Min;

            // if possibilities are the same don't use random number generator
            return minOrPossible == maxOrPossible
                ? minOrPossible
                : State.Random.Next(minOrPossible, maxOrPossible + 1);
        }

        /// <summary>
        /// Returns distinct element numbers in draw order. From a pool, it returns elements of the
        /// pool; otherwise it returns numbers from 0 to cardinal - 1.
        /// </summary>
        private int[] GetSelectionArray(int selectQuantity, int cardinal, List<int> possible = null)
        {
            bool fromPossible = possible != null;
            var selectNumbers = new List<int>();

            // If selecting from possible, uses possible list as source numbers
            // If no possible source, uses the cardinality as selection source numbers
            // If selecting not from possible (selecting from all), uses the cardinality as selection source numbers
            var sourceNumbers = 0;
            // The pool branch returns an empty array for an empty pool or a quantity below 1. It
            // returns the whole pool when the quantity reaches its size, so random draws happen
            // only when the quantity is smaller than the pool.
            if (fromPossible)
            {
                // Nothing possible, just return empty array
                if (!possible.Any() || selectQuantity < 1)
                    return selectNumbers.ToArray();
                // If selecting and there are X or less possible values, just return possible array
                if (selectQuantity >= possible.Count)
                    return possible.ToArray();
                // In the pool branch cardinal is not used; indexes run over the pool instead.
                sourceNumbers = possible.Count;
            }
            else
            {
                if (selectQuantity < 1)
                    return selectNumbers.ToArray();
                // The quantity is clamped to cardinal, so the loop below can always find enough
                // distinct numbers.
                sourceNumbers = cardinal;
                // If selecting and there are X or less possible values, just use the cardinality up to Y
                selectQuantity = selectQuantity > cardinal ? cardinal : selectQuantity;
            }
            // Random indexes are drawn and repeats are discarded until selectQuantity numbers are
            // collected. Example: cardinal 10 and quantity 3 draw from 0..9 and might return
            // [7,2,9].
            while (selectNumbers.Count < selectQuantity)
            {
                // get a number between 0 and source numbers
                var number = State.Random.Next(0, sourceNumbers);
                // if selecting from possible and possible values are set
                var selectNumber = fromPossible
                    // get value in a random position in the possible list
                    ? possible[number]
                    // selecting all values or possible is null (cannot just return the "all" list, for performance reasons)
                    : number;
                // if number is cannot be found in numbers selection list, add a number
                if (!selectNumbers.Contains(selectNumber))
                    selectNumbers.Add(selectNumber);
            }

            return selectNumbers.ToArray();
        }

        /// <summary>
        /// Returns how many elements the targeted dimension has, which bounds the random
        /// selections.
        /// </summary>
        private int GetCardinal(GenericObjectLayout objectLayout)
        {
            var visualization = objectLayout.Get<string>("visualization");
            switch (visualization)
            {
                // Boxplots use their second dimension regardless of Dimension, and return 1 when
                // the boxplot has only one dimension.
                case "boxplot":
                    {
                        VisualizationHyperCube hyperCube = ((BoxplotLayout)objectLayout).BoxplotDef.Get<VisualizationHyperCube>("qHyperCube");
                        if (hyperCube.DimensionInfo.Count() <= 1)
                            return 1;
                        return hyperCube.DimensionInfo.ElementAt(1).Cardinal;
                    }
                case "distributionplot":
                case "histogram":
                case "barchart":
                case "linechart":
                case "scatterplot":
                case "piechart":
                case "table":
                case "combochart":
                case "treemap":
                case "pivot-table":
                case "qlik-funnel-chart-ext":
                case "qlik-heatmap-chart":
                case "qlik-network-chart":
                case "qlik-radar-chart":
                case "qlik-sankey-chart-ext":
                case "qlik-word-cloud":
                case "sn-org-chart":
                case "qlik-barplus-chart":
                case "mekkochart":
                case "bulletchart":
                    // Dimension indexes DimensionInfo directly; ElementAt throws when it is beyond
                    // the number of dimensions.
                    return objectLayout.Get<VisualizationHyperCube>("qHyperCube").DimensionInfo.ElementAt(Dimension).Cardinal;
                case "listbox":
                    // A listbox has a single dimension, so Dimension is not used.
                    return objectLayout.Get<ListObject>("qListObject").DimensionInfo.Cardinal;
                case "map":
                    // For maps, Dimension selects the layer, and the cardinality is read from that
                    // layer's first hypercube dimension.
                    var mapLayer = objectLayout.Get<IEnumerable<GenericObjectLayout>>("qUndoExclude.gaLayers").ElementAt(Dimension);
                    if (mapLayer == null)
                        throw new ScenarioException("Map <" + objectLayout.Info.Id + "> does not contain any layers");
                    try
                    {
                        return mapLayer.Get<VisualizationHyperCube>("qHyperCube").DimensionInfo.ElementAt(0).Cardinal;
                    }
                    catch (Exception e) {
                        // Failures while reading the layer's hypercube are rethrown as
                        // ScenarioException with the map id and Dimension.
                        throw new ScenarioException(string.Format("Failed to extract cardinal from map object <{0}> Dimension<{1}>", objectLayout.Info.Id, Dimension), e);
                    }
                default:
                    // Any visualization not listed stops the action with NotImplementedException.
                    throw new NotImplementedException("selection in object visualization " + visualization + " not supported");
            }
        }
    }
}
