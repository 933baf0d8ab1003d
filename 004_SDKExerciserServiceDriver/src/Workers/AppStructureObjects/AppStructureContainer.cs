using System;
using System.Collections.Generic;
using System.Linq;

namespace SDKExerciserService.Driver.Workers.AppStructureObjects
{
    /// <summary>
    /// helper class to create app structure list
    /// </summary>
    public abstract class AppStructureContainer
    {
        /// <summary>
        /// type of object
        /// </summary>
        public string Type { get; protected set; }

        /// <summary>
        /// children of object
        /// </summary>
        public IEnumerable<object> Children
        {
            get
            {
                // AsReadOnly wraps the live list, so readers see later additions, and enumerating
                // it without the lock while another thread adds children can throw.
                return this._children.AsReadOnly();
            }
        }

        private readonly List<object> _children = new List<object>();
        private readonly object _syncObject = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        protected AppStructureContainer()
        {
            Type = "Unknown";
        }

        /// <summary>
        /// Get children list
        /// </summary>
        /// <typeparam name="T">type of children</typeparam>
        /// <returns>IEnumerable of type</returns>
        public IEnumerable<T> ChildrenOfType<T>()
        {
            // Same rule as Children: filtering runs without the lock, over the live list.
            return this._children.AsReadOnly().OfType<T>();
        }

        /// <summary>
        /// Add a child element to the container
        /// </summary>
        /// <param name="child">child to add</param>
        protected void AddChild(object child)
        {
            // The lock covers only writes; reads through Children and ChildrenOfType do not take
            // it.
            lock (this._syncObject)
            {
                this._children.Add(child);
            }
        }

        /// <summary>
        /// Add a list of child elements to the container
        /// </summary>
        /// <param name="children">list of children to add</param>
        protected void AddChildRange(IEnumerable<object> children)
        {
            lock (this._syncObject)
            {
                this._children.AddRange(children);
            }
        }
    }

    /// <summary>
    /// class overwriting AppstructureContainer used to structure dimensions in hierarchal order
    /// </summary>
    public class AppStructureDimensionContainer : AppStructureContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children">child dimensions to contain</param>
        public AppStructureDimensionContainer(IEnumerable<Qlik.Sense.Client.IDimensionProperties> children)
        {
            // Children are stored as wrapped summaries, not as the SDK dimension objects
            // themselves.
            Type = "Dimension";
            this.AddChildRange(children);
        }

        /// <summary>
        /// adds a child dimension to the container
        /// </summary>
        /// <param name="child">dimension</param>
        public void AddChild(Qlik.Sense.Client.IDimensionProperties child)
        {
            base.AddChild(new AppStructureDimensionChild(child));
        }

        private void AddChildRange(IEnumerable<Qlik.Sense.Client.IDimensionProperties> children)
        {
            // ToList runs the source once and builds every wrapper before the lock is taken, so an
            // exception from one item adds none of the batch.
            base.AddChildRange(children.ToList().ConvertAll(new Converter<Qlik.Sense.Client.IDimensionProperties, AppStructureDimensionChild>(child => new AppStructureDimensionChild(child))));
        }

        /// <summary>
        /// Nested private type, separate from the public AppStructureDimensionChild below that
        /// summarizes sheet-object dimensions.
        /// </summary>
        private class AppStructureDimensionChild
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public IEnumerable<string> Tags { get; set; }
            public IEnumerable<string> Defs { get; set; }
            public IEnumerable<string> Labels { get; set; }

