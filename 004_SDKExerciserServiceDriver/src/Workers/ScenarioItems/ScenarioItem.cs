using System;
using System.ComponentModel;
using System.Diagnostics;
using SDKExerciserService.Driver.Common;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.TextWriters;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    public abstract class ScenarioItem
    {
        /// <summary>
        /// Action name
        /// </summary>
        [TranslatableDescription("ScenarioItems_ScenarioItem_Action")]
        public abstract string Action { get; }

        /// <summary>
        /// Executes the assigned op on the document being worked on
        /// </summary>
        /// <param name="itemNumber">Item number identifying the position of the ScenarioItem in the scenario</param>
        public abstract Task ExecuteAction(int itemNumber);

        /// <summary>
        /// Custom title that will be visible in the performance reports
        /// </summary>
        [TranslatableDescription("ScenarioItems_ScenarioItem_Label")]
        public string Label { get; set; }

        /// <summary>
        /// State of the session
        /// </summary>
        [Browsable(false)]
        public SessionState State { get; set; }

        /// <summary>
        /// True if the scenario step is disabled - true only if explicitly declared
        /// </summary>
        [TranslatableDescription("ScenarioItems_ScenarioItem_Enabled")]
        public bool Disabled { get; set; }
        
        /// <summary>
        /// Ctor
        /// </summary>
        protected ScenarioItem()
        {
            // Label starts empty rather than null, so logging can test it with IsNullOrWhiteSpace
            // and leave the label column blank.
            Label = string.Empty;
        }

        /// <summary>
        /// Executes the scenario item
        /// </summary>
        /// <param name="itemNumber">Ticket number identifying the activated scenario item</param>
        public virtual Task ExecuteAction(NuclearInteger itemNumber)
        {
            // Each call takes the next ticket from the shared counter, so item numbers keep rising
            // across repeated runs of the scenario rather than showing the item's fixed position
            // in the list.
            return ExecuteAction(itemNumber.Increment);
        }

        /// <summary>
        /// Initiates Doc object - placeholders
        /// </summary>
        public virtual void CreateDocDummy()
        {
        }

        /// <summary>
        /// Associate scenario item to state
        /// </summary>
        /// <param name="state">State of the ongoing session</param>
        public virtual void SetState(SessionState state)
        {
            State = state;
        }

        /// <summary>
        /// Writes the start of action to the scenario log
        /// </summary>
        /// <param name="itemNumber">Item number identifying the position of the ScenarioItem in the scenario</param>
        /// <param name="objectId">Object identifier related to the action</param>
        /// <param name="objectType">Type of the object related to the action</param>
        /// <param name="details">Additional details such as connector name, dimension name and similar</param>
        protected int DoNotifyStartAction(int itemNumber, string objectId = "", string objectType = "", string details = "")
        {
            // A new action id is drawn for every start; the caller must pass the returned id to
            // DoNotifyEndAction so the start and end log lines pair up.
            var actionId = GlobalValues.NextActionId;
            // Start and end entries leave ticks at -1, so DoNotify stamps them with the current
            // Stopwatch timestamp.
            DoNotify("Start", actionId, objectId, objectType, details, -1, "", -1, itemNumber);
            return actionId;
        }

        /// <summary>
        /// Writes the end of action to the scenario log
        /// </summary>
        /// <param name="itemNumber">Item number identifying the position of the ScenarioItem in the scenario</param>
        /// <param name="actionId">Item ID used to identify the start of action</param>
        /// <param name="objectId">Object identifier related to the action</param>
        /// <param name="objectType">Type of the object related to the action</param>
        /// <param name="details">Additional details such as connector name, dimension name and similar</param>
        /// <param name="error">True if the script action has failed</param>
        protected void DoNotifyEndAction(int itemNumber, int actionId, string objectId = "", string objectType = "", string details = "", string error = "")
        {
            DoNotify("End", actionId, objectId, objectType, details, -1, error, -1, itemNumber);
        }

        /// <summary>
        /// Helper method for performance logging
        /// </summary>
        /// <param name="itemNumber">Item number identifying the position of the ScenarioItem in the scenario</param>
        /// <param name="message">Log message classifying start-end of action</param>
        /// <param name="actionId">Action counter</param>
        /// <param name="objectId">Engine object identifier related to the action</param>
        /// <param name="objectType">Type of the object</param>
        /// <param name="details">Additional details such as connector name, dimension name and similar</param>
        /// <param name="responseTime">Total time spent executing the action</param>
        /// <param name="error">Error details if the action has failed</param>
        /// <param name="ticks">Number of ticks</param>
        protected void DoNotify(string message, int actionId, string objectId = "", string objectType = "", string details = "", double responseTime = -1, string error = "", long ticks = -1, int itemNumber = -1)
        {
            int requests = 0;
            int responses = 0;
            long traffic = 0;
            // A negative ticks value means none was supplied and is replaced with the current
            // high-resolution timestamp.
            ticks = ticks < 0 ? Stopwatch.GetTimestamp() : ticks;
            switch (message)
            {
                case "Start":
                    // A start resets the writer's counters, so the counters read at the matching
                    // end cover only this action.
                    State.PerformanceTextWriter?.ResetStart();
                    State.PerformanceTextWriter?.UpdateAction(itemNumber, Action, objectId);
                    if (State.WriteRegression)
                        RegressionLogger.LogAction(itemNumber, Action, objectId);
                    break;
                case "End":
                    if (State.PerformanceTextWriter != null)
                    {
                        // The first out value is a duration, despite its name. It becomes the
                        // response time only when no explicit time was passed, which is signalled
                        // by a negative responseTime.
                        State.PerformanceTextWriter.GetCounters(out double _requests, out responses, out requests, out traffic);
                        if (responseTime < 0)
                        {
                            responseTime = _requests;
                        }
                    }
                    break;
            }

            // When there is no performance writer, the counters stay at zero and the response time
            // stays at -1 in the logged line.
            ScenarioLogger.ScenarioMessage(
                State.UserName,
                State.AppSessionName,
                State.ApplicationName,
                string.Format("{0} #{1}", Action, itemNumber),
                actionId,
                string.IsNullOrWhiteSpace(Label) ? "" : $"{Label} #{itemNumber}",
                details,
                message,
                responseTime,
                objectId,
                objectType,
                requests,
                responses,
                ticks,
                error,
                State.VirtualUserId,
                traffic,
                Log4NetExtensions.ScenarioLevel
            );
        }
    }
}
