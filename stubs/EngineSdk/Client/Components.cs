// Stand-in for the engine SDK: the property bags of Qlik.Sense.Client.Visualizations.Components
// that the driver fills when it creates objects. Each member is one key of the object's JSON
// properties, which the stand-in engine stores and computes layouts from.
using System.Collections.Generic;
using Qlik.Engine;

namespace Qlik.Sense.Client.Visualizations.Components
{
    public enum NullMode { Gap }
    public enum Orientation { Vertical }
    public enum LinechartPropertiesLineType { Line }
    public enum PiechartDataPointLabelMode { }
    public enum GaugePropertiesGaugetype { }
    public enum GaugePropertiesOrientation { }
    public enum GaugePropertiesValueMode { }

    public class BarGrouping : AbstractStructure { }
    public class ColorMode : AbstractStructure { }
    public class DimensionAxis : AbstractStructure { }
    public class GridLines : AbstractStructure { }
    public class Legend : AbstractStructure { }
    public class MeasureAxis : AbstractStructure { }
    public class LinechartMeasureAxis : MeasureAxis { }
    public class GaugeMeasureAxis : MeasureAxis { }
    public class ScatterplotLabels : AbstractStructure { }
    public class ScatterplotXAxis : AbstractStructure { }
    public class ScatterplotYAxis : AbstractStructure { }
    public class TableTotals : AbstractStructure { }
    public class TreemapLabels : AbstractStructure { }
    public class TextImageBackgroundDef : AbstractStructure { }
    public class PiechartDonut : AbstractStructure { }

    public class ValueExpression : AbstractStructure
    {
        public string Expr { get => G<string>("qValueExpression"); set => S("qValueExpression", value); }
    }

    public class ValueExpressionContainer : AbstractStructure
    {
        public ValueExpression ValueExpression { get => G<ValueExpression>("qValueExpression"); set => S("qValueExpression", value); }
    }

    public interface IReferenceLineExpression
    {
        string CId { get; }
        string Label { get; }
        ValueExpressionContainer Value { get; }
    }

    public class ReferenceLineExpression : AbstractStructure, IReferenceLineExpression
    {
        public string CId { get => G<string>("cId"); set => S("cId", value); }
        public string Label { get => G<string>("label"); set => S("label", value); }
        public ValueExpressionContainer Value { get => G<ValueExpressionContainer>("value"); set => S("value", value); }
    }

    public interface IReferenceLine
    {
        bool Show { get; }
        string Label { get; }
        int Color { get; }
        ReferenceLineExpression RefLineExpr { get; }
    }

    public class ReferenceLine : AbstractStructure, IReferenceLine
    {
        public bool Show { get => G<bool>("show"); set => S("show", value); }
        public string Label { get => G<string>("label"); set => S("label", value); }
        public int Color { get => G<int>("color"); set => S("color", value); }
        public ReferenceLineExpression RefLineExpr { get => G<ReferenceLineExpression>("refLineExpr"); set => S("refLineExpr", value); }
    }

    public class ReferenceLinesContainer : AbstractStructure
    {
        public IEnumerable<ReferenceLine> RefLines { get => G<IEnumerable<ReferenceLine>>("refLines"); set => S("refLines", value); }
    }

    public class ScatterPlotRefLineContainer : AbstractStructure
    {
        public ReferenceLinesContainer ToScatterplotReferenceLines() => Json.Wrap<ReferenceLinesContainer>(J);
    }

    public class GaugeSegmentInfoColors : AbstractStructure
    {
        public int Color { get => G<int>("color"); set => S("color", value); }
    }

    public class GaugeSegmentInfoLimits : AbstractStructure
    {
        public bool Gradient { get => G<bool>("gradient"); set => S("gradient", value); }
        public double Value { get => G<double>("value"); set => S("value", value); }
    }

    public interface IGaugeSegmentInfo
    {
        IEnumerable<GaugeSegmentInfoColors> Colors { get; }
        IEnumerable<GaugeSegmentInfoLimits> Limits { get; }
    }

    public class GaugeSegmentInfo : AbstractStructure, IGaugeSegmentInfo
    {
        public IEnumerable<GaugeSegmentInfoColors> Colors { get => G<IEnumerable<GaugeSegmentInfoColors>>("colors"); set => S("colors", value); }
        public IEnumerable<GaugeSegmentInfoLimits> Limits { get => G<IEnumerable<GaugeSegmentInfoLimits>>("limits"); set => S("limits", value); }
    }

    public class BarchartDataPoint : AbstractStructure
    {
        public bool ShowLabels { get => G<bool>("showLabels"); set => S("showLabels", value); }
    }

