/*
 * Wraps a JSON action the editor cannot interpret and keeps its text for display. A missing
 * Disabled field is written into the shared token as false. UnsupportedAction is captured before
 * that default is written, so the text lacks Disabled until SetDisabled edits the token and
 * refreshes it.
 */
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor
{
	public class UnsupportedObject
	{
		private readonly JToken _action;
		public UnsupportedObject(JToken action)
		{
			_action = action;
			UnsupportedAction = _action.ToString();
			var disabled = action["Disabled"] ?? (action["Disabled"] = false);
			Disabled = disabled.ToObject<bool>();
		}

		public string Label => "Unsupported";

		public string UnsupportedAction { get; private set; }

		public bool Disabled { get; }

		public void SetDisabled(bool disabled)
		{
			_action["Disabled"] = disabled;
			UnsupportedAction = _action.ToString();
		}

		public JToken GetJToken()
		{
			return _action;
		}
	}
}
