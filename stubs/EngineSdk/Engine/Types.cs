// Stand-in for the engine SDK: the Qlik.Engine types the driver names (structures, enums, errors,
// app identifiers), written from the driver's calls.
using System;
using System.Collections.Generic;
using Qlik.Sense.Client.Visualizations;

namespace Qlik.Engine
{
    public enum StateEnumType { S, L, O, XL, XS, OPTION }
    public enum NxDimCellType { NX_DIM_CELL_NORMAL, NxDimCellDiscreteValue, NxDimCellTotal }
    public enum NxLocalizedErrorCode { LOCERR_GENERIC_ABORTED = 15 }
    public enum NxGrpType { }
    public enum SortDirection { }
    public enum OtherMode { }
    public enum OtherLimitMode { }
    public enum OtherSortMode { }
    public enum TotalMode { }

    public class InvocationError
    {
        public NxLocalizedErrorCode Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>An engine call the engine refused.</summary>
    public class MethodInvocationException : Exception
    {
        public MethodInvocationException(NxLocalizedErrorCode code, string message) : base(message)
        {
            InvocationError = new InvocationError { Code = code, Message = message };
        }

        public InvocationError InvocationError { get; }
    }

    public interface IAppIdentifier
    {
        string AppId { get; }
        string AppName { get; }
    }

    public class AppIdentifier : IAppIdentifier
    {
        public string AppId { get; set; }
        public string AppName { get; set; }
    }

    /// <summary>A data connection (connector) of an app.</summary>
    public class Connection : AbstractStructure
    {
        public string Name { get => G<string>("qName"); set => S("qName", value); }
        public string ConnectionString { get => G<string>("qConnectionString"); set => S("qConnectionString", value); }
        public string Type { get => G<string>("qType"); set => S("qType", value); }
        public string UserName { get => G<string>("qUserName"); set => S("qUserName", value); }
        public string Password { get => G<string>("qPassword"); set => S("qPassword", value); }
    }

    public class GenericObjectProperties : AbstractStructure
    {
        public NxInfo Info { get => G<NxInfo>("qInfo"); set => S("qInfo", value); }
        public string ExtendsId { get => G<string>("qExtendsId"); set => S("qExtendsId", value); }
        public IEnumerable<string> GetAllProperties() => Newtonsoft.Json.Linq.Extensions.Values<string>(J.Properties(), "Name");
    }

    public class GenericObjectEntry : AbstractStructure
    {
        public GenericObjectProperties Property { get => G<GenericObjectProperties>("qProperty"); set => S("qProperty", value); }
        public IEnumerable<GenericObjectEntry> Children { get => G<IEnumerable<GenericObjectEntry>>("qChildren"); set => S("qChildren", value); }
    }

    public class NxInlineDimensionDef : AbstractStructure
    {
        public IEnumerable<string> FieldDefs { get => G<IEnumerable<string>>("qFieldDefs"); set => S("qFieldDefs", value); }
        public IEnumerable<string> FieldLabels { get => G<IEnumerable<string>>("qFieldLabels"); set => S("qFieldLabels", value); }
        public NxGrpType Grouping { get => G<NxGrpType>("qGrouping"); set => S("qGrouping", value); }
    }

    public class ListObjectDef : AbstractStructure
    {
        public NxInlineDimensionDef Def { get => G<NxInlineDimensionDef>("qDef"); set => S("qDef", value); }
        public string LibraryId { get => G<string>("qLibraryId"); set => S("qLibraryId", value); }
    }

    public interface INxLibraryDimension
    {
        IEnumerable<string> FieldDefs { get; }
        IEnumerable<string> FieldLabels { get; }
        NxGrpType Grouping { get; }
    }

    public class NxLibraryDimensionDef : NxInlineDimensionDef, INxLibraryDimension { }

    public interface INxLibraryMeasureDef
    {
        string Def { get; }
        string Label { get; }
        NxGrpType Grouping { get; }
        IEnumerable<string> Expressions { get; }
        int ActiveExpression { get; }
    }

    public class NxLibraryMeasureDef : AbstractStructure, INxLibraryMeasureDef
    {
        public string Def { get => G<string>("qDef"); set => S("qDef", value); }
        public string Label { get => G<string>("qLabel"); set => S("qLabel", value); }
        public NxGrpType Grouping { get => G<NxGrpType>("qGrouping"); set => S("qGrouping", value); }
        public IEnumerable<string> Expressions { get => G<IEnumerable<string>>("qExpressions"); set => S("qExpressions", value); }
        public int ActiveExpression { get => G<int>("qActiveExpression"); set => S("qActiveExpression", value); }
    }

    public class NxCell : AbstractStructure
    {
        public string Text => G<string>("qText");
        public int ElemNumber => G<int>("qElemNumber");
        public StateEnumType State => G<StateEnumType>("qState");
    }

    public class NxCellRows : List<NxCell> { }

    public class NxDataPage : AbstractStructure
    {
        public IEnumerable<NxCellRows> Matrix => G<IEnumerable<NxCellRows>>("qMatrix");
    }

