/*
 * Converts a reference line's colour, label, show flag and expression into a settable form and
 * back, delegating the expression to SimplifiedRefLineExpr.
 */
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations.Components;
using Newtonsoft.Json;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedReferenceLine
    {
        public int Color { get; set; }
        public string Label { get; set; }
        public SimplifiedRefLineExpr LineExpression { get; set; }
        public bool Show { get; set; }

        public SimplifiedReferenceLine() { }
        
        public SimplifiedReferenceLine(IReferenceLine referenceLine)
        {
            Color = referenceLine.Color;
            Label = referenceLine.Label ?? string.Empty;
            // A missing RefLineExpr becomes a parameterless SimplifiedRefLineExpr whose Label and
            // Value are null, unlike the empty strings the other constructor produces.
            LineExpression = referenceLine.RefLineExpr != null
                ? new SimplifiedRefLineExpr(referenceLine.RefLineExpr)
                : new SimplifiedRefLineExpr();
            Show = referenceLine.Show;
        }

        /// <summary>
        /// A null LineExpression, possible after the parameterless constructor, gives a null
        /// RefLineExpr.
        /// </summary>
        public ReferenceLine ToReferenceLine()
        {
            return new ReferenceLine
            {
                Color = Color,
                Label = Label,
                Show = Show,
                RefLineExpr = LineExpression?.ToReferenceLineExpression()
            };
        }
    }
}
