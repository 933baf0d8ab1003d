// Stand-in for the engine SDK: locations, sessions, the connection and the hub. The connection
// serves this machine only; any other server name fails with a CommunicationErrorException. Each
// call is written to the attached performance writer as one "Sent:" line and one "Received:" line
// (JSON-RPC text; layouts under "qLayout", the sheet list as the layout of a SheetList object), and push messages and communication errors are raised as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Qlik.Engine.Communication;
using Qlik.Engine.Communication.IO;
using Qlik.Sense.Client.Visualizations;

namespace Qlik.Engine
{
    public interface ISession
    {
        string SessionToken { get; set; }
        string ApplicationPath { get; set; }
    }

    public static class Session
    {
        private class EngineSession : ISession
        {
            public string SessionToken { get; set; }
            public string ApplicationPath { get; set; }
        }

        public static ISession Default => new EngineSession { SessionToken = Guid.NewGuid().ToString() };
        public static ISession WithApp(IAppIdentifier app) => new EngineSession { SessionToken = Guid.NewGuid().ToString(), ApplicationPath = app?.AppId };
    }

    public interface ILocation
    {
        string VirtualProxyPath { get; set; }
        Task AsNtlmUserViaProxyAsync(bool proxyUsesSsl = true, NetworkCredential loginCredentials = null, bool certificateValidation = true);
        Task AsStaticHeaderUserViaProxyAsync(string userId, string headerName, bool proxyUsesSsl = true, bool certificateValidation = true);
        Task AsDirectConnectionToPersonalEditionAsync();
        Task<IHub> HubAsync(ISession session = null, bool noVersionCheck = false);
        IAppIdentifier AppWithIdOrDefault(string appId);
    }

    public class Location : ILocation
    {
        internal Uri ServerUri;
        internal string User = Environment.UserDomainName + "\\" + Environment.UserName;
        internal bool Personal;

        public static ILocation FromUri(Uri uri) => new Location { ServerUri = uri };

        public string VirtualProxyPath { get; set; } = string.Empty;

