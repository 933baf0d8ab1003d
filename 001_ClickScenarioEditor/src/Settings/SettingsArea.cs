using System.Collections.Generic;

namespace ClickScenarioEditor.Settings
{
	/// <summary>
	/// One titled group of the settings panel: the settings keys it shows and whether it starts
	/// expanded.
	/// </summary>
	public class SettingsArea
	{
		public bool Expanded { get; set; }
		public IEnumerable<string> Items { get; set; } = new string[0];
	}
}
