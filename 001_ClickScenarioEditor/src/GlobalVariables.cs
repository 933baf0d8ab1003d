/*
 * Shared static settings key and driver DLL names used for assembly resolution.
 */
using System.Collections.Generic;

namespace ClickScenarioEditor
{
	public static class GlobalVariables
	{
		public const string SETTINGS_KEY = "ClickScenarioSettings";

		public static readonly List<string> ExernalAssemblies = new List<string>();
	}
}
