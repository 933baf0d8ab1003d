// Stand-in for the engine SDK: what one open app (one session) computes from its rows and its
// selections: field value states, hypercube and list-object layouts and pages, stacked and pivot
// trees, searches and bookmarks.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Qlik.Engine.Communication;

namespace Qlik.Engine
{
    public partial class App
    {
        internal readonly AppModel Model;
        internal readonly QlikConnection Connection;
        private readonly Dictionary<int, HashSet<int>> _selections = new Dictionary<int, HashSet<int>>();
        private readonly Dictionary<string, string> _search = new Dictionary<string, string>();
        private readonly Dictionary<string, HashSet<string>> _expanded = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, JObject> _sessionObjects = new Dictionary<string, JObject>();

        internal App(AppModel model, QlikConnection connection)
        {
            Model = model;
            Connection = connection;
            lock (model) model.Sessions.Add(this);
            connection.Opened(this);
        }

        private bool Matches(int[] row, int skipField = -1) => _selections.All(s => s.Key == skipField || s.Value.Contains(row[s.Key]));
        private List<int[]> Filtered() => Model.Rows.Where(r => Matches(r)).ToList();
        private bool IsSelected(int field, int elem) => _selections.TryGetValue(field, out var s) && s.Contains(elem);

        /// <summary>S selected, L alternative, O possible, XL excluded, XS selected but excluded by other fields.</summary>
        internal StateEnumType[] States(int field)
        {
            var compatible = new HashSet<int>(Model.Rows.Where(r => Matches(r, field)).Select(r => r[field]));
            var hasSelection = _selections.ContainsKey(field);
            return Enumerable.Range(0, Model.Values[field].Count).Select(e =>
                IsSelected(field, e) ? (compatible.Contains(e) ? StateEnumType.S : StateEnumType.XS)
                : !compatible.Contains(e) ? StateEnumType.XL
                : hasSelection ? StateEnumType.L : StateEnumType.O).ToArray();
        }

        internal void Select(int field, IEnumerable<int> elems, bool toggle)
        {
            if (field < 0) return;
            var valid = elems.Where(e => e >= 0 && e < Model.Values[field].Count);
            var set = toggle && _selections.TryGetValue(field, out var current) ? current : new HashSet<int>();
            foreach (var e in valid.ToList())
                if (toggle && set.Contains(e)) set.Remove(e); else set.Add(e);
            if (set.Count == 0) _selections.Remove(field); else _selections[field] = set;
        }

        internal void ClearSelections() => _selections.Clear();

        private static JObject Cell(string text, double num, int elem, StateEnumType state) =>
            new JObject { ["qText"] = text, ["qNum"] = num, ["qElemNumber"] = elem, ["qState"] = state.ToString() };

        internal JObject Props(string id)
        {
            if (id != null && _sessionObjects.TryGetValue(id, out var o)) return o;
            return Model.Obj(id) ?? throw Error.NotFound("Object", id);
        }

        internal int DimField(JToken dim)
        {
            var lib = (string)dim?["qLibraryId"];
            return Model.Field((string)(string.IsNullOrEmpty(lib) ? dim?.SelectToken("qDef.qFieldDefs[0]") : Model.Obj(lib)?.SelectToken("qDim.qFieldDefs[0]")));
        }

        private string DimTitle(JToken dim, int field) =>
            (string)dim?.SelectToken("qDef.qFieldLabels[0]") is string label && label.Length > 0 ? label : field >= 0 ? Model.Fields[field] : "";

        private string MeasureExpr(JToken measure)
        {
            var lib = (string)measure["qLibraryId"];
            return (string)(string.IsNullOrEmpty(lib) ? measure.SelectToken("qDef.qDef") : Model.Obj(lib)?.SelectToken("qMeasure.qDef"));
        }

        private static IEnumerable<JToken> Items(JToken def, string key) => def?[key] as JArray ?? new JArray();