    public class CombochartDataPoint : AbstractStructure
    {
        public bool Show { get => G<bool>("show"); set => S("show", value); }
    }

    public class LinechartDataPoint : AbstractStructure
    {
        public bool Show { get => G<bool>("show"); set => S("show", value); }
        public bool ShowLabels { get => G<bool>("showLabels"); set => S("showLabels", value); }
    }

    public class PiechartDataPoint : AbstractStructure
    {
        public bool Auto { get => G<bool>("auto"); set => S("auto", value); }
        public PiechartDataPointLabelMode LabelMode { get => G<PiechartDataPointLabelMode>("labelMode"); set => S("labelMode", value); }
    }

    public class ScatterplotDataPoint : AbstractStructure
    {
        public int BubbleSizes { get => G<int>("bubbleSizes"); set => S("bubbleSizes", value); }
        public IEnumerable<int> RangeBubbleSizes { get => G<IEnumerable<int>>("rangeBubbleSizes"); set => S("rangeBubbleSizes", value); }
    }

    /// <summary>What every visualization's properties share.</summary>
    public class VisualizationProperties : GenericObjectProperties
    {
        public string Title { get => G<string>("title"); set => S("title", value); }
        public string Subtitle { get => G<string>("subtitle"); set => S("subtitle", value); }
        public string Footnote { get => G<string>("footnote"); set => S("footnote", value); }
        public bool ShowTitles { get => G<bool>("showTitles"); set => S("showTitles", value); }
        public HyperCubeDef HyperCubeDef { get => G<HyperCubeDef>("qHyperCubeDef"); set => S("qHyperCubeDef", value); }
        public ColorMode Color { get => G<ColorMode>("color"); set => S("color", value); }
        public Legend Legend { get => G<Legend>("legend"); set => S("legend", value); }
    }

    public class BarchartProperties : VisualizationProperties
    {
        public DimensionAxis DimensionAxis { get => G<DimensionAxis>("dimensionAxis"); set => S("dimensionAxis", value); }
        public MeasureAxis MeasureAxis { get => G<MeasureAxis>("measureAxis"); set => S("measureAxis", value); }
        public Orientation Orientation { get => G<Orientation>("orientation"); set => S("orientation", value); }
        public BarGrouping BarGrouping { get => G<BarGrouping>("barGrouping"); set => S("barGrouping", value); }
        public GridLines GridLine { get => G<GridLines>("gridLine"); set => S("gridLine", value); }
        public ReferenceLinesContainer RefLine { get => G<ReferenceLinesContainer>("refLine"); set => S("refLine", value); }
        public BarchartDataPoint DataPoint { get => G<BarchartDataPoint>("dataPoint"); set => S("dataPoint", value); }
    }

    public class CombochartProperties : VisualizationProperties
    {
        public BarGrouping BarGrouping { get => G<BarGrouping>("barGrouping"); set => S("barGrouping", value); }
        public CombochartDataPoint DataPoint { get => G<CombochartDataPoint>("dataPoint"); set => S("dataPoint", value); }
        public DimensionAxis DimensionAxis { get => G<DimensionAxis>("dimensionAxis"); set => S("dimensionAxis", value); }
        public IEnumerable<MeasureAxis> MeasureAxes { get => G<IEnumerable<MeasureAxis>>("measureAxes"); set => S("measureAxes", value); }
        public NullMode NullMode { get => G<NullMode>("nullMode"); set => S("nullMode", value); }
        public Orientation Orientation { get => G<Orientation>("orientation"); set => S("orientation", value); }
    }

    public class LinechartProperties : VisualizationProperties
    {
        public LinechartPropertiesLineType LineType { get => G<LinechartPropertiesLineType>("lineType"); set => S("lineType", value); }
        public LinechartMeasureAxis MeasureAxis { get => G<LinechartMeasureAxis>("measureAxis"); set => S("measureAxis", value); }
        public DimensionAxis DimensionAxis { get => G<DimensionAxis>("dimensionAxis"); set => S("dimensionAxis", value); }
        public NullMode NullMode { get => G<NullMode>("nullMode"); set => S("nullMode", value); }
        public GridLines GridLine { get => G<GridLines>("gridLine"); set => S("gridLine", value); }
        public bool SeparateStacking { get => G<bool>("separateStacking"); set => S("separateStacking", value); }
        public bool StackedArea { get => G<bool>("stackedArea"); set => S("stackedArea", value); }
        public LinechartDataPoint DataPoint { get => G<LinechartDataPoint>("dataPoint"); set => S("dataPoint", value); }
        public ReferenceLinesContainer RefLine { get => G<ReferenceLinesContainer>("refLine"); set => S("refLine", value); }
    }