        /// <summary>
        /// This stub keeps only the domain and user name of loginCredentials and ignores
        /// proxyUsesSsl and certificateValidation; it makes no NTLM sign-in through the proxy, as
        /// the SDK does.
        /// </summary>
        public Task AsNtlmUserViaProxyAsync(bool proxyUsesSsl = true, NetworkCredential loginCredentials = null, bool certificateValidation = true)
        {
            if (loginCredentials != null) User = loginCredentials.Domain + "\\" + loginCredentials.UserName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stub only records userId as the user and ignores headerName, proxyUsesSsl and
        /// certificateValidation, whereas the SDK sends the user id to the proxy in that header.
        /// </summary>
        public Task AsStaticHeaderUserViaProxyAsync(string userId, string headerName, bool proxyUsesSsl = true, bool certificateValidation = true)
        {
            User = userId;
            return Task.CompletedTask;
        }

        public Task AsDirectConnectionToPersonalEditionAsync()
        {
            // This stub only flags the location as Personal, which IsDesktopModeAsync later
            // reports; it makes no direct connection to the desktop engine.
            Personal = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// This stub ignores noVersionCheck and makes no engine version check.
        /// </summary>
        public async Task<IHub> HubAsync(ISession session = null, bool noVersionCheck = false)
        {
            var connection = new QlikConnection(this, session ?? Session.Default);
            await connection.PingAsync().ConfigureAwait(false);
            return new Hub(connection);
        }

        public IAppIdentifier AppWithIdOrDefault(string appId)
        {
            var model = EngineHost.List().FirstOrDefault(a => a.Id == appId);
            return model == null ? null : new AppIdentifier { AppId = model.Id, AppName = model.Title };
        }
    }

    public interface IHub : IDisposable
    {
        App OpenApp(string appId);
        Task<App> OpenAppAsync(string appId, bool noData = false);
        Task<IEnumerable<IAppIdentifier>> GetAppListAsync();
        Task<CreateAppResult> CreateAppAsync(string appName);
        Task<bool> DestroyAppAsync(string appId);
        Task<SessionAppFromAppResult> CreateSessionAppFromAppAsync(string srcAppId);
        Task<IEnumerable<NxStreamListEntry>> GetStreamListAsync();
        Task<bool> IsDesktopModeAsync();
        Task<string> ProductVersionAsync();
        Task<string> QvVersionAsync();
        Task<string> GetAuthenticatedUserAsync();
    }

    public class Hub : IHub
    {
        public Hub(QlikConnection connection)
        {
            Session = connection;
        }

        public QlikConnection Session { get; }

        private static string Version => (string)EngineHost.Hub["productVersion"] ?? typeof(Hub).Assembly.GetName().Version.ToString();

        public App OpenApp(string appId) => OpenAppAsync(appId).GetAwaiter().GetResult();
        /// <summary>
        /// This stub ignores noData and always opens the app with its data, unlike the SDK, which
        /// opens it without loading data when noData is true.
        /// </summary>
        public Task<App> OpenAppAsync(string appId, bool noData = false) => Session.Call(-1, "OpenDoc", () => new App(EngineHost.Find(appId), Session));

        public Task<IEnumerable<IAppIdentifier>> GetAppListAsync() => Session.Call(-1, "GetDocList", () =>
            (IEnumerable<IAppIdentifier>)EngineHost.List().Select(a => new AppIdentifier { AppId = a.Id, AppName = a.Title }).ToList());

        public Task<CreateAppResult> CreateAppAsync(string appName) => Session.Call(-1, "CreateApp", () =>
            new CreateAppResult { Success = true, AppId = EngineHost.Create(appName).Id });

        public Task<bool> DestroyAppAsync(string appId) => Session.Call(-1, "DeleteApp", () => EngineHost.Destroy(appId, Session));

        public Task<SessionAppFromAppResult> CreateSessionAppFromAppAsync(string srcAppId) => Session.Call(-1, "CreateSessionAppFromApp", () =>
        {
            var source = EngineHost.Find(srcAppId);
            JObject doc;
            lock (source) doc = (JObject)source.Doc.DeepClone();
            doc["qId"] = "SessionApp_" + Guid.NewGuid().ToString("N");
            var app = new App(new AppModel(doc, null), Session);
            return new SessionAppFromAppResult { SessionAppId = app.Model.Id, Return = app };
        });

        public Task<IEnumerable<NxStreamListEntry>> GetStreamListAsync() => Session.Call(-1, "GetStreamList", () =>
            Json.From(EngineHost.Hub["streams"] ?? new JArray(), typeof(IEnumerable<NxStreamListEntry>)) as IEnumerable<NxStreamListEntry>);

        public Task<bool> IsDesktopModeAsync() => Session.Call(-1, "IsDesktopMode", () => Session.Location.Personal);
        public Task<string> ProductVersionAsync() => Session.Call(-1, "ProductVersion", () => Version);
        public Task<string> QvVersionAsync() => Session.Call(-1, "QvVersion", () => Version);

        public Task<string> GetAuthenticatedUserAsync() => Session.Call(-1, "GetAuthenticatedUser", () =>
        {
            var user = Session.Location.User.Split('\\');
            return "UserDirectory=" + (user.Length > 1 ? user[0] : "") + "; UserId=" + user.Last();
        });

        public void Dispose() => Session.Close();
    }
}

namespace Qlik.Engine.Communication
{
    public class CommunicationErrorEventArgs : EventArgs
    {
        public CommunicationErrorEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    public class CommunicationErrorException : Exception
    {
        public CommunicationErrorException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PushMessageEventArgs : EventArgs
    {
        public PushMessageEventArgs(JObject message) { Message = message; }
        public JObject Message { get; }
    }


    /// <summary>A session with the stand-in engine: every call goes through Call.</summary>
    public class QlikConnection
    {
        private int _requestId;
        private volatile bool _connected;
        private volatile Exception _failure;
        internal readonly Location Location;
        internal readonly ISession EngineSession;
        internal readonly Dictionary<int, GenericObject> Handles = new Dictionary<int, GenericObject>();
        private int _handles;

        public QlikConnection(ILocation location, ISession session)
        {
            Location = (Location)location;
            EngineSession = session ?? Qlik.Engine.Session.Default;
        }

        public TextWriter PerformanceWriter { get; set; }
        public event EventHandler<CommunicationErrorEventArgs> CommunicationErrorEvent;
        public event EventHandler<PushMessageEventArgs> PushMessageEvent;

        public Task PingAsync()
        {
            if (!_connected)
            {
                var host = Location.ServerUri?.Host;
                if (!EngineHost.IsLocal(host))
                    return Task.FromException(new CommunicationErrorException("Could not connect to the engine at <" + Location.ServerUri + ">: the stand-in engine serves this machine only", new WebException("Unknown host " + host)));
                _connected = true;
                _failure = null;
                Push(new JObject { ["jsonrpc"] = "2.0", ["method"] = "OnConnected", ["params"] = new JObject { ["qSessionState"] = "SESSION_CREATED" } });
            }
            return Call(-1, "Ping", () => true);
        }

        /// <summary>Sends a raw request; the engine answers GetProperties and GetLayout of an object handle.</summary>
        public Task<T> SendAsync<T>(Request request, Func<Response, T> onResponse) => Call(request.Handle, request.Method, () =>
        {
            GenericObject obj;
            lock (Handles) Handles.TryGetValue(request.Handle, out obj);
            if (obj == null) throw Error.NotFound("Handle", request.Handle.ToString());
            JObject result;
            switch (request.Method)
            {
                case "GetProperties": lock (obj.App.Model) result = new JObject { ["qProp"] = obj.App.Props(obj.Id).DeepClone() }; break;
                case "GetLayout": lock (obj.App.Model) result = new JObject { ["qLayout"] = obj.App.Layout(obj.Id) }; break;
                default: throw new MethodInvocationException(Error.NotFoundCode, "Unknown method <" + request.Method + ">");
            }
            return onResponse(new Response(new JObject { ["jsonrpc"] = "2.0", ["id"] = request.Handle, ["result"] = result }));
        });

        internal int Register(GenericObject obj)
        {
            var handle = Interlocked.Increment(ref _handles);
            lock (Handles) Handles[handle] = obj;
            return handle;
        }

        private readonly List<App> _apps = new List<App>();

        internal void Opened(App app)
        {
            lock (_apps) _apps.Add(app);
        }

        internal int[] HandlesOf(App app)
        {
            lock (Handles) return Handles.Where(h => h.Value.App == app).Select(h => h.Key).ToArray();
        }

        /// <summary>Runs one engine call on the thread pool, writing its request and response to the performance writer.</summary>
        internal Task<T> Call<T>(int handle, string method, Func<T> body, App changes = null)
        {
            if (_failure != null || !_connected)
                return Task.FromException<T>(_failure ?? new CommunicationErrorException("The connection is not open", null));
            var id = Interlocked.Increment(ref _requestId);
            Write("Sent:\t" + new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["handle"] = handle }.ToString(Formatting.None));
            return Task.Run(() =>
            {
                var result = body();
                Write("Received:\t" + new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = Reply(result) }.ToString(Formatting.None));
                changes?.RaiseChanged();
                return result;
            });
        }

