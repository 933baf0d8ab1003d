/*
 * Copies the six sort directions and the sort expression between the engine's sort criteria and a
 * settable form, dropping the SortBy prefix from the names. No conversion takes place; values pass
 * through unchanged in both directions.
 */
using Qlik.Engine;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedSortCriteria
    {
        public SortDirection ByState { get; set; }
        public SortDirection ByFrequency { get; set; }
        public SortDirection ByNumeric { get; set; }
        public SortDirection ByAscii { get; set; }
        public SortDirection ByLoadOrder { get; set; }
        public SortDirection ByExpression { get; set; }
        /// <summary>
        /// The ValueExpr object is shared by reference with the source, so changing it changes
        /// both.
        /// </summary>
        public ValueExpr Expression { get; set; }

        public SimplifiedSortCriteria(){}

        public SimplifiedSortCriteria(ISortCriteria sortby)
        {
            // A null source leaves every direction at the enum's default value and Expression
            // null, and ToSortCriteria later passes those values on unchanged.
            if (sortby == null) return;
            ByState = sortby.SortByState;
            ByFrequency = sortby.SortByFrequency;
            ByNumeric = sortby.SortByNumeric;
            ByAscii = sortby.SortByAscii;
            ByLoadOrder = sortby.SortByLoadOrder;
            ByExpression = sortby.SortByExpression;
            Expression = sortby.Expression;
        }

        public SortCriteria ToSortCriteria()
        {
            return new SortCriteria
            {
                Expression = Expression,
                SortByAscii = ByAscii,
                SortByExpression = ByExpression,
                SortByFrequency = ByFrequency,
                SortByLoadOrder = ByLoadOrder,
                SortByNumeric = ByNumeric,
                SortByState = ByState
            };
        }
    }
}
