using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Qlik.Engine;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.QlikCloud;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using Config = SDKExerciserService.Driver.Workers.Config;

namespace SDKExerciserService.Driver.Workers
{
    public static class WorkerMethods
    {
        #region Private variables

        /// <summary>
        /// Guards the shared user list and its rotating index so concurrent virtual users never
        /// read the list while it is being rebuilt.
        /// </summary>
        private static readonly object _usernameListSync = new object();
        private static List<string> _usernameList;
        /// <summary>
        /// Starts at -1 so the first call to GetNextUsernameFromList returns the element at index
        /// 0.
        /// </summary>
        private static int _currentUsernameListIndex = -1;

        #endregion

        #region public methods

        /// <summary>
        /// Builds the next user name for the selected creation mode. Every mode increments the
        /// global user counter once, so counter values stay unique across threads.
        /// </summary>
        public static string GetNewUsername(string usernamePrefixOrPattern, Config.UsernameCreationEnum userCreateMode, int sessionNumber, int threadNumber)
        {
            var u = "";
            switch (userCreateMode)
            {
                case Config.UsernameCreationEnum.Prefix:
                    u = string.Format("{0}_{1}", usernamePrefixOrPattern, GlobalValues.IncrementUserCounter());
                break;
                case Config.UsernameCreationEnum.FromFile:
                case Config.UsernameCreationEnum.FromList:
                    // File and list modes both rotate through the loaded list, and each entry may
                    // itself hold placeholders such as {session} or {userNo}.
                    u = ReplacePattern(GetNextUsernameFromList(), sessionNumber, threadNumber, GlobalValues.IncrementUserCounter());
                    break;
                case Config.UsernameCreationEnum.Pattern:
                    u = ReplacePattern(usernamePrefixOrPattern, sessionNumber, threadNumber, GlobalValues.IncrementUserCounter());
                    break;
                default:
                    throw new ArgumentOutOfRangeException("userCreateMode", userCreateMode, null);
            }
            // Trimmed so that trailing whitespace from list lines or patterns never becomes part
            // of the user name.
            return u.Trim();
        }

        /// <summary>
        /// Replaces placeholders in the pattern. {userNo} and {iterationNo} are left untouched when
        /// their value is negative, and {username} is left untouched when the name is blank. For
        /// example, "user_{session}_{thread}" with session 2 and thread 5 gives "user_2_5".
        /// </summary>
        public static string ReplacePattern(string pattern, int sessionNumber, int threadNumber, int userNo = -1, string username = "", int iterationNo = -1)
        {
            var ret = userNo < 0 ? pattern : pattern.Replace("{userNo}", userNo.ToString(CultureInfo.InvariantCulture));
            ret = iterationNo < 0 ? ret : ret.Replace("{iterationNo}", iterationNo.ToString(CultureInfo.InvariantCulture));

            ret = ret.Replace("{session}", sessionNumber.ToString(CultureInfo.InvariantCulture));
            ret = ret.Replace("{thread}", threadNumber.ToString(CultureInfo.InvariantCulture));
            ret = string.IsNullOrWhiteSpace(username) ? ret : ret.Replace("{username}", username);

            return ret;
        }

        public static string GetUrl(Config cfg)
        {
            return ("http" + (cfg.SSL ? "s" : "") + "://" + cfg.Server + (cfg.Server.EndsWith("/") ? "" : "/"));
        }

