/*
 * Creates a master object from the object named by SourceId. Its id is either the one the user set
 * or, when Id is blank, a new GUID generated at each execution. Creation is queued as a session
 * task, and its continuation checks the id the engine reports against the requested one. The
 * action waits for all session tasks before reporting its end.
 */
using System;
using System.Threading.Tasks;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateMasterObject")]
    public class CreateMasterObject : ScenarioItem
    {
        private string _id;
        private bool _idOverride;

        [TranslatableDescription("ScenarioItems_CreateMasterObject_SourceId")]
        public string SourceId { get; set; }

        [TranslatableDescription("ScenarioItems_CreateMasterObject_Id")]
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                // A null, empty or whitespace value clears the override, so ExecuteAction
                // generates a GUID; any other value is kept and reused on every run.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _id = string.Empty;
                    _idOverride = false;
                    return;
                }
                _id = value;
                _idOverride = true;
            }
        }

        public CreateMasterObject()
        {
            SourceId = string.Empty;
        }

        public override string Action
        {
            get
            {
                return "CreateMasterObject";
            }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            // Without an override a fresh GUID is drawn on each run, so repeated runs request
            // distinct ids and Id holds the latest one.
            if (!_idOverride) _id = Guid.NewGuid().ToString();

            var actionId = DoNotifyStartAction(itemNumber, Id, "masterobject", "");
            State.EnqueueTask(State.Doc.CreateMasterObjectAsync(SourceId, Id, null)
                .ContinueWith(mo =>
                {
                    // Uses the result's Id, falling back to Info.Id when Id is null.
                    SheetObjects.CheckIdCreated(this, Id, mo.Result.Id ?? mo.Result.Info.Id, actionId, "masterobject");
                }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, Id, "masterobject", "", "");
        }
    }
}
