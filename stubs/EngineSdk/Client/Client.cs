// Stand-in for the engine SDK: the Qlik.Sense.Client types the driver names: sheets, library
// dimensions and measures, bookmarks, lists of the app's objects and search.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Qlik.Engine;
using Qlik.Sense.Client.Visualizations;
using Qlik.Sense.Client.Visualizations.Components;

namespace Qlik.Sense.Client
{
    public class MetaAttributesDef : AbstractStructure
    {
        public string Title { get => G<string>("title"); set => S("title", value); }
        public string Description { get => G<string>("description"); set => S("description", value); }
        public IEnumerable<string> Tags { get => G<IEnumerable<string>>("tags"); set => S("tags", value); }
    }

    public class SheetProperties : GenericObjectProperties
    {
        public MetaAttributesDef MetaDef { get => G<MetaAttributesDef>("qMetaDef"); set => S("qMetaDef", value); }
        public float Rank { get => G<float>("rank"); set => S("rank", value); }
        public IEnumerable<SheetCell> Cells { get => G<IEnumerable<SheetCell>>("cells"); set => S("cells", value); }
    }

    public class BookmarkProperties : GenericObjectProperties
    {
        public MetaAttributesDef MetaDef { get => G<MetaAttributesDef>("qMetaDef"); set => S("qMetaDef", value); }
        public string SelectionFields { get => G<string>("selectionFields"); set => S("selectionFields", value); }
        public string SheetId { get => G<string>("sheetId"); set => S("sheetId", value); }
        public string CreationDate { get => G<string>("creationDate"); set => S("creationDate", value); }
    }

    public interface IDimensionProperties
    {
        NxLibraryDimensionDef Dim { get; }
        MetaAttributesDef MetaDef { get; }
    }

    public class GenericDimensionProperties : GenericObjectProperties, IDimensionProperties
    {
        public NxLibraryDimensionDef Dim { get => G<NxLibraryDimensionDef>("qDim"); set => S("qDim", value); }
        public MetaAttributesDef MetaDef { get => G<MetaAttributesDef>("qMetaDef"); set => S("qMetaDef", value); }
    }

    public class DimensionProperties : GenericDimensionProperties { }

    public interface IMeasureProperties
    {
        NxLibraryMeasureDef Measure { get; }
        MetaAttributesDef MetaDef { get; }
    }

    public class GenericMeasureProperties : GenericObjectProperties, IMeasureProperties
    {
        public NxLibraryMeasureDef Measure { get => G<NxLibraryMeasureDef>("qMeasure"); set => S("qMeasure", value); }
        public MetaAttributesDef MetaDef { get => G<MetaAttributesDef>("qMetaDef"); set => S("qMetaDef", value); }
    }

    public class MeasureProperties : GenericMeasureProperties { }

    public interface ISheetObjectViewListContainer
    {
        NxInfo Info { get; }
        AbstractStructure Meta { get; }
    }

    /// <summary>An entry of a list of the app's dimensions, measures, bookmarks or objects.</summary>
    public class NxContainerEntry : AbstractStructure
    {
        public NxInfo Info => G<NxInfo>("qInfo");
        public AbstractStructure Meta => G<AbstractStructure>("qMeta");
        public NxContainerEntryData Data => G<NxContainerEntryData>("qData");
    }

    public class NxContainerEntryData : AbstractStructure
    {
        public string Title => G<string>("title");
        public string Description => G<string>("description");
    }

    public class NxContainerEntryList : AbstractStructure
    {
        public IEnumerable<NxContainerEntry> Items => G<IEnumerable<NxContainerEntry>>("qItems");
    }

    public class NxFieldDescription : AbstractStructure
    {
        public string Name => G<string>("qName");
        public int Cardinal => G<int>("qCardinal");
    }

    public class NxFieldList : AbstractStructure
    {
        public IEnumerable<NxFieldDescription> Items => G<IEnumerable<NxFieldDescription>>("qItems");
    }

    public class FieldListLayout : GenericObjectLayout { public NxFieldList FieldList => G<NxFieldList>("qFieldList"); }
    public class DimensionListLayout : GenericObjectLayout { public NxContainerEntryList DimensionList => G<NxContainerEntryList>("qDimensionList"); }
    public class MeasureListLayout : GenericObjectLayout { public NxContainerEntryList MeasureList => G<NxContainerEntryList>("qMeasureList"); }
    public class BookmarkListLayout : GenericObjectLayout { public NxContainerEntryList BookmarkList => G<NxContainerEntryList>("qBookmarkList"); }
    public class AppObjectListLayout : GenericObjectLayout { public NxContainerEntryList AppObjectList => G<NxContainerEntryList>("qAppObjectList"); }

