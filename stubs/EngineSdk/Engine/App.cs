// Stand-in for the engine SDK: an opened app (one session on one app) and the calls the driver
// makes on it. Each call runs through the session's connection; changes to objects are made in the
// app's JSON document and kept there until DoSave writes it back to its file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;

namespace Qlik.Engine
{
    public partial class App
    {
        /// <summary>Raised after a call that changed selections, with the handles of this session's objects.</summary>
        public event EventHandler<ObjectsChangedEventArgs> ObjectsChanged;

        internal void RaiseChanged() => ObjectsChanged?.Invoke(this, new ObjectsChangedEventArgs(Connection.HandlesOf(this)));

        private Task<T> Do<T>(string method, Func<T> body, bool changes = false) =>
            Connection.Call(1, method, () => { lock (Model) return body(); }, changes ? this : null);

        private Task Run(string method, Action body, bool changes = false) => Do(method, () => { body(); return true; }, changes);

        internal GenericObject Open(string id)
        {
            var props = Props(id);
            var type = (string)props["visualization"] ?? (string)props.SelectToken("qInfo.qType");
            GenericObject obj;
            switch (type)
            {
                case "sheet": obj = new Sheet(); break;
                case "barchart": obj = new Barchart(); break;
                case "linechart": obj = new Linechart(); break;
                case "combochart": obj = new Combochart(); break;
                case "piechart": obj = new Piechart(); break;
                case "gauge": obj = new Gauge(); break;
                case "treemap": obj = new Treemap(); break;
                case "text-image": obj = new TextImage(); break;
                case "table": obj = new Table(); break;
                case "pivot-table": obj = new Pivottable(); break;
                case "boxplot": obj = new Boxplot(); break;
                case "histogram": obj = new Histogram(); break;
                case "distributionplot": obj = new Distributionplot(); break;
                case "scatterplot": obj = new Scatterplot(); break;
                case "listbox": obj = new Listbox(); break;
                case "filterpane": obj = new Filterpane(); break;
                case "measure": obj = new Measure(); break;
                case "appfield": obj = new AppField(); break;
                case "dimension": obj = new Dimension(); break;
                case "FieldList": obj = new FieldList(); break;
                case "DimensionList": obj = new DimensionList(); break;
                case "MeasureList": obj = new MeasureList(); break;
                case "BookmarkList": obj = new BookmarkList(); break;
                case "AppObjectList": obj = new AppObjectList(); break;
                default: obj = new GenericObject(); break;
            }
            obj.Init(this, id, type);
            return obj;
        }

        /// <summary>Stores a copy of the properties as a new object (a free id when the wanted one is empty or taken) and returns its id.</summary>
        internal string AddObject(JObject properties, string id, string type, string parentId = null, bool session = false)
        {
            var json = (JObject)properties.DeepClone();
            if (string.IsNullOrWhiteSpace(id) || Model.Obj(id) != null || _sessionObjects.ContainsKey(id)) id = Guid.NewGuid().ToString();
            json["qInfo"] = new JObject { ["qId"] = id, ["qType"] = type };
            if (parentId != null) json["qParentId"] = parentId;
            if (session)
            {
                _sessionObjects[id] = json;
                return id;
            }
            json["qMeta"] = NewMeta();
            Model.Objects.Add(json);
            return id;
        }

        /// <summary>What an object created or duplicated in this session carries: unpublished and owned by the session's user.</summary>
        private JObject NewMeta()
        {
            var user = Connection.Location.User.Split('\\');
            return new JObject
            {
                ["published"] = false, ["privileges"] = new JArray("read", "update", "delete", "publish"),
                ["owner"] = new JObject { ["userDirectory"] = user.Length > 1 ? user[0] : "", ["userId"] = user.Last() }
            };
        }

        internal void Store(string id, JObject properties)
        {
            var obj = Props(id);
            var keep = obj.Properties().Where(p => p.Name == "qInfo" || p.Name == "qParentId" || p.Name == "qMeta").Select(p => (JProperty)p.DeepClone()).ToList();
            obj.RemoveAll();
            foreach (var p in properties.Properties().Where(p => keep.All(k => k.Name != p.Name))) obj.Add(p.DeepClone());
            foreach (var p in keep) obj.Add(p);
        }

