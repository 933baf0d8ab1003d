// Stand-in for the engine SDK: the layouts, hypercube and list-object structures and data-page
// types of Qlik.Sense.Client.Visualizations that the driver reads or builds. Each member is one
// key of the engine's JSON.
using System.Collections.Generic;
using Qlik.Engine;
using Qlik.Sense.Client;

namespace Qlik.Sense.Client.Visualizations
{
    /// <summary>
    /// Layout, hypercube, list-object, pivot-page and sheet structures, each member reading or
    /// writing one JSON key through G and S, so a layout is read by wrapping the engine's JSON and
    /// walking typed members such as qHyperCube, qListObject or qChildList. Most layout members
    /// here are read-only getters. SheetCell is the exception: its grid position can be set as a
    /// whole through SetBounds.
    /// </summary>
    public enum NxSelectionCellType { NxLeftCell, NxTopCell }
    /// <summary>
    /// This enum holds only the straight mode, whereas the SDK enum also has pivot, stacked-pivot
    /// and tree modes, so a layout whose JSON reports one of those modes has no named value to map
    /// to.
    /// </summary>
    public enum NxHypercubeMode { DATA_MODE_STRAIGHT }
    public enum NxDataReductionMode { DATA_REDUCTION_ONEDIM }

    public class NxInfo : AbstractStructure
    {
        public string Id { get => G<string>("qId"); set => S("qId", value); }
        public string Type { get => G<string>("qType"); set => S("qType", value); }
    }

    public class Rect : AbstractStructure
    {
        public int Left { get => G<int>("qLeft"); set => S("qLeft", value); }
        public int Top { get => G<int>("qTop"); set => S("qTop", value); }
        public int Width { get => G<int>("qWidth"); set => S("qWidth", value); }
        public int Height { get => G<int>("qHeight"); set => S("qHeight", value); }
    }

    public class NxPage : Rect { }

    public class NxDataAreaPage : AbstractStructure
    {
        public double Left { get => G<double>("qLeft"); set => S("qLeft", value); }
        public double Top { get => G<double>("qTop"); set => S("qTop", value); }
        public double Width { get => G<double>("qWidth"); set => S("qWidth", value); }
        public double Height { get => G<double>("qHeight"); set => S("qHeight", value); }
    }

    public class NxViewPort : AbstractStructure
    {
        public int Width { get => G<int>("qWidth"); set => S("qWidth", value); }
        public int Height { get => G<int>("qHeight"); set => S("qHeight", value); }
    }

    public class NxPageTreeNode : AbstractStructure
    {
        public Rect Area { get => G<Rect>("qArea"); set => S("qArea", value); }
        public bool AllValues { get => G<bool>("qAllValues"); set => S("qAllValues", value); }
    }

    public class NxTreeDataOption : AbstractStructure
    {
        public IEnumerable<NxPageTreeNode> TreeNodes { get => G<IEnumerable<NxPageTreeNode>>("qTreeNodes"); set => S("qTreeNodes", value); }
    }

    public class NxTreeNode : AbstractStructure { }

    public interface INxLayoutErrors { int ErrorCode { get; } }

    public class NxLayoutErrors : AbstractStructure, INxLayoutErrors
    {
        public int ErrorCode => G<int>("qErrorCode");
        public override string ToString() => "ErrorCode<" + ErrorCode + ">";
    }

    public interface INxValidationError
    {
        int ErrorCode { get; }
        string Context { get; }
        string ExtendedMessage { get; }
    }

    public class NxValidationError : NxLayoutErrors, INxValidationError
    {
        public string Context => G<string>("qContext");
        public string ExtendedMessage => G<string>("qExtendedMessage");
    }

    public class Size : AbstractStructure
    {
        public int cx => G<int>("qcx");
        public int cy => G<int>("qcy");
    }

    public class HyperCubeDimensionq : AbstractStructure
    {
        public int Cardinal => G<int>("qCardinal");
        public NxValidationError Error => G<NxValidationError>("qError");
    }

    public class HyperCubeMeasureq : AbstractStructure
    {
        public double Min => G<double>("qMin");
        public double Max => G<double>("qMax");
        public NxValidationError Error => G<NxValidationError>("qError");
    }

    public class VisualizationHyperCube : AbstractStructure
    {
        public Size Size => G<Size>("qSize");
        public IEnumerable<HyperCubeDimensionq> DimensionInfo => G<IEnumerable<HyperCubeDimensionq>>("qDimensionInfo");
        public IEnumerable<HyperCubeMeasureq> MeasureInfo => G<IEnumerable<HyperCubeMeasureq>>("qMeasureInfo");
        public NxValidationError Error => G<NxValidationError>("qError");
        public NxHypercubeMode Mode => G<NxHypercubeMode>("qMode");
        public IEnumerable<NxPivotPage> PivotDataPages => G<IEnumerable<NxPivotPage>>("qPivotDataPages");
    }

    public class NxListObjectExpression : AbstractStructure
    {
        public NxLayoutErrors Error => G<NxLayoutErrors>("qError");
    }

    public class ListObject : AbstractStructure
    {
        public HyperCubeDimensionq DimensionInfo => G<HyperCubeDimensionq>("qDimensionInfo");
        public IEnumerable<NxListObjectExpression> Expressions => G<IEnumerable<NxListObjectExpression>>("qExpressions");
        public NxValidationError Error => G<NxValidationError>("qError");
    }