        /// <summary>
        /// Replaces the user list with the non-blank lines of the file. It throws when the path is
        /// blank or the file does not exist.
        /// </summary>
        public static void SetUserList(string filepath)
        {
            if (string.IsNullOrWhiteSpace(filepath)) throw new Exception("User list not defined");

            var fi = new FileInfo(filepath);
            if (!fi.Exists) throw new FileNotFoundException("User list not found<" + fi.FullName + ">");

            lock (_usernameListSync)
            {
                _usernameList = new List<string>();
                using (var sr = fi.OpenText())
                {
                    while (!sr.EndOfStream)
                    {
                        var s = sr.ReadLine();
                        if (!string.IsNullOrWhiteSpace(s)) _usernameList.Add(s);
                    }
                }
            }
            ScenarioLogger.LogInfo("UsersLoadedFromList", _usernameList.Count.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the users from an enumerable to be used as the userlist
        /// </summary>
        /// <param name="list"></param>
        public static void SetUserList(IEnumerable<string> list)
        {
            if (list != null)
            {
                // Copies the sequence so that later changes to the caller's collection do not
                // affect the rotation.
                _usernameList = new List<string>(list);
                ScenarioLogger.LogInfo("UsersLoadedFromList", _usernameList.Count.ToString(CultureInfo.InvariantCulture));
            }
            else throw new Exception("No users defined in inline user list");
        }

        /// <summary>
        /// Hands out names round-robin and wraps to the start after the last one. With 3 names,
        /// successive calls return indexes 0, 1, 2, 0 and so on.
        /// </summary>
        private static string GetNextUsernameFromList()
        {
            // Checked before taking the lock, so an empty or unset list fails fast with
            // IndexOutOfRangeException.
            if (_usernameList == null || !_usernameList.Any())
                throw new IndexOutOfRangeException("No users in username list");

            lock (_usernameListSync)
            {
                _currentUsernameListIndex = (_currentUsernameListIndex + 1) % _usernameList.Count;
                return _usernameList.ElementAt(_currentUsernameListIndex);
            }
        }

        /// <summary>
        /// Maps the configured worker kind to an instance. The cloud and elastic workers are built
        /// through CloudAssembly instead of being constructed here.
        /// </summary>
        public static IWorker GetWorker(Config cfg)
        {
            switch (cfg.Worker)
            {
                case Config.WorkerEnum.ScenarioWorker:
                    return new ScenarioWorker(cfg);
                case Config.WorkerEnum.RandomWorker:
                    return new RandomWorker(cfg);
                case Config.WorkerEnum.SheetChangerWorker:
                    return new SheetChangerWorker(cfg);
                case Config.WorkerEnum.GetAppStructureWorker:
                    return new GetAppStructureWorker(cfg);
                case Config.WorkerEnum.CloudWorker:
                    return CloudAssembly.CreateCloudWorker(cfg);
                case Config.WorkerEnum.ElasticWorker:
                    return CloudAssembly.CreateElasticWorker(cfg);
                default:
                    throw new Exception(string.Format("Illegal worker: {0}", cfg.Worker));
            }
        }

        #endregion

        /// <summary>
        /// Creates a random permutation of the elements of an enumerable using a seedable Random as input and a Fisher-Yates shuffle algorithm
        /// </summary>
        /// <param name="source"></param>
        /// <param name="seededRandom"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetRandomPermutation<T>(IEnumerable<T> source, Random seededRandom)
        {
            var list = new List<T>(source);
            var count = list.Count;

            // Each pass swaps position i with a random position in [i, count-1], so every
            // permutation is equally likely. With count 0 or 1 there are no swaps. The same seed
            // always gives the same order.
            for (var i = 0; i < count - 1; i++)
            {
                var r = seededRandom.Next(0, count - i);
                var tmp = list[i];
                list[i] = list[i + r];
                list[i + r] = tmp;
            }

            return list;
        }

        /// <summary>
        /// Flattens the tree of a GenericObjectEntry into an enumerable
        /// </summary>
        /// <param name="fullTree"></param>
        /// <returns></returns>
        public static IEnumerable<GenericObjectProperties> Flatten(GenericObjectEntry fullTree)
        {
            // Pre-order traversal: the node's own properties come first, then each child subtree
            // recursively.
            return new[] { fullTree.Property }.Concat(fullTree.Children.SelectMany(Flatten));
        }

        public static bool HasPager(GenericObjectProperties properties)
        {
            // Treats an object as pageable when it defines either a list object or a hypercube.
            return properties.GetAllProperties().Any(p => (p.Equals("qListObjectDef") || p.Equals("qHyperCubeDef")));
        }

        public static bool Selectable(GenericObjectProperties properties)
        {
            return Selectable(properties.Get<string>("visualization"));
        }

        /// <summary>
        /// Lists the visualization types that accept selections. Any other value, including null or
        /// "unknown", gives false.
        /// </summary>
        public static bool Selectable(string visualization)
        {
            switch (visualization)
            {
                case "barchart":
                case "linechart":
                case "scatterplot":
                case "piechart":
                case "table":
                case "combochart":
                case "treemap":
                case "pivot-table":
                case "listbox":
                case "qlik-barplus-chart":
                case "qlik-bullet-chart":
                case "qlik-funnel-chart-ext":
                case "qlik-heatmap-chart":
                case "qlik-network-chart":
                case "qlik-radar-chart":
                case "qlik-sankey-chart-ext":
                case "qlik-word-cloud":
                case "sn-org-chart":
                case "mekkochart":
                case "bulletchart":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates and applies a new state for the virtual user in the specified config
        /// </summary>
        public static async Task<ScenarioItems.SessionState> NewStateAsync(Config config, int sessionNumber, int threadId, CancellationToken cancellationToken, ScenarioItems.SessionState currentState = null, Random random = null, string applicationName = "", ILocation location= null, string username = "", string appSessionName = "")
        {
            // With ReUseSelections, every session shares the seed InstanceNumber and so makes the
            // same choices. Otherwise the seed is derived from session + InstanceNumber*10000; for
            // example, instance 1 and session 3 seed 10003. A Random passed in by the caller takes
            // precedence over both.
            var seededRandom = random ?? (config.ReUseSelections ? new Random(config.InstanceNumber) : new Random(new Random(sessionNumber + config.InstanceNumber * 10000).Next()));
            var state = currentState;

            // A fresh user, app session and connection setup is made only on the first call, or on
            // every iteration when NewUserForEachIteration is set. Otherwise the existing state is
            // reused.
            if (currentState == null || config.NewUserForEachIteration)
            {
                state = new ScenarioItems.SessionState(cancellationToken)
                {
                    ApplicationName = string.IsNullOrWhiteSpace(applicationName) ? config.App : applicationName,
                    Connection = location ?? Location.FromUri(config.Uri),
                    UserName = string.IsNullOrWhiteSpace(username) ? GetNewUsername(config.UserNamePrefix, config.UserCreationMethod, sessionNumber, threadId) : username,
                    AppSessionName = string.IsNullOrWhiteSpace(appSessionName) ? Guid.NewGuid().ToString() : appSessionName
                };
                await Connection.SetupAsync(state.Connection, config, state.UserName);
            }

            // These fields are updated even on reused states, so the id, random source and session
            // number always match the current call.
            state.VirtualUserId = $"{sessionNumber}-{threadId}";
            state.Random = seededRandom;
            state.SessionNumber = sessionNumber;

            return state;
        }

        public static async Task<IAppIdentifier> GetAppIdentifierAsync(Config configuration, CancellationToken cancellationToken, ScenarioItems.SessionState state, NuclearInteger itemNumber)
        {
            // In NoHub mode the configured App value serves as both name and id, and no hub
            // connection is made.
            if (configuration.AppMode == Config.AppModes.NoHub)
            {
                state.ApplicationGuid = configuration.App;
                return new AppIdentifier() { AppName = configuration.App, AppId = configuration.App };
            }

            if (cancellationToken.IsCancellationRequested) return null;

            var hubItem = new OpenHub() { AppMode = configuration.AppMode };
            var applicationName = configuration.App;
            // The hub runs on a cloned state with its own session token, so the user's main state
            // is left untouched. The app opened for the hub is disposed once the scenario
            // finishes.
            var hubState = state.CloneProperties();
            var session = Session.Default;
            session.SessionToken = state.AppSessionName;
            hubState.Session = session;
            await new ConnectWebSocket { State = hubState }.ExecuteAction(itemNumber);
            using (hubState.App)
            {
                using (var scenario = new Scenario())
                {
                    scenario.Add(hubItem);
                    scenario.Init(hubState);
                    await scenario.Execute(itemNumber);
                }
            }

            var appIdentifier = hubItem.GetAppIdentifier();
            // Throws when the hub lookup did not resolve the app, so no state is left with an
            // unknown app id.
            if (appIdentifier == null)
            {
                throw new ScenarioException("Failed to get appidentifier for app<" + applicationName + ">");
            }

            state.ApplicationGuid = appIdentifier.AppId;
            state.ApplicationName = appIdentifier.AppName;
            return appIdentifier;
        }

        /// <summary>
        /// Uses session handles to get a list of selectable object ids
        /// ordered by object id
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<string>> GetSheetObjects(ScenarioItems.SessionState state)
        {
            var selectables = new List<ObjectInfo>();

            foreach (var o in state.HandlesMap.Values)
            {
                if (await state.IsSelectableSheetObject(o) && state.SheetObjects.ContainsKey(o.ObjectId))
                {
                    selectables.Add(o);
                }
            }
            // Sorted by object id, so the order is stable regardless of handle map ordering.
            return selectables.OrderBy(o => o.ObjectId).Select(o => o.ObjectId);
        }

        private static async Task<bool> IsSelectableSheetObject(this ScenarioItems.SessionState state, ObjectInfo o)
        {
            // An auto-chart is judged by the visualization its linked session object resolves to,
            // read from that object's layout. When no link is found, a warning is logged and the
            // object counts as not selectable.
            if (o.Type == "auto-chart")
            {
                string autochartId;
                IGenericObject autochart;
                if (state.AutochartSessionObjects.TryGetValue(o.ObjectId, out autochartId) && state.SheetObjects.TryGetValue(autochartId, out autochart))
                {
                    var properties = await autochart.GetLayoutAsync();
                    return Selectable(properties.Get<string>("visualization", "unknown"));
                }
                else
                {
                    ScenarioLogger.LogError(state,
                                            "Could not find linked auto-chart session object for object<" + o.ObjectId + ">",
                                            ScenarioLogger.ErrorLevel.WARNING);
                }

                return false;
            }
            return Selectable(o.Type);
        }
    }
}
