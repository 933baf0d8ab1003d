// Stand-in for the engine SDK: the plain in-process engine behind the SDK types. Apps are JSON
// files in the folder named by ENGINE_SDK_APPS (default: the "apps" folder beside this dll); every
// layout, data page, selection state and search result is computed here from an app's rows and
// objects and from the calls made.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Qlik.Engine.Communication;

namespace Qlik.Engine
{
    internal static class EngineHost
    {
        internal const string FolderVariable = "ENGINE_SDK_APPS";
        private static readonly object Sync = new object();
        private static string _folder;
        private static Dictionary<string, AppModel> _apps;
        private static JObject _hub;

        internal static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(FolderVariable);
                return string.IsNullOrWhiteSpace(folder) ? Path.Combine(Path.GetDirectoryName(typeof(EngineHost).Assembly.Location), "apps") : folder;
            }
        }

        private static Dictionary<string, AppModel> Apps
        {
            get
            {
                var folder = Folder;
                if (_apps != null && _folder == folder) return _apps;
                _folder = folder;
                _apps = new Dictionary<string, AppModel>();
                var hubFile = Path.Combine(folder, "hub.json");
                _hub = File.Exists(hubFile) ? JObject.Parse(File.ReadAllText(hubFile)) : new JObject();
                if (Directory.Exists(folder))
                    foreach (var file in Directory.GetFiles(folder, "*.json").Where(f => Path.GetFileName(f) != "hub.json"))
                    {
                        var model = new AppModel(JObject.Parse(File.ReadAllText(file)), file);
                        _apps[model.Id] = model;
                    }
                return _apps;
            }
        }

        internal static JObject Hub { get { lock (Sync) { var _ = Apps; return _hub; } } }
        internal static List<AppModel> List() { lock (Sync) return Apps.Values.ToList(); }

        internal static AppModel Find(string idOrName)
        {
            lock (Sync)
            {
                if (idOrName != null && Apps.TryGetValue(idOrName, out var model)) return model;
                return Apps.Values.FirstOrDefault(a => a.Title == idOrName) ?? throw Error.NotFound("App", idOrName);
            }
        }

        internal static AppModel Create(string name)
        {
            lock (Sync)
            {
                var id = Guid.NewGuid().ToString();
                var doc = new JObject { ["qId"] = id, ["qTitle"] = name, ["qScript"] = "", ["data"] = new JObject { ["fields"] = new JArray(), ["rows"] = new JArray() }, ["objects"] = new JArray() };
                Directory.CreateDirectory(Folder);
                var model = new AppModel(doc, Path.Combine(Folder, id + ".json"));
                model.Save();
                return Apps[id] = model;
            }
        }

        internal static bool Destroy(string id, QlikConnection by)
        {
            AppModel model;
            lock (Sync)
            {
                if (id == null || !Apps.TryGetValue(id, out model)) return false;
                Apps.Remove(id);
                if (model.File != null) File.Delete(model.File);
            }
            // Sessions that have the app open lose it, as the engine closes them.
            List<App> sessions;
            lock (model) sessions = model.Sessions.Where(a => a.Connection != by).ToList();
            foreach (var app in sessions)
                app.Connection.Fail(new CommunicationErrorException("The app <" + id + "> was deleted", null));
            return true;
        }

        private static readonly Lazy<List<string>> LocalNames = new Lazy<List<string>>(() =>
        {
            var names = new List<string> { "localhost", Environment.MachineName, Dns.GetHostName() };
            try
            {
                names.Add(Dns.GetHostEntry(Dns.GetHostName()).HostName);
                names.AddRange(Dns.GetHostAddresses(Dns.GetHostName()).Select(a => a.ToString()));
            }
            catch (Exception) { }
            return names;
        });

        /// <summary>Only this machine is served: localhost, its loopback addresses and its own names.</summary>
        internal static bool IsLocal(string host)
        {
            if (string.IsNullOrEmpty(host)) return false;
            host = host.Trim('[', ']');
            if (IPAddress.TryParse(host, out var ip)) return IPAddress.IsLoopback(ip) || LocalNames.Value.Contains(ip.ToString());
            return LocalNames.Value.Any(n => n.Equals(host, StringComparison.OrdinalIgnoreCase) || n.Split('.')[0].Equals(host, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal static class Error
    {
        internal const NxLocalizedErrorCode NotFoundCode = (NxLocalizedErrorCode)2;
        internal const NxLocalizedErrorCode AlreadyExistsCode = (NxLocalizedErrorCode)2000;
        internal static MethodInvocationException NotFound(string what, string id) => new MethodInvocationException(NotFoundCode, what + " <" + id + "> not found");
    }

    /// <summary>One app: its JSON document (data table, objects, script) and the index of its field values.</summary>
    internal class AppModel
    {
        internal readonly JObject Doc;
        internal readonly string File;
        internal readonly List<App> Sessions = new List<App>();
        internal List<string> Fields;
        internal List<List<JToken>> Values;
        internal int[][] Rows;

        internal AppModel(JObject doc, string file)
        {
            Doc = doc;
            File = file;
            if (Doc["qId"] == null) Doc["qId"] = Path.GetFileNameWithoutExtension(file);
            if (!(Doc["objects"] is JArray)) Doc["objects"] = new JArray();
            Index();
        }

        internal string Id => (string)Doc["qId"];
        internal string Title => (string)Doc["qTitle"] ?? Id;
        internal JArray Objects => (JArray)Doc["objects"];
        internal IEnumerable<JObject> OfType(string type) => Objects.OfType<JObject>().Where(o => (string)o.SelectToken("qInfo.qType") == type);
        internal JObject Obj(string id) => Objects.OfType<JObject>().FirstOrDefault(o => (string)o.SelectToken("qInfo.qId") == id);

        internal void Index()
        {
            var data = Doc["data"] as JObject ?? new JObject();
            Fields = (data["fields"] ?? new JArray()).Select(t => (string)t).ToList();
            Values = Fields.Select(_ => new List<JToken>()).ToList();
            var lookup = Fields.Select(_ => new Dictionary<string, int>()).ToList();
            Rows = (data["rows"] ?? new JArray()).Select(row => Fields.Select((f, i) =>
            {
                var value = row[i] ?? JValue.CreateNull();
                var key = value.ToString();
                if (!lookup[i].TryGetValue(key, out var elem))
                {
                    lookup[i][key] = elem = Values[i].Count;
                    Values[i].Add(value);
                }
                return elem;
            }).ToArray()).ToArray();
        }

        internal int Field(string def)
        {
            if (def == null) return -1;
            return Fields.IndexOf(def.Trim().TrimStart('=').Trim().Trim('[', ']'));
        }

        internal string Text(int field, int elem) => Values[field][elem].ToString();

        internal double Num(int field, int elem)
        {
            var v = Values[field][elem];
            if (v.Type == JTokenType.Integer || v.Type == JTokenType.Float) return (double)v;
            return double.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN;
        }

        internal void Save()
        {
            if (File != null) System.IO.File.WriteAllText(File, Doc.ToString());
        }

        /// <summary>Reads the first "LOAD * INLINE [ ... ]" table of the script into the data table.</summary>
        internal bool Reload()
        {
            var match = Regex.Match((string)Doc["qScript"] ?? "", @"LOAD\s+\*\s+INLINE\s*\[(.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success) return false;
            var lines = match.Groups[1].Value.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (lines.Count == 0) return false;
            JToken Value(string s) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (JToken)d : s;
            Doc["data"] = new JObject
            {
                ["fields"] = new JArray(lines[0].Split(',').Select(f => f.Trim())),
                ["rows"] = new JArray(lines.Skip(1).Select(l => new JArray(l.Split(',').Select(v => Value(v.Trim())))))
            };
            Doc["qLastReloadTime"] = DateTime.UtcNow.ToString("o");
            Index();
            return true;
        }
    }

    /// <summary>Measures: Sum, Count, Avg, Min or Max of a field (Count may be distinct), optionally divided by a number; or a number.</summary>
    internal static class Expression
    {
        private static readonly Regex Aggregation = new Regex(@"^\s*=?\s*(sum|count|avg|min|max)\s*\(\s*(distinct\s+)?\[?([^\]\)]+?)\]?\s*\)\s*(?:/\s*([\d.]+))?\s*$", RegexOptions.IgnoreCase);

        internal static bool IsValid(AppModel model, string expr)
        {
            var m = Aggregation.Match(expr ?? "");
            return m.Success ? model.Field(m.Groups[3].Value) >= 0 : double.TryParse((expr ?? "").Trim().TrimStart('='), NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        internal static double Eval(AppModel model, string expr, IList<int[]> rows)
        {
            var m = Aggregation.Match(expr ?? "");
            if (!m.Success)
                return double.TryParse((expr ?? "").Trim().TrimStart('='), NumberStyles.Float, CultureInfo.InvariantCulture, out var constant) ? constant : double.NaN;
            var field = model.Field(m.Groups[3].Value);
            if (field < 0) return double.NaN;
            var elems = rows.Select(r => r[field]).Where(e => model.Values[field][e].Type != JTokenType.Null);
            double result;
            var fn = m.Groups[1].Value.ToLowerInvariant();
            if (fn == "count") result = m.Groups[2].Success ? elems.Distinct().Count() : elems.Count();
            else
            {
                var nums = elems.Select(e => model.Num(field, e)).Where(d => !double.IsNaN(d)).ToList();
                if (nums.Count == 0 && fn != "sum") return double.NaN;
                result = fn == "sum" ? nums.Sum() : fn == "avg" ? nums.Average() : fn == "min" ? nums.Min() : nums.Max();
            }
            return m.Groups[4].Success ? result / double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) : result;
        }

        /// <summary>
        /// NaN shows as "-", and other numbers keep at most two decimals in invariant culture, not
        /// the app's number format as in the engine.
        /// </summary>
        internal static string Format(double d) => double.IsNaN(d) ? "-" : d.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
