/*
 * CreateChart turns scenario settings into one chart object on the current sheet. ExecuteAction
 * settles the id, reports the start, sizes a single data page, then branches on ObjectType. Each
 * branch builds a hypercube definition, lets Settings adjust it, and fills the engine's property
 * type for that chart. It then creates the object through the State task queue. The chart-specific
 * values are read by casting this to a subclass such as CreateLinechart or CreateGauge, so
 * ObjectType must match the runtime type or the cast throws InvalidCastException. After creation
 * the returned id is checked, positioning is queued, all queued work is awaited, and the end of
 * the action is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;
using Qlik.Sense.Client.Visualizations.Components;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.SimplifiedObjects;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// Create a chart object on the currently active sheet.
    /// Supported types include: table, linechart, barchart, scatterplot, piechart, combochart, treemap and gauge.
    /// </summary>
    public class CreateChart : ScenarioItem
    {
        /// <summary>
        /// The unique id of the chart on the sheet. If no id is entered, a new and random id is assigned to the chart.
        /// You can use “RES.lastObjectId” in subsequent scenario items to refer to the created object.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Id")]
        public string Id
        {
            // If Id was never assigned, this returns null until ExecuteAction runs, because the
            // constructor leaves _id unset.
            get { return _id; }
            set
            {
                // Blank input clears the override so ExecuteAction generates a GUID instead; for
                // example "   " stores an empty string and leaves _idOverride false.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _id           = string.Empty;
                    _idOverride = false;
                    return;
                }
                // A non-blank value is stored exactly as given, without trimming, and the override
                // flag stops ExecuteAction from replacing it.
                _id           = value;
                _idOverride = true;
            }
        }
        private string _title;
        private string _subTitle;
        private string _footnote;
        private string _id;
        /// <summary>
        /// Records whether a caller supplied a usable Id; only ExecuteAction reads it, to decide
        /// whether to generate a GUID.
        /// </summary>
        private bool _idOverride;
        /// <summary>
        /// The title of the chart, if the chart type has a title. Text expressions with the “=” sign can be used.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Title")]
        public string Title
        {
            get => _title;
            // A value starting with an apostrophe gets "=" prepended, so "'Sales'" becomes
            // "='Sales'" and the quoted text becomes an expression; any other value is stored
            // unchanged. StartsWith is called on the value itself, so assigning null throws
            // NullReferenceException.
            set => _title = value.StartsWith("'") ? "=" + value : value;
        }
        
        /// <summary>
        /// The sub title of the chart. Text expressions with the “=” sign can be used.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_SubTitle")]
        public string SubTitle
        {
            get => _subTitle;
            // Uses the same rule as Title: a leading apostrophe gains an "=" prefix, and other
            // text is kept as is.
            set => _subTitle = value.StartsWith("'") ? "=" + value : value;
        }
        
        /// <summary>
        /// The foot note of the chart. Text expressions with the “=” sign can be used.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Footnote")]
        public string Footnote
        {
            get => _footnote;
            // Uses the same apostrophe-to-expression rule as Title and SubTitle.
            set => _footnote = value.StartsWith("'") ? "=" + value : value;

        }
        /// <summary>
        /// The created chart type. Available types:
        /// <para>combochart, gauge, linechart, scatterplot, barchart, piechart, table, treemap</para>
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_ObjectType")]
        public string ObjectType { get; set; }

        /// <summary>
        /// Set if the chart should be titled (show chart title, subtitle, footnote). True or false.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_ShowTitles")]
        public bool ShowTitles { get; set; }

        /// <summary>
        /// Sheet column position for the chart. If this is omitted, the object will be positioned in first available spot.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Col")]
        public int Col { get; set; }

        /// <summary>
        /// Sheet row position for the chart. If this is omitted, the object will be positioned in first available spot.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Row")]
        public int Row { get; set; }

        /// <summary>
        /// Sheet row span for the chart.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Rowspan")]
        public int Rowspan { get; set; }

        /// <summary>
        /// Sheet column span for the chart.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Colspan")]
        public int Colspan { get; set; }

        /// <summary>
        /// Chart dimensions. An element containing chart dimensions and their properties.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Dimensions")]
        public List<SimplifiedHyperCubeDimensionDef> Dimensions { get; set; }

        /// <summary>
        /// Chart measures. An element containing chart measures and their properties.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Measures")]
        public List<SimplifiedHyperCubeMeasureDef> Measures { get; set; }

        /// <summary>
        /// Chart settings. An element containing chart settings and their properties.
        /// This property is translatable into all available languages.
        /// </summary>
        [TranslatableDescription("ScenarioItems_CreateChart_Settings")]
        public SimplifiedHyperCubeSettings Settings { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CreateChart()
        {
            // These assignments go through the setters; an empty string does not start with an
            // apostrophe, so each one stays empty.
            Title        = string.Empty;
            SubTitle     = string.Empty;
            Footnote     = string.Empty;
            ObjectType   = string.Empty;
            // -1 is the value passed on to SetObjectPositionAsync for any position or span the
            // scenario leaves out.
            Col          = -1;
            Row          = -1;
            Rowspan      = -1;
            Colspan      = -1;
        }

        /// <summary>
        /// Calls the base first, then fills the lists and settings with one default entry each, so
        /// generated templates show the shape of these elements.
        /// </summary>
        public override void CreateDocDummy()
        {
            base.CreateDocDummy();
            //Override in child classes to make JSON template directly reusable directly into corresponding modification actions.
            Dimensions = new List<SimplifiedHyperCubeDimensionDef> { new SimplifiedHyperCubeDimensionDef() };
            Measures = new List<SimplifiedHyperCubeMeasureDef> { new SimplifiedHyperCubeMeasureDef() };
            // Settings is built around an empty HyperCubeDef, so the template carries default
            // hypercube settings.
            Settings = new SimplifiedHyperCubeSettings(new HyperCubeDef());
        }

        /// <summary>
        /// Returns Action identifier string.
        /// </summary>
        public override string Action => "CreateChart";

        /// <summary>
        /// Creates new Chart
        /// </summary>
        /// <param name="itemNumber">Order number of the scenario item.</param>
        public override async Task ExecuteAction(int itemNumber)
        {
            // _id is written directly rather than through the Id setter, so _idOverride stays
            // false and every later run of this item gets a fresh GUID.
            if (!_idOverride)
            {
                _id = Guid.NewGuid().ToString();
            }
            // The returned actionId ties this start notification to the later id check and end
            // notification.
            var actionId = DoNotifyStartAction(itemNumber, Id, ObjectType, "");
            int pageSize;
            // The combochart case counts the measures read through the CreateCombochart cast, the
            // same collection its hypercube is built from below, not the base Measures list.
            if (ObjectType == "combochart")
            {
                pageSize = Dimensions.Count + ((CreateCombochart) this).Measures.Count();
            }
            else
            {
                // For example, 2 dimensions and 3 measures give a page width of 5, one column per
                // field. A null Dimensions or Measures list throws here.
                pageSize = Dimensions.Count + Measures.Count;
            }
            //Data fetching matrix large enough to contain all columns specified.
            var pages = new[]
            {
                new NxPage
                {
                    // One page starting at the top-left cell, 500 rows tall, wide enough for every
                    // dimension and measure column.
                    Top    = 0,
                    Left   = 0,
                    Height = 500,
                    Width  = pageSize
                }
            };
            // Every case either assigns obj or throws, which keeps it definitely assigned at the
            // code after the switch.
            GenericObject obj;
            // Matching is exact and case-sensitive, so "LineChart" falls through to the default
            // case and throws.
            switch (ObjectType)
            {
                // Each cast to CreateLinechart below requires this instance to be that subclass;
                // otherwise InvalidCastException is raised before anything is created.
                case "linechart":
                    // Dimensions and measures are converted one to one, keeping their order, and
                    // the shared page is attached as the initial data fetch.
                    var pLinechart = new VisualizationHyperCubeDef
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    // Settings adjusts the hypercube after its fields are filled and before it is
                    // attached to the properties; a null Settings throws here.
                    Settings.UpdateHyperCubeSettings(pLinechart);
                    var linechartProperties = new LinechartProperties
                    {
                        Title          = Title,
                        Subtitle       = SubTitle,
                        Footnote       = Footnote,
                        HyperCubeDef   = pLinechart,
                        LineType       = ((CreateLinechart)this).LineType,
                        Legend         = ((CreateLinechart)this).Legend,
                        MeasureAxis    = ((CreateLinechart)this).MeasureAxis,
                        DimensionAxis  = ((CreateLinechart)this).DimensionAxis,
                        ShowTitles     = ShowTitles,
                        NullMode       = ((CreateLinechart)this).NullMode,
                        Color          = ((CreateLinechart)this).Color,
                        GridLine       = ((CreateLinechart)this).GridLines,
                        SeparateStacking = ((CreateLinechart)this).SeparateStacking,
                        StackedArea      = ((CreateLinechart)this).StackedArea,
                        DataPoint        =
                            new LinechartDataPoint
                            {
                                Show       = ((CreateLinechart)this).Show,
                                ShowLabels = ((CreateLinechart)this).ShowLabels
                            },
                        RefLine =
                            new ReferenceLinesContainer
                            {
                                RefLines = ((CreateLinechart) this).RefLine.ToList().ConvertAll(refline => refline.ToReferenceLine())
                            }
                    };

                    // Creation goes through State's task queue and is awaited before obj is used;
                    // ConfigureAwait(false) lets the continuation run on any thread.
                    obj = await State.CurrentSheet.CreateLinechartAsync(Id, linechartProperties).EnqueueTask(State).ConfigureAwait(false);
                    break;
                // The bar chart reads its reference lines from RefLines, while the line chart
                // branch reads RefLine; each is copied to a list and converted entry by entry.
                case "barchart":
                    var pHyperCube = new VisualizationHyperCubeDef
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    // Settings is applied here before the hypercube is attached, the same order
                    // used in every branch.
                    Settings.UpdateHyperCubeSettings(pHyperCube);
                     var chartProperties = new BarchartProperties()
                    {
                        Title           = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef    = pHyperCube,
                        ShowTitles      = ShowTitles,
                        DimensionAxis   = ((CreateBarchart) this).DimensionAxis,
                        MeasureAxis     = ((CreateBarchart) this).MeasureAxis,
                        Legend          = ((CreateBarchart) this).Legend,
                        Orientation     = ((CreateBarchart) this).Orientation,
                        BarGrouping     = ((CreateBarchart) this).BarGrouping,
                        GridLine        = ((CreateBarchart) this).GridLines,
                        RefLine =
                            new ReferenceLinesContainer
                            {
                                RefLines = ((CreateBarchart) this).RefLines.ToList().ConvertAll(refline => refline.ToReferenceLine())
                            },
                        DataPoint       = new BarchartDataPoint {ShowLabels = ((CreateBarchart)this).ShowLabels},
                        Color = ((CreateBarchart)this).Color
                    };

                    obj = await State.CurrentSheet.CreateBarchartAsync(Id, chartProperties).EnqueueTask(State).ConfigureAwait(false);
                    break;
                // The scatter plot builds its reference lines through ToScatterplotReferenceLines
                // rather than a ReferenceLinesContainer, and its bubble sizes go into its data
                // point.
                case "scatterplot":
                    var pScatterplot = new VisualizationHyperCubeDef
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    Settings.UpdateHyperCubeSettings(pScatterplot);
                    var scatterplotProperties = new ScatterplotProperties
                    {
                        Title          = Title,
                        Subtitle       = SubTitle,
                        Footnote       = Footnote,
                        HyperCubeDef   = pScatterplot,
                        ShowTitles     = ShowTitles,
                        DataPoint =
                            new ScatterplotDataPoint
                            {
                                BubbleSizes      = ((CreateScatterplot) this).BubbleSizes,
                                RangeBubbleSizes = ((CreateScatterplot) this).RangeBubbleSizes
                            },
                        GridLine   = ((CreateScatterplot)this).GridLine,
                        Labels     = ((CreateScatterplot)this).Labels,
                        Legend     = ((CreateScatterplot)this).Legend,
                        RefLine    = ((CreateScatterplot)this).RefLines.ToScatterplotReferenceLines(),
                        XAxis      = ((CreateScatterplot)this).XAxis,
                        YAxis      = ((CreateScatterplot)this).YAxis,
                        Color      = ((CreateScatterplot)this).Color
                    };

                    // The create call is queued and awaited the same way as in the other branches.
                    obj = await State.CurrentSheet.CreateScatterplotAsync(Id, scatterplotProperties).EnqueueTask(State).ConfigureAwait(false);
                    break;

                // The pie chart takes only color, data point mode, dimension title, donut and
                // legend from the subclass, beyond the shared title fields.
                case "piechart":

                    var pPichart = new VisualizationHyperCubeDef()
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    Settings.UpdateHyperCubeSettings(pPichart);

                    var chartsProperties = new PiechartProperties()
                    {
                        Title = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef = pPichart,
                        ShowTitles = ShowTitles,
                        Color = ((CreatePiechart)this).Color,
                        DataPoint =
                            new PiechartDataPoint {Auto = ((CreatePiechart) this).Auto, LabelMode = ((CreatePiechart) this).LabelMode},
                        DimensionTitle = ((CreatePiechart) this).DimensionTitle,
                        Donut = ((CreatePiechart) this).Donut,
                        Legend = ((CreatePiechart)this).Legend
                    };

                    obj = await State.CurrentSheet.CreatePiechartAsync(Id, chartsProperties).EnqueueTask(State).ConfigureAwait(false);
                    break;

                // The combochart uses its own hypercube type, and its measures come from the
                // subclass collection converted with ToCombochartHyperCubeMeasureDef, matching the
                // count used for pageSize.
                case "combochart":
                    var pCombochart = new CombochartHyperCubeDef
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = ((CreateCombochart) this).Measures.ToList().ConvertAll(input => input.ToCombochartHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    Settings.UpdateHyperCubeSettings(pCombochart);
                    var props = new CombochartProperties()
                    {
                        Title = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef = pCombochart,
                        ShowTitles = ShowTitles,
                        BarGrouping = ((CreateCombochart) this).BarGrouping,
                        Color = ((CreateCombochart)this).Color,
                        DataPoint = new CombochartDataPoint {Show = ((CreateCombochart) this).Show},
                        DimensionAxis = ((CreateCombochart) this).DimensionAxis,
                        MeasureAxes = ((CreateCombochart) this).MeasureAxes,
                        Legend = ((CreateCombochart) this).Legend,
                        NullMode = ((CreateCombochart) this).NullMode,
                        Orientation = ((CreateCombochart) this).Orientation
                    };

                    obj = await State.CurrentSheet.CreateCombochartAsync(Id, props).EnqueueTask(State).ConfigureAwait(false);
                    break;
                // The treemap only adds color, labels and legend to the shared title fields and
                // hypercube.
                case "treemap":

                    var pTree = new VisualizationHyperCubeDef()
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    Settings.UpdateHyperCubeSettings(pTree);

                    var props2 = new TreemapProperties()
                    {
                        Title = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef = pTree,
                        ShowTitles = ShowTitles,
                        Color = ((CreateTreemap)this).Color,
                        Labels = ((CreateTreemap)this).Labels,
                        Legend = ((CreateTreemap)this).Legend
                    };

                    obj = await State.CurrentSheet.CreateTreemapAsync(Id, props2).EnqueueTask(State).ConfigureAwait(false);
                    break;

                // The gauge converts its reference lines and segment info from subclass values; a
                // null RefLine or SegmentInfo throws during the conversion.
                case "gauge":

                    var pGauge = new VisualizationHyperCubeDef()
                    {
                        Dimensions      = Dimensions.ConvertAll(input => input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages
                    };
                    Settings.UpdateHyperCubeSettings(pGauge);

                    var props3 = new GaugeProperties()
                    {
                        Title = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef = pGauge,
                        ShowTitles = ShowTitles,
                        Angle = ((CreateGauge) this).Angle,
                        AutoOrientation = ((CreateGauge) this).AutoOrientation,
                        DisclaimerClosed = ((CreateGauge) this).DisclaimerClosed,
                        Gaugetype = ((CreateGauge) this).Gaugetype,
                        MaxSegments = ((CreateGauge) this).MaxSegments,
                        MeasureAxis = ((CreateGauge) this).MeasureAxis,
                        Orientation = ((CreateGauge) this).Orientation,
                        ProgressColor = ((CreateGauge) this).ProgressColor,
                        RefLine = new ReferenceLinesContainer {RefLines = ((CreateGauge) this).RefLine.ToList().ConvertAll(refline => refline.ToReferenceLine())},
                        SegmentInfo = ((CreateGauge) this).SegmentInfo.ToGaugeSegmentInfo(),
                        UseSegments = ((CreateGauge) this).UseSegments,
                        ValueMode = ((CreateGauge) this).ValueMode
                    };

                    obj = await State.CurrentSheet.CreateGaugeAsync(Id, props3).EnqueueTask(State).ConfigureAwait(false);
                    break;

                // The table branch casts each converted dimension and measure to its
                // table-specific type, which throws InvalidCastException unless the converters
                // actually return those types.
                case "table":

                    // ColumnOrder comes from the CreateTable subclass and is stored in the
                    // hypercube before Settings is applied.
                    var pTable = new TableHyperCubeDef()
                    {
                        Dimensions      = Dimensions.ConvertAll(input => (TableHyperCubeDimensionDef)input.ToHyperCubeDimensionDef()),
                        Measures        = Measures.ConvertAll(input => (TableHyperCubeMeasureDef)input.ToHyperCubeMeasureDef()),
                        InitialDataFetch = pages,
                        ColumnOrder     = ((CreateTable) this).ColumnOrder
                    };
                    Settings.UpdateHyperCubeSettings(pTable);

                    var props4 = new TableProperties()
                    {
                        Title = Title, Subtitle = SubTitle, Footnote = Footnote,
                        HyperCubeDef = pTable,
                        Totals = ((CreateTable) this).Totals,
                        ShowTitles = ShowTitles
                    };

                    // The table is created with Totals set from the subclass, in the same queued
                    // way as the other chart types.
                    obj = await State.CurrentSheet.CreateTableAsync(Id, props4).EnqueueTask(State).ConfigureAwait(false);
                    break;
                default:
                    // An unknown type throws after the start notification was sent, so no end
                    // notification follows for this item.
                    throw new NotImplementedException("creation of chart type " + ObjectType + " not yet implemented");
            }

            // obj.Id is preferred, and Info.Id is used only when Id is null.
            var returnId = obj.Id ?? obj.Info.Id;
            // Compares the requested Id with the id the engine returned, under the same actionId
            // and object type.
            SheetObjects.CheckIdCreated(this, Id, returnId, actionId, ObjectType);
            
            // Positioning is queued rather than awaited here; Col, Row, Colspan and Rowspan pass
            // through unchanged, including -1 defaults.
            State.EnqueueTask(SheetObjects.SetObjectPositionAsync(State, obj.Id ?? obj.Info.Id, Col, Row, Colspan, Rowspan));
                       
            // Waiting on all queued work ensures the positioning task has finished before the end
            // of the action is reported.
            await State.WaitAll();

            // Reached only when creation and every queued task complete without throwing.
            DoNotifyEndAction(itemNumber, actionId, Id, ObjectType, "", "");
        }
    }

}