        /// <summary>The def's filtered rows grouped by its dimensions' values, in load order.</summary>
        private List<KeyValuePair<int[], List<int[]>>> Groups(List<int> dims, bool hasMeasures)
        {
            var groups = new List<KeyValuePair<int[], List<int[]>>>();
            if (dims.Any(d => d < 0) || (dims.Count == 0 && !hasMeasures)) return groups;
            var index = new Dictionary<string, List<int[]>>();
            foreach (var row in Filtered())
            {
                var key = dims.Select(d => row[d]).ToArray();
                var k = string.Join(",", key);
                if (!index.TryGetValue(k, out var rows))
                {
                    index[k] = rows = new List<int[]>();
                    groups.Add(new KeyValuePair<int[], List<int[]>>(key, rows));
                }
                rows.Add(row);
            }
            if (dims.Count == 0 && groups.Count == 0) groups.Add(new KeyValuePair<int[], List<int[]>>(new int[0], new List<int[]>()));
            return groups;
        }

        internal JArray Matrix(JToken def)
        {
            var dims = Items(def, "qDimensions").Select(DimField).ToList();
            var measures = Items(def, "qMeasures").Select(MeasureExpr).ToList();
            return new JArray(Groups(dims, measures.Count > 0).Select(g => new JArray(
                dims.Select((f, i) => Cell(Model.Text(f, g.Key[i]), Model.Num(f, g.Key[i]), g.Key[i], IsSelected(f, g.Key[i]) ? StateEnumType.S : StateEnumType.O))
                    .Concat(measures.Select(m => { var v = Expression.Eval(Model, m, g.Value); return Cell(Expression.Format(v), v, 0, StateEnumType.L); })))));
        }

        internal static JObject Page(JArray matrix, JToken page)
        {
            int top = (int?)page?["qTop"] ?? 0, left = (int?)page?["qLeft"] ?? 0, height = (int?)page?["qHeight"] ?? 0, width = (int?)page?["qWidth"] ?? 0;
            var rows = matrix.Skip(top).Take(height).Select(r => new JArray(((JArray)r).Skip(left).Take(width))).ToList();
            return new JObject
            {
                ["qMatrix"] = new JArray(rows),
                ["qArea"] = new JObject { ["qLeft"] = left, ["qTop"] = top, ["qWidth"] = rows.Count == 0 ? 0 : ((JArray)rows[0]).Count, ["qHeight"] = rows.Count }
            };
        }

        private JObject HyperCube(JObject def, string id, string visualization)
        {
            var matrix = Matrix(def);
            var dims = Items(def, "qDimensions").ToList();
            var measures = Items(def, "qMeasures").ToList();
            var cube = new JObject
            {
                ["qSize"] = new JObject { ["qcx"] = dims.Count + measures.Count, ["qcy"] = matrix.Count },
                ["qDimensionInfo"] = new JArray(dims.Select(d =>
                {
                    var f = DimField(d);
                    var info = new JObject { ["qFallbackTitle"] = DimTitle(d, f), ["qCardinal"] = f >= 0 ? Model.Values[f].Count : 0 };
                    if (f < 0) info["qError"] = new JObject { ["qErrorCode"] = 7002, ["qContext"] = "Field not found", ["qExtendedMessage"] = d.ToString() };
                    return info;
                })),
                ["qMeasureInfo"] = new JArray(measures.Select((m, i) =>
                {
                    var values = matrix.Select(r => (double)r[dims.Count + i]["qNum"]).Where(v => !double.IsNaN(v)).ToList();
                    var info = new JObject
                    {
                        ["qFallbackTitle"] = (string)m.SelectToken("qDef.qLabel") ?? MeasureExpr(m),
                        ["qMin"] = values.Count == 0 ? double.NaN : values.Min(),
                        ["qMax"] = values.Count == 0 ? double.NaN : values.Max()
                    };
                    if (!Expression.IsValid(Model, MeasureExpr(m))) info["qError"] = new JObject { ["qErrorCode"] = 7002, ["qContext"] = "Unknown expression", ["qExtendedMessage"] = MeasureExpr(m) };
                    return info;
                })),
                ["qMode"] = def["qMode"] ?? "DATA_MODE_STRAIGHT",
                ["qDataPages"] = new JArray(Items(def, "qInitialDataFetch").Select(p => Page(matrix, p)))
            };
            if (visualization == "pivot-table") cube["qPivotDataPages"] = new JArray(Pivot(def, id));
            return cube;
        }

