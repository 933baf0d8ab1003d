/*
 * Holds a dimension's "other" and total settings in a flat settable form and converts them back
 * field for field. Several names drop their Other or Global prefix on the way in and regain it on
 * the way out. The only logic is in the ReferencedExpression setter, which rewrites values that
 * start with a single quote, and that rewrite also applies to values set through the interface
 * constructor.
 */
using Qlik.Engine;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedOtherTotalSpecProp
    {
        /// <summary>
        /// Backing field for ReferencedExpression; only its setter writes it.
        /// </summary>
        private string _referencedExpression;

        public bool ApplyEvenWhenPossiblyWrongResult { get; set; }
        public bool ForceBadValueKeeping { get; set; }
        public bool GlobalGrouping { get; set; }
        public bool CollapseInnerDimensions { get; set; }
        public string Counted { get; set; }
        public string Limit { get; set; }
        public OtherLimitMode LimitMode { get; set; }
        public OtherMode Mode { get; set; }
        public OtherSortMode SortMode { get; set; }
        /// <summary>
        /// Example: the value 'Sales' is stored as ='Sales', while Sum(Sales) or =Sum(Sales) is
        /// stored unchanged. Reading the property returns the rewritten form.
        /// </summary>
        public string ReferencedExpression
        {
            get {
                return _referencedExpression;
            }
            set {
                // Null is stored as null, because calling StartsWith on it would throw.
                if(value == null) {
                    _referencedExpression = null;
                } else {
                    // solve label issue that happens for labels that starts directly with the label
                    _referencedExpression = value.StartsWith("'") ? $"={value}" : value;
                }
            }
        }
        public bool SuppressOther { get; set; }
        public TotalMode TotalMode { get; set; }

        public SimplifiedOtherTotalSpecProp(){}

        public SimplifiedOtherTotalSpecProp(IOtherTotalSpecProp otherTotalSpecProp)
        {
            ApplyEvenWhenPossiblyWrongResult = otherTotalSpecProp.ApplyEvenWhenPossiblyWrongResult;
            ForceBadValueKeeping = otherTotalSpecProp.ForceBadValueKeeping;
            GlobalGrouping = otherTotalSpecProp.GlobalOtherGrouping;
            CollapseInnerDimensions = otherTotalSpecProp.OtherCollapseInnerDimensions;
            Counted = otherTotalSpecProp.OtherCounted;
            Limit = otherTotalSpecProp.OtherLimit;
            LimitMode = otherTotalSpecProp.OtherLimitMode;
            Mode = otherTotalSpecProp.OtherMode;
            SortMode = otherTotalSpecProp.OtherSortMode;
            // A null source expression becomes an empty string, so instances built from the
            // interface hold a string here rather than null.
            ReferencedExpression = otherTotalSpecProp.ReferencedExpression ?? string.Empty;
            SuppressOther = otherTotalSpecProp.SuppressOther;
            TotalMode = otherTotalSpecProp.TotalMode;
        }

        public OtherTotalSpecProp ToOtherTotalSpecProp()
        {
            // ReferencedExpression is passed as stored, including any = prefix the setter added.
            return new OtherTotalSpecProp
            {
                ApplyEvenWhenPossiblyWrongResult = ApplyEvenWhenPossiblyWrongResult,
                ForceBadValueKeeping = ForceBadValueKeeping,
                GlobalOtherGrouping = GlobalGrouping,
                OtherCollapseInnerDimensions = CollapseInnerDimensions,
                OtherCounted = Counted,
                OtherLimit = Limit,
                OtherLimitMode = LimitMode,
                OtherMode = Mode,
                OtherSortMode = SortMode,
                ReferencedExpression = ReferencedExpression,
                SuppressOther = SuppressOther,
                TotalMode = TotalMode,
            };
        }
    }
}
