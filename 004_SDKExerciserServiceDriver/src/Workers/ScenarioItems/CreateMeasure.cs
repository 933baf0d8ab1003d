/*
 * Creates a master measure in the open app from a title, description, tags and a simplified
 * measure definition. ExecuteAction first settles the id, then builds MeasureProperties from that
 * metadata and the converted definition. It queues CreateMeasureAsync with a continuation that
 * passes the returned id to SheetObjects.CheckIdCreated, and waits for State's queued tasks before
 * sending the end notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.SimplifiedObjects;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CreateMeasure")]
    public class CreateMeasure : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_CreateMeasure_Id")]
        public string Id
        {
            get { return _id; }
            // Null, empty or whitespace input turns the override off and stores an empty id, which
            // ExecuteAction later replaces with a GUID. Anything else becomes a fixed id that
            // every execution of this item reuses.
            set
            {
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

        [TranslatableDescription("ScenarioItems_CreateMeasure_Title")]
        public string Title { get; set; }

        [TranslatableDescription("ScenarioItems_CreateMeasure_Description")]
        public string Description { get; set; }

        [TranslatableDescription("ScenarioItems_CreateMeasure_Tags")]
        public IEnumerable<string> Tags { get; set; }

        [TranslatableDescription("ScenarioItems_CreateMeasure_Measure")]
        public SimplifiedNxLibraryMeasureDef Measure { get; set; }

        public CreateMeasure()
        {
            Title = string.Empty;
            Description = string.Empty;
            Tags = Enumerable.Empty<string>();
        }

        private string _id;
        private bool _idOverride;

        /// <summary>
        /// Fills Measure with an empty definition after the base setup, because the constructor
        /// does not set it and ExecuteAction calls ToNxLibraryMeasureDef on it.
        /// </summary>
        public override void CreateDocDummy()
        {
            base.CreateDocDummy();

            Measure = new SimplifiedNxLibraryMeasureDef();
        }

        public override string Action { get { return "CreateMeasure"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            // Example: with Id left blank, two runs of this item request two different GUID ids.
            // With Id "m1", both runs request "m1".
            if (!_idOverride)
            {
                _id = Guid.NewGuid().ToString();
            }
            var actionId = DoNotifyStartAction(itemNumber, Id, "measure");

            var measureProperties = new MeasureProperties
            {
                MetaDef = new MetaAttributesDef
                {
                    Title = Title,
                    Description = Description,
                    Tags = Tags
                }
            };
            ((GenericMeasureProperties)measureProperties).Measure = Measure.ToNxLibraryMeasureDef();

            State.EnqueueTask(
                State.Doc.CreateMeasureAsync(
                    Id,
                    measureProperties).ContinueWith(
                        measure =>
                        {
                            // Accessing Result throws if the engine call faulted. The id check
                            // prefers Result.Id and falls back to Result.Info.Id when that is
                            // null.
                            SheetObjects.CheckIdCreated(this, Id, measure.Result.Id ?? measure.Result.Info.Id, actionId, "measure");
                        }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, Id, "measure");
        }
    }
}