        /// <summary>The field's values (those matching the object's search, while one is active), one per row.</summary>
        internal JArray ListMatrix(JToken def, string id, out int field)
        {
            var f = field = DimField(def);
            var states = f >= 0 ? States(f) : new StateEnumType[0];
            return new JArray(SearchMatches(f, id).Select(e => new JArray(Cell(Model.Text(f, e), Model.Num(f, e), e, states[e]))));
        }

        internal IEnumerable<int> SearchMatches(int field, string id)
        {
            _search.TryGetValue(id ?? "", out var term);
            return field < 0 ? Enumerable.Empty<int>() : Enumerable.Range(0, Model.Values[field].Count).Where(e => term == null || Model.Text(field, e).IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal void SetSearch(string id, string term)
        {
            if (term == null) _search.Remove(id); else _search[id] = term;
        }

        private JObject ListObject(JObject def, string id)
        {
            var matrix = ListMatrix(def, id, out var f);
            var info = new JObject { ["qFallbackTitle"] = DimTitle(def, f), ["qCardinal"] = matrix.Count };
            if (f < 0) info["qError"] = new JObject { ["qErrorCode"] = 7002, ["qContext"] = "Field not found", ["qExtendedMessage"] = def.ToString() };
            return new JObject
            {
                ["qSize"] = new JObject { ["qcx"] = 1, ["qcy"] = matrix.Count },
                ["qDimensionInfo"] = info,
                ["qDataPages"] = new JArray(Items(def, "qInitialDataFetch").Select(p => Page(matrix, p)))
            };
        }

        /// <summary>Nodes of the dimensions from a level down, as stacked or pivot cells; leaves collects the rows of each leaf.</summary>
        private JArray Tree(List<int> dims, List<string> measures, List<int[]> rows, int level, Func<string, bool> expanded, string key, List<List<int[]>> leaves, bool pivot)
        {
            var nodes = new JArray();
            if (level >= dims.Count) { leaves?.Add(rows); return nodes; }
            foreach (var group in rows.GroupBy(r => r[dims[level]]))
            {
                var groupRows = group.ToList();
                var nodeKey = key + "/" + group.Key;
                var open = level < dims.Count - 1 && expanded(nodeKey);
                var node = new JObject
                {
                    ["qText"] = Model.Text(dims[level], group.Key),
                    ["qElemNo"] = group.Key,
                    ["qValue"] = measures.Count > 0 ? Expression.Eval(Model, measures[0], groupRows) : double.NaN,
                    ["qType"] = (pivot ? NxDimCellType.NxDimCellDiscreteValue : NxDimCellType.NX_DIM_CELL_NORMAL).ToString(),
                    ["qCanExpand"] = level < dims.Count - 1 && !open,
                    ["qCanCollapse"] = open,
                    ["qSubNodes"] = open ? Tree(dims, measures, groupRows, level + 1, expanded, nodeKey, leaves, pivot) : new JArray()
                };
                if (!open) leaves?.Add(groupRows);
                nodes.Add(node);
            }
            return nodes;
        }

        internal JArray Stack(JToken def)
        {
            var dims = Items(def, "qDimensions").Select(DimField).ToList();
            var measures = Items(def, "qMeasures").Select(MeasureExpr).ToList();
            var rows = dims.Any(d => d < 0) ? new List<int[]>() : Filtered();
            var root = new JObject
            {
                ["qText"] = "", ["qElemNo"] = -1, ["qType"] = NxDimCellType.NxDimCellTotal.ToString(),
                ["qValue"] = measures.Count > 0 ? Expression.Eval(Model, measures[0], rows) : double.NaN,
                ["qSubNodes"] = Tree(dims, measures, rows, 0, _ => true, "", null, false)
            };
            return new JArray(root);
        }

        private void PivotDims(JToken def, out List<int> left, out List<int> top)
        {
            var dims = Items(def, "qDimensions").Select(DimField).ToList();
            var noOfLeft = (int?)def["qNoOfLeftDims"] ?? (dims.Count > 1 ? dims.Count - 1 : dims.Count);
            left = dims.Take(noOfLeft).ToList();
            top = dims.Skip(noOfLeft).ToList();
        }

        private Func<string, bool> Expanded(JToken def, string id, string side)
        {
            _expanded.TryGetValue(id ?? "", out var set);
            var all = (bool?)def["qAlwaysFullyExpanded"] == true;
            return key => all || (set != null && (set.Contains(side + "*") || set.Contains(side + key)));
        }

        internal JObject Pivot(JToken def, string id)
        {
            PivotDims(def, out var left, out var top);
            var measures = Items(def, "qMeasures").Select(MeasureExpr).ToList();
            var rows = left.Concat(top).Any(d => d < 0) ? new List<int[]>() : Filtered();
            List<List<int[]>> leftLeaves = new List<List<int[]>>(), topLeaves = new List<List<int[]>>();
            var leftCells = Tree(left, measures, rows, 0, Expanded(def, id, "L"), "", leftLeaves, true);
            var topCells = Tree(top, measures, rows, 0, Expanded(def, id, "T"), "", topLeaves, true);
            if (top.Count == 0) topLeaves.Add(rows);
            var data = new JArray(leftLeaves.Select(l => new JArray(topLeaves.SelectMany(t =>
            {
                var cellRows = l.Intersect(t).ToList();
                return measures.Select(m => { var v = Expression.Eval(Model, m, cellRows); return new JObject { ["qText"] = Expression.Format(v), ["qNum"] = v }; });
            }))));
            return new JObject
            {
                ["qLeft"] = leftCells, ["qTop"] = topCells, ["qData"] = data,
                ["qArea"] = new JObject { ["qLeft"] = 0, ["qTop"] = 0, ["qWidth"] = topLeaves.Count * measures.Count, ["qHeight"] = leftLeaves.Count }
            };
        }

        /// <summary>The pivot cell spanning grid position (along, level) on one side, and its field.</summary>
        internal JObject PivotCell(JToken def, string id, bool leftSide, int along, int level, out int field, out string key)
        {
            PivotDims(def, out var left, out var top);
            var dims = leftSide ? left : top;
            var nodes = (JArray)Pivot(def, id)[leftSide ? "qLeft" : "qTop"];
            field = level >= 0 && level < dims.Count ? dims[level] : -1;
            key = "";
            int Span(JToken n) => Math.Max(1, ((JArray)n["qSubNodes"]).Sum(Span));
            for (var depth = 0; nodes != null; depth++)
            {
                JToken found = null;
                foreach (var node in nodes)
                {
                    var span = Span(node);
                    if (along < span) { found = node; break; }
                    along -= span;
                }
                if (found == null) return null;
                key += "/" + (int)found["qElemNo"];
                if (depth == level) return (JObject)found;
                nodes = (JArray)found["qSubNodes"];
            }
            return null;
        }

        internal bool ExpandOrCollapse(string path, string id, bool leftSide, int row, int col, bool all, bool expand)
        {
            var def = Props(id).SelectToken(PathToken(path));
            if (!_expanded.TryGetValue(id, out var set)) _expanded[id] = set = new HashSet<string>();
            var side = leftSide ? "L" : "T";
            if (all)
            {
                set.RemoveWhere(k => k.StartsWith(side));
                if (expand) set.Add(side + "*");
                return true;
            }
            var cell = leftSide ? PivotCell(def, id, true, row, col, out _, out var key) : PivotCell(def, id, false, col, row, out _, out key);
            if (cell == null) return false;
            if (expand) set.Add(side + key); else set.Remove(side + key);
            return true;
        }

        internal static string PathToken(string path) => string.Join(".", (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));

        /// <summary>The object's layout: its properties with every def replaced by what it computes to.</summary>
        internal JObject Layout(string id)
        {
            var layout = (JObject)Props(id).DeepClone();
            Compute(layout, id, (string)layout["visualization"]);
            return layout;
        }

        private void Compute(JObject node, string id, string visualization)
        {
            foreach (var p in node.Properties().ToList())
            {
                var def = p.Value as JObject;
                switch (p.Name)
                {
                    case "qHyperCubeDef": node["qHyperCube"] = HyperCube(def, id, visualization); break;
                    case "qListObjectDef": node["qListObject"] = ListObject(def, id); break;
                    case "qChildListDef": node["qChildList"] = ItemList(Model.Objects.OfType<JObject>().Where(o => (string)o["qParentId"] == id)); break;
                    case "qFieldListDef": node["qFieldList"] = new JObject { ["qItems"] = new JArray(Model.Fields.Select((f, i) => new JObject { ["qName"] = f, ["qCardinal"] = Model.Values[i].Count })) }; break;
                    case "qDimensionListDef": node["qDimensionList"] = ItemList(Model.OfType("dimension")); break;
                    case "qMeasureListDef": node["qMeasureList"] = ItemList(Model.OfType("measure")); break;
                    case "qBookmarkListDef": node["qBookmarkList"] = ItemList(Model.OfType("bookmark")); break;
                    case "qAppObjectListDef": node["qAppObjectList"] = ItemList(Model.OfType((string)def?["qType"])); break;
                    case "qSelectionObjectDef":
                        node["qSelectionObject"] = new JObject
                        {
                            ["qSelections"] = new JArray(_selections.OrderBy(s => s.Key).Select(s => new JObject
                            {
                                ["qField"] = Model.Fields[s.Key], ["qSelectedCount"] = s.Value.Count, ["qTotal"] = Model.Values[s.Key].Count,
                                ["qSelected"] = string.Join(", ", s.Value.OrderBy(e => e).Select(e => Model.Text(s.Key, e)))
                            }))
                        };
                        break;
                    default:
                        if (def != null) Compute(def, id, visualization);
                        else if (p.Value is JArray array) foreach (var item in array.OfType<JObject>()) Compute(item, id, visualization);
                        continue;
                }
                if (p.Name.EndsWith("Def")) p.Remove();
            }
        }

        /// <summary>The objects as list items: qInfo, qMeta (their meta with title and description) and qData.</summary>
        internal static JObject ItemList(IEnumerable<JObject> objects) => new JObject
        {
            ["qItems"] = new JArray(objects.Select(o => new JObject
            {
                ["qInfo"] = o["qInfo"]?.DeepClone(),
                ["qMeta"] = Meta(o),
                ["qData"] = new JObject
                {
                    ["title"] = Meta(o)["title"],
                    ["description"] = Meta(o)["description"],
                    ["rank"] = o["rank"], ["cells"] = o["cells"]?.DeepClone(),
                    ["labels"] = o.SelectToken("qDim.qFieldLabels")?.DeepClone()
                }
            }))
        };

        private static JObject Meta(JObject o)
        {
            var meta = (JObject)o["qMeta"]?.DeepClone() ?? new JObject();
            meta["title"] = o.SelectToken("qMetaDef.title") ?? o["title"] ?? "";
            meta["description"] = o.SelectToken("qMetaDef.description") ?? "";
            return meta;
        }

        /// <summary>Per field, the values that match any of the terms (in the current selections' context, only those not excluded).</summary>
        internal List<KeyValuePair<int, List<int>>> Search(IEnumerable<string> terms, bool currentSelections, IEnumerable<string> fields)
        {
            var words = (terms ?? Enumerable.Empty<string>()).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            var result = new List<KeyValuePair<int, List<int>>>();
            for (var f = 0; f < Model.Fields.Count; f++)
            {
                if (fields != null && !fields.Contains(Model.Fields[f])) continue;
                var states = States(f);
                var elems = Enumerable.Range(0, states.Length).Where(e =>
                    (!currentSelections || states[e] == StateEnumType.S || states[e] == StateEnumType.O || states[e] == StateEnumType.L)
                    && words.Any(w => Model.Text(f, e).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (elems.Count > 0) result.Add(new KeyValuePair<int, List<int>>(f, elems));
            }
            return result;
        }

        internal JObject SelectionSnapshot() => new JObject(_selections.Select(s => new JProperty(Model.Fields[s.Key], new JArray(s.Value.Select(e => Model.Text(s.Key, e))))));

        internal void ApplySnapshot(JObject snapshot)
        {
            _selections.Clear();
            foreach (var p in snapshot?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var f = Model.Field(p.Name);
                var texts = p.Value.Select(v => (string)v).ToList();
                if (f >= 0) Select(f, Enumerable.Range(0, Model.Values[f].Count).Where(e => texts.Contains(Model.Text(f, e))), false);
            }
        }
    }
}
