using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;
using SDKExerciserService.Driver.Collections;
using SDKExerciserService.Driver.TextWriters;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// The state of one virtual user's session: who it is, its engine objects (location, hub, open
    /// app, current sheet), the objects and data it has fetched, and the engine calls it has queued
    /// and not yet waited for.
    /// </summary>
    public class SessionState
    {
        private readonly ConcurrentQueue<Task> _tasks = new ConcurrentQueue<Task>();
        private readonly ConcurrentQueue<Action> _unsetEvents = new ConcurrentQueue<Action>();

        public SessionState(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }

        public string UserName { get; set; }
        public string AppSessionName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationGuid { get; set; }
        public string VirtualUserId { get; set; }
        public int SessionNumber { get; set; }
        public Random Random { get; set; }
        public CancellationToken CancellationToken { get; }

        public ILocation Connection { get; set; }
        public ISession Session { get; set; }
        public IHub App { get; set; }
        public App Doc { get; set; }
        public ISheet CurrentSheet { get; set; }
        public LocaleInfo LocaleInfo { get; set; }
        public string AuthenticatedUser { get; private set; }
        public PerformanceTextWriter PerformanceTextWriter { get; set; }

        /// <summary>Objects of the current sheet (and their filter pane listboxes) by id.</summary>
        public ConcurrentDictionary<string, IGenericObject> SheetObjects { get; } = new ConcurrentDictionary<string, IGenericObject>();
        /// <summary>Auto-chart id to the id of the session object that draws it.</summary>
        public ConcurrentDictionary<string, string> AutochartSessionObjects { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>Objects cloned or duplicated in this session, id to object type.</summary>
        public ConcurrentDictionary<string, string> ClonedObjects { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>Engine handle of each fetched object to what it is.</summary>
        public ConcurrentDictionary<int, ObjectInfo> HandlesMap { get; } = new ConcurrentDictionary<int, ObjectInfo>();
        /// <summary>Listbox id to the id of its filter pane.</summary>
        public ConcurrentDictionary<string, string> FilterPaneMap { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>The data pages last fetched for each object.</summary>
        public DataPageCollection CurrentDataDictionary { get; } = new DataPageCollection();

        public void EnqueueTask(Task task)
        {
            _tasks.Enqueue(task);
        }

        /// <summary>
        /// Waits for every queued task, also those queued while waiting, and then throws what
        /// failed: the exception itself when one failed, an AggregateException when several did.
        /// </summary>
        public async Task WaitAll()
        {
            var exceptions = new List<Exception>();
            while (_tasks.TryDequeue(out var task))
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }
            if (exceptions.Count == 1)
                ExceptionDispatchInfo.Capture(exceptions[0]).Throw();
            if (exceptions.Count > 1)
                throw new AggregateException(exceptions);
        }

        /// <summary>
        /// Drops the queued tasks, observing their faults so they do not surface later.
        /// </summary>
        public void ObserveRemainingTasks()
        {
            while (_tasks.TryDequeue(out var task))
            {
                task.ContinueWith(t => t.Exception?.Handle(e => true), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Forgets the session's engine objects and what was fetched; with dispose the hub (and so
        /// the connection) is disposed too.
        /// </summary>
        public void Clear(bool dispose)
        {
            ObserveRemainingTasks();
            ClearSheetObjects();
            AutochartSessionObjects.Clear();
            ClonedObjects.Clear();
            if (dispose)
                App?.Dispose();
            App = null;
            Doc = null;
            CurrentSheet = null;
        }

        public void ClearSheetObjects()
        {
            SheetObjects.Clear();
            HandlesMap.Clear();
            FilterPaneMap.Clear();
            CurrentDataDictionary.Clear();
        }

        /// <summary>
        /// A new state of the same user and connection (for a second session of the user, such
        /// as the hub's), without its engine objects.
        /// </summary>
        public SessionState CloneProperties()
        {
            return new SessionState(CancellationToken)
            {
                UserName = UserName,
                AppSessionName = AppSessionName,
                ApplicationName = ApplicationName,
                ApplicationGuid = ApplicationGuid,
                VirtualUserId = VirtualUserId,
                SessionNumber = SessionNumber,
                Random = Random,
                Connection = Connection,
                Session = Session
            };
        }

        public async Task<IEnumerable<SheetObjectViewListContainer>> GetSheetListItemsAsync()
        {
            return (await Doc.GetSheetListAsync().ConfigureAwait(false)).Items;
        }

        public Task UpdateSheetList()
        {
            return GetSheetListItemsAsync();
        }

        public async Task UpdateAuthenticatedUserAsync()
        {
            AuthenticatedUser = await App.GetAuthenticatedUserAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches an object of the open app with its layout and data, and for a filter pane its
        /// listboxes too.
        /// </summary>
        public async Task GetObjectAsync(string id)
        {
            var genericObject = await Doc.GetObjectAsync<GenericObject>(id).ConfigureAwait(false);
            AddSheetObject(id, genericObject);
            var layout = await GetLayoutAndUpdateDataAsync(genericObject).ConfigureAwait(false);
            AddHandleMapping(genericObject.Handle, new ObjectInfo(id, layout));
            if (layout is IFilterpaneLayout filterpaneLayout)
                await ScenarioItems.SheetObjects.GetFilterPaneListBoxesAsync(this, filterpaneLayout).ConfigureAwait(false);
        }

        public async Task<GenericObjectLayout> GetLayoutAndUpdateDataAsync(IGenericObject genericObject)
        {
            var layout = await genericObject.GetLayoutAsync().ConfigureAwait(false);
            await ScenarioItems.SheetObjects.GetDataForObjectAsync(this, genericObject as GenericObject, layout).ConfigureAwait(false);
            return layout;
        }

        public void AddSheetObject(string id, IGenericObject genericObject)
        {
            SheetObjects[id] = genericObject;
        }

        public void AddHandleMapping(int handle, ObjectInfo objectInfo)
        {
            HandlesMap[handle] = objectInfo;
        }

        /// <summary>
        /// Fetches anew the layout and data of the changed objects that this session holds.
        /// </summary>
        public void UpdateChangedObjects(IEnumerable<int> handles)
        {
            foreach (var handle in handles)
            {
                if (HandlesMap.TryGetValue(handle, out var info) && SheetObjects.TryGetValue(info.ObjectId, out var genericObject))
                    EnqueueTask(GetLayoutAndUpdateDataAsync(genericObject));
            }
        }

        public void RegisterUnsetPushMsgEvent(Action unset)
        {
            _unsetEvents.Enqueue(unset);
        }

        public void SetCommunicationErrorEvent(Action unset)
        {
            _unsetEvents.Enqueue(unset);
        }

        /// <summary>
        /// Removes the handlers that ConnectWebSocket attached to the connection.
        /// </summary>
        public void UnSetEvents()
        {
            while (_unsetEvents.TryDequeue(out var unset))
                unset();
        }
    }
}
