/*
 * Runs worker factories as concurrent users. A long-running task starts users in rounds, one per
 * factory per round, up to maxSessions rounds, sleeping between starts. When a user's task ends it
 * is removed and replaced by a new task with the same iteration state, until the iteration limit
 * is passed or cancellation is requested. A shared active-user counter and the _allStarted flag
 * decide when the completion source is set, and WaitAll blocks on it. Dispose cancels the shared
 * token, stops the status timer and waits, up to five minutes, for running chains to end.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Interfaces;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.Workers;

namespace SDKExerciserService.Driver.Schedulers
{
	/// <summary>
	/// The default scheduler (Config.SchedulerEnum.SessionScheduler): keeps up to maxSessions users
	/// running, each restarted for its next iteration until the iterations are done.
	/// </summary>
	public class SessionScheduler: IScheduler, IDisposable
	{
		private readonly CancellationTokenSource _cancellationSource;
		private CancellationToken _cancellationToken;
		private int _workerId;
		/// <summary>
		/// Keyed by a fresh id from _workerId for each task, so every restart of a user gets a new
		/// entry.
		/// </summary>
		private ConcurrentDictionary<int, Tuple<IWorker, Task>> StartedWorkers { get; set; }
		private int ConcurrentUsers { get; set; }
		private TimeSpan RampupDelay { get; set; }
		/// <summary>
		/// Keyed by the ThreadId of each WorkerIterationState, which stays the same across all
		/// restarts of one user.
		/// </summary>
		private ConcurrentDictionary<int, WorkerIterationState> IterationStates { get; set; }
		private readonly TaskCompletionSource<bool> _finishedAll;
		private Timer _tickTimer;
		private bool _disposed;
		/// <summary>
		/// Counts user chains, not tasks: raised once per user in Schedule and lowered only when a
		/// chain stops restarting.
		/// </summary>
		private int _activeUsers;
		/// <summary>
		/// Written by the scheduling task and read by task continuations on other threads.
		/// </summary>
		private volatile bool _allStarted;

		public SessionScheduler(
			TimeSpan betweenNewTasks,
			int maxSessions = int.MaxValue,
			TimeSpan? executionTime = null
			)
		{
			// Assigns this instance to the static Scheduler.WorkScheduler, replacing any earlier
			// value.
			Scheduler.WorkScheduler = this;
			_cancellationSource = new CancellationTokenSource();
			_cancellationToken = _cancellationSource.Token;
			StartedWorkers = new ConcurrentDictionary<int, Tuple<IWorker, Task>>();
			IterationStates = new ConcurrentDictionary<int, WorkerIterationState>();
			_finishedAll = new TaskCompletionSource<bool>();
			ConcurrentUsers = maxSessions;
			RampupDelay = betweenNewTasks;
			// Built only when none exists yet, so a later instance reuses the earlier scheduler
			// and a factory bound to the earlier instance's token.
			if (Scheduler.TaskScheduler == null)
			{
				Scheduler.TaskScheduler = Scheduler.CreateIoCompletionScheduler(maxSessions);
				Scheduler.TaskFactory = Scheduler.CreateTaskFactoryWithScheduler(
					Scheduler.TaskScheduler, 
					_cancellationToken,
					TaskCreationOptions.DenyChildAttach,
					TaskContinuationOptions.DenyChildAttach
					);
			}
			//check for scheduler end time.
			if(executionTime.HasValue)
			{
				// One-shot because AutoReset is false; any exception from Dispose in the handler
				// is swallowed.
				var endTimer = new System.Timers.Timer
				{
					AutoReset = false,
					Enabled = true,
					Interval = executionTime.Value.TotalMilliseconds
				};
				endTimer.Elapsed += ((sender, args) =>
				{
					Console.WriteLine("Execution end time reached, disposing");
					try
					{
						Dispose();
					}
					catch { }
				});
			}
		}

		public WorkerIterationState GetWorkerIterationState(int threadid)
		{
			WorkerIterationState workerState = null;
			// Retries the lookup up to ten times with no delay, then throws if the state is still
			// absent.
			for (var i = 0; i < 10; i++)
			{
				if (IterationStates.TryGetValue(threadid, out workerState))
				{
					break;
				}
			}
			if (workerState == null)
			{
				throw new Exception(
					$"Failed to get iterationstate for thread<{threadid.ToString(System.Globalization.CultureInfo.InvariantCulture)}>"
					);
			}
			return workerState;
		}

		public void Start(params IWorker[] workers)
		{
			// Schedule runs on its own task, so Start returns at once; that task later blocks in
			// WaitAll.
			Task.Factory.StartNew(o =>
				{
					Schedule((IWorker[])o);
				}, workers, _cancellationToken, TaskCreationOptions.LongRunning, Scheduler.TaskScheduler);
		}

		private void AddWorker(IWorker factory, Task worker, WorkerIterationState iterationState)
		{
			var workerData = new Tuple<IWorker, Task>(factory, worker);
			var workerId = Interlocked.Increment(ref _workerId);
			StartedWorkers.AddOrUpdate(workerId, workerData, (k, o) => { return workerData; });
			// Uses CancellationToken.None so the continuation still runs after cancellation,
			// letting RemoveWorker end the chain and lower _activeUsers.
			worker.ContinueWith(t =>
			{
				RemoveWorker(workerId, factory.Config.Iterations, iterationState);
			}, CancellationToken.None);
		}
		private void RemoveWorker(int workerId, int iterations, WorkerIterationState iterationState)
		{
			Tuple<IWorker, Task> workerData;
			if (!StartedWorkers.TryRemove(workerId, out workerData))
			{
				ScenarioLogger.LogError(
					string.Format("Failed to remove task {0} from worker collection", workerId),
					ScenarioLogger.ErrorLevel.ERROR);
			}
			var currState = iterationState;
			// The count is incremented before the comparison, so with Iterations 3 a chain is
			// restarted until its incremented count passes 3. Zero or a negative value restarts it
			// until cancellation. Completion is signalled only when the last chain ends and every
			// user has been started.
			if ((iterations > 0 && iterations < ++currState.Iteration) || _cancellationToken.IsCancellationRequested)
			{
				// If all chains end before _allStarted is set, this skips completion, and the
				// check after the start loop in Schedule sets the result instead.
				if (Interlocked.Decrement(ref _activeUsers) == 0 && (_allStarted || _cancellationToken.IsCancellationRequested))
				{
					_finishedAll.TrySetResult(true);
				}
				return;
			}
			AddWorker(workerData.Item1, 
				workerData.Item1.NewWithIteration(_cancellationToken, currState.ThreadId), 
				currState);
		}
		private void Schedule(IWorker[] factories)
		{
			try
			{
				// Example: two factories and maxSessions 3 start six users, each start followed by
				// a RampupDelay sleep.
				for (var i = 0; i < ConcurrentUsers && !_cancellationToken.IsCancellationRequested; i++)
				{
					foreach (var factory in factories)
					{
						// Cancellation throws here and leaves both loops through the catch below.
						_cancellationToken.ThrowIfCancellationRequested();
						var workerState = new WorkerIterationState(_cancellationToken);
						var tid = workerState.ThreadId;
						IterationStates.AddOrUpdate(
							tid,
							workerState,
							(id, state) => { return workerState; });
						var worker = factory.NewWithIteration(_cancellationToken, tid);
						Interlocked.Increment(ref _activeUsers);
						AddWorker(
							factory,
							worker,
							workerState);
						Thread.Sleep(RampupDelay);
					}
				}
			}
			catch (Exception e)
			{
				var ex = CommonMethods.HandleExceptions(e);
				if (ex != null)
				{
					// Logged only when CommonMethods.HandleExceptions returns a non-null
					// exception.
					ScenarioLogger.LogError(ex.ToString(), ScenarioLogger.ErrorLevel.ERROR);
				}
			}
			// Reached after normal completion, cancellation or failure, so completion can still be
			// signalled.
			_allStarted = true;
			if (Volatile.Read(ref _activeUsers) == 0) _finishedAll.TrySetResult(true);
			WaitAll();
		}

		public void WaitAll()
		{
			// A cancelled wait throws OperationCanceledException, which is swallowed; without
			// cancellation the method returns once all chains finish.
			try { _finishedAll.Task.Wait(_cancellationToken); } catch (OperationCanceledException) { }
			if (!_cancellationSource.IsCancellationRequested)
				return;
			// After cancellation, waits at most 300000 ms (five minutes) for the remaining chains
			// to finish.
			var timer = new System.Timers.Timer
			{
				AutoReset = false,
				Enabled = true,
				Interval = 300000
			};
			var timeout = new TaskCompletionSource<bool>();
			timer.Elapsed += (sender, args) => timeout.TrySetResult(true);
			Task.WaitAny(timeout.Task, _finishedAll.Task);
		}

		public void StartTickTimer()
		{
			// Fires at once and then every ten seconds, reporting how many tasks are in
			// StartedWorkers.
			_tickTimer = new Timer(tick =>
			{
				// StartedWorkers is set to null by Dispose.
				if (StartedWorkers == null) return;
				ScenarioLogger.LogStatus(StartedWorkers.Count, GlobalValues.ErrorCount, GlobalValues.WarningCount, GlobalValues.RequestCount, GlobalValues.SessionCount, "");
			}, null, TimeSpan.Zero, TimeSpan.FromSeconds(10));
		}
		/// <summary>
		/// Runs the blocking WaitAll on a thread-pool task.
		/// </summary>
		public Task AsyncWaitAll() => Task.Run(() => WaitAll());

		public CancellationToken GetCancellationToken()
		{
			return _cancellationToken;
		}
		private void Dispose(bool disposing)
		{
			if (_disposed) return;
			if (disposing)
			{
				// Cancels before calling WaitAll so that it takes the bounded five-minute wait
				// path.
				Scheduler.IsCancelled = true;
				_cancellationSource.Cancel();
				if (_tickTimer != null)
				{
					_tickTimer.Dispose();
					_tickTimer = null;
				}
				WaitAll();
				StartedWorkers = null;
			}
			_disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