        private string Clone(string id)
        {
            var source = Model.Obj(id) ?? throw Error.NotFound("Object", id);
            var copy = (JObject)source.DeepClone();
            var newId = Guid.NewGuid().ToString();
            copy["qInfo"]["qId"] = newId;
            copy["qMeta"] = NewMeta();
            var children = Model.Objects.OfType<JObject>().Where(o => (string)o["qParentId"] == id).ToList();
            Model.Objects.Add(copy);
            foreach (var child in children)
            {
                var childId = Clone((string)child["qInfo"]["qId"]);
                Model.Obj(childId)["qParentId"] = newId;
                foreach (var cell in (copy["cells"] as JArray ?? new JArray()).Where(c => (string)c["name"] == (string)child["qInfo"]["qId"]))
                    cell["name"] = childId;
            }
            return newId;
        }

        private bool Destroy(string id)
        {
            if (id != null && _sessionObjects.Remove(id)) return true;
            var obj = Model.Obj(id);
            if (obj == null) return false;
            foreach (var child in Model.Objects.OfType<JObject>().Where(o => (string)o["qParentId"] == id).ToList())
                Destroy((string)child["qInfo"]["qId"]);
            var parent = Model.Obj((string)obj["qParentId"]);
            foreach (var cell in (parent?["cells"] as JArray ?? new JArray()).Where(c => (string)c["name"] == id).ToList()) cell.Remove();
            obj.Remove();
            return true;
        }

        private JObject Locale() => (JObject)Model.Doc["qLocaleInfo"]?.DeepClone() ?? new JObject
        {
            ["qDecimalSep"] = ".", ["qThousandSep"] = ",", ["qListSep"] = ",", ["qMoneyDecimalSep"] = ".", ["qMoneyThousandSep"] = ",",
            ["qCollation"] = "en-US", ["qDateFmt"] = "YYYY-MM-DD", ["qTimestampFmt"] = "YYYY-MM-DD hh:mm:ss"
        };

        private T SessionObject<T>(string type, JObject properties) where T : GenericObject => (T)Open(AddObject(properties, null, type, null, true));

        public Task<AppLayout> GetAppLayoutAsync() => Do("GetAppLayout", () => Json.Wrap<AppLayout>(new JObject
        {
            ["qTitle"] = Model.Title, ["qFileName"] = Model.File ?? "", ["qLastReloadTime"] = Model.Doc["qLastReloadTime"] ?? "",
            ["qHasScript"] = !string.IsNullOrEmpty((string)Model.Doc["qScript"]), ["qHasData"] = Model.Rows.Length > 0,
            ["published"] = Model.Doc["published"] ?? false, ["stream"] = Model.Doc["stream"], ["qLocaleInfo"] = Locale()
        }));

        public Task<AppProperties> GetAppPropertiesAsync() => Do("GetAppProperties", () => Json.Wrap<AppProperties>(new JObject { ["qTitle"] = Model.Title }));
        public Task<LocaleInfo> GetLocaleInfoAsync() => Do("GetLocaleInfo", () => Json.Wrap<LocaleInfo>(Locale()));

        public Task<T> GetObjectAsync<T>(string id) where T : GenericObject => Do("GetObject", () => (T)Open(id));
        public GenericObject GetGenericObject(string id) => GetObjectAsync<GenericObject>(id).GetAwaiter().GetResult();
        public Task<Sheet> GetSheetAsync(string id) => GetObjectAsync<Sheet>(id);
        public Task<IMeasure> GetMeasureAsync(string id) => Do("GetMeasure", () => (IMeasure)(Measure)Open(id));

        public Task<SheetObjectViewList> GetSheetListAsync() => Do("GetSheetList", () => Json.Wrap<SheetObjectViewList>(ItemList(Model.OfType("sheet").OrderBy(s => (double?)s["rank"] ?? 0))));
        public SheetObjectViewList GetSheetList() => GetSheetListAsync().GetAwaiter().GetResult();

