using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.SimplifiedObjects
{
    /// <summary>
    /// Editable mirror of a listbox in a filter pane: its field (or library dimension), title, and
    /// cell on the sheet.
    /// </summary>
    public class SimplifiedListboxProperies
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Field { get; set; }
        public string LibraryId { get; set; }
        public int Col { get; set; }
        public int Row { get; set; }
        public int Colspan { get; set; }
        public int Rowspan { get; set; }

        public ListboxProperties ToListboxProperties()
        {
            return new ListboxProperties
            {
                Title = Title,
                ListObjectDef = new ListObjectDef { LibraryId = LibraryId, Def = new NxInlineDimensionDef { FieldDefs = new[] { Field } } }
            };
        }
    }
}