    public class FieldList : GenericObject { public new async Task<FieldListLayout> GetLayoutAsync() => (FieldListLayout)await base.GetLayoutAsync(); }
    public class DimensionList : GenericObject { public new async Task<DimensionListLayout> GetLayoutAsync() => (DimensionListLayout)await base.GetLayoutAsync(); }
    public class MeasureList : GenericObject { public new async Task<MeasureListLayout> GetLayoutAsync() => (MeasureListLayout)await base.GetLayoutAsync(); }
    public class BookmarkList : GenericObject { public new async Task<BookmarkListLayout> GetLayoutAsync() => (BookmarkListLayout)await base.GetLayoutAsync(); }
    public class AppObjectList : GenericObject { public new async Task<AppObjectListLayout> GetLayoutAsync() => (AppObjectListLayout)await base.GetLayoutAsync(); }

    public class Dimension : GenericObject
    {
        public new Task<DimensionProperties> GetPropertiesAsync() => Do("GetProperties", () => Json.Wrap<DimensionProperties>((JObject)App.Props(Id).DeepClone()));
    }

    public class NxCurrentSelectionItem : AbstractStructure
    {
        public string Field => G<string>("qField");
        public string Selected => G<string>("qSelected");
    }

    /// <summary>The app's current selections, one item per field with a selection.</summary>
    public class CurrentSelection : AbstractStructure
    {
        public IEnumerable<NxCurrentSelectionItem> Selections => G<IEnumerable<NxCurrentSelectionItem>>("qSelections");
    }

    public interface ISheet : IGenericObject
    {
        Task<Barchart> CreateBarchartAsync(string id, BarchartProperties properties);
        Task<Combochart> CreateCombochartAsync(string id, CombochartProperties properties);
        Task<Filterpane> CreateFilterpaneAsync(string id, FilterpaneProperties properties);
        Task<Gauge> CreateGaugeAsync(string id, GaugeProperties properties);
        Task<Linechart> CreateLinechartAsync(string id, LinechartProperties properties);
        Task<Piechart> CreatePiechartAsync(string id, PiechartProperties properties);
        Task<Scatterplot> CreateScatterplotAsync(string id, ScatterplotProperties properties);
        Task<Table> CreateTableAsync(string id, TableProperties properties);
        Task<TextImage> CreateTextImageAsync(string id, TextImageProperties properties);
        Task<Treemap> CreateTreemapAsync(string id, TreemapProperties properties);
        Task<SheetProperties> GetPropertiesAsync();
        Task SetPropertiesAsync(SheetProperties properties);
        Task<IEnumerable<NxInfo>> GetChildInfosAsync();
        Task PublishAsync();
        IDisposable SuspendedLayout { get; }
    }

    /// <summary>
    /// A sheet. Created objects get a cell below the others; while the layout is suspended,
    /// GetPropertiesAsync hands out one shared copy, which is stored when the last suspension ends.
    /// </summary>
    public class Sheet : GenericObject, ISheet
    {
        private int _suspended;
        private SheetProperties _pending;

        private Task<T> Create<T>(string id, AbstractStructure properties, string type) where T : GenericObject => Do("CreateChild", () =>
        {
            var json = (JObject)properties.J.DeepClone();
            json["visualization"] = type;
            var childId = App.AddObject(json, id, type, Id);
            var cells = App.Props(Id)["cells"] as JArray ?? (JArray)(App.Props(Id)["cells"] = new JArray());
            var row = cells.Select(c => (int?)c["row"] + (int?)c["rowspan"] ?? 0).DefaultIfEmpty(0).Max();
            cells.Add(new JObject { ["name"] = childId, ["type"] = type, ["col"] = 0, ["row"] = row, ["colspan"] = 12, ["rowspan"] = 6 });
            return (T)App.Open(childId);
        });

        public Task<Barchart> CreateBarchartAsync(string id, BarchartProperties properties) => Create<Barchart>(id, properties, "barchart");
        public Task<Combochart> CreateCombochartAsync(string id, CombochartProperties properties) => Create<Combochart>(id, properties, "combochart");
        public Task<Filterpane> CreateFilterpaneAsync(string id, FilterpaneProperties properties) => Create<Filterpane>(id, properties, "filterpane");
        public Task<Gauge> CreateGaugeAsync(string id, GaugeProperties properties) => Create<Gauge>(id, properties, "gauge");
        public Task<Linechart> CreateLinechartAsync(string id, LinechartProperties properties) => Create<Linechart>(id, properties, "linechart");
        public Task<Piechart> CreatePiechartAsync(string id, PiechartProperties properties) => Create<Piechart>(id, properties, "piechart");
        public Task<Scatterplot> CreateScatterplotAsync(string id, ScatterplotProperties properties) => Create<Scatterplot>(id, properties, "scatterplot");
        public Task<Table> CreateTableAsync(string id, TableProperties properties) => Create<Table>(id, properties, "table");
        public Task<TextImage> CreateTextImageAsync(string id, TextImageProperties properties) => Create<TextImage>(id, properties, "text-image");
        public Task<Treemap> CreateTreemapAsync(string id, TreemapProperties properties) => Create<Treemap>(id, properties, "treemap");