        public Task<FieldList> GetFieldListAsync() => Do("CreateSessionObject", () => SessionObject<FieldList>("FieldList", new JObject { ["qFieldListDef"] = new JObject() }));
        public Task<DimensionList> GetDimensionListAsync() => Do("CreateSessionObject", () => SessionObject<DimensionList>("DimensionList", new JObject { ["qDimensionListDef"] = new JObject() }));
        public Task<MeasureList> GetMeasureListAsync() => Do("CreateSessionObject", () => SessionObject<MeasureList>("MeasureList", new JObject { ["qMeasureListDef"] = new JObject() }));
        public Task<BookmarkList> GetBookmarkListAsync() => Do("CreateSessionObject", () => SessionObject<BookmarkList>("BookmarkList", new JObject { ["qBookmarkListDef"] = new JObject() }));
        public Task<AppObjectList> GetMasterObjectListAsync() => Do("CreateSessionObject", () => SessionObject<AppObjectList>("AppObjectList", new JObject { ["qAppObjectListDef"] = new JObject { ["qType"] = "masterobject" } }));
        public Task<Dimension> GetDimensionAsync(string id) => GetObjectAsync<Dimension>(id);

        public Task<CurrentSelection> GetCurrentSelectionAsync() => Do("GetCurrentSelection", () =>
        {
            var selection = new JObject { ["qSelectionObjectDef"] = new JObject() };
            Compute(selection, null, null);
            return Json.Wrap<CurrentSelection>((JObject)selection["qSelectionObject"]);
        });

        /// <summary>A session object (kept until the session ends) of the properties' visualization or type.</summary>
        public Task<GenericObject> CreateGenericSessionObjectAsync(GenericObjectProperties properties) => Do("CreateSessionObject", () =>
            Open(AddObject(properties.J, properties.Info?.Id, properties.Get<string>("visualization") ?? properties.Info?.Type ?? "session", null, true)));

        public async Task<Listbox> CreateGenericSessionObjectAsync(ListboxProperties properties) => (Listbox)await CreateGenericSessionObjectAsync((GenericObjectProperties)properties);

        public Task ClearAllAsync() => Run("ClearAll", ClearSelections, true);
        public Task<string> CloneGenericObjectAsync(string id) => Do("CloneObject", () => Clone(id));
        public Task<bool> DestroyGenericObjectAsync(string id) => Do("DestroyObject", () => Destroy(id));

        public Task<GenericObject> CreateBookmarkAsync(string id, BookmarkProperties properties) => Do("CreateBookmark", () =>
        {
            var json = (JObject)properties.J.DeepClone();
            json["qSelections"] = SelectionSnapshot();
            return Open(AddObject(json, id, "bookmark"));
        });

        public Task<bool> ApplyBookmarkAsync(string id) => Do("ApplyBookmark", () =>
        {
            var bookmark = Model.OfType("bookmark").FirstOrDefault(b => (string)b["qInfo"]["qId"] == id);
            if (bookmark == null) return false;
            ApplySnapshot(bookmark["qSelections"] as JObject);
            return true;
        }, true);

        public Task<string> CreateConnectionAsync(Connection connection) => Do("CreateConnection", () =>
        {
            if (!(Model.Doc["connections"] is JArray list)) Model.Doc["connections"] = list = new JArray();
            if (list.Any(c => (string)c["qName"] == connection.Name))
                throw new MethodInvocationException(Error.AlreadyExistsCode, "Connection <" + connection.Name + "> already exists");
            var json = (JObject)connection.J.DeepClone();
            json["qId"] = Guid.NewGuid().ToString();
            list.Add(json);
            return (string)json["qId"];
        });

        public Task<GenericObject> CreateDimensionAsync(string id, DimensionProperties properties) => Do("CreateDimension", () => Open(AddObject(properties.J, id, "dimension")));
        public Task<Measure> CreateMeasureAsync(string id, MeasureProperties properties) => Do("CreateMeasure", () => (Measure)Open(AddObject(properties.J, id, "measure")));

        public Task<GenericObject> CreateMasterObjectAsync(string sourceId, string id, GenericObjectProperties properties) => Do("CreateMasterObject", () =>
        {
            var json = (JObject)(properties?.J ?? Props(sourceId)).DeepClone();
            json.Remove("qParentId");
            return Open(AddObject(json, id, "masterobject"));
        });

