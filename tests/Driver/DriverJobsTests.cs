/*
 * Runs each worker type against a per-test copy of the sample app and asserts on the End and error
 * events the driver logs, filtered to this test's user prefix. Run builds the worker with
 * WorkerMethods.GetWorker, starts it under the chosen scheduler and waits up to 60 seconds. Since
 * logging runs on the thread pool, each test then polls the log through WaitFor until the expected
 * counts appear. The app folder reaches the engine through a process-wide environment variable set
 * in the constructor and cleared in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.ArrivalPattern;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Schedulers;
using SDKExerciserService.Driver.Workers;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using log4net.Core;
using Xunit;

namespace Tests.Driver
{
    /// <summary>
    /// The driver's jobs as a console starts them: a worker from WorkerMethods.GetWorker run by a
    /// scheduler, against the engine stand-in's sample app (a fresh copy per test, since actions save it).
    /// </summary>
    [Collection("Driver")]
    public class DriverJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and copy of
        /// the apps.
        /// </summary>
        private readonly string _apps = Path.Combine(Path.GetTempPath(), "drv-apps-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A random eight-character prefix tells this test's virtual users apart from any others in
        /// the shared log.
        /// </summary>
        private readonly string _user = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>What this test's users logged.</summary>
        private LoggingEvent[] Mine(LoggingEvent[] events) => events.Where(e => DriverLog.Prop(e, "VirtualUser").StartsWith(_user)).ToArray();

        /// <summary>
        /// The predicate and the result both see only this test's events; if the default 20 seconds
        /// pass first, whatever was logged so far is returned, and the test's later assertions
        /// fail.
        /// </summary>
        private LoggingEvent[] WaitFor(Func<LoggingEvent[], bool> done) => Mine(DriverLog.WaitFor(e => done(Mine(e))));

        public DriverJobsTests()
        {
            Directory.CreateDirectory(_apps);
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apps")))
                File.Copy(file, Path.Combine(_apps, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("ENGINE_SDK_APPS", _apps);
            DriverLog.Clear();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ENGINE_SDK_APPS", null);
            Directory.Delete(_apps, true);
        }

        /// <summary>
        /// Two iterations, no ramp-up and 0.01-second timer delays keep runs short; ConcurrentUsers
        /// keeps the Config default, and the counts the tests expect match a single user.
        /// </summary>
        private Config NewConfig(Config.WorkerEnum worker, params string[] scenario) => new Config
        {
            Worker = worker,
            UserNamePrefix = _user,
            App = "Sales",
            Iterations = 2,
            RampupDelay = 0,
            Scenario = new JArray(scenario.Select(JObject.Parse)),
            DefaultTimerDelay = new TimerDelay { Distribution = TimerDelay.DistributionType.Constant, Param1 = 0.01 },
            NumberOfRandomObjects = 2
        };

        private static IScheduler NewScheduler(Config.SchedulerEnum scheduler, Config config)
        {
            switch (scheduler)
            {
                case Config.SchedulerEnum.LinearScheduler:
                    return new LinearScheduler(config.RampupDelay, config.ConcurrentUsers);
                case Config.SchedulerEnum.DistributedScheduler:
                    return new DistributedScheduler(new ArrivalPattern { DistributionType = ArrivalPattern.DistributionTypeEnum.Constant, Constant = new Constant { WaitTime = 0.01 } }, config.ConcurrentUsers);
                default:
                    // Any other value, here the session scheduler, reads RampupDelay as seconds.
                    return new SessionScheduler(TimeSpan.FromSeconds(config.RampupDelay), config.ConcurrentUsers);
            }
        }

        private static void Run(Config config, Config.SchedulerEnum scheduler = Config.SchedulerEnum.LinearScheduler)
        {
            // Disposing the scheduler after the wait ends it; the cancellation test shows that
            // disposal cancels the scheduler's token.
            using (var s = NewScheduler(scheduler, config))
            {
                s.Start(WorkerMethods.GetWorker(config));
                Assert.True(s.AsyncWaitAll().Wait(TimeSpan.FromSeconds(60)), "the run did not end");
            }
        }

        /// <summary>
        /// Seventeen steps covering every scenario action, with ChangeSheet and Select appearing
        /// twice each; the clone of bar-1 is then removed by DestroyObject in SequentialAllCloned
        /// mode, and the pivot action runs after switching to the details sheet.
        /// </summary>
        private static readonly string[] EveryAction =
        {
            @"{""action"":""ChangeSheet"",""name"":""overview""}",
            @"{""action"":""Select"",""name"":""lb-region"",""type"":""Values"",""values"":[0]}",
            @"{""action"":""Select"",""name"":""tbl-1"",""type"":""RandomFromAll"",""dimension"":1}",
            @"{""action"":""ClearAll""}",
            @"{""action"":""TimerDelay"",""distribution"":""Constant"",""param1"":0.01}",
            @"{""action"":""CreateChart"",""objectType"":""barchart"",""dimensions"":[{""fields"":[""Year""]}],""measures"":[{""measure"":""Sum(Sales)"",""sort"":{},""numFormat"":{}}],""settings"":{}}",
            @"{""action"":""CreateChart"",""objectType"":""table"",""dimensions"":[{""fields"":[""Year""]}],""measures"":[{""measure"":""Sum(Sales)"",""sort"":{},""numFormat"":{}}],""settings"":{}}",
            @"{""action"":""CreateFilterPane"",""title"":""Filters""}",
            @"{""action"":""CreateBookmark"",""title"":""Mine {session}""}",
            @"{""action"":""ApplyBookmark"",""title"":""North""}",
            @"{""action"":""CloneObject"",""name"":""bar-1""}",
            @"{""action"":""DestroyObject"",""mode"":""SequentialAllCloned""}",
            @"{""action"":""GlobalSearch"",""searchTerm"":""Bike"",""fastTyper"":true}",
            @"{""action"":""ChangeSheet"",""name"":""details""}",
            @"{""action"":""PivotTableAction"",""name"":""pivot-1"",""operation"":""ExpandAll""}",
            @"{""action"":""Reload""}",
            @"{""action"":""Save""}"
        };

        [Theory]
        [InlineData(Config.SchedulerEnum.SessionScheduler)]
        [InlineData(Config.SchedulerEnum.LinearScheduler)]
        [InlineData(Config.SchedulerEnum.DistributedScheduler)]
        public void ScenarioWorkerRunsEveryActionInEachIterationUnderEachScheduler(Config.SchedulerEnum scheduler)
        {
            Run(NewConfig(Config.WorkerEnum.ScenarioWorker, EveryAction), scheduler);

            // Logged names differ from step names: the TimerDelay step logs as TimerDelayItem,
            // CreateChart logs as Create plus its objectType, and OpenApp has no scenario step of
            // its own.
            var actions = new[] { "OpenApp", "ChangeSheet", "Select", "ClearAll", "TimerDelayItem", "CreateBarchart", "CreateTable", "CreateFilterPane", "CreateBookmark", "ApplyBookmark", "CloneObject", "DestroyObject", "GlobalSearch", "PivotTableAction", "Reload", "Save" };
            // Two iterations give 2 End events per action, and 4 for ChangeSheet and Select, which
            // appear twice in the scenario.
            var expected = actions.Select(a => a == "ChangeSheet" || a == "Select" ? 4 : 2).ToArray();
            // Each name is matched as a prefix followed by " #", except TimerDelayItem, which is
            // matched by name alone; the wait ends only once all sixteen counts match at the same
            // time.
            var events = WaitFor(e => actions.Select(a => DriverLog.Ends(e, a + (a == "TimerDelayItem" ? "" : " #")).Length).SequenceEqual(expected));
            // An empty string means no event at the scenario error level.
            Assert.Equal("", DriverLog.Errors(events));
            Assert.Equal(expected, actions.Select(a => DriverLog.Ends(events, a + (a == "TimerDelayItem" ? "" : " #")).Length));
            Assert.All(events.Where(e => e.RenderedMessage == "End"), e => Assert.NotEqual("", DriverLog.Prop(e, "ResponseTime")));
        }

        [Fact]
        public void RandomWorkerSelectsInRandomObjectsOfRandomSheets()
        {
            var config = NewConfig(Config.WorkerEnum.RandomWorker);
            config.Iterations = 1;
            Run(config);
            // With one iteration and NumberOfRandomObjects set to 2 in NewConfig, the random
            // worker is expected to open one sheet and select in two objects.
            var events = WaitFor(e => DriverLog.Ends(e, "Select #").Length == 2);
            Assert.Equal("", DriverLog.Errors(events));
            Assert.Single(DriverLog.Ends(events, "ChangeSheet #"));
            Assert.Equal(2, DriverLog.Ends(events, "Select #").Length);
        }

        [Fact]
        public void SheetChangerWorkerVisitsEverySheetTwice()
        {
            Run(NewConfig(Config.WorkerEnum.SheetChangerWorker));
            var events = WaitFor(e => DriverLog.Ends(e, "ChangeSheet #").Length == 4);
            Assert.Equal("", DriverLog.Errors(events));
            // Ordered by timestamp, two iterations over the app's two sheets give overview then
            // details, twice over, read from each End event's ObjectId.
            Assert.Equal(new[] { "overview", "details", "overview", "details" }, DriverLog.Ends(events, "ChangeSheet #").OrderBy(e => e.TimeStamp).Select(e => DriverLog.Prop(e, "ObjectId")));
        }

        [Fact]
        public async Task AppStructureWorkerReadsSheetsAndLibrary()
        {
            // New is awaited directly, with no scheduler, and AppStructure holds the JSON it
            // built.
            var worker = (GetAppStructureWorker)WorkerMethods.GetWorker(NewConfig(Config.WorkerEnum.GetAppStructureWorker));
            await worker.New(CancellationToken.None);
            var overview = worker.AppStructure.SelectToken("sheets.overview");
            Assert.Equal(new[] { "fp-1", "bar-1", "tbl-1" }, overview["Children"].Select(c => (string)c["Id"]));
            // The filter pane fp-1 holds the two list boxes, and the bar chart's first dimension
            // points to the library entry dim-region, whose Type is checked below.
            Assert.Equal(new[] { "lb-region", "lb-product" }, overview.SelectToken("Children[0].Children").Select(c => (string)c["Id"]));
            Assert.Equal("dim-region", (string)overview.SelectToken("Children[1].Dimensions[0].LibraryId"));
            Assert.Equal("Dimension", (string)worker.AppStructure.SelectToken("library.dim-region.Type"));
            Assert.Equal("Measure", (string)worker.AppStructure.SelectToken("library.msr-sales.Type"));
        }

        [Fact]
        public async Task InvalidScenariosFailAsTheWorkerSays()
        {
            var empty = NewConfig(Config.WorkerEnum.ScenarioWorker);
            // An empty scenario is refused before any task starts.
            Exception refused = null;
            // Only a synchronous throw is caught here; had New returned a faulted task instead,
            // refused would stay null and the assertion would fail.
            try { WorkerMethods.GetWorker(empty).New(CancellationToken.None); } catch (ScenarioException e) { refused = e; }
            Assert.NotNull(refused);
            var unknown = NewConfig(Config.WorkerEnum.ScenarioWorker, @"{""action"":""Jump""}");
            // An unknown action such as Jump must surface as ParseScenarioException when New runs.
            await Assert.ThrowsAsync<ParseScenarioException>(() => WorkerMethods.GetWorker(unknown).New(CancellationToken.None));
            // Assert.Throws matches the exact type, so GetWorker must throw a plain Exception for
            // this worker, not a subclass.
            Assert.Throws<Exception>(() => WorkerMethods.GetWorker(NewConfig(Config.WorkerEnum.ComplexityIndexWorker)));
        }

        [Fact]
        public void AWrongServerIsLoggedAsAConnectionError()
        {
            var config = NewConfig(Config.WorkerEnum.ScenarioWorker, EveryAction[0]);
            // The reserved .invalid top-level domain never resolves, so the connect step must
            // fail.
            config.Server = "no-such-engine.invalid";
            config.Iterations = 1;
            Run(config);
            var events = WaitFor(e => DriverLog.Errors(e) != "");
            Assert.Contains("Connect failed after 2 attempts", DriverLog.Errors(events));
            Assert.Empty(DriverLog.Ends(events, "OpenApp #"));
        }

        [Fact]
        public void ASelectionNarrowsWhatALaterActionCanSelect()
        {
            // Three products are enabled before any selection. After ClearAll, the first year
            // picked on details still holds when the first region is picked on overview, leaving
            // two enabled. So asking for three selects only as many as are enabled.
            var config = NewConfig(Config.WorkerEnum.ScenarioWorker,
                @"{""action"":""ChangeSheet"",""name"":""overview""}",
                @"{""action"":""Select"",""name"":""lb-product"",""type"":""RandomFromEnabled"",""min"":3,""max"":3}",
                @"{""action"":""ClearAll""}",
                @"{""action"":""ChangeSheet"",""name"":""details""}",
                @"{""action"":""Select"",""name"":""lb-year"",""type"":""Values"",""values"":[0]}",
                @"{""action"":""ChangeSheet"",""name"":""overview""}",
                @"{""action"":""Select"",""name"":""lb-region"",""type"":""Values"",""values"":[0]}",
                @"{""action"":""Select"",""name"":""lb-product"",""type"":""RandomFromEnabled"",""min"":3,""max"":3}");
            config.Iterations = 1;
            Run(config);
            var selects = WaitFor(e => DriverLog.Ends(e, "Select #").Length == 4);
            // Each product Select's Details ends, after its last colon, in a JSON array of the
            // selected indices, sorted and joined here in time order.
            var products = DriverLog.Ends(selects, "Select #").Where(e => DriverLog.Prop(e, "ObjectId") == "lb-product").OrderBy(e => e.TimeStamp)
                .Select(e => string.Join(",", JArray.Parse(DriverLog.Prop(e, "Details").Split(':').Last()).Select(t => (int)t).OrderBy(i => i))).ToArray();
            // North in 2021 sold bikes and helmets only.
            Assert.Equal(new[] { "0,1,2", "0,1" }, products);
        }

        [Fact]
        public void ARandomSelectionCountRangesUpToItsMax()
        {
            var select = @"{""action"":""Select"",""name"":""lb-product"",""type"":""RandomFromAll"",""min"":1,""max"":2}";
            var config = NewConfig(Config.WorkerEnum.ScenarioWorker, EveryAction[0], select, select, select, select, select, select);
            config.Iterations = 1;
            Run(config);
            var selects = WaitFor(e => DriverLog.Ends(e, "Select #").Length == 6);
            var counts = DriverLog.Ends(selects, "Select #").Select(e => JArray.Parse(DriverLog.Prop(e, "Details").Split(':').Last()).Count).ToArray();
            Assert.All(counts, c => Assert.InRange(c, 1, 2));
            // Requiring a 2 among the six counts shows the max is reachable; it fails only if
            // every draw picks one value.
            Assert.Contains(2, counts);
        }

        [Fact]
        public void ACancelledSchedulerEndsItsEndlessUsers()
        {
            var config = NewConfig(Config.WorkerEnum.ScenarioWorker, EveryAction[0], EveryAction[4]);
            // With -1 iterations the test expects the users never to finish on their own.
            config.Iterations = -1;
            config.ConcurrentUsers = 2;
            var scheduler = new SessionScheduler(TimeSpan.Zero, config.ConcurrentUsers);
            scheduler.Start(WorkerMethods.GetWorker(config));
            // At least 4 ChangeSheet ends from 2 users means some user has started another
            // iteration before the wait is checked.
            WaitFor(e => DriverLog.Ends(e, "ChangeSheet #").Length >= 4);
            var wait = scheduler.AsyncWaitAll();
            Assert.False(wait.IsCompleted);
            // Disposing is what ends the endless users: the wait must then complete within 30
            // seconds, and the scheduler's token reads as cancelled.
            scheduler.Dispose();
            Assert.True(wait.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(scheduler.GetCancellationToken().IsCancellationRequested);
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void TheSessionSchedulerKeepsTheUserAcrossIterationsUnlessToldOtherwise(bool newUserForEachIteration, int users)
        {
            var config = NewConfig(Config.WorkerEnum.ScenarioWorker, EveryAction[0]);
            config.NewUserForEachIteration = newUserForEachIteration;
            Run(config, Config.SchedulerEnum.SessionScheduler);
            // One scenario step over two iterations gives 2 ChangeSheet ends; counting distinct
            // VirtualUser values shows whether the second iteration ran as a new user.
            var ends = DriverLog.Ends(WaitFor(e => DriverLog.Ends(e, "ChangeSheet #").Length == 2), "ChangeSheet #");
            Assert.Equal(2, ends.Length);
            Assert.Equal(users, ends.Select(e => DriverLog.Prop(e, "VirtualUser")).Distinct().Count());
        }
    }
}
