/*
 * Copies a library dimension's field definitions, labels and grouping into a settable object and
 * back, renaming FieldDefs and FieldLabels to Fields and Labels.
 */
using System.Collections.Generic;
using Qlik.Engine;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    public class SimplifiedNxLibraryDimensionDef
    {
        public IEnumerable<string> Fields { get; set; }
        public IEnumerable<string> Labels { get; set; }
        public NxGrpType Grouping { get; set; }

        public SimplifiedNxLibraryDimensionDef() { }

        public SimplifiedNxLibraryDimensionDef(INxLibraryDimension nxLibraryDimensionDef)
        {
            // Both collections are assigned by reference, so the simplified object and the source
            // share the same sequences.
            Fields = nxLibraryDimensionDef.FieldDefs;
            Labels = nxLibraryDimensionDef.FieldLabels;
            Grouping = nxLibraryDimensionDef.Grouping;
        }

        public NxLibraryDimensionDef ToNxLibraryDimensionDef()
        {
            return new NxLibraryDimensionDef
            {
                FieldDefs = Fields,
                FieldLabels = Labels,
                Grouping = Grouping
            };
        }
    }
}
