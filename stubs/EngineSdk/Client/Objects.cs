// Stand-in for the engine SDK: generic objects (charts, listboxes, filter panes, pivot tables,
// sheets' children) and the calls the driver makes on them. Every call runs through the session's
// connection and is answered by the stand-in engine from the object's properties and the app's rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Qlik.Engine;
using Qlik.Engine.Communication;

namespace Qlik.Engine
{
    public interface IGenericObject
    {
        string Id { get; }
        Qlik.Sense.Client.Visualizations.NxInfo Info { get; }
        Task<Qlik.Sense.Client.Visualizations.GenericObjectLayout> GetLayoutAsync();
        Task<IEnumerable<NxDataPage>> GetListObjectDataAsync(string path, IEnumerable<Qlik.Sense.Client.Visualizations.NxPage> pages);
        Task<bool> SelectHyperCubeValuesAsync(string path, int dimNo, IEnumerable<int> values, bool toggleMode = false);
        Task<bool> SelectListObjectValuesAsync(string path, IEnumerable<int> values, bool toggleMode = false, bool softLock = false);
        Task<bool> SelectListObjectAlternativeAsync(string path, bool softLock = false);
        Task<bool> SelectListObjectExcludedAsync(string path, bool softLock = false);
        Task<bool> SelectListObjectPossibleAsync(string path, bool softLock = false);
        Task ExpandLeftAsync(string path, int row, int col, bool all = false);
        Task ExpandTopAsync(string path, int row, int col, bool all = false);
        Task CollapseLeftAsync(string path, int row, int col, bool all = false);
        Task CollapseTopAsync(string path, int row, int col, bool all = false);
    }
}

namespace Qlik.Sense.Client.Visualizations
{
    public class GenericObject : IGenericObject
    {
        internal App App;
        internal string Type;

        internal void Init(App app, string id, string type)
        {
            App = app;
            Id = id;
            Type = type;
            Handle = app.Connection.Register(this);
        }

        public string Id { get; private set; }
        public int Handle { get; private set; }
        public QlikConnection Session => App.Connection;
        public NxInfo Info { get { lock (App.Model) return Json.Wrap<NxInfo>((JObject)App.Props(Id)["qInfo"].DeepClone()); } }

        internal Task<T> Do<T>(string method, Func<T> body, bool changes = false) =>
            App.Connection.Call(Handle, method, () => { lock (App.Model) return body(); }, changes ? App : null);

        internal JToken Def(string path) => App.Props(Id).SelectToken(App.PathToken(path)) ?? throw new MethodInvocationException((NxLocalizedErrorCode)2, "No property at path <" + path + "> in object <" + Id + ">");

        private GenericObjectLayout NewLayout()
        {
            switch (Type)
            {
                case "listbox": return new ListboxLayout();
                case "filterpane": return new FilterpaneLayout();
                case "pivot-table": return new PivottableLayout();
                case "boxplot": return new BoxplotLayout();
                case "map": return new MapLayout();
                case "appfield": return new AppFieldLayout();
                case "FieldList": return new FieldListLayout();
                case "DimensionList": return new DimensionListLayout();
                case "MeasureList": return new MeasureListLayout();
                case "BookmarkList": return new BookmarkListLayout();
                case "AppObjectList": return new AppObjectListLayout();
                default: return new GenericObjectLayout();
            }
        }

        public Task<GenericObjectLayout> GetLayoutAsync() => Do("GetLayout", () =>
        {
            var layout = NewLayout();
            layout.J = App.Layout(Id);
            return layout;
        });

        public GenericObjectLayout GetLayout() => GetLayoutAsync().GetAwaiter().GetResult();

        /// <summary>The object's properties with those of its children (a sheet's objects, a filter pane's listboxes), and theirs.</summary>
        public Task<GenericObjectEntry> GetFullPropertyTreeAsync() => Do("GetFullPropertyTree", () => Entry(Id));

        private GenericObjectEntry Entry(string id) => Json.Wrap<GenericObjectEntry>(new JObject
        {
            ["qProperty"] = App.Props(id).DeepClone(),
            ["qChildren"] = new JArray(App.Model.Objects.OfType<JObject>().Where(o => (string)o["qParentId"] == id).Select(o => Entry((string)o["qInfo"]["qId"]).J))
        });

        public Task<GenericObjectProperties> GetPropertiesAsync() => Do("GetProperties", () => Json.Wrap<GenericObjectProperties>((JObject)App.Props(Id).DeepClone()));
        public Task SetPropertiesAsync(GenericObjectProperties properties) => Do("SetProperties", () => { App.Store(Id, properties.J); return true; }, true);

        private static IEnumerable<NxDataPage> Pages(JArray matrix, IEnumerable<NxPage> pages) =>
            pages.Select(p => Json.Wrap<NxDataPage>(App.Page(matrix, p.J))).ToList();

