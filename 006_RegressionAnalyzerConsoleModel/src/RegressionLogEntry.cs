using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RegressionAnalyzerConsole.Model
{
    /// <summary>
    /// A message sent to or received from the engine: one JSON-RPC object on one line.
    /// </summary>
    public class RegressionLogEntry : IRegressionLogEntry
    {
        public enum TransmissionTypes
        {
            Sent,
            Received
        }

        public RegressionLogEntry(string content)
        {
            TransmissionType = TransmissionTypes.Received;
            // Lines that are not a JSON object (blank or unrecognised) keep a null ContentObject.
            try
            {
                ContentObject = JsonConvert.DeserializeObject(content) as JObject;
            }
            catch (JsonException)
            {
                ContentObject = null;
            }
        }

        public TransmissionTypes TransmissionType { get; set; }

        public JObject ContentObject { get; }

        /// <summary>The object type of a layout reply (result.qLayout.qInfo.qType), such as "SheetList".</summary>
        public string Name { get; set; }

        /// <summary>True for a layout reply of an object, the entries the log is read for.</summary>
        public bool Visible { get; set; }

        /// <summary>The results of the replies that belong to this entry's object, in id order.</summary>
        public List<JToken> Data { get; } = new List<JToken>();

        public void ProcessContent()
        {
            Name = ContentObject?.SelectToken("result.qLayout.qInfo.qType")?.ToString();
            Visible = Name != null;
        }

        /// <summary>A top-level value as text ("id", "handle", "method"), or null when it is missing.</summary>
        public string GetValue(string name)
        {
            return ContentObject?[name]?.ToString();
        }

        /// <summary>The lists found at the path of property names.</summary>
        public List<JArray> GetList(List<string> path)
        {
            JToken token = ContentObject;
            foreach (var name in path)
                token = (token as JObject)?[name];
            return token is JArray list ? new List<JArray> { list } : new List<JArray>();
        }

        public void AppendDataFrom(List<RegressionLogEntry> entries)
        {
            Data.AddRange(entries.Where(entry => entry != this).Select(entry => entry.ContentObject?["result"]).Where(result => result != null));
        }
    }
}
