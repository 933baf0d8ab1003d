/*
 * Reduces a reference line expression to its label and expression text and rebuilds the nested
 * container on conversion. Each missing level becomes an empty string.
 */
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations.Components;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedRefLineExpr
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public SimplifiedRefLineExpr() { }

        public SimplifiedRefLineExpr(IReferenceLineExpression refLineExpr)
        {
            Label = refLineExpr.Label ?? string.Empty;
            // Substitutes an empty container and an empty ValueExpression as needed, so a null at
            // either level ends as an empty Value.
            var valueExpression = (refLineExpr.Value ?? new ValueExpressionContainer()).ValueExpression ?? new ValueExpression { Expr = string.Empty };
            Value = valueExpression.Expr ?? string.Empty;
        }

        /// <summary>
        /// CId is set to an empty string, so the source's id does not survive a round trip.
        /// </summary>
        public ReferenceLineExpression ToReferenceLineExpression()
        {
            return new ReferenceLineExpression
            {
                Label = Label,
                Value = new ValueExpressionContainer { ValueExpression = new ValueExpression { Expr = Value } },
                CId = string.Empty
            };
        }
    }
}
