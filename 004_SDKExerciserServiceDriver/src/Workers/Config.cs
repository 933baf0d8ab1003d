/*
 * Holds the settings for one load-test run, either from the constructor's defaults or from a JSON
 * file read by ParseConfigFile. Json.NET calls the parameterless constructor first and then
 * overwrites only the properties present in the text, so every constructor value is the default
 * for a missing key. Two setters normalize input: LogDir becomes an absolute path ending in a
 * separator, resolved against the executing assembly's folder, and Server is cut down to its host
 * part. Uri builds a websocket address from Server, SSL and Port. The nested enums list the
 * allowed choices for the enum-typed settings.
 */
namespace SDKExerciserService.Driver.Workers
{
    using Common;
    using System;
    using System.IO;
    using System.Reflection;
    using SDKExerciserService.Driver.Workers.ScenarioItems;
    using ArrivalPattern;
    using SDKExerciserService.Driver.QlikCloud;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Settings object shared by the workers. Public setters mean any value can be changed after
    /// parsing without re-running the normalization in the constructor.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Stays null until LogDir is given a non-blank value, because the constructor's empty
        /// string is ignored by the setter.
        /// </summary>
        private string _logDir;
        private string _server;

        [TranslatableDescription("Config_LogDir")]
        public string LogDir
        {
            get
            {
                return _logDir;
            }

            set
            {
                // Null, empty or whitespace input is dropped and the previous value is kept.
                if (string.IsNullOrWhiteSpace(value) == false)
                {
                    try
                    {
                        // Active dir is dependent on what directory the process started in.
                        // This means that we need to set the current working directory to 
                        // to the location of the exe. Currently this is only done here,
                        // other locations that calls this function must not set a relative
                        // path.
                        string currentDir = Directory.GetCurrentDirectory();
                        // DirectoryInfo resolves a relative path against the process working
                        // directory when it is created, so the working directory is pointed at the
                        // assembly's folder first.
                        Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                        DirectoryInfo diLogDir = new DirectoryInfo(value);

                        // Restores the previous working directory so the rest of the process keeps
                        // resolving relative paths as before.
                        Directory.SetCurrentDirectory(currentDir);

                        // A trailing directory separator is always appended, so callers can concatenate
                        // file names directly, e.g. "logs" becomes "<exe dir>/logs/".
                        _logDir = $"{diLogDir.FullName}{Path.DirectorySeparatorChar}";
                    }
                    catch (Exception)
                    {
                        // If any step above throws, the value is resolved against the working
                        // directory in effect at this point; an exception here propagates to the
                        // caller.
                        DirectoryInfo diLogDir = new DirectoryInfo(value);
                        _logDir = $"{diLogDir.FullName}{Path.DirectorySeparatorChar}";
                    }
                }
            }
        }

        [TranslatableDescription("Config_ConfigName")]
        public string ConfigName { get; set; }

        [TranslatableDescription("Config_UserNamePrefix")]
        public string UserNamePrefix { get; set; }

        [TranslatableDescription("Config_ConcurrentUsers")]
        public int ConcurrentUsers { get; set; }

        [TranslatableDescription("Config_Iterations")]
        public int Iterations { get; set; }

        [TranslatableDescription("Config_RampupDelay")]
        public double RampupDelay { get; set; }

