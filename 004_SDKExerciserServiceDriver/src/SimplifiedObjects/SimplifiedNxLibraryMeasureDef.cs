/*
 * Copies a library measure's expression, alternative expressions, active index, grouping and label
 * into a settable object, and copies them back into a new NxLibraryMeasureDef.
 */
using System.Collections.Generic;
using Qlik.Engine;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedNxLibraryMeasureDef
    {
        public int ActiveExpression { get; set; }
        public string Def { get; set; }
        public IEnumerable<string> Expressions { get; set; }
        public NxGrpType Grouping { get; set; }
        public string Label { get; set; }

        public SimplifiedNxLibraryMeasureDef(){}

        public SimplifiedNxLibraryMeasureDef(INxLibraryMeasureDef nxLibraryMeasure)
        {
            // ActiveExpression is copied as given; no check ties it to the length of Expressions.
            ActiveExpression = nxLibraryMeasure.ActiveExpression;
            Def = nxLibraryMeasure.Def;
            // Expressions is shared by reference with the source in both directions, not copied
            // element by element.
            Expressions = nxLibraryMeasure.Expressions;
            Grouping = nxLibraryMeasure.Grouping;
            Label = nxLibraryMeasure.Label;
        }

        public NxLibraryMeasureDef ToNxLibraryMeasureDef()
        {
            return new NxLibraryMeasureDef
            {
                ActiveExpression = ActiveExpression,
                Def = Def,
                Expressions = Expressions,
                Grouping = Grouping,
                Label = Label
            };
        }
    }
}
