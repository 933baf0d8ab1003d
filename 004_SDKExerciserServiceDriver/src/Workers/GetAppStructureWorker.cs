/*
 * Runs a single session against the configured app and builds AppStructure from it. It creates a
 * session state, resolves the app, connects and opens the document. It then walks each sheet's
 * full property tree: every top-level child becomes a sheet child, and that child's own children
 * become filter pane entries. Next it reads the dimension, measure and master object lists and
 * fetches each item's properties one call at a time. Both New and NewWithIteration follow this
 * path, and the state is cleared with disposal at the end.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Qlik.Engine;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers.AppStructureObjects;
using SDKExerciserService.Driver.Workers.ScenarioItems;

namespace SDKExerciserService.Driver.Workers
{
    /// <summary>
    /// Opens the configured app once and reads its structure for the scenario editor: each sheet
    /// with its objects (a filter pane with its listboxes), and the library of dimensions, measures
    /// and master objects, as AppStructure containers.
    /// </summary>
    [TranslatableDescription("Worker_GetAppStructureWorker")]
    public class GetAppStructureWorker : IWorker
    {
        public Config Config { get; }

        /// <summary>
        /// Gives a config for this worker with App set to "MyApp"; the other constructor takes its
        /// config as given.
        /// </summary>
        public GetAppStructureWorker() : this(new Config { Worker = Config.WorkerEnum.GetAppStructureWorker })
        {
            Config.App = "MyApp";
        }

        public GetAppStructureWorker(Config config)
        {
            Config = config;
        }

        /// <summary>
        /// What the last run read: { "sheets": { id: sheet container }, "library": { id: container } }.
        /// </summary>
        public JObject AppStructure { get; private set; }

        /// <summary>
        /// threadid is not used here; the state takes GlobalValues.NextThreadId instead.
        /// </summary>
        public Task NewWithIteration(CancellationToken token, int threadid)
        {
            return New(token);
        }

        public async Task New(CancellationToken cancellationToken)
        {
            var itemNumber = new NuclearInteger();
            var state = await WorkerMethods.NewStateAsync(Config, GlobalValues.IncrementSessionCounter(), GlobalValues.NextThreadId, cancellationToken);
            var appIdentifier = await WorkerMethods.GetAppIdentifierAsync(Config, cancellationToken, state, itemNumber);
            state.Session = Session.WithApp(appIdentifier);
            state.Session.SessionToken = state.AppSessionName;
            state.Session.ApplicationPath = appIdentifier.AppId;
            await new ConnectWebSocket { State = state }.ExecuteAction(itemNumber);

            // The using takes state.App as it is at this point, so that hub is disposed whenever
            // the block is left, also by an exception.
            using (state.App)
            {
                await new OpenDoc { State = state }.ExecuteAction(itemNumber);

                var sheets = new JObject();
                foreach (var sheet in await state.GetSheetListItemsAsync())
                {
                    var sheetContainer = new AppStructureSheetContainer(sheet);
                    var tree = await (await state.Doc.GetObjectAsync<GenericObject>(sheet.Info.Id)).GetFullPropertyTreeAsync();
                    // Only two levels are read: each child of the sheet, and that child's
                    // children, which go to AppStructureFilterpaneContainer. Deeper levels are not
                    // visited.
                    foreach (var entry in tree.Children)
                    {
                        sheetContainer.AddChild(entry.Property);
                        if (entry.Children.Any())
                            sheetContainer.ChildrenOfType<AppStructureSheetChild>().Last().Children =
                                new AppStructureFilterpaneContainer(entry.Children.Select(child => child.Property)).Children;
                    }
                    // Each sheet is stored under its id, so a repeated id overwrites the earlier
                    // entry.
                    sheets[sheet.Info.Id] = JObject.FromObject(sheetContainer);
                }

                var library = new JObject();
                // Dimensions come through the session DimensionList that SessionObjects creates
                // once per open app. Measures and master objects use list objects fetched here on
                // each run.
                var dimensions = (await (await SessionObjects.GetOrCreateDimensionListAsync(state)).GetLayoutAsync()).DimensionList.Items;
                foreach (var dimension in dimensions)
                {
                    IDimensionProperties properties = await (await state.Doc.GetDimensionAsync(dimension.Info.Id)).GetPropertiesAsync();
                    // Dimensions, measures and master objects all share this one library object,
                    // keyed by their ids.
                    library[dimension.Info.Id] = JObject.FromObject(new AppStructureDimensionContainer(new[] { properties }));
                }
                foreach (var measure in (await (await state.Doc.GetMeasureListAsync()).GetLayoutAsync()).MeasureList.Items)
                {
                    IMeasureProperties properties = await (await state.Doc.GetMeasureAsync(measure.Info.Id)).GetPropertiesAsync();
                    library[measure.Info.Id] = JObject.FromObject(new AppStructureMeasureContainer(new[] { properties }));
                }
                foreach (var masterObject in (await (await state.Doc.GetMasterObjectListAsync()).GetLayoutAsync()).AppObjectList.Items)
                {
                    var properties = await (await state.Doc.GetObjectAsync<GenericObject>(masterObject.Info.Id)).GetPropertiesAsync();
                    library[masterObject.Info.Id] = JObject.FromObject(new AppStructureMasterObjectContainer(new[] { properties }));
                }

                AppStructure = new JObject { ["sheets"] = sheets, ["library"] = library };
                // Drops the queued tasks, forgets the fetched objects and disposes the hub before
                // the using block ends.
                state.Clear(true);
            }
        }
    }
}
