/*
 * Checks driver rules that need no engine connection. It covers how scenario JSON entries become
 * action objects or are rejected, how arrival patterns and think times keep to their bounds, how
 * virtual user names are made, and which exceptions survive error handling. It also covers the
 * task completion timeout, config file defaults, the usage text and the log layouts. Timings and
 * log output are observed through DriverLog, which holds the driver's log4net events in memory;
 * the class therefore runs alone in the Driver collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.ArrivalPattern;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Schedulers;
using SDKExerciserService.Driver.Workers;
using SDKExerciserService.Driver.Workers.ScenarioItems;
using Xunit;

namespace Tests.Driver
{
    /// <summary>
    /// These tests change static state such as the user list, log appenders and Notify.Notifier, so
    /// parallel runs would disturb each other.
    /// </summary>
    [Collection("Driver")]
    public class DriverRulesTests
    {
        /// <summary>
        /// Key names match in any case (action or Action, name or param1). CreateTable with
        /// objectType piechart yields CreatePiechart, while CreateChart keeps its own type. An
        /// unknown action flagged Disabled yields null instead of failing.
        /// </summary>
        [Theory]
        [InlineData(@"{""action"":""ChangeSheet"",""name"":""s1""}", "ChangeSheet")]
        [InlineData(@"{""Action"":""Select"",""name"":""lb"",""type"":""Values"",""values"":[1]}", "Select")]
        [InlineData(@"{""action"":""TimerDelay"",""distribution"":""Constant"",""param1"":0.5}", "TimerDelay")]
        [InlineData(@"{""action"":""CreateTable"",""objectType"":""piechart""}", "CreatePiechart")]
        [InlineData(@"{""action"":""CreateChart"",""objectType"":""Table""}", "CreateChart")]
        [InlineData(@"{""action"":""CreateConnector"",""connectionString"":""x""}", "CreateConnector")]
        [InlineData(@"{""action"":""Nonsense"",""Disabled"":true}", null)]
        public void ScenarioEntriesParseToTheirActions(string json, string expectedType)
        {
            var item = Scenario.DeserializeScenarioItem(JObject.Parse(json));
            Assert.Equal(expectedType, item?.GetType().Name);
        }

        /// <summary>
        /// Rejected are: a missing action key, a missing or blank name, an action value in the
        /// wrong case, an unknown action whose flag is spelled disabled, a blank script, and a
        /// connector without a connection string.
        /// </summary>
        [Theory]
        [InlineData(@"{""name"":""s1""}")]
        [InlineData(@"{""action"":""ChangeSheet""}")]
        [InlineData(@"{""action"":""Select"",""name"":"" ""}")]
        [InlineData(@"{""action"":""select"",""name"":""lb""}")]
        [InlineData(@"{""action"":""Nonsense"",""disabled"":true}")]
        [InlineData(@"{""action"":""SetScript"",""script"":"" ""}")]
        [InlineData(@"{""action"":""CreateConnector""}")]
        public void InvalidScenarioEntriesAreRejected(string json)
        {
            Assert.Throws<ParseScenarioException>(() => Scenario.DeserializeScenarioItem(JObject.Parse(json)));
        }

        [Fact]
        public void ParsedItemsGetTheirLabelAndConnectorDefaultName()
        {
            // Label is read for the item, and a connector given no Name gets NewConnector.
            var item = (CreateConnector)Scenario.DeserializeScenarioItem(JObject.Parse(@"{""action"":""CreateConnector"",""connectionString"":""x"",""Label"":""L""}"));
            Assert.Equal("L", item.Label);
            Assert.Equal("NewConnector", item.Name);
        }

        [Fact]
        public void ArrivalPatternsStayWithinTheirBounds()
        {
            var pattern = new ArrivalPattern();
            // A new ArrivalPattern gives no distribution, and DistributedScheduler refuses such a
            // pattern with ScenarioException.
            Assert.Null(pattern.GetArrivalDistributionPattern(1));
            Assert.Throws<ScenarioException>(() => new DistributedScheduler(pattern));

            pattern.Uniform = new Uniform { Min = 2, Max = 3 };
            pattern.Pareto = new Pareto { Scale = 1, Shape = 1, MaxValue = 4 };
            pattern.Exponential.MaxValue = 0.5;
            foreach (var type in new[] { ArrivalPattern.DistributionTypeEnum.Uniform, ArrivalPattern.DistributionTypeEnum.Pareto, ArrivalPattern.DistributionTypeEnum.Exponential })
            {
                pattern.DistributionType = type;
                // Each type draws 200 samples in seconds, which must lie in its range: 2 to 3 for
                // Uniform, Scale 1 to MaxValue 4 for Pareto, and 0 to MaxValue 0.5 for
                // Exponential.
                var samples = Enumerable.Range(0, 200).Select(_ => pattern.GetArrivalDistributionPattern(7).NextTimeSpan().TotalSeconds).ToList();
                var (min, max) = type == ArrivalPattern.DistributionTypeEnum.Uniform ? (2d, 3d) : type == ArrivalPattern.DistributionTypeEnum.Pareto ? (1d, 4d) : (0d, 0.5d);
                Assert.All(samples, s => Assert.InRange(s, min, max));
            }

            // A cap below every possible sample fails instead of looping forever.
            pattern.DistributionType = ArrivalPattern.DistributionTypeEnum.Pareto;
            // Pareto values never fall below Scale, so Scale 10 with a cap of 5 leaves no
            // acceptable sample.
            pattern.Pareto = new Pareto { Scale = 10, Shape = 2, MaxValue = 5 };
            Assert.Throws<ScenarioException>(() => pattern.GetArrivalDistributionPattern(1).NextTimeSpan());
        }

        [Fact]
        public void UserNamesFollowTheirCreationMode()
        {
            // Prefix mode appends digits to the prefix. Pattern mode trims the text and fills
            // {session} and {thread} from the last two arguments, so session 2 and thread 5 give
            // u_2_5.
            Assert.Matches(@"^pre_\d+$", WorkerMethods.GetNewUsername("pre", Config.UsernameCreationEnum.Prefix, 1, 1));
            Assert.Equal("u_2_5", WorkerMethods.GetNewUsername(" u_{session}_{thread} ", Config.UsernameCreationEnum.Pattern, 2, 5));

            WorkerMethods.SetUserList(new[] { "a{session}", "b" });
            // FromList walks the list in turn, filling {session} with 3, and wraps to the first
            // entry on the third call.
            Assert.Equal(new[] { "a3", "b", "a3" }, Enumerable.Range(0, 3).Select(_ => WorkerMethods.GetNewUsername("", Config.UsernameCreationEnum.FromList, 3, 1)));

            var file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "x", "", "y" });
            WorkerMethods.SetUserList(file);
            File.Delete(file);
            // The rotation goes on from where the last list left it.
            var names = Enumerable.Range(0, 3).Select(_ => WorkerMethods.GetNewUsername("", Config.UsernameCreationEnum.FromFile, 1, 1)).ToArray();
            // The blank line is dropped, so two names alternate; where the walk starts depends on
            // where the previous list left off, hence the sort.
            Assert.Equal(new[] { "x", "y" }, names.Take(2).OrderBy(n => n));
            Assert.Equal(names[0], names[2]);
            // Loading a deleted file throws, and an empty list makes the next FromList name fail
            // with IndexOutOfRangeException.
            Assert.Throws<FileNotFoundException>(() => WorkerMethods.SetUserList(file));
            WorkerMethods.SetUserList(new string[0]);
            Assert.Throws<IndexOutOfRangeException>(() => WorkerMethods.GetNewUsername("", Config.UsernameCreationEnum.FromList, 1, 1));
        }

        /// <summary>
        /// Each row gives Param1 and Param2 in seconds and the allowed logged time in milliseconds.
        /// Constant 0.05 must log exactly 50, and Uniform 0.05 with 0.02 must stay within 30 to 70.
        /// Poisson with 0.0001 must log 0, and Exponential 0.3 must stay under 2000.
        /// </summary>
        [Theory]
        [InlineData(TimerDelay.DistributionType.Constant, 0.05, 0, 50, 50)]
        [InlineData(TimerDelay.DistributionType.Uniform, 0.05, 0.02, 30, 70)]
        [InlineData(TimerDelay.DistributionType.Gaussian, 0.05, 0.001, 40, 60)]
        [InlineData(TimerDelay.DistributionType.Poisson, 0.0001, 0, 0, 0)]
        [InlineData(TimerDelay.DistributionType.Exponential, 0.3, 0, 0, 2000)]
        public async Task ThinkTimesAreDrawnFromTheirDistribution(TimerDelay.DistributionType distribution, double param1, double param2, double minMs, double maxMs)
        {
            // Clearing the log leaves only this run's End events, and the seeded Random makes the
            // draws repeatable.
            DriverLog.Clear();
            var state = new SessionState(CancellationToken.None) { Random = new Random(1), UserName = "think" };
            var delay = new TimerDelay { Distribution = distribution, Param1 = param1, Param2 = param2 };
            delay.SetState(state);
            for (var i = 0; i < 3; i++) await delay.ExecuteAction(i);
            // Logging runs on the thread pool, so the test waits for three End events; the
            // fractional time is parsed with invariant culture, as it is written with a dot.
            var ends = DriverLog.WaitFor(e => DriverLog.Ends(e, "TimerDelayItem").Length == 3);
            Assert.All(DriverLog.Ends(ends, "TimerDelayItem"), e => Assert.InRange(double.Parse(DriverLog.Prop(e, "ResponseTimeFrac"), System.Globalization.CultureInfo.InvariantCulture), minMs, maxMs));
        }

        [Fact(Timeout = 20000)]
        public async Task ANegativeRandomThinkTimeDoesNotWait()
        {
            // The drawn delays lie around -50 ms; the test's timeout fails it if ExecuteAction
            // waits on such a value instead of returning.
            var delay = new TimerDelay { Distribution = TimerDelay.DistributionType.Gaussian, Param1 = -0.05, Param2 = 0.001 };
            delay.SetState(new SessionState(CancellationToken.None) { Random = new Random(1) });
            await delay.ExecuteAction(0);
        }

        [Fact]
        public void ANegativeSpreadIsRefusedWhenTheDelayIsSetUp()
        {
            var delay = new TimerDelay { Distribution = TimerDelay.DistributionType.Uniform, Param1 = 1, Param2 = -1 };
            // The negative spread is refused in SetState, before any action runs.
            Assert.ThrowsAny<ArgumentException>(() => delay.SetState(new SessionState(CancellationToken.None) { Random = new Random(1) }));
        }

        [Fact]
        public void OnlyIllegalExceptionsSurviveErrorHandling()
        {
            var bad = new InvalidOperationException("bad");
            var aborted = new Qlik.Engine.MethodInvocationException(Qlik.Engine.NxLocalizedErrorCode.LOCERR_GENERIC_ABORTED, "aborted");
            // Cancellation and the engine's aborted error are swallowed, so null comes back.
            Assert.Null(CommonMethods.HandleExceptions(new TaskCanceledException()));
            Assert.Null(CommonMethods.HandleExceptions(aborted));
            Assert.Same(bad, CommonMethods.HandleExceptions(bad));
            // Nested aggregates are flattened and cancellations dropped; a single remaining
            // exception comes back on its own.
            Assert.Same(bad, CommonMethods.HandleExceptions(new AggregateException(new OperationCanceledException(), new AggregateException(bad))));
            // Two remaining exceptions are kept together in one AggregateException.
            var two = CommonMethods.HandleExceptions(new AggregateException(bad, new TimeoutException()));
            Assert.Equal(2, Assert.IsType<AggregateException>(two).InnerExceptions.Count);

            // An aggregate of only cancellations is not thrown.
            CommonMethods.ThrowIfContainsIllegalException(new AggregateException(new OperationCanceledException()), CancellationToken.None);
            // A single illegal exception is rethrown unwrapped, while two are thrown as an
            // AggregateException.
            Assert.Same(bad, Assert.Throws<InvalidOperationException>(() => CommonMethods.ThrowIfContainsIllegalException(new AggregateException(bad), CancellationToken.None)));
            Assert.Throws<AggregateException>(() => CommonMethods.ThrowIfContainsIllegalException(new AggregateException(bad, bad), CancellationToken.None));

            CommonMethods.HandleExceptions(new AggregateException(new OperationCanceledException()), false, out ErrorHandled none);
            var found = CommonMethods.HandleExceptions(new AggregateException(bad), false, out ErrorHandled handled);
            // The out value tells whether anything illegal was found, and the return value lists
            // what remained.
            Assert.Equal((ErrorHandled.No, ErrorHandled.Yes), (none, handled));
            Assert.Same(bad, found.Single());
        }

        [Fact]
        public async Task AnUnfinishedTaskCompletionTimesOut()
        {
            var tcs = new TaskCompletionSource<bool>();
            CommonMethods.SetTaskCompleteTimout(tcs, 10, CancellationToken.None);
            // The source left without a result is faulted with TimeoutException once the given
            // time runs out.
            await Assert.ThrowsAsync<TimeoutException>(() => tcs.Task);
        }

        [Fact]
        public void ConfigFileNamesTheConfigAndKeepsDefaults()
        {
            var file = Path.Combine(Path.GetTempPath(), "drv-" + Guid.NewGuid().ToString("N") + ".json");
            // The unknown key is ignored, the server URL is reduced to its host, and backslashes
            // in the folder are doubled to keep the JSON valid.
            File.WriteAllText(file, @"{""server"":""https://host/x"",""iterations"":3,""logDir"":""" + Path.GetTempPath().Replace("\\", "\\\\") + @""",""unknown"":1}");
            var config = Config.ParseConfigFile(new FileInfo(file));
            File.Delete(file);
            // ConfigName is the file name without its extension, and ConcurrentUsers defaults to
            // 1.
            Assert.Equal((Path.GetFileNameWithoutExtension(file), "host", 3, 1), (config.ConfigName, config.Server, config.Iterations, config.ConcurrentUsers));
            Assert.Equal(Config.SchedulerEnum.SessionScheduler, config.Scheduler);
            // LogDir gets a trailing separator and the folder exists after parsing.
            Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), config.LogDir);
            Assert.True(Directory.Exists(config.LogDir));
        }

        [Fact]
        public void TheConsolesUsageTextDescribesTheParametersFromTheResources()
        {
            // Each parameter is listed as name, type in brackets, then the description taken from
            // the resources.
            Assert.Contains("LogDir[String]: Logging Directory", DocumentationCreation.GenerateParametersDescription());
        }

        [Fact]
        public void NotificationsAreLoggedThroughTheDriversLayoutsAndFileAppender()
        {
            var file = Path.Combine(Path.GetTempPath(), "drv-" + Guid.NewGuid().ToString("N") + ".log");
            // As an XML configuration sets them up: the pattern is parsed when the options are activated.
            var layout = new ScenarioPatternLayout { ConversionPattern = "%level;%virtualuser;%action;%responsetime;%responsetimefrac;%error%newline" };
            layout.ActivateOptions();
            var appender = new AsynchronousFileAppender { File = file, Layout = layout };
            appender.ActivateOptions();
            var root = ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(Config).Assembly)).Root;
            root.AddAppender(appender);
            // LogNotifier sends the Notify calls below to log4net.
            Notify.Notifier = new LogNotifier();
            Notify.ScenarioMessage("notified", "s", "app", "Act #1", 1, message: "End", responseTime: 12.7, error: "a\nb");
            Notify.Status("Linear", 3, 4, 5, 6);
            // Both events must have arrived before the appender is removed, since logging is
            // asynchronous.
            var events = DriverLog.WaitFor(e => e.Any(x => DriverLog.Prop(x, "Scheduler") == "Linear") && e.Any(x => DriverLog.Prop(x, "VirtualUser") == "notified"));
            root.RemoveAppender(appender);
            appender.Close();

            // Response time 12.7 shows as 12 under %responsetime and 12.7 under %responsetimefrac.
            // The level prints as SCENARIO, and the newline in the error is written as \n, so the
            // record stays on one line.
            Assert.Contains("SCENARIO;notified;Act #1;12;12.7;a\\nb", File.ReadAllText(file));
            File.Delete(file);
            var status = new StringWriter();
            var statusLayout = new StatusPatternLayout { ConversionPattern = "%scheduler Workers:%workers Errors:%errors Warnings:%warnings Requests:%requestscount" };
            statusLayout.ActivateOptions();
            // Formats the logged status event directly: 3, 4, 5 and 6 come out as workers, errors,
            // warnings and requests.
            statusLayout.Format(status, events.First(x => DriverLog.Prop(x, "Scheduler") == "Linear"));
            Assert.Equal("Linear Workers:3 Errors:4 Warnings:5 Requests:6", status.ToString());
        }
    }
}