            /// <summary>
            /// MetaDef and Dim are read without checks, so a dimension missing either throws here.
            /// </summary>
            public AppStructureDimensionChild(Qlik.Sense.Client.IDimensionProperties dimension)
            {
                this.Name = dimension.MetaDef.Title;
                this.Description = dimension.MetaDef.Description;
                this.Tags = dimension.MetaDef.Tags;
                this.Defs = dimension.Dim.FieldDefs;
                this.Labels = dimension.Dim.FieldLabels;
            }
        }
    }

    /// <summary>
    /// children of filterpane container
    /// </summary>
    public class AppStructureFilterpaneChild
    {
        /// <summary>
        /// visualization of filterpane
        /// </summary>
        public string Visualization { get; set; }
        /// <summary>
        /// title of filterpane
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// subtitle of filterpane
        /// </summary>
        public string Subtitle { get; set; }
        /// <summary>
        /// footnote of filterpane
        /// </summary>
        public string Footnote { get; set; }
        /// <summary>
        /// id of filterpane
        /// </summary>
        public string Id { get;  set; }
        /// <summary>
        /// Id in Qlik Sense Dimension library of the filterpane if embedded, null if inlined definition
        /// </summary>
        public string DimensionLibraryId { get; set; }
        /// <summary>
        /// Inline defintion of filterpane if not embedded, empty if embedded dimension
        /// </summary>
        public IEnumerable<string> FieldDefs { get; set; }
        /// <summary>
        /// Inline defintion labels of filterpane if not embedded, empty if embedded dimension
        /// </summary>
        public IEnumerable<string> FieldLabels { get; set; }

        internal AppStructureFilterpaneChild(Qlik.Engine.GenericObjectProperties properties)
        {
            // Missing properties fall back to "Unknown" or an empty string, so these fields are
            // never null; Id has no fallback.
            this.Visualization = properties.Get<string>("visualization", "Unknown");
            this.Title = properties.Get<string>("title", "");
            this.Subtitle = properties.Get<string>("subtitle", "");
            this.Footnote = properties.Get<string>("footnote", "");
            this.Id = properties.Info.Id;
            var dimDef = properties.Get<Qlik.Engine.ListObjectDef>("qListObjectDef");
            if (dimDef != null)
            {
                this.DimensionLibraryId = dimDef.LibraryId;

                // A library reference takes precedence: when the list object points into the
                // dimension library, FieldDefs and FieldLabels stay null.
                if (!string.IsNullOrEmpty(this.DimensionLibraryId))
                {
                    return;
                }

                this.FieldDefs = dimDef.Def.FieldDefs;
                this.FieldLabels = dimDef.Def.FieldLabels;
            }
            else
            {
                // A child with no list object is still added, with only its basic fields, and a
                // warning is logged.
                Driver.Logging.ScenarioLogger.LogError($"Filterpane child does not contain qListObjectDef. Visualization {this.Visualization}",
                                                       Driver.Logging.ScenarioLogger.ErrorLevel.WARNING);
            }
        }
    }

    /// <summary>
    /// filterpane abject
    /// </summary>
    public class AppStructureFilterpaneContainer : AppStructureContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children">children to contain</param>
        public AppStructureFilterpaneContainer(IEnumerable<Qlik.Engine.GenericObjectProperties> children = null)
        {
            Type = "Filterpane";
            // A null child list is allowed, giving an empty container.
            if (children != null)
            {
                this.AddChildRange(children);
            }
        }

        /// <summary>
        /// adds a child to the container
        /// </summary>
        /// <param name="child">child</param>
        public void AddChild(Qlik.Engine.GenericObjectProperties child)
        {
            base.AddChild(new AppStructureFilterpaneChild(child));
        }

        /// <summary>
        /// adds a list of child element to the container
        /// </summary>
        /// <param name="children">list of children to add</param>
        public void AddChildRange(IEnumerable<Qlik.Engine.GenericObjectProperties> children)
        {
            base.AddChildRange(children.ToList().ConvertAll(new Converter<Qlik.Engine.GenericObjectProperties, AppStructureFilterpaneChild>(child => new AppStructureFilterpaneChild(child))));
        }
    }

    /// <summary>
    /// class overwriting AppstructureContainer used to structure master objects in hierarchal order
    /// </summary>
    public class AppStructureMasterObjectContainer : AppStructureContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children">child object to contain</param>
        public AppStructureMasterObjectContainer(IEnumerable<Qlik.Engine.GenericObjectProperties> children)
        {
            Type = "MasterObject";
            this.AddChildRange(children);
        }

        /// <summary>
        /// Adds a child to the master object
        /// </summary>
        /// <param name="child">child to add</param>
        public void AddChild(Qlik.Engine.GenericObjectProperties child)
        {
            // Master objects are summarized the same way as sheet objects.
            base.AddChild(new AppStructureSheetChild(child));
        }

        /// <summary>
        /// Adds a list of children to the master object
        /// </summary>
        /// <param name="children">list of children to add</param>
        public void AddChildRange(IEnumerable<Qlik.Engine.GenericObjectProperties> children)
        {
            base.AddChildRange(children.ToList().ConvertAll(new Converter<Qlik.Engine.GenericObjectProperties, AppStructureSheetChild>(child => new AppStructureSheetChild(child))));
        }
    }

    /// <summary>
    /// class overwriting AppstructureContainer used to structure measures in hierarchal order
    /// </summary>
    public class AppStructureMeasureContainer : AppStructureContainer
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="children">child measures</param>
        public AppStructureMeasureContainer(IEnumerable<Qlik.Sense.Client.IMeasureProperties> children)
        {
            Type = "Measure";
            this.AddChildRange(children);
        }

        /// <summary>
        /// Adds a child to the measure container
        /// </summary>
        /// <param name="child">child to add</param>
        public void AddChild(Qlik.Sense.Client.IMeasureProperties child)
        {
            base.AddChild(new AppStructureMeasureChild(child));
        }

        /// <summary>
        /// Adds a list of children to the measure container
        /// </summary>
        /// <param name="children">children to add</param>
        public void AddChildRange(IEnumerable<Qlik.Sense.Client.IMeasureProperties> children)
        {
            base.AddChildRange(children.ToList().ConvertAll(new Converter<Qlik.Sense.Client.IMeasureProperties, AppStructureMeasureChild>(child => new AppStructureMeasureChild(child))));
        }

        private class AppStructureMeasureChild
        {
            public string Label { get; set; }
            public string Description { get; set; }
            public string Measure { get; set; }

            /// <summary>
            /// Measure and MetaDef are read without checks; a missing one throws while adding.
            /// </summary>
            internal AppStructureMeasureChild(Qlik.Sense.Client.IMeasureProperties measure)
            {
                this.Label = measure.Measure.Label;
                this.Description = measure.MetaDef.Description;
                this.Measure = measure.Measure.Def;
            }
        }
    }

    /// <summary>
    /// A child of the sheet container
    /// </summary>
    public class AppStructureSheetChild
    {
        /// <summary>
        /// Visalization type of sheet object
        /// </summary>
        public string Visualization { get; set; }
        /// <summary>
        /// Title of sheet object
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Subtitle of sheet object
        /// </summary>
        public string Subtitle { get; set; }
        /// <summary>
        /// Footnote of sheet object
        /// </summary>
        public string Footnote { get; set; }
        /// <summary>
        /// Id of sheet object
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Dimensions of sheet object
        /// </summary>
        public IEnumerable<AppStructureDimensionChild> Dimensions { get; set; }
        /// <summary>
        /// Measures of sheet object
        /// </summary>
        public IEnumerable<AppStructureMeasureChild> Measures { get; set; }

        /// <summary>
        /// backward compatibility, overwriting the above with this field wills structure sheet children according to dimension
        /// </summary>
        public IEnumerable<object> Children  { get; set; }

        /// <summary>
        /// Id of parent object this extends. Null if object is not an extension of another object.
        /// </summary>
        public string ExtendsId { get; set; }

        internal AppStructureSheetChild(Qlik.Engine.GenericObjectProperties properties)
        {
            this.Visualization = properties.Get<string>("visualization", "Unknown");
            this.Title = properties.Get<string>("title", "");
            this.Subtitle = properties.Get<string>("subtitle", "");
            this.Footnote = properties.Get<string>("footnote", "");
            // Children is left null here so sheet objects are described through Dimensions and
            // Measures.
            this.Children = null;
            this.Id = properties.Info.Id;
            this.ExtendsId = properties.ExtendsId;
            var hyperCubeDef = properties.Get<Qlik.Sense.Client.Visualizations.VisualizationHyperCubeDef>("qHyperCubeDef");
            // Objects with no hypercube, such as text or filter objects, leave Dimensions and
            // Measures null rather than empty.
            if (hyperCubeDef == null)
            {
                return;
            }
            this.Dimensions = hyperCubeDef.Dimensions.ToList().ConvertAll(dim => new AppStructureDimensionChild(dim));
            this.Measures = hyperCubeDef.Measures.ToList().ConvertAll(mes => new AppStructureMeasureChild(mes));
        }
    }

    /// <summary>
    /// children of dimensions in sheet object
    /// </summary>
    public class AppStructureDimensionChild
    {
        /// <summary>
        /// Qlik Sense Inline defintion of the dimension
        /// </summary>
        public IEnumerable<string> Defs { get; set; }
        /// <summary>
        /// Qlik Sense Inline labels of the dimension
        /// </summary>
        public IEnumerable<string> Labels { get; set; }
        /// <summary>
        /// Id in Qlik Sense Dimension library of the dimension if embedded, null if inlined definition
        /// </summary>
        public string LibraryId { get; set; }

        internal AppStructureDimensionChild(Qlik.Sense.Client.Visualizations.IHyperCubeDimensionDef dimension)
        {
            this.LibraryId = dimension.LibraryId;
            // A dimension with a library id records only that id; Defs and Labels stay null.
            if (!string.IsNullOrEmpty(this.LibraryId))
            {
                return;
            }
            this.Defs = dimension.Def.FieldDefs;
            this.Labels = dimension.Def.FieldLabels;
        }
    }

    /// <summary>
    /// children of measures in sheet object
    /// </summary>
    public class AppStructureMeasureChild
    {
        /// <summary>
        /// Qlik Sense Inline measure definition
        /// </summary>
        public string Measure { get; set; }
        /// <summary>
        /// Id in Qlik Sense Measure library of the measure if embedded, null if inlined definition
        /// </summary>
        public string LibraryId { get; set; }

        internal AppStructureMeasureChild(Qlik.Sense.Client.Visualizations.IHyperCubeMeasureDef measure)
        {
            this.LibraryId = measure.LibraryId;
            // The inline definition is read only when no library id is set, so exactly one of
            // Measure and LibraryId is filled.
            if (string.IsNullOrEmpty(this.LibraryId))
            {
                this.Measure = measure.Def.Def;
            }
        }
    }

    /// <summary>
    /// container of sheet objects
    /// </summary>
    public class AppStructureSheetContainer : AppStructureContainer
    {
        /// <summary>
        /// title of the container/sheets
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// description of the container/sheets
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">parent container entry</param>
        /// <param name="children">children object to contain</param>
        public AppStructureSheetContainer(Qlik.Sense.Client.ISheetObjectViewListContainer parent, IEnumerable<Qlik.Engine.GenericObjectProperties> children = null)
        {
            // Title and Description come from the parent's metadata, which must be present or this
            // throws; child objects are added separately.
            this.Title = parent.Meta.Get<string>("title");
            this.Description = parent.Meta.Get<string>("description");
            Type = "sheet";
            if (children != null)
            {
                this.AddChildRange(children);
            }
        }

        /// <summary>
        /// Add child to container
        /// </summary>
        /// <param name="child">child to add</param>
        public void AddChild(Qlik.Engine.GenericObjectProperties child)
        {
            base.AddChild(new AppStructureSheetChild(child));
        }

        /// <summary>
        /// Add children to container
        /// </summary>
        /// <param name="children">children to add</param>
        public void AddChildRange(IEnumerable<Qlik.Engine.GenericObjectProperties> children)
        {
            base.AddChildRange(children.ToList().ConvertAll(new Converter<Qlik.Engine.GenericObjectProperties, AppStructureSheetChild>(child => new AppStructureSheetChild(child))));
        }
    }
}