    public class ScatterplotProperties : VisualizationProperties
    {
        public ScatterplotDataPoint DataPoint { get => G<ScatterplotDataPoint>("dataPoint"); set => S("dataPoint", value); }
        public GridLines GridLine { get => G<GridLines>("gridLine"); set => S("gridLine", value); }
        public ScatterplotLabels Labels { get => G<ScatterplotLabels>("labels"); set => S("labels", value); }
        public ReferenceLinesContainer RefLine { get => G<ReferenceLinesContainer>("refLine"); set => S("refLine", value); }
        public ScatterplotXAxis XAxis { get => G<ScatterplotXAxis>("xAxis"); set => S("xAxis", value); }
        public ScatterplotYAxis YAxis { get => G<ScatterplotYAxis>("yAxis"); set => S("yAxis", value); }
    }

    public class PiechartProperties : VisualizationProperties
    {
        public PiechartDataPoint DataPoint { get => G<PiechartDataPoint>("dataPoint"); set => S("dataPoint", value); }
        public bool DimensionTitle { get => G<bool>("dimensionTitle"); set => S("dimensionTitle", value); }
        public PiechartDonut Donut { get => G<PiechartDonut>("donut"); set => S("donut", value); }
    }

    public class GaugeProperties : VisualizationProperties
    {
        public float Angle { get => G<float>("angle"); set => S("angle", value); }
        public bool AutoOrientation { get => G<bool>("autoOrientation"); set => S("autoOrientation", value); }
        public bool DisclaimerClosed { get => G<bool>("disclaimerClosed"); set => S("disclaimerClosed", value); }
        public GaugePropertiesGaugetype Gaugetype { get => G<GaugePropertiesGaugetype>("gaugetype"); set => S("gaugetype", value); }
        public int MaxSegments { get => G<int>("maxSegments"); set => S("maxSegments", value); }
        public GaugeMeasureAxis MeasureAxis { get => G<GaugeMeasureAxis>("measureAxis"); set => S("measureAxis", value); }
        public GaugePropertiesOrientation Orientation { get => G<GaugePropertiesOrientation>("orientation"); set => S("orientation", value); }
        public int ProgressColor { get => G<int>("progressColor"); set => S("progressColor", value); }
        public ReferenceLinesContainer RefLine { get => G<ReferenceLinesContainer>("refLine"); set => S("refLine", value); }
        public GaugeSegmentInfo SegmentInfo { get => G<GaugeSegmentInfo>("segmentInfo"); set => S("segmentInfo", value); }
        public bool UseSegments { get => G<bool>("useSegments"); set => S("useSegments", value); }
        public GaugePropertiesValueMode ValueMode { get => G<GaugePropertiesValueMode>("valueMode"); set => S("valueMode", value); }
    }

    public class TableProperties : VisualizationProperties
    {
        public TableTotals Totals { get => G<TableTotals>("totals"); set => S("totals", value); }
    }

    public class TreemapProperties : VisualizationProperties
    {
        public TreemapLabels Labels { get => G<TreemapLabels>("labels"); set => S("labels", value); }
    }

    public class TextImageProperties : VisualizationProperties
    {
        public string Markdown { get => G<string>("markdown"); set => S("markdown", value); }
        public TextImageBackgroundDef Background { get => G<TextImageBackgroundDef>("background"); set => S("background", value); }
    }

    public class HyperCubeDef : AbstractStructure
    {
        public IEnumerable<HyperCubeDimensionDef> Dimensions { get => G<IEnumerable<HyperCubeDimensionDef>>("qDimensions"); set => S("qDimensions", value); }
        public IEnumerable<HyperCubeMeasureDef> Measures { get => G<IEnumerable<HyperCubeMeasureDef>>("qMeasures"); set => S("qMeasures", value); }
        public IEnumerable<NxPage> InitialDataFetch { get => G<IEnumerable<NxPage>>("qInitialDataFetch"); set => S("qInitialDataFetch", value); }
        public bool AlwaysFullyExpanded { get => G<bool>("qAlwaysFullyExpanded"); set => S("qAlwaysFullyExpanded", value); }
        public NxHypercubeMode Mode { get => G<NxHypercubeMode>("qMode"); set => S("qMode", value); }
    }

    public class CombochartHyperCubeDef : HyperCubeDef { }

    public class TableHyperCubeDef : HyperCubeDef
    {
        public IEnumerable<int> ColumnOrder { get => G<IEnumerable<int>>("qColumnOrder"); set => S("qColumnOrder", value); }
    }

    public class TableHyperCubeDimensionDef : HyperCubeDimensionDef { }
    public class TableHyperCubeMeasureDef : HyperCubeMeasureDef { }
}
