using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ClickScenarioEditor.ViewModels
{
    /// <summary>
    /// A JSON document as a tree for JsonTreeView: objects become nested dictionaries, arrays are
    /// keyed by index, other values stay as they are.
    /// </summary>
    public class JsonTreeViewModel
    {
        public JsonTreeViewModel(string json)
        {
            Tree = ToTree(JToken.Parse(json)) as Dictionary<string, dynamic> ?? new Dictionary<string, dynamic>();
        }

        public Dictionary<string, dynamic> Tree { get; }

        private static object ToTree(JToken token)
        {
            switch (token)
            {
                case JObject jObject:
                    return jObject.Properties().ToDictionary(p => p.Name, p => (dynamic)ToTree(p.Value));
                case JArray jArray:
                    return jArray.Select((t, i) => new { t, i }).ToDictionary(x => x.i.ToString(), x => (dynamic)ToTree(x.t));
                default:
                    return ((JValue)token).Value ?? string.Empty;
            }
        }
    }
}