        public Task<IEnumerable<NxDataPage>> GetHyperCubeDataAsync(string path, IEnumerable<NxPage> pages) =>
            Do("GetHyperCubeData", () => Pages(App.Matrix(Def(path)), pages));

        /// <summary>The stand-in returns every row: no reduction is needed for its small apps.</summary>
        public Task<IEnumerable<NxDataPage>> GetHyperCubeReducedDataAsync(string path, IEnumerable<NxPage> pages, int zoomFactor, NxDataReductionMode reductionMode) =>
            Do("GetHyperCubeReducedData", () => Pages(App.Matrix(Def(path)), pages));

        public Task<IEnumerable<NxDataPage>> GetHyperCubeBinnedDataAsync(string path, IEnumerable<NxPage> pages, NxViewPort viewport, IEnumerable<NxDataAreaPage> dataRanges, int maxNbrCells, int queryLevel, int binningMethod) =>
            Do("GetHyperCubeBinnedData", () => Pages(App.Matrix(Def(path)), pages));

        public Task<IEnumerable<NxStackPage>> GetHyperCubeStackDataAsync(string path, IEnumerable<NxPage> pages, int maxNumberOfCells = 10000) =>
            Do("GetHyperCubeStackData", () => (IEnumerable<NxStackPage>)pages.Select(p => Json.Wrap<NxStackPage>(new JObject { ["qData"] = App.Stack(Def(path)), ["qArea"] = p.J.DeepClone() })).ToList());

        public Task<IEnumerable<NxTreeNode>> GetHyperCubeTreeDataAsync(string path, NxTreeDataOption options) =>
            Do("GetHyperCubeTreeData", () => (IEnumerable<NxTreeNode>)Json.From(App.Stack(Def(path))[0]["qSubNodes"], typeof(IEnumerable<NxTreeNode>)));

        public Task<IEnumerable<NxDataPage>> GetListObjectDataAsync(string path, IEnumerable<NxPage> pages) =>
            Do("GetListObjectData", () => Pages(App.ListMatrix(Def(path), Id, out _), pages));

        public Task<bool> SelectHyperCubeValuesAsync(string path, int dimNo, IEnumerable<int> values, bool toggleMode = false) => Do("SelectHyperCubeValues", () =>
        {
            var dims = Def(path)["qDimensions"] as JArray;
            if (dims == null || dimNo < 0 || dimNo >= dims.Count || App.DimField(dims[dimNo]) < 0) return false;
            App.Select(App.DimField(dims[dimNo]), values, toggleMode);
            return true;
        }, true);

        private Task<bool> SelectInList(string method, string path, Func<int, StateEnumType[], IEnumerable<int>> values, bool toggle) => Do(method, () =>
        {
            var field = App.DimField(Def(path));
            if (field < 0) return false;
            App.Select(field, values(field, App.States(field)), toggle);
            return true;
        }, true);

        private static IEnumerable<int> Where(StateEnumType[] states, params StateEnumType[] wanted) =>
            Enumerable.Range(0, states.Length).Where(e => wanted.Contains(states[e]));

        public Task<bool> SelectListObjectValuesAsync(string path, IEnumerable<int> values, bool toggleMode = false, bool softLock = false) =>
            SelectInList("SelectListObjectValues", path, (f, s) => values, toggleMode);
        public Task<bool> SelectListObjectAlternativeAsync(string path, bool softLock = false) =>
            SelectInList("SelectListObjectAlternative", path, (f, s) => Where(s, StateEnumType.S, StateEnumType.XS, StateEnumType.L), false);
        public Task<bool> SelectListObjectExcludedAsync(string path, bool softLock = false) =>
            SelectInList("SelectListObjectExcluded", path, (f, s) => Where(s, StateEnumType.L, StateEnumType.XL, StateEnumType.O), false);
        public Task<bool> SelectListObjectPossibleAsync(string path, bool softLock = false) =>
            SelectInList("SelectListObjectPossible", path, (f, s) => Where(s, StateEnumType.S, StateEnumType.L, StateEnumType.O), false);

        public Task ExpandLeftAsync(string path, int row, int col, bool all = false) => Do("ExpandLeft", () => App.ExpandOrCollapse(path, Id, true, row, col, all, true), true);
        public Task ExpandTopAsync(string path, int row, int col, bool all = false) => Do("ExpandTop", () => App.ExpandOrCollapse(path, Id, false, row, col, all, true), true);
        public Task CollapseLeftAsync(string path, int row, int col, bool all = false) => Do("CollapseLeft", () => App.ExpandOrCollapse(path, Id, true, row, col, all, false), true);
        public Task CollapseTopAsync(string path, int row, int col, bool all = false) => Do("CollapseTop", () => App.ExpandOrCollapse(path, Id, false, row, col, all, false), true);

