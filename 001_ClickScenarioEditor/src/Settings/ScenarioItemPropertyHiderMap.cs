using System.Collections.Generic;

namespace ClickScenarioEditor.Settings
{
	/// <summary>
	/// Show/hide rules of one item type: Hide names the properties hidden at first;
	/// ShowPropertiesMap maps a property name and one of its values (enum member name, or
	/// "true"/"false") to the properties that value shows.
	/// </summary>
	public class ScenarioItemPropertyHiderMap
	{
		public Dictionary<string, Dictionary<string, IEnumerable<string>>> ShowPropertiesMap { get; set; } = new Dictionary<string, Dictionary<string, IEnumerable<string>>>();
		public IEnumerable<string> Hide { get; set; } = new string[0];
	}
}
