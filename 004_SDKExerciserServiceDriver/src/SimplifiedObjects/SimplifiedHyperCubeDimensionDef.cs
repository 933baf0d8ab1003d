using System.Collections.Generic;
using Qlik.Sense.Client.Visualizations;
using Qlik.Engine;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    /// <summary>
    /// Editable mirror of a hypercube dimension: a library dimension by LibraryId, or inline fields
    /// with their labels, and the "others" settings.
    /// </summary>
    public class SimplifiedHyperCubeDimensionDef
    {
        public string LibraryId { get; set; }
        public IEnumerable<string> Fields { get; set; }
        public IEnumerable<string> Labels { get; set; }
        public SimplifiedOtherTotalSpecProp OtherTotalSpec { get; set; }

        public HyperCubeDimensionDef ToHyperCubeDimensionDef()
        {
            return new HyperCubeDimensionDef
            {
                LibraryId = LibraryId,
                Def = new NxInlineDimensionDef { FieldDefs = Fields, FieldLabels = Labels },
                OtherTotalSpec = OtherTotalSpec?.ToOtherTotalSpecProp()
            };
        }
    }
}
