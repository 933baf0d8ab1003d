// Stand-in for the engine SDK: the definitions (properties) of hypercubes, list objects,
// listboxes and filter panes that the driver builds, in Qlik.Sense.Client.Visualizations.
using System.Collections.Generic;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations.Components;

namespace Qlik.Sense.Client.Visualizations
{
    /// <summary>
    /// Dimension, measure, number-format, listbox and filter-pane definitions, each member stored
    /// as one JSON key through G and S. HyperCubeMeasureDef nests its expression and formatting
    /// under "qDef" as a HyperCubeMeasureqDef. ListboxProperties and FilterpaneProperties write
    /// "visualization" and "qChildListDef" into their JSON when they are constructed.
    /// </summary>
    public interface IHyperCubeDimensionDef
    {
        NxInlineDimensionDef Def { get; }
        string LibraryId { get; }
    }

    public class HyperCubeDimensionDef : AbstractStructure, IHyperCubeDimensionDef
    {
        public NxInlineDimensionDef Def { get => G<NxInlineDimensionDef>("qDef"); set => S("qDef", value); }
        public string LibraryId { get => G<string>("qLibraryId"); set => S("qLibraryId", value); }
        public OtherTotalSpecProp OtherTotalSpec { get => G<OtherTotalSpecProp>("qOtherTotalSpec"); set => S("qOtherTotalSpec", value); }
    }

    /// <summary>A number format, kept as the engine's JSON.</summary>
    public class FieldAttributes : AbstractStructure
    {
        public string Fmt { get => G<string>("qFmt"); set => S("qFmt", value); }
        public string Dec { get => G<string>("qDec"); set => S("qDec", value); }
        public string Thou { get => G<string>("qThou"); set => S("qThou", value); }
    }

    public class HyperCubeMeasureqDef : AbstractStructure
    {
        public string Def { get => G<string>("qDef"); set => S("qDef", value); }
        public string Label { get => G<string>("qLabel"); set => S("qLabel", value); }
        public string Description { get => G<string>("qDescription"); set => S("qDescription", value); }
        public IEnumerable<string> Tags { get => G<IEnumerable<string>>("qTags"); set => S("qTags", value); }
        public NxGrpType Grouping { get => G<NxGrpType>("qGrouping"); set => S("qGrouping", value); }
        public FieldAttributes NumFormat { get => G<FieldAttributes>("qNumFormat"); set => S("qNumFormat", value); }
        public bool NumFormatFromTemplate { get => G<bool>("qNumFormatFromTemplate"); set => S("qNumFormatFromTemplate", value); }
        public bool Relative { get => G<bool>("qRelative"); set => S("qRelative", value); }
        public bool BrutalSum { get => G<bool>("qBrutalSum"); set => S("qBrutalSum", value); }
        public string AggrFunc { get => G<string>("qAggrFunc"); set => S("qAggrFunc", value); }
        public int Accumulate { get => G<int>("qAccumulate"); set => S("qAccumulate", value); }
        public bool ReverseSort { get => G<bool>("qReverseSort"); set => S("qReverseSort", value); }
        public int ActiveExpression { get => G<int>("qActiveExpression"); set => S("qActiveExpression", value); }
        public IEnumerable<string> Expressions { get => G<IEnumerable<string>>("qExpressions"); set => S("qExpressions", value); }
        public bool AutoSort { get => G<bool>("autoSort"); set => S("autoSort", value); }
    }

    public class HyperCubeAttrExprDef : AbstractStructure { }

    public interface IHyperCubeMeasureDef
    {
        HyperCubeMeasureqDef Def { get; }
        string LibraryId { get; }
        SortCriteria SortBy { get; }
        IEnumerable<HyperCubeAttrExprDef> AttributeExpressions { get; }
    }

    public class HyperCubeMeasureDef : AbstractStructure, IHyperCubeMeasureDef
    {
        public HyperCubeMeasureqDef Def { get => G<HyperCubeMeasureqDef>("qDef"); set => S("qDef", value); }
        public string LibraryId { get => G<string>("qLibraryId"); set => S("qLibraryId", value); }
        public SortCriteria SortBy { get => G<SortCriteria>("qSortBy"); set => S("qSortBy", value); }
        public IEnumerable<HyperCubeAttrExprDef> AttributeExpressions { get => G<IEnumerable<HyperCubeAttrExprDef>>("qAttributeExpressions"); set => S("qAttributeExpressions", value); }
    }

    public class VisualizationHyperCubeDef : HyperCubeDef { }

    public class ListboxProperties : GenericObjectProperties
    {
        public ListboxProperties() { S("visualization", "listbox"); }
        public string Title { get => G<string>("title"); set => S("title", value); }
        public ListObjectDef ListObjectDef { get => G<ListObjectDef>("qListObjectDef"); set => S("qListObjectDef", value); }
    }

    public class FilterpaneProperties : VisualizationProperties
    {
        public FilterpaneProperties() { S("qChildListDef", new Newtonsoft.Json.Linq.JObject()); }
    }
}