        private static JToken Reply(object result)
        {
            switch (result)
            {
                case GenericObject o: return new JObject { ["qReturn"] = new JObject { ["qType"] = "GenericObject", ["qHandle"] = o.Handle, ["qGenericId"] = o.Id } };
                case App a: return new JObject { ["qReturn"] = new JObject { ["qType"] = "Doc", ["qGenericId"] = a.Model.Id } };
                case SessionAppFromAppResult s: return new JObject { ["qSessionAppId"] = s.SessionAppId };
                case GenericObjectLayout l: return new JObject { ["qLayout"] = l.J };
                case SheetObjectViewList l: return new JObject { ["qLayout"] = new JObject { ["qInfo"] = new JObject { ["qType"] = "SheetList" }, ["qAppObjectList"] = l.J } };
                default: return Json.To(result);
            }
        }

        private void Write(string line)
        {
            var writer = PerformanceWriter;
            if (writer == null) return;
            lock (writer) writer.WriteLine(line);
        }

        internal void Push(JObject message)
        {
            var args = new PushMessageEventArgs(message);
            PushMessageEvent?.Invoke(this, args);
        }

        /// <summary>The engine closed this session: the error event is raised and later calls fail.</summary>
        internal void Fail(Exception error)
        {
            _failure = error;
            CommunicationErrorEvent?.Invoke(this, new CommunicationErrorEventArgs(error));
        }

        /// <summary>Ends the session: its apps and object handles are released.</summary>
        internal void Close()
        {
            lock (_apps)
            {
                foreach (var app in _apps) lock (app.Model) app.Model.Sessions.Remove(app);
                _apps.Clear();
            }
            lock (Handles) Handles.Clear();
            _connected = false;
            _failure = new ObjectDisposedException("QlikConnection", "The session was closed");
        }
    }
}

namespace Qlik.Engine.Communication.IO
{
    public class Request
    {
        public Request(int handle, string method)
        {
            Handle = handle;
            Method = method;
        }

        public int Handle { get; }
        public string Method { get; }
    }

    public class Response
    {
        public Response(JObject json) { Json = json; }
        public JObject Json { get; }
    }
}