    public interface INxPivotDimensionCell
    {
        bool CanExpand { get; }
        bool CanCollapse { get; }
        NxDimCellType Type { get; }
    }

    public class NxPivotDimensionCell : AbstractStructure, INxPivotDimensionCell
    {
        public bool CanExpand => G<bool>("qCanExpand");
        public bool CanCollapse => G<bool>("qCanCollapse");
        public NxDimCellType Type => G<NxDimCellType>("qType");
        public IEnumerable<NxPivotDimensionCell> SubNodes => G<IEnumerable<NxPivotDimensionCell>>("qSubNodes");
    }

    public interface INxPivotPage
    {
        IEnumerable<NxPivotDimensionCell> Left { get; }
        IEnumerable<NxPivotDimensionCell> Top { get; }
    }

    public class NxPivotPage : AbstractStructure, INxPivotPage
    {
        public IEnumerable<NxPivotDimensionCell> Left => G<IEnumerable<NxPivotDimensionCell>>("qLeft");
        public IEnumerable<NxPivotDimensionCell> Top => G<IEnumerable<NxPivotDimensionCell>>("qTop");
    }

    public interface INxSelectionCell
    {
        int Row { get; }
        int Col { get; }
        NxSelectionCellType Type { get; }
    }

    public class NxSelectionCell : AbstractStructure, INxSelectionCell
    {
        public int Row { get => G<int>("qRow"); set => S("qRow", value); }
        public int Col { get => G<int>("qCol"); set => S("qCol", value); }
        public NxSelectionCellType Type { get => G<NxSelectionCellType>("qType"); set => S("qType", value); }
    }

    public class GenericObjectLayout : AbstractStructure
    {
        public NxInfo Info => G<NxInfo>("qInfo");
        public NxLayoutErrors Error => G<NxLayoutErrors>("qError");
    }

    public interface IListboxLayout
    {
        NxInfo Info { get; }
        NxLayoutErrors Error { get; }
        ListObject ListObject { get; }
    }

    public class ListboxLayout : GenericObjectLayout, IListboxLayout
    {
        public ListObject ListObject => G<ListObject>("qListObject");
    }

    public class AppFieldLayout : ListboxLayout { }

    public class FilterpaneListboxObjectViewListContainer : AbstractStructure
    {
        public NxInfo Info => G<NxInfo>("qInfo");
    }

    public class FilterpaneListboxObjectViewList : AbstractStructure
    {
        public IEnumerable<FilterpaneListboxObjectViewListContainer> Items => G<IEnumerable<FilterpaneListboxObjectViewListContainer>>("qItems");
    }

    public interface IFilterpaneLayout
    {
        NxInfo Info { get; }
        FilterpaneListboxObjectViewList ChildList { get; }
    }

    public class FilterpaneLayout : GenericObjectLayout, IFilterpaneLayout
    {
        public FilterpaneListboxObjectViewList ChildList => G<FilterpaneListboxObjectViewList>("qChildList");
    }

    public class Layer : AbstractStructure
    {
        public string CId => G<string>("cId");
    }

    public interface IMapLayout
    {
        NxInfo Info { get; }
        IEnumerable<Layer> Layers { get; }
    }

    public class MapLayout : GenericObjectLayout, IMapLayout
    {
        public IEnumerable<Layer> Layers => G<IEnumerable<Layer>>("layers");
    }

    public class PivottableLayout : GenericObjectLayout
    {
        public VisualizationHyperCube HyperCube => G<VisualizationHyperCube>("qHyperCube");
    }

    public class BoxplotDef : AbstractStructure
    {
        public VisualizationHyperCube HyperCube => G<VisualizationHyperCube>("qHyperCube");
    }

    public class BoxplotLayout : GenericObjectLayout
    {
        public BoxplotDef BoxplotDef => G<BoxplotDef>("boxplotDef");
    }

    public class SheetCell : AbstractStructure
    {
        public string Name { get => G<string>("name"); set => S("name", value); }
        public string Type { get => G<string>("type"); set => S("type", value); }
        public int Col { get => G<int>("col"); set => S("col", value); }
        public int Row { get => G<int>("row"); set => S("row", value); }
        public int Colspan { get => G<int>("colspan"); set => S("colspan", value); }
        public int Rowspan { get => G<int>("rowspan"); set => S("rowspan", value); }

        public void SetBounds(int col, int row, int colspan, int rowspan)
        {
            Col = col;
            Row = row;
            Colspan = colspan;
            Rowspan = rowspan;
        }
    }

    public class SheetObjectViewListData : AbstractStructure
    {
        public string Title => G<string>("title");
        public IEnumerable<SheetCell> Cells => G<IEnumerable<SheetCell>>("cells");
    }

    public class SheetObjectViewListContainer : AbstractStructure, ISheetObjectViewListContainer
    {
        public NxInfo Info => G<NxInfo>("qInfo");
        public AbstractStructure Meta => G<AbstractStructure>("qMeta");
        public SheetObjectViewListData Data => G<SheetObjectViewListData>("qData");
    }

    public class SheetObjectViewList : AbstractStructure
    {
        public IEnumerable<SheetObjectViewListContainer> Items => G<IEnumerable<SheetObjectViewListContainer>>("qItems");
    }

    public class ObjectsChangedEventArgs : System.EventArgs
    {
        public ObjectsChangedEventArgs(IEnumerable<int> objects) { Objects = objects; }
        /// <summary>Handles of the changed objects.</summary>
        public IEnumerable<int> Objects { get; }
    }
}