    public interface INxStackedPivotCell
    {
        string Text { get; }
        int ElemNo { get; }
        NxDimCellType Type { get; }
        IEnumerable<INxStackedPivotCell> SubNodes { get; }
    }

    public class NxStackedPivotCell : AbstractStructure, INxStackedPivotCell
    {
        public string Text => G<string>("qText");
        public int ElemNo => G<int>("qElemNo");
        public NxDimCellType Type => G<NxDimCellType>("qType");
        public IEnumerable<NxStackedPivotCell> SubNodes => G<IEnumerable<NxStackedPivotCell>>("qSubNodes");
        IEnumerable<INxStackedPivotCell> INxStackedPivotCell.SubNodes => SubNodes;
    }

    public class NxStackPage : AbstractStructure
    {
        public IEnumerable<NxStackedPivotCell> Data => G<IEnumerable<NxStackedPivotCell>>("qData");
    }

    public class ValueExpr : AbstractStructure { }

    public interface ISortCriteria
    {
        SortDirection SortByState { get; }
        SortDirection SortByFrequency { get; }
        SortDirection SortByNumeric { get; }
        SortDirection SortByAscii { get; }
        SortDirection SortByLoadOrder { get; }
        SortDirection SortByExpression { get; }
        ValueExpr Expression { get; }
    }

    public class SortCriteria : AbstractStructure, ISortCriteria
    {
        public SortDirection SortByState { get => G<SortDirection>("qSortByState"); set => S("qSortByState", value); }
        public SortDirection SortByFrequency { get => G<SortDirection>("qSortByFrequency"); set => S("qSortByFrequency", value); }
        public SortDirection SortByNumeric { get => G<SortDirection>("qSortByNumeric"); set => S("qSortByNumeric", value); }
        public SortDirection SortByAscii { get => G<SortDirection>("qSortByAscii"); set => S("qSortByAscii", value); }
        public SortDirection SortByLoadOrder { get => G<SortDirection>("qSortByLoadOrder"); set => S("qSortByLoadOrder", value); }
        public SortDirection SortByExpression { get => G<SortDirection>("qSortByExpression"); set => S("qSortByExpression", value); }
        public ValueExpr Expression { get => G<ValueExpr>("qExpression"); set => S("qExpression", value); }
    }

    public interface IOtherTotalSpecProp
    {
        OtherMode OtherMode { get; }
        string OtherCounted { get; }
        string OtherLimit { get; }
        OtherLimitMode OtherLimitMode { get; }
        bool SuppressOther { get; }
        bool ForceBadValueKeeping { get; }
        bool ApplyEvenWhenPossiblyWrongResult { get; }
        bool GlobalOtherGrouping { get; }
        bool OtherCollapseInnerDimensions { get; }
        OtherSortMode OtherSortMode { get; }
        TotalMode TotalMode { get; }
        string ReferencedExpression { get; }
    }

    public class OtherTotalSpecProp : AbstractStructure, IOtherTotalSpecProp
    {
        public OtherMode OtherMode { get => G<OtherMode>("qOtherMode"); set => S("qOtherMode", value); }
        public string OtherCounted { get => G<string>("qOtherCounted"); set => S("qOtherCounted", value); }
        public string OtherLimit { get => G<string>("qOtherLimit"); set => S("qOtherLimit", value); }
        public OtherLimitMode OtherLimitMode { get => G<OtherLimitMode>("qOtherLimitMode"); set => S("qOtherLimitMode", value); }
        public bool SuppressOther { get => G<bool>("qSuppressOther"); set => S("qSuppressOther", value); }
        public bool ForceBadValueKeeping { get => G<bool>("qForceBadValueKeeping"); set => S("qForceBadValueKeeping", value); }
        public bool ApplyEvenWhenPossiblyWrongResult { get => G<bool>("qApplyEvenWhenPossiblyWrongResult"); set => S("qApplyEvenWhenPossiblyWrongResult", value); }
        public bool GlobalOtherGrouping { get => G<bool>("qGlobalOtherGrouping"); set => S("qGlobalOtherGrouping", value); }
        public bool OtherCollapseInnerDimensions { get => G<bool>("qOtherCollapseInnerDimensions"); set => S("qOtherCollapseInnerDimensions", value); }
        public OtherSortMode OtherSortMode { get => G<OtherSortMode>("qOtherSortMode"); set => S("qOtherSortMode", value); }
        public TotalMode TotalMode { get => G<TotalMode>("qTotalMode"); set => S("qTotalMode", value); }
        public string ReferencedExpression { get => G<string>("qReferencedExpression"); set => S("qReferencedExpression", value); }
    }

    public class NxStreamListEntry : AbstractStructure
    {
        public string Id => G<string>("qId");
        public string Name => G<string>("qName");
    }

    public class CreateAppResult
    {
        public bool Success { get; set; }
        public string AppId { get; set; }
    }

    public class SessionAppFromAppResult
    {
        public string SessionAppId { get; set; }
        public App Return { get; set; }
    }

    public class LocaleInfo : AbstractStructure { }
    public class AppLayout : AbstractStructure { }

    public class AppProperties : AbstractStructure
    {
        public string Title => G<string>("qTitle");
    }
}
