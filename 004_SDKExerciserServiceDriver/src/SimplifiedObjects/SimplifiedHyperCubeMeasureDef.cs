/*
 * Mirrors a hypercube measure definition as a flat settable object so it can round-trip. The
 * constructor copies from the engine interface and lifts the fields of the nested Def to the top
 * level. ToHyperCubeMeasureDef nests them again inside a new HyperCubeMeasureqDef. Sort and
 * NumFormat go through their own simplified classes, while LibraryId and AttributeExpressions are
 * carried alongside the nested Def.
 */
using System.Collections.Generic;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedHyperCubeMeasureDef
    {
        public string Label { get; set; }
        /// <summary>
        /// Holds the nested Def.Def expression text in both directions.
        /// </summary>
        public string Measure { get; set; }
        public bool AutoSort { get; set; }
        public SimplifiedSortCriteria Sort { get; set; }
        public SimplifiedNumFormat NumFormat { get; set; }
        public int Accumulate { get; set; }
        public string LibraryId { get; set; }
        public IEnumerable<HyperCubeAttrExprDef> AttributeExpressions { get; set; }
        public int ActiveExpression { get; set; }
        public string AggrFunc { get; set; }
        public bool BrutalSum { get; set; }
        public string Description { get; set; }
        public IEnumerable<string> Expressions { get; set; }
        public NxGrpType Grouping { get; set; }
        public bool Relative { get; set; }
        public bool ReverseSort { get; set; }
        public IEnumerable<string> Tags { get; set; }
        public bool NumFormatFromTemplate { get; set; }

        public SimplifiedHyperCubeMeasureDef(){}

        public SimplifiedHyperCubeMeasureDef(IHyperCubeMeasureDef hyperCubeMeasureDef)
        {
            // A default HyperCubeMeasureqDef supplies each fallback when the source has no Def. A
            // missing Def therefore yields whatever values that default instance holds.
            var tempMeasure = new HyperCubeMeasureqDef();
            Label = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.Label : tempMeasure.Label;
            Measure = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.Def : tempMeasure.Def;
            // NumFormat is non-null after this constructor because both branches build a new
            // SimplifiedNumFormat.
            NumFormat = hyperCubeMeasureDef.Def != null
                ? new SimplifiedNumFormat(hyperCubeMeasureDef.Def.NumFormat)
                : new SimplifiedNumFormat(tempMeasure.NumFormat);
            // Using ?. on a non-nullable property gives a nullable value, so ?? falls back only
            // when Def itself is null. A Def value of false or 0 is kept, not replaced.
            AutoSort = hyperCubeMeasureDef.Def?.AutoSort ?? tempMeasure.AutoSort;
            Accumulate = hyperCubeMeasureDef.Def?.Accumulate ?? tempMeasure.Accumulate;
            ActiveExpression = hyperCubeMeasureDef.Def?.ActiveExpression ?? tempMeasure.ActiveExpression;
            AggrFunc = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.AggrFunc : tempMeasure.AggrFunc;
            BrutalSum = hyperCubeMeasureDef.Def?.BrutalSum ?? tempMeasure.BrutalSum;
            Description = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.Description : tempMeasure.Description;
            Expressions = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.Expressions : tempMeasure.Expressions;
            Grouping = hyperCubeMeasureDef.Def?.Grouping ?? tempMeasure.Grouping;
            Relative = hyperCubeMeasureDef.Def?.Relative ?? tempMeasure.Relative;
            ReverseSort = hyperCubeMeasureDef.Def?.ReverseSort ?? tempMeasure.ReverseSort;
            Tags = hyperCubeMeasureDef.Def != null ? hyperCubeMeasureDef.Def.Tags : tempMeasure.Tags;
            NumFormatFromTemplate = hyperCubeMeasureDef.Def?.NumFormatFromTemplate ?? tempMeasure.NumFormatFromTemplate;
            // SortBy is passed even when null; SimplifiedSortCriteria then leaves all its fields
            // at their defaults.
            Sort = new SimplifiedSortCriteria(hyperCubeMeasureDef.SortBy);
            LibraryId = hyperCubeMeasureDef.LibraryId;
            // The source collection is assigned by reference, so both objects share the same
            // sequence.
            AttributeExpressions = hyperCubeMeasureDef.AttributeExpressions;
        }

        /// <summary>
        /// Requires NumFormat and Sort to be set, as they are after the interface constructor. An
        /// instance made with the parameterless constructor that leaves them null throws
        /// NullReferenceException here.
        /// </summary>
        public HyperCubeMeasureDef ToHyperCubeMeasureDef()
        {
            var hyperCubeMeasureDef = new HyperCubeMeasureDef
            {
                Def = new HyperCubeMeasureqDef
                {
                    Label = Label,
                    Def = Measure,
                    AutoSort = AutoSort,
                    NumFormat = NumFormat.ToNumFormat(),
                    Accumulate = Accumulate,
                    ActiveExpression = ActiveExpression,
                    AggrFunc = AggrFunc,
                    BrutalSum = BrutalSum,
                    Description = Description,
                    Expressions = Expressions,
                    Grouping = Grouping,
                    Relative = Relative,
                    ReverseSort = ReverseSort,
                    Tags = Tags,
                    NumFormatFromTemplate = NumFormatFromTemplate
                }
            };

            // SortBy, LibraryId and AttributeExpressions sit on the outer definition, not inside
            // the nested Def.
            hyperCubeMeasureDef.SortBy = Sort.ToSortCriteria();
            hyperCubeMeasureDef.LibraryId = LibraryId;
            hyperCubeMeasureDef.AttributeExpressions = AttributeExpressions;

            return hyperCubeMeasureDef;
        }
    }
}