        public new Task<SheetProperties> GetPropertiesAsync() => Do("GetProperties", () =>
        {
            lock (this)
            {
                if (_suspended > 0 && _pending != null) return _pending;
                var properties = Json.Wrap<SheetProperties>((JObject)App.Props(Id).DeepClone());
                if (_suspended > 0) _pending = properties;
                return properties;
            }
        });

        public Task SetPropertiesAsync(SheetProperties properties) => base.SetPropertiesAsync(properties);

        public Task<IEnumerable<NxInfo>> GetChildInfosAsync() => Do("GetChildInfos", () =>
            (IEnumerable<NxInfo>)App.Model.Objects.OfType<JObject>().Where(o => (string)o["qParentId"] == Id).Select(o => Json.Wrap<NxInfo>((JObject)o["qInfo"].DeepClone())).ToList());

        public Task PublishAsync() => Do("Publish", () =>
        {
            var props = App.Props(Id);
            if (!(props["qMeta"] is JObject meta)) props["qMeta"] = meta = new JObject();
            meta["published"] = true;
            return true;
        });

        public IDisposable SuspendedLayout
        {
            get
            {
                lock (this) _suspended++;
                return new Suspension(this);
            }
        }

        private void Resume()
        {
            SheetProperties pending;
            lock (this)
            {
                if (--_suspended > 0) return;
                pending = _pending;
                _pending = null;
            }
            if (pending != null) lock (App.Model) App.Store(Id, pending.J);
        }

        private class Suspension : IDisposable
        {
            private Sheet _sheet;
            public Suspension(Sheet sheet) { _sheet = sheet; }
            public void Dispose()
            {
                _sheet?.Resume();
                _sheet = null;
            }
        }
    }

    public enum SearchContextType { Cleared, CurrentSelections }
    public enum SearchGroupType { GenericObjectsType }
    public enum SearchGroupItemType { GenericObject }

    public class SearchCombinationOptions : AbstractStructure
    {
        public SearchContextType Context { get => G<SearchContextType>("qContext"); set => S("qContext", value); }
        public IEnumerable<string> SearchFields { get => G<IEnumerable<string>>("qSearchFields"); set => S("qSearchFields", value); }
    }

    public class SearchGroupOptions : AbstractStructure
    {
        public SearchGroupType GroupType { get => G<SearchGroupType>("qGroupType"); set => S("qGroupType", value); }
        public int Offset { get => G<int>("qOffset"); set => S("qOffset", value); }
        public int Count { get => G<int>("qCount"); set => S("qCount", value); }
    }

    public class SearchGroupItemOptions : AbstractStructure
    {
        public SearchGroupItemType GroupItemType { get => G<SearchGroupItemType>("qGroupItemType"); set => S("qGroupItemType", value); }
        public int Offset { get => G<int>("qOffset"); set => S("qOffset", value); }
        public int Count { get => G<int>("qCount"); set => S("qCount", value); }
    }

    public class SearchPage : AbstractStructure
    {
        public int Count { get => G<int>("qCount"); set => S("qCount", value); }
        public IEnumerable<SearchGroupOptions> GroupOptions { get => G<IEnumerable<SearchGroupOptions>>("qGroupOptions"); set => S("qGroupOptions", value); }
        public IEnumerable<SearchGroupItemOptions> GroupItemOptions { get => G<IEnumerable<SearchGroupItemOptions>>("qGroupItemOptions"); set => S("qGroupItemOptions", value); }
    }

    /// <summary>
    /// In this stub a search group exposes no members, unlike the engine SDK's SearchGroup, which
    /// carries its matched items.
    /// </summary>
    public class SearchGroup : AbstractStructure { }

    public class SearchResult : AbstractStructure
    {
        public IEnumerable<SearchGroup> SearchGroupArray => G<IEnumerable<SearchGroup>>("qSearchGroupArray");
    }

    public class SearchSuggestionResult : AbstractStructure { }
}
