/*
 * Plain data holders for a sheet and the visualizations it contains, plus text formatting for
 * showing a visualization. ToString builds a one-line label whose title is shortened to a length
 * read from the editor settings. The *AsString helpers join a list with spaces for display.
 */
using System.Collections.Generic;
using ClickScenarioEditor.Settings;

namespace ClickScenarioEditor.AppConnector
{
	public class Sheet
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }

		public List<Visualization> Children { get; set; }
	}

    public class Visualization
    {
	    public string Id { get; set; }
	    public string Title { get; set; }
	    public string Subtitle { get; set; }
	    public string Footnote { get; set; }
	    public string Description { get; set; }

	    public string VisualizationType { get; set; }

		public List<string> Dims { get; set; }
	    public List<string> Labels { get; set; }
	    public List<string> Measure { get; set; }

		public IEnumerable<Visualization> Children { get; set; }

	    public string ExtendsId { get; set; }

	    /// <summary>
	    /// Formats as "Id [Type] (Title)", with an over-long title cut down to exactly maxLength
	    /// characters.
	    /// </summary>
	    public override string ToString()
	    {
		    var s = Title;
		    var maxLength = ClickScenarioEditorSettings.GetSettings().VisualizationMaxTitleLength;
		    // Clamping to 3 keeps maxLength-3 from going negative in Substring.
		    if ( maxLength < 3 ) maxLength = 3;
		    // With maxLength 10 and a 15-character title, the first 7 characters plus "..." give
		    // 10 characters.
		    if( s.Length > maxLength)
			    s = s.Substring( 0, maxLength-3 ) + "...";
		    return $"{Id} [{VisualizationType}] ({s})";
	    }

	    public string DimsAsString()
	    {
		    // A null list gives an empty string instead of reaching string.Join.
		    if (Dims == null) return string.Empty;
		    return string.Join(" ", Dims);
	    }

	    public string LabelsAsString()
	    {
		    if (Labels == null) return string.Empty;
		    return string.Join(" ", Labels);
	    }

	    public string MeasureAsString()
	    {
		    if (Measure == null) return string.Empty;
		    return string.Join(" ", Measure);
	    }
    }
}