        public Task<Sheet> CreateSheetAsync(string id, SheetProperties properties) => Do("CreateSheet", () =>
        {
            var json = (JObject)properties.J.DeepClone();
            if (!(json["cells"] is JArray)) json["cells"] = new JArray();
            return (Sheet)Open(AddObject(json, id, "sheet"));
        });

        /// <summary>Reloads the data from the script; the selections of every session on the app are cleared.</summary>
        public Task<bool> DoReloadAsync(int mode = 0, bool partial = false, bool debug = false) => Do("DoReload", () =>
        {
            // The mode, partial and debug arguments are ignored here, so every reload runs the
            // whole script. The engine's partial reload keeps the loaded data and runs only the
            // statements marked for partial reload.
            var ok = Model.Reload();
            if (ok) foreach (var session in Model.Sessions) session.ClearSelections();
            return ok;
        }, true);

        public Task DoSaveAsync() => Run("DoSave", Model.Save);
        public Task SetScriptAsync(string script) => Run("SetScript", () => Model.Doc["qScript"] = script);

        public Task PublishAsync(string streamId, string name) => Run("Publish", () =>
        {
            var stream = (EngineHost.Hub["streams"] as JArray ?? new JArray()).FirstOrDefault(s => (string)s["qId"] == streamId) ?? throw Error.NotFound("Stream", streamId);
            Model.Doc["stream"] = stream.DeepClone();
            Model.Doc["published"] = true;
            if (!string.IsNullOrEmpty(name)) Model.Doc["qTitle"] = name;
            Model.Save();
        });

        private List<KeyValuePair<int, List<int>>> Search(SearchCombinationOptions options, IEnumerable<string> terms) =>
            Search(terms, options?.Context == SearchContextType.CurrentSelections, options?.SearchFields);

        public Task<SearchSuggestionResult> SearchSuggestAsync(SearchCombinationOptions options, IEnumerable<string> terms) => Do("SearchSuggest", () =>
        {
            var matches = Search(options, terms);
            var values = matches.SelectMany(m => m.Value.Select(e => Model.Text(m.Key, e))).GroupBy(t => t.ToLowerInvariant()).Take(10);
            return Json.Wrap<SearchSuggestionResult>(new JObject
            {
                ["qSuggestions"] = new JArray(values.Select(v => new JObject { ["qValue"] = v.Key, ["qOccurance"] = v.Count() })),
                ["qFieldNames"] = new JArray(matches.Select(m => Model.Fields[m.Key]))
            });
        });

        public Task<SearchResult> SearchResultsAsync(SearchCombinationOptions options, IEnumerable<string> terms, SearchPage page) => Do("SearchResults", () =>
        {
            var matches = Search(options, terms);
            var items = page?.GroupItemOptions?.FirstOrDefault()?.Count ?? int.MaxValue;
            return Json.Wrap<SearchResult>(new JObject
            {
                ["qTotalNumberOfGroups"] = matches.Count,
                ["qSearchGroupArray"] = new JArray(matches.Take(page?.Count ?? matches.Count).Select((m, i) => new JObject
                {
                    ["qId"] = i, ["qGroupType"] = "DatasetType",
                    ["qItems"] = new JArray(new JObject
                    {
                        ["qIdentifier"] = Model.Fields[m.Key], ["qItemType"] = "Field", ["qTotalNumberOfMatches"] = m.Value.Count,
                        ["qItemMatches"] = new JArray(m.Value.Take(items).Select(e => new JObject { ["qText"] = Model.Text(m.Key, e), ["qElemNumber"] = e }))
                    })
                }))
            });
        });

        /// <summary>Selects the values of the matchIx-th matching field (from cleared selections in the Cleared context).</summary>
        public Task SelectAssociationsAsync(SearchCombinationOptions options, IEnumerable<string> terms, int matchIx = 0, bool softLock = false) => Run("SelectAssociations", () =>
        {
            // softLock has no effect here, while in the engine it lets the selection change locked
            // fields.
            var matches = Search(options, terms);
            if (matchIx < 0 || matchIx >= matches.Count) return;
            if (options?.Context != SearchContextType.CurrentSelections) ClearSelections();
            Select(matches[matchIx].Key, matches[matchIx].Value, false);
        }, true);
    }
}
