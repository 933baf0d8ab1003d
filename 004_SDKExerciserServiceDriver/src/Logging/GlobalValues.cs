/*
 * Holds process-wide counters and shared constants as static state. Each counter changes only
 * through Interlocked increments or decrements, so concurrent workers never lose an update, and
 * each increment method returns the new value. The getters read the plain fields. Bringing the
 * worker count down to zero raises WorkerCountReachedZero on the thread that made the decrement.
 */
using System;
using System.Threading;

namespace SDKExerciserService.Driver.Logging
{
    public static class GlobalValues
    {
        /// <summary>
        /// Exit codes: zero for success, a distinct negative value for each kind of failure.
        /// </summary>
        public enum ExitCode
        {
            Success = 0,
            InvalidArguments = -1,
            ConfigParseError = -2,
            ExecutionError = -3,
            UnhandledException = -4,
            Cancelled = -5
        }

        /// <summary>
        /// All counters start at zero, so the first increment of each returns 1.
        /// </summary>
        private static int _sessionCounter;
        private static int _actionId;
        private static int _threadCounter;
        private static int _errorCount;
        private static int _warningCount;
        private static long _requestCounter;
        private static int _workerCounter;
        /// <summary>
        /// Has no getter; its value is seen only through the return of IncrementUserCounter.
        /// </summary>
        private static int _userCounter;
        private static int _iterationCounter;

        public const string DEFAULT_HEADERNAME = "X-Qlik-User";
        public const int TYPER_DELAY = 250;
        public const int KILL_DELAY = 600;

        /// <summary>
        /// Shared object-type names; the values differ from the constant names in places, e.g.
        /// PIVOTTABLE is "pivot-table" and GRIDCHART is "sn-grid-chart", so use the constant rather
        /// than its name.
        /// </summary>
        public const string LISTBOX = "listbox";
        public const string TABLE = "table";
        public const string BARCHART = "barchart";
        public const string LINECHART = "linechart";
        public const string SCATTERPLOT = "scatterplot";
        public const string MAP = "map";
        public const string PIVOTTABLE = "pivot-table";
        public const string PIECHART = "piechart";
        public const string COMBOCHART = "combochart";
        public const string TREEMAP = "treemap";
        public const string GAUGE = "gauge";
        public const string SHEET = "sheet";
        public const string BOXPLOT = "boxplot";
        public const string DISTRIBUTIONPLOT = "distributionplot";
        public const string HISTOGRAM = "histogram";
        public const string AUTOCHART = "auto-chart";
        public const string EXT_HEATMAP = "qlik-heatmap-chart";
        public const string EXT_MULTIKPI = "qlik-multi-kpi";
        public const string EXT_NETWORKCHART = "qlik-network-chart";
        public const string EXT_RADARCHART = "qlik-radar-chart";
        public const string EXT_WORDCLOUD = "qlik-word-cloud";
        public const string EXT_BULLETCHART = "qlik-bullet-chart";
        public const string EXT_BARPLUSCHART = "qlik-barplus-chart";
        public const string EXT_FUNNELCHART = "qlik-funnel-chart-ext";
        public const string EXT_SANKEYCHART = "qlik-sankey-chart-ext";
        public const string MEKKOCHART = "mekkochart";
        public const string EXT_ORGCHART = "sn-org-chart";
        public const string BULLETCHART = "bulletchart";
        public const string GRIDCHART = "sn-grid-chart";
        public const string VIDEOPLAYER = "sn-video-player";

        /// <summary>
        /// Handlers run synchronously inside DecrementWorkerCounter, on whichever thread brought
        /// the count to zero, so a slow handler delays that caller.
        /// </summary>
        public static event WorkerCountReachedZeroHandler WorkerCountReachedZero;

        /// <summary>
        /// The null-conditional call makes raising the event a no-op when nothing is subscribed.
        /// </summary>
        private static void OnWorkerCountReachedZero(EventArgs e)
        {
            WorkerCountReachedZero?.Invoke(e);
        }

        /// <summary>
        /// Each read hands out a new id: the first is 1, the next 2, and so on; reading it twice in
        /// one expression uses two ids.
        /// </summary>
        public static int NextActionId
        {
            get { return Interlocked.Increment(ref _actionId); }
        }

        public static int NextThreadId
        {
            get { return Interlocked.Increment(ref _threadCounter); }
        }

        /// <summary>
        /// Plain reads: the value may lag behind an increment made at the same moment on another
        /// thread.
        /// </summary>
        public static int ErrorCount
        {
            get { return _errorCount; }
        }

        public static long RequestCount
        {
            get { return _requestCounter; }
        }

        public static int WarningCount
        {
            get { return _warningCount; }
        }

        public static int WorkerCount
        {
            get { return _workerCounter; }
        }

        public static int SessionCount
        {
            get { return _sessionCounter; }
        }

        public static int IterationCount
        {
            get { return _iterationCounter; }
        }

        public static int IncrementErrorCount()
        {
            return Interlocked.Increment(ref _errorCount);
        }

        public static int IncrementWarningCount()
        {
            return Interlocked.Increment(ref _warningCount);
        }

        public static long IncrementRequestCounter()
        {
            return Interlocked.Increment(ref _requestCounter);
        }

        public static int IncrementWorkerCounter()
        {
            return Interlocked.Increment(ref _workerCounter);
        }

        /// <summary>
        /// The event fires only when this decrement yields exactly 0: from 1 to 0 it fires, from 0
        /// to -1 it does not, and going back up to 1 and down to 0 again fires it again.
        /// </summary>
        public static int DecrementWorkerCounter()
        {
            var count = Interlocked.Decrement(ref _workerCounter);
            if (count == 0)
            {
                OnWorkerCountReachedZero(EventArgs.Empty);
            }
            return count;
        }

        public static int IncrementSessionCounter()
        {
            return Interlocked.Increment(ref _sessionCounter);
        }

        public static int IncrementUserCounter()
        {
            return System.Threading.Interlocked.Increment(ref _userCounter);
        }

        public static int IncrementIterationCounter()
        {
            return Interlocked.Increment(ref _iterationCounter);
        }


    }
}