        [TranslatableDescription("Config_Server")]
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                // Null is stored unchanged and skips the trimming below.
                _server = value;
                if (_server is null)
                {
                    return;
                }
                if (_server.Contains("://"))
                {
                    var split = _server.Split(new[] { @"://" }, StringSplitOptions.None);
                    _server = (split.Length < 2) ? string.Empty : split[1];
                }
                // Keeps only the text before the first slash, so "myserver/hub" becomes
                // "myserver". A single "/" is left as it is because of the length check.
                _server = (_server.Contains("/") && _server.Length > 1) ? _server.Split('/')[0] : _server;
            }
        }

        [TranslatableDescription("Config_App")]
        public string App { get; set; }

        [TranslatableDescription("Config_Port")]
        public int? Port { get; set; }

        [TranslatableDescription("Config_SSL")]
        public bool SSL { get; set; }

        /// <summary>
        /// Kept as raw JSON instead of typed items; null unless the file supplies it.
        /// </summary>
        public JArray Scenario { get; set; }

        [TranslatableDescription("Config_Worker")]
        public WorkerEnum Worker { get; set; }

        [TranslatableDescription("Config_AfterIterationWaitTime")]
        public int AfterIterationWaitTime { get; set; }

        [TranslatableDescription("Config_AfterIterationWait")]
        public AfterIterationWaitEnum AfterIterationWait { get; set; }

        [TranslatableDescription("Config_Scheduler")]
        public SchedulerEnum Scheduler { get; set; }

        [TranslatableDescription("Config_WsTimeout")]
        public int WsTimeout { get; set; }

        [TranslatableDescription("Config_ExecutionTime")]
        public int ExecutionTime { get; set; }

        [TranslatableDescription("Config_AppMode")]
        public AppModes AppMode { get; set; }

        [TranslatableDescription("Config_InstanceNumber")]
        public int InstanceNumber { get; set; }

        [TranslatableDescription("Config_NewUserForEachIteration")]
        public bool NewUserForEachIteration { get; set; }

        [TranslatableDescription("Config_VirtualProxyPrefix")]
        public string VirtualProxyPrefix { get; set; }

        [TranslatableDescription("Config_HeaderName")]
        public string HeaderName { get; set; }

        [TranslatableDescription("Config_ConnectionType")]
        public ConnectionTypes ConnectionType { get; set; }

        [TranslatableDescription("Config_ArrivalPattern")]
        public ArrivalPattern ArrivalPattern { get; set; }

        [TranslatableDescription("Config_ReUseSelections")]
        public bool ReUseSelections { get; set; }

        [GuiFlag("File")]
        [TranslatableDescription("Config_UserFilePath")]
        public string UsernameFilePath { get; set; }

        [TranslatableDescription("Config_WriteRegression")]
        public bool WriteRegression { get; set; }

        [TranslatableDescription("Config_UserList")]
        public IEnumerable<string> UserList { get; set; }

        [TranslatableDescription("Config_UsernameCreationMethod")]
        public UsernameCreationEnum UserCreationMethod { get; set; }

        /// <summary>
        /// Computed from the executing assembly on every read; with no setter, deserialization
        /// cannot change it.
        /// </summary>
        [Browsable(false)]
        public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        [JsonIgnore]
        public Uri Uri => new Uri($"ws{(this.SSL ? "s" : "")}://{this.Server}:{this.Port ?? (this.SSL ? 443 : 80)}/");

        public JObject CustomConfig { get; set; }

        /// <summary>
        /// Set in the constructor by reflection from the cloud assembly; null if that creation
        /// fails.
        /// </summary>
        [GuiFlag("Cloud")]
        public object Cloud { get; set; }

        [GuiFlag("Cloud")]
        public object Elastic { get; set; }

        [TranslatableDescription("Config_AllowUntrustedCertificate")]
        public bool AllowUntrustedCertificate { get; set; }

        [TranslatableDescription("Config_NumberOfRandomSheets")]
        public int NumberOfRandomSheets { get; set; }

        [TranslatableDescription("Config_NumberOfRandomObjects")]
        public int NumberOfRandomObjects { get; set; }

        [TranslatableDescription("Config_DefaultTimerDelay")]
        public TimerDelay DefaultTimerDelay { get; set; }

        [TranslatableDescription("Config_SessionAppFromTemplate")]
        public bool SessionAppFromTemplate { get; set; }

        /// <summary>
        /// Because Json.NET runs this constructor before filling properties, each assignment here
        /// is also the value used when a JSON key is absent.
        /// </summary>
        public Config()
        {
            ConfigName = "ConfigName";
            // Goes through the LogDir setter, which ignores blank input, so LogDir starts as null.
            LogDir = @"";
            UserNamePrefix = "Exerciser";
            ConcurrentUsers = 1;
            Iterations = 1;
            RampupDelay = 10;
            // Goes through the Server setter; "localhost" has no scheme or slash and is stored
            // unchanged.
            Server = "localhost";
            App = string.Empty;
            Port = null;
            SSL = false;
            Scenario = null;
            Worker = WorkerEnum.ScenarioWorker;
            Scheduler = SchedulerEnum.SessionScheduler;
            WsTimeout = 300000;
            ExecutionTime = -1;
            AppMode = AppModes.Open;
            InstanceNumber = 1;
            NewUserForEachIteration = true;
            HeaderName = null;
            CustomConfig = null;
            VirtualProxyPrefix = null;
            ConnectionType = ConnectionTypes.Header;
            ArrivalPattern = new ArrivalPattern();
            UserCreationMethod = UsernameCreationEnum.Prefix;
            UsernameFilePath = string.Empty;
            WriteRegression = false;
            AllowUntrustedCertificate = false;
            NumberOfRandomSheets = 1;
            NumberOfRandomObjects = 10;
            DefaultTimerDelay = new TimerDelay();
            SessionAppFromTemplate = false;

            Cloud = null;
            Elastic = null;

            // Assembly.CreateInstance returns null when the named type is not found. Any
            // exception, including one from a null assembly, is swallowed by the empty catch. If
            // only the second call fails, Cloud keeps its instance and Elastic stays null.
            var cloudAssembly = CloudAssembly.GetAssembly();
            try
            {
                Cloud = cloudAssembly.CreateInstance("SDKExerciser.Cloud.CloudConfig");
                Elastic = cloudAssembly.CreateInstance("SDKExerciser.Cloud.Elastic.ElasticConfig");
            }
            catch
            {
            }

        }

        /// <summary>
        /// The file name overrides any ConfigName in the JSON: "load.json" gives "load".
        /// </summary>
        public static Config ParseConfigFile(FileInfo configFile)
        {
            var config = ParseConfigFile(File.ReadAllText(configFile.FullName));
            config.ConfigName = Path.GetFileNameWithoutExtension(configFile.FullName);
            return config;
        }

        /// <summary>
        /// Keys with no matching property are skipped rather than raising an error.
        /// </summary>
        private static Config ParseConfigFile(string textConfig)
        {
            var settings = new JsonSerializerSettings
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            return JsonConvert.DeserializeObject<Config>(textConfig, settings);
        }


        /// <summary>
        /// Json.NET accepts either member names or integers for these enums, and the integers
        /// follow declaration order, so inserting a member changes what existing numeric values
        /// mean.
        /// </summary>
        public enum AfterIterationWaitEnum
        {
            [TranslatableDescription("Config_AfterIterationWaitEnum_NoWait")]
            NoWait,

            [TranslatableDescription("Config_AfterIterationWaitEnum_ConstantWait")]
            ConstantWait,

            [TranslatableDescription("Config_AfterIterationWaitEnum_WaitOnError")]
            WaitOnError,

            [TranslatableDescription("Config_AfterIterationWaitEnum_IterationMinimumDuration")]
            IterationMinimumDuration
        }

        public enum SchedulerEnum
        {
            [TranslatableDescription("Config_SchedulerEnum_SessionScheduler")]
            SessionScheduler,

            [TranslatableDescription("Config_SchedulerEnum_LinearScheduler")]
            LinearScheduler,

            [TranslatableDescription("Config_SchedulerEnum_DistributedScheduler")]
            DistributedScheduler
        }

        /// <summary>
        /// Members marked Browsable(false) are hidden from property editors but can still be set
        /// from JSON.
        /// </summary>
        public enum WorkerEnum
        {
            [TranslatableDescription("Config_WorkerEnum_ScenarioWorker")]
            ScenarioWorker,

            [TranslatableDescription("Config_WorkerEnum_RandomWorker")]
            [Browsable(false)]
            RandomWorker,

            [TranslatableDescription("Config_WorkerEnum_ComplexityIndexWorker")]
            ComplexityIndexWorker,

            [Browsable(false)]
            CreateCreateScenario,

            [TranslatableDescription("Config_WorkerEnum_SheetChangerWorker")]
            SheetChangerWorker,

            [Browsable(false)]
            [TranslatableDescription("Config_WorkerEnum_GetAppStructureWorker")]
            GetAppStructureWorker,

            [GuiFlag("Cloud")]
            CloudWorker,

            [GuiFlag("Cloud")]
            ElasticWorker
        }

        public enum AppModes
        {
            [TranslatableDescription("Config_AppModes_Open")]
            Open,

            [TranslatableDescription("Config_AppModes_NoHub")]
            NoHub,

            [TranslatableDescription("Config_AppModes_Create")]
            Create,

            [Browsable(false)]
            KeepHubOpen
        }

        public enum ConnectionTypes
        {
            [TranslatableDescription("Config_ConnectionTypes_NTLM")]
            NTLM,

            [TranslatableDescription("Config_ConnectionTypes_Header")]
            Header,

            [TranslatableDescription("Config_ConnectionTypes_Personal")]
            Personal

        }

        public enum UsernameCreationEnum
        {
            [TranslatableDescription("Config_Prefix")]
            Prefix,

            [TranslatableDescription("Config_FromFile")]
            FromFile,

            [TranslatableDescription("Config_Pattern")]
            Pattern,

            [TranslatableDescription("Config_FromList")]
            FromList
        }
    }
}
