/*
 * Connects to a Qlik Sense engine, opens the configured app and writes an XML outline of its
 * sheets and objects to a file. Execute sets up the location and a session with a fresh token,
 * opens a hub, then walks every sheet and every cell on it. For each cell it fetches the object's
 * raw properties, converts that JSON to XML and copies selected parts into one output document:
 * titles, filter pane children, and hypercube dimensions and measures. Measures from the master
 * library need an extra request for their label. An instance runs once; later calls log a warning
 * and return.
 */
namespace SDKExerciserService.Driver.Workers
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using Common;
    using Interfaces;
    using Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Qlik.Engine;
    using Qlik.Sense.Client;
    using Qlik.Sense.Client.Visualizations;
    using Qlik.Sense.ExtendedFramework.Extensions;

    [TranslatableDescription("Worker_GetAppLayoutWorker")]
    public class GetAppLayoutWorker : IWorker
    {
        /// <summary>
        /// Counts calls to Execute on this instance. Only the first call passes the guard; each
        /// later call logs a warning and returns.
        /// </summary>
        private int _sessionNumberCounter;

        public Config Config { get; private set; }

        public GetAppLayoutWorker()
            : this(new Config())
        {
            // A fixed app id serves as the default. Execute overwrites Config.App with the app
            // title when the title is non-blank.
            this.Config.App = "aaec8d41-5201-43ab-809f-3063750dfafd";
        }

        public GetAppLayoutWorker(Config config)
        {
            this.Config = config;
        }

        /// <summary>
        /// Returns Execute's task, so callers see its exceptions when they await it.
        /// </summary>
        public Task New(CancellationToken cancellationToken)
        {
            return this.Execute(cancellationToken);
        }

        private async Task Execute(CancellationToken cancellationToken)
        {
            ILocation location = null;
            ISession session = null;
            Task<IHub> hubTask;
            IHub hub = null;
            App app = null;
            cancellationToken.ThrowIfCancellationRequested();
            // The counter is pre-incremented before any connection work, so the first call sees 1
            // and proceeds and a second sees 2 and returns. A call that later fails still uses up
            // the single run.
            if (++this._sessionNumberCounter > 1)
            {
                ScenarioLogger.LogError(
                    "Only one session allowed with script type GetAppLayout",
                    ScenarioLogger.ErrorLevel.WARNING);
                return;
            }

            location = Location.FromUri(this.Config.Uri);
            Connection.Setup(location, this.Config, this.Config.UserNamePrefix);

            // The session is tied to the configured app id and gets a new random token on each
            // run.
            session = Session.WithApp(location.AppWithIdOrDefault(Config.App));
            session.SessionToken = Guid.NewGuid().ToString();
            session.ApplicationPath = Config.App;

            hubTask = location.HubAsync(session);
            await hubTask;
            // Cancellation is checked here and at entry only. Once the sheet walk starts, the
            // token is not checked again.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            hub = hubTask.Result;

            try
            {
                app = hub.OpenApp(this.Config.App);
                string appTitle = string.Empty;
                // The continuation stores the title in the local. It stays empty if the app has no
                // title.
                await app.GetAppPropertiesAsync().Then(lay => appTitle = lay.Title);

                // Replacing the id with the title changes both the root element's name attribute
                // and the output file name. The shared Config still holds the title after the run.
                this.Config.App = string.IsNullOrWhiteSpace(appTitle) ? this.Config.App : appTitle;

                var sheetList = app.GetSheetList();
                XmlDocument xmldoc = new XmlDocument();
                XmlElement appNode = xmldoc.CreateElement("app");
                appNode.SetAttribute("name", this.Config.App);

                foreach (SheetObjectViewListContainer sheetContainer in sheetList.Items)
                {
                    XmlElement sheetNode = xmldoc.CreateElement("sheet");
                    sheetNode.SetAttribute("name", sheetContainer.Info.Id);

                    try
                    {
                        // Sheet metadata may lack a title or description. When Get throws
                        // InvalidOperationException, the attribute is simply left off.
                        string title = sheetContainer.Meta.Get<string>("title");
                        sheetNode.SetAttribute("title", title);
                    }
                    catch (InvalidOperationException)
                    {
                    }

                    try
                    {
                        string description = sheetContainer.Meta.Get<string>("description");
                        sheetNode.SetAttribute("description", description);
                    }
                    catch (InvalidOperationException)
                    {
                    }

                    foreach (SheetCell sheetCell in sheetContainer.Data.Cells)
                    {

                        // Used further down to chain a library measure lookup onto its properties
                        // request.
                        Func<IMeasure, Task<GenericMeasureProperties>> getMeasurementProperties = m => m.GetPropertiesAsync();
                        XmlElement objectNode = null;

                        Console.WriteLine("Getting object {0}", sheetCell.Name);
                        var obj = app.GetGenericObject(sheetCell.Name);
                        Console.WriteLine("Getting properties for object {0}", sheetCell.Name);
                        objectNode = xmldoc.CreateElement("object");
                        objectNode.SetAttribute("name", sheetCell.Name);
                        objectNode.SetAttribute("type", sheetCell.Type);

                        JObject wsresp = null;
                        // A raw GetProperties request gives the full property JSON without typed
                        // wrappers. The response is assigned to wsresp both by the callback and by
                        // the awaited result.
                        wsresp = await obj.Session.SendAsync(
                            new Qlik.Engine.Communication.IO.Request(obj.Handle, "GetProperties"),
                            resp => wsresp = resp.Json);
                        // "$$hashKey" is renamed to "hashkey" so the key becomes a plain XML
                        // element name. The "properties" root makes the XPath paths below start at
                        // /properties/result/qProp.
                        var jsonXmlPropertiesDoc = JsonConvert.DeserializeXmlNode(wsresp.ToString().Replace("$$hashKey", "hashkey"), "properties");                    

                        List<string> nodes = new List<string>();

                        // Only these three properties are copied; a missing one is skipped by the
                        // null check below.
                        nodes.Add("/properties/result/qProp/title");
                        nodes.Add("/properties/result/qProp/subtitle");
                        nodes.Add("/properties/result/qProp/footnote");
                        
                        nodes.ForEach(x =>
                        {
                            var properyNode = jsonXmlPropertiesDoc.SelectSingleNode(x);
                            if (properyNode != null)
                            {
                                var node = (XmlElement)xmldoc.ImportNode(properyNode, true);
                                // A whitespace-only value is written as a self-closing element,
                                // for example <title/>, instead of keeping blank text.
                                node.IsEmpty = string.IsNullOrWhiteSpace(node.InnerText);
                                objectNode.AppendChild(node);
                            }                                
                        });

                        var qiNode = jsonXmlPropertiesDoc.SelectSingleNode("/properties/result/qProp/qInfo");
                        if (qiNode!=null) 
                        {
                            // Filter panes keep their child list boxes in the layout's ChildList
                            // rather than in the hypercube. Each child is therefore fetched and
                            // nested under the pane's element.
                            if (qiNode["qType"] != null && qiNode["qType"].InnerText.Equals("filterpane"))
                            {
                                if (qiNode["qId"] != null)
                                {
                                    var genericObject = obj.GetLayout();
                                    
                                    FilterpaneListboxObjectViewList filterPaneElements = null;
                                    
                                    try
                                    {
                                        // Any exception leaves filterPaneElements null, and the
                                        // check below then skips the children.
                                        filterPaneElements = genericObject.Get<FilterpaneListboxObjectViewList>("ChildList");
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // The type test also fails for null, so a pane with no
                                    // readable child list adds nothing.
                                    if (filterPaneElements is FilterpaneListboxObjectViewList && filterPaneElements.Items != null)
                                    {
                                        foreach (FilterpaneListboxObjectViewListContainer filterPaneElement in filterPaneElements.Items)
                                        {

                                            var fpObjectId = filterPaneElement.Info.Id;
                                            var fpObjectType = filterPaneElement.Info.Type;
                                            var fpobject = app.GetGenericObject(fpObjectId);
                                            Console.WriteLine("Getting properties for object {0}", fpObjectId);
                                            XmlElement fpObjectNode;
                                            // Each child's element is named after its type string
                                            // and carries its id as the name attribute.
                                            fpObjectNode = xmldoc.CreateElement(fpObjectType);                                            
                                            fpObjectNode.SetAttribute("name", fpObjectId);
                                                

                                            // wsresp is reused for each child. Each child gets its
                                            // own property document, and only its title is copied.
                                            wsresp = await fpobject.Session.SendAsync(
                                                new Qlik.Engine.Communication.IO.Request(fpobject.Handle, "GetProperties"),
                                                resp => wsresp = resp.Json);

                                            var fpJsonXmlPropertiesDoc = JsonConvert.DeserializeXmlNode(wsresp.ToString().Replace("$$hashKey", "hashkey"), "properties");
                                            var fpTitleNode = fpJsonXmlPropertiesDoc.SelectSingleNode("/properties/result/qProp/title");
                                            if (fpTitleNode != null )
                                            {
                                                var node = (XmlElement)xmldoc.ImportNode(fpTitleNode, true);
                                                node.IsEmpty = string.IsNullOrWhiteSpace(node.InnerText);
                                                fpObjectNode.AppendChild(node);
                                            }                                            

                                            objectNode.AppendChild(fpObjectNode);
                                        }
                                    }
                                }
                            }
                        }
                        
                        var qHyperCube = jsonXmlPropertiesDoc.SelectSingleNode("/properties/result/qProp/qHyperCubeDef");
                        if (qHyperCube != null)
                        {
                            // Json.NET turns each JSON array item into a repeated element with the
                            // array's name. Each qDimensions element is therefore one dimension.
                            var dimensions = qHyperCube.SelectNodes("./qDimensions");
                            if (dimensions != null)
                            {
                                foreach (XmlElement dimension in dimensions)
                                {
                                    XmlElement dim = xmldoc.CreateElement("dimension");
                                    // qFieldLabels may hold several labels. InnerText joins them
                                    // with no separator, so "Year" and "Month" become "YearMonth".
                                    XmlNode labelNode = dimension.SelectSingleNode("./qDef/qFieldLabels");
                                    if (labelNode != null)
                                    {
                                        dim.SetAttribute("labels", labelNode.InnerText);
                                    }

                                    XmlNode titleNode = dimension.SelectSingleNode("./qDef/title");
                                    if (titleNode != null)
                                    {
                                        dim.SetAttribute("title", titleNode.InnerText);
                                    }
                                    
                                    // dim carries only attributes, so its InnerText is empty and
                                    // it is always written self-closing.
                                    dim.IsEmpty = string.IsNullOrWhiteSpace(dim.InnerText);                                
                                    objectNode.AppendChild(dim);
                                }
                            }

                            var measures = qHyperCube.SelectNodes("./qMeasures");
                            if (measures != null)
                            {
                                foreach (XmlElement measure in measures)
                                {

                                    XmlElement measureNode = xmldoc.CreateElement("measure");
                                    XmlNode labelNode = measure.SelectSingleNode("./qDef/qLabel");
                                    if (labelNode != null)
                                    {
                                        measureNode.SetAttribute("labels", labelNode.InnerText);
                                    }

                                    // A non-blank qLibraryId means the measure refers to a
                                    // master-library item. Its label comes from a separate
                                    // request.
                                    XmlNode libraryIdNode = measure.SelectSingleNode("./" + "qLibraryId");
                                    if (libraryIdNode != null)
                                    {
                                        string libraryId = libraryIdNode.InnerText;
                                        if (!string.IsNullOrWhiteSpace(libraryId))
                                        {
                                            Console.WriteLine("Getting library measure {0}", libraryId);
                                            // Each library measure is awaited in turn, one round
                                            // trip per measure. The "label" attribute here is
                                            // separate from the "labels" attribute set from
                                            // qLabel.
                                            var measurePropertiesTask = app.GetMeasureAsync(libraryId).Then(getMeasurementProperties);
                                            await measurePropertiesTask;
                                            string mLabel = measurePropertiesTask.Result.Measure.Label;
                                            if (!string.IsNullOrWhiteSpace(mLabel))
                                            {
                                                measureNode.SetAttribute("label", mLabel);
                                            }
                                        }
                                    }

                                    measureNode.IsEmpty = string.IsNullOrWhiteSpace(measureNode.InnerText);
                                    objectNode.AppendChild(measureNode);
                                }
                            }
                        }

                        // Each cell's object element is attached to its sheet only after all of
                        // its child elements are added.
                        sheetNode.AppendChild(objectNode);
                    }

                    appNode.AppendChild(sheetNode);
                }

                // The root is attached last, once every sheet has been built under it.
                xmldoc.AppendChild(appNode);

                // The file is written to the current directory and replaces any file of the same
                // name. Characters not allowed in a file name are replaced with underscores.
                string applayoutfile = string.Format("{0}.xml", string.Join("_", this.Config.App.Split(System.IO.Path.GetInvalidFileNameChars())));
                xmldoc.Save(applayoutfile);
                Console.WriteLine("Applayout printed to {0}", applayoutfile);
            }
            finally
            {
                // The hub is disposed whether the walk completes or throws. hub is still null if
                // OpenApp was never reached.
                if (hub != null)
                {
                    hub.Dispose();
                }
            }
        }

        /// <summary>
        /// This worker supports only a single run through New; the iteration entry point always
        /// throws.
        /// </summary>
        public Task NewWithIteration(CancellationToken token, int threadid)
        {
            throw new NotSupportedException();
        }
    }
}