        /// <summary>Selects the values of the given left or top cells of the pivot page.</summary>
        public Task<bool> SelectPivotCellsAsync(string path, IEnumerable<NxSelectionCell> selections, bool softLock = false) => Do("SelectPivotCells", () =>
        {
            var def = Def(path);
            var ok = true;
            foreach (var cell in selections)
            {
                var left = cell.Type == NxSelectionCellType.NxLeftCell;
                int field;
                var node = left ? App.PivotCell(def, Id, true, cell.Row, cell.Col, out field, out _) : App.PivotCell(def, Id, false, cell.Col, cell.Row, out field, out _);
                if (node == null || field < 0) { ok = false; continue; }
                App.Select(field, new[] { (int)node["qElemNo"] }, true);
            }
            return ok;
        }, true);
    }

    public interface IBarchart : IGenericObject
    {
        Task<IEnumerable<NxDataPage>> GetHyperCubeReducedDataAsync(string path, IEnumerable<NxPage> pages, int zoomFactor, NxDataReductionMode reductionMode);
    }

    public interface ILinechart : IBarchart { }

    public interface ITable : IGenericObject
    {
        Task<IEnumerable<NxDataPage>> GetHyperCubeDataAsync(string path, IEnumerable<NxPage> pages);
    }

    public interface IHistogram : ITable { }

    public interface IDistributionplot : IGenericObject
    {
        Task<IEnumerable<NxStackPage>> GetHyperCubeStackDataAsync(string path, IEnumerable<NxPage> pages, int maxNumberOfCells = 10000);
    }

    public interface IBoxplot : ITable, IDistributionplot
    {
        BoxplotDef BoxplotDef { get; }
    }

    public interface IListbox : IGenericObject
    {
        Task BeginSelectionsAsync();
        Task EndSelectionsAsync(bool accept);
        Task<bool> SearchForAsync(string match);
        Task AcceptSearchAsync(bool protect = false);
        Task AbortSearchAsync();
    }

    public interface IFilterpane : IGenericObject
    {
        Task<Listbox> CreateListboxAsync(string id, ListboxProperties properties);
    }

    public interface IMeasure : IGenericObject
    {
        Task<Qlik.Sense.Client.GenericMeasureProperties> GetPropertiesAsync();
    }

    public class Barchart : GenericObject, IBarchart { }
    public class Linechart : GenericObject, ILinechart { }
    public class Combochart : GenericObject { }
    public class Piechart : GenericObject { }
    public class Gauge : GenericObject { }
    public class Treemap : GenericObject { }
    public class TextImage : GenericObject { }
    public class Table : GenericObject, ITable { }
    public class Histogram : GenericObject, IHistogram { }
    public class Distributionplot : GenericObject, IDistributionplot { }
    public class Scatterplot : GenericObject { }
    public class Pivottable : GenericObject { }
    public class AppField : GenericObject { }

    public class Boxplot : GenericObject, IBoxplot
    {
        public BoxplotDef BoxplotDef => ((BoxplotLayout)GetLayout()).BoxplotDef;
    }

    /// <summary>A listbox keeps its search term in the session until it is accepted or aborted.</summary>
    public class Listbox : GenericObject, IListbox
    {
        private const string Path = "/qListObjectDef";

        public Task BeginSelectionsAsync() => Do("BeginSelections", () => true);
        public Task EndSelectionsAsync(bool accept) => Do("EndSelections", () => true);
        public Task<bool> SearchForAsync(string match) => Do("SearchListObjectFor", () => { App.SetSearch(Id, match); return true; }, true);
        public Task AbortSearchAsync() => Do("AbortListObjectSearch", () => { App.SetSearch(Id, null); return true; }, true);

        public Task AcceptSearchAsync(bool protect = false) => Do("AcceptListObjectSearch", () =>
        {
            var field = App.DimField(Def(Path));
            App.Select(field, App.SearchMatches(field, Id).ToList(), false);
            App.SetSearch(Id, null);
            return true;
        }, true);
    }

    public class Filterpane : GenericObject, IFilterpane
    {
        public Task<Listbox> CreateListboxAsync(string id, ListboxProperties properties) => Do("CreateChild", () =>
        {
            var json = (JObject)properties.J.DeepClone();
            json["visualization"] = "listbox";
            return (Listbox)App.Open(App.AddObject(json, id, "listbox", Id));
        });
    }

    public class Measure : GenericObject, IMeasure
    {
        public new Task<Qlik.Sense.Client.GenericMeasureProperties> GetPropertiesAsync() =>
            Do("GetProperties", () => Json.Wrap<Qlik.Sense.Client.GenericMeasureProperties>((JObject)App.Props(Id).DeepClone()));
    }
}
