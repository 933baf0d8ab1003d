/*
 * Scenario runs a virtual user's scenario as an ordered list of ScenarioItem steps that share one
 * SessionState. The list can be built by hand with Add, or from JSON with CreateFromJson, which
 * appends an OpenDoc step followed by the steps that DeserializeScenarioItem parses from each
 * token's "action" field. Init must be called with a non-null state before Execute; it binds that
 * state to every step already in the list. Execute then awaits the enabled steps one after
 * another, checking the state's cancellation token before each step. Dispose empties the list and
 * clears the session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDKExerciserService.Driver.Exceptions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Logging;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public class Scenario : IDisposable
    {
        /// <summary>
        /// State of the current session
        /// </summary>
        public SessionState State { get; set; }

        /// <summary>
        /// A collection of items to be executed by the virtual user
        /// </summary>
        private List<ScenarioItem> Items { get; }

        public Scenario()
        {
            // Items has only a getter, so this one list lives as long as the scenario; Add,
            // Remove, Clear and Dispose change its contents but never replace it.
            Items = new List<ScenarioItem>();
        }

        /// <summary>
        /// Starts true so that Execute throws until Init succeeds; nothing sets it back, so Clear
        /// or ClearState do not require another Init.
        /// </summary>
        private bool _isInitRequired = true;

        /// <summary>
        /// Initializes scenario symbols
        /// </summary>
        /// <param name="state">State of the current work</param>
        public void Init(SessionState state)
        {
            // The check comes before any assignment, so a null call leaves the previous State, the
            // item bindings and the init flag unchanged.
            if (state == null)
            {
                throw new ScenarioException("Parameterless scenario.Init() invoked with state set to null");
            }

            State = state;

            // Steps added before Init were bound by Add to a null State; this rebinds every
            // current step to the real one.
            Items.ForEach(item => item.SetState(State));

            _isInitRequired = false;
        }

        /// <summary>
        /// Add a scenario item to the collection of scenario workitems 
        /// </summary>
        /// <param name="item">Scenario item</param>
        public void Add(ScenarioItem item)
        {
            // Before Init, State is null here, so the step holds null until Init rebinds it; after
            // Init the step gets the live state at once.
            item.SetState(State);
            Items.Add(item);
        }

        /// <summary>
        /// Remove the item from the scenario
        /// </summary>
        /// <param name="item">Scenario item</param>
        public void Remove(ScenarioItem item)
        {
            // List.Remove drops only the first equal entry and does nothing if the item is absent.
            Items.Remove(item);
        }

        /// <summary>
        /// Clear the scenario item collection
        /// </summary>
        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Clear the state
        /// </summary>
        /// <param name="dispose">Determines whether the active session should be closed and disposed</param>
        public void ClearState(bool dispose = true)
        {
            // Before Init there is nothing to clear, which also lets Dispose run on a scenario
            // that was never initialised.
            if (State == null)
            {
                return;
            }

            // Events are detached first and then the state is cleared with the dispose flag passed
            // through; the State reference itself stays set on the scenario and its steps.
            State.UnSetEvents();
            State.Clear(dispose);
        }

        /// <summary>
        /// Executes the scenario items in the collection
        /// </summary>
        /// <param name="itemNumber">Ticket number identifying the activated scenario item</param>
        public async Task Execute(NuclearInteger itemNumber)
        {
            if (_isInitRequired)
            {
                throw new ScenarioException("Scenario execution triggered before init");
            }

            foreach (var item in Items)
            {
                // Cancellation is checked only between steps, so a step that is already running is
                // not cut short here; the thrown OperationCanceledException stops the remaining
                // steps.
                State.CancellationToken.ThrowIfCancellationRequested();
                // Disabled steps never reach ExecuteAction, so they never read
                // itemNumber.Increment and add nothing to the numbering.
                if (!item.Disabled)
                {
                    // Each step is awaited before the next one starts, so steps never overlap on
                    // the shared state.
                    await item.ExecuteAction(itemNumber);
                }
            }
        }

        /// <summary>
        /// Executes the scenario, while ignoring any specified exceptions
        /// </summary>
        /// <param name="itemNumber">Ticket number identifying the activated scenario item</param>
        /// <param name="ignoreExceptions">A collection of exceptions that won't fail the session</param>
        public virtual async Task Execute(NuclearInteger itemNumber, params Type[] ignoreExceptions)
        {
            if (_isInitRequired)
            {
                throw new ScenarioException("Scenario execution triggered before init");
            }

            foreach (var item in Items)
            {
                // This check sits outside the try below, so a cancellation raised here is always
                // propagated, even if OperationCanceledException is in ignoreExceptions.
                State.CancellationToken.ThrowIfCancellationRequested();
                if (!item.Disabled)
                {
                    try
                    {
                        await item.ExecuteAction(itemNumber);
                    }
                    catch (Exception exception)
                    {
                        // A thrown exception is ignored when it is, or derives from, any listed
                        // type. For example, with ignoreExceptions = { typeof(TimeoutException) },
                        // a TimeoutException from a step is logged and the loop moves on, while an
                        // ArgumentException is rethrown. With an empty list every exception is
                        // rethrown.
                        if (ignoreExceptions.Any(ex => ex.IsInstanceOfType(exception) || exception.GetType().IsSubclassOf(ex)))
                        {
                            ScenarioLogger.LogException(exception, "Ignore and continue: ");
                            continue;
                        }
                        // A bare throw keeps the original stack trace and ends the run, so no
                        // later step executes.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Using the json string it constructs a scenario from worker items        /// </summary>
        /// <param name="jsonScenario">A collection of JToken items to be parsed as worker items</param>
        /// <param name="sessionAppFromTemplate">True if the app should be loaded from a template</param>
        public void CreateFromJson(IEnumerable<JToken> jsonScenario, bool sessionAppFromTemplate = false)
        {
            // The OpenDoc step is placed ahead of the parsed actions so the document is opened
            // before they run. Items are appended, not replaced, so a second call adds a second
            // OpenDoc.
            var openDoc = new OpenDoc { SessionAppFromTemplate = sessionAppFromTemplate };
            Items.Add(openDoc);

            // ToList runs the lazy parse in full before AddRange, so a parse error leaves the
            // OpenDoc step added but none of the parsed steps.
            var scenarioAnalisis = DeserializeScenarioItems(jsonScenario).ToList();
            Items.AddRange(scenarioAnalisis);
        }

        /// <summary>
        /// Deserializes actions
        /// </summary>
        /// <param name="jsonScenario">A collection of JToken items to be parsed as worker items</param>
        /// <returns>Returns a collection of deserialized scenario items</returns>
        public static IEnumerable<ScenarioItem> DeserializeScenarioItems(IEnumerable<JToken> jsonScenario)
        {
            // The query is lazy and only runs when enumerated; nulls, which stand for disabled
            // unknown actions, are dropped.
            return jsonScenario.Select(DeserializeScenarioItem).Where(item => item != null);
        }

        /// <summary>
        /// Parses a single scenario JToken item into a properly typed ScenarioItem using the action description.
        /// </summary>
        /// <param name="jToken">A JToken item to be parsed as an action</param>
        /// <returns>The deserialized scenario item</returns>
        public static ScenarioItem DeserializeScenarioItem(JToken jToken)
        {
            // The cast throws InvalidCastException when the token is not a JSON object, for
            // example an array or a bare string.
            var jObject = (JObject)jToken;
            // The property name is matched without regard to case, but the switch below compares
            // the value case-sensitively, so "changesheet" would fall to the default branch.
            var action = (string)jObject.GetValue("action", StringComparison.InvariantCultureIgnoreCase);
            // Covers both a missing "action" property and an explicit JSON null.
            if (action == null)
            {
                throw new ParseScenarioException((string.Format("Scenario entry doesn't contain action: {0}", jObject)));
            }
            ScenarioItem instance;
            switch (action)
            {
                case "ChangeSheet":
                    var changeSheet = jObject.ToObject<ChangeSheet>();
                    // ChangeSheet only rejects a null or empty name; a whitespace-only name
                    // passes, unlike Select, which also rejects whitespace.
                    if (string.IsNullOrEmpty(changeSheet.Name))
                    {
                        throw new ParseScenarioException("Change sheet action doesn't contain object name");
                    }
                    instance = changeSheet;
                    break;
                case "TimerDelay":
                    var timerDelay = jObject.ToObject<TimerDelay>();
                    // Only a NaN Param1 is rejected; zero and negative values pass this check.
                    if (double.IsNaN(timerDelay.Param1))
                    {
                        throw new ParseScenarioException("TimerDelay: Undefined param1");
                    }
                    instance = timerDelay;
                    break;
                case "ClearAll":
                    instance = jObject.ToObject<ClearAll>(JsonHelper.Serializer);
                    break;
                case "Select":
                    var select = jObject.ToObject<Select>();
                    if (string.IsNullOrWhiteSpace(select.Name))
                    {
                        throw new ParseScenarioException("Select action doesn't contain object name");
                    }
                    instance = select;
                    break;
                case "Reload":
                    instance = jObject.ToObject<Reload>(JsonHelper.Serializer);
                    break;
                case "Save":
                    instance = jObject.ToObject<Save>(JsonHelper.Serializer);
                    break;
                case "CreateSheet":
                    instance = jObject.ToObject<CreateSheet>();
                    break;
                case "SetScript":
                    instance = jObject.ToObject<SetScript>();
                    if (string.IsNullOrWhiteSpace(((SetScript)instance).Script))
                    {
                        throw new ParseScenarioException("No script provided for set script action");
                    }
                    break;
                case "CreateConnector":
                    instance = jObject.ToObject<CreateConnector>(JsonHelper.Serializer);
                    if (string.IsNullOrWhiteSpace(((CreateConnector)instance).ConnectionString))
                    {
                        throw new ParseScenarioException("Create connector action must contain connectionString");
                    }
                    // An empty or missing connector name falls back to "NewConnector", while a
                    // missing connection string is rejected above.
                    if (string.IsNullOrWhiteSpace(((CreateConnector)instance).Name))
                    {
                        ((CreateConnector)instance).Name = "NewConnector";
                    }
                    break;
                // These six action names pick their type from objectType, not from the action
                // name. For example, action "CreateTable" with objectType "barchart" yields
                // CreateBarchart.
                case "CreateChart":
                case "CreateTable":
                case "CreateLinechart":
                case "CreateBarchart":
                case "CreateScatterplot":
                case "CreatePiechart":
                    // A missing objectType becomes "", which reaches the default branch and yields
                    // CreateChart; the values below match only in lower case.
                    var type = (string)(jObject.GetValue("objectType", StringComparison.InvariantCultureIgnoreCase) ?? "");
                    switch (type)
                    {
                        case "table":
                            instance = jObject.ToObject<CreateTable>(JsonHelper.Serializer);
                            break;
                        case "linechart":
                            instance = jObject.ToObject<CreateLinechart>(JsonHelper.Serializer);
                            break;
                        case "barchart":
                            instance = jObject.ToObject<CreateBarchart>(JsonHelper.Serializer);
                            break;
                        case "scatterplot":
                            instance = jObject.ToObject<CreateScatterplot>(JsonHelper.Serializer);
                            break;
                        case "piechart":
                            instance = jObject.ToObject<CreatePiechart>(JsonHelper.Serializer);
                            break;
                        default:
                            instance = jObject.ToObject<CreateChart>(JsonHelper.Serializer);
                            break;
                    }
                    break;
                case "CreateBookmark":
                    instance = jObject.ToObject<CreateBookmark>();
                    break;
                case "CreateDimension":
                    instance = jObject.ToObject<CreateDimension>(JsonHelper.Serializer);
                    break;
                case "CreateMeasure":
                    instance = jObject.ToObject<CreateMeasure>(JsonHelper.Serializer);
                    break;
                case "CreateFilterPane":
                    instance = jObject.ToObject<CreateFilterPane>(JsonHelper.Serializer);
                    break;
                case "CloneObject":
                    instance = jObject.ToObject<CloneObject>();
                    break;
                case "DestroyObject":
                    instance = jObject.ToObject<DestroyObject>();
                    break;
                case "MessageLoop":
                    instance = jObject.ToObject<MessageLoop>();
                    break;
                case "CreateTextimage":
                    instance = jObject.ToObject<CreateTextimage>(JsonHelper.Serializer);
                    break;
                case "CreateCombochart":
                    instance = jObject.ToObject<CreateCombochart>(JsonHelper.Serializer);
                    break;
                case "CreateTreemap":
                    instance = jObject.ToObject<CreateTreemap>(JsonHelper.Serializer);
                    break;
                case "CreateGauge":
                    instance = jObject.ToObject<CreateGauge>(JsonHelper.Serializer);
                    break;
                case "DestroyApp":
                    instance = jObject.ToObject<DestroyApp>(JsonHelper.Serializer);
                    break;
                case "Publish":
                    instance = jObject.ToObject<Publish>(JsonHelper.Serializer);
                    break;
                case "PublishSheet":
                    instance = jObject.ToObject<PublishSheet>(JsonHelper.Serializer);
                    break;
                case "PivotTableAction":
                    instance = jObject.ToObject<PivotTableAction>(JsonHelper.Serializer);
                    break;
                case "GlobalSearch":
                    instance = jObject.ToObject<GlobalSearch>(JsonHelper.Serializer);
                    break;
                case "ObjectSearch":
                    instance = jObject.ToObject<ObjectSearch>(JsonHelper.Serializer);
                    break;
                case "DuplicateSheet":
                    instance = jObject.ToObject<DuplicateSheet>(JsonHelper.Serializer);
                    break;
                case "DeleteSheet":
                    instance = jObject.ToObject<DeleteSheet>(JsonHelper.Serializer);
                    break;
                case "ApplyBookmark":
                    instance = jObject.ToObject<ApplyBookmark>(JsonHelper.Serializer);
                    break;
                default:
                    // An unknown action is accepted only when a case-sensitive "Disabled" property
                    // is true; it then yields null, which DeserializeScenarioItems drops. Known
                    // actions marked Disabled are still built and are skipped later in Execute.
                    var disabled = jObject["Disabled"];
                    if (disabled != null && disabled.ToObject<bool>())
                    {
                        return null;
                    }
                    throw new ParseScenarioException("Illegal action: " + action);
            }
            // The label is looked up without regard to case and is applied after deserialization,
            // so when present it replaces whatever Label the deserializer set.
            var label = jObject.GetValue("label", StringComparison.InvariantCultureIgnoreCase);
            if (label != null)
            {
                instance.Label = (string)label;
            }
            return instance;
        }

        #region IDISPOSABLE IMPLEMENTATION \ override
        /// <summary>
        /// Makes repeated Dispose calls no-ops after the first full cleanup.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Dispose members
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // When not disposing, the method returns without setting _disposed, so a later
            // Dispose() can still clean up.
            if (!disposing)
            {
                return;
            }
            // free managed code only

            Items.Clear();
            // ClearState defaults to dispose = true, so disposing the scenario also closes and
            // disposes the active session in the state.
            ClearState();

            _disposed = true;
        }

        #endregion
    }
}
