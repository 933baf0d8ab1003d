/*
 * Creates a master dimension in the open app from a title, description, tags and a simplified
 * dimension definition. The Id setter records whether an explicit id was given. ExecuteAction uses
 * that id, or a fresh GUID when none was given, and builds the properties. It then queues the
 * engine create call with a continuation that checks the returned id, waits on State.WaitAll and
 * sends the end notification.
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
    [TranslatableDescription("ScenarioItems_CreateDimension")]
    public class CreateDimension : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_CreateDimension_Id")]
        public string Id
        {
            get { return _id; }
            // A blank or whitespace value clears both the id and the override flag, so each run
            // generates its own GUID. Any other value is kept verbatim and used on every run.
            // Example: "  " gives _id "" with no override, while "dimA" is sent as the requested
            // id.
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

        [TranslatableDescription("ScenarioItems_CreateDimension_Title")]
        public string Title { get; set; }
         
        [TranslatableDescription("ScenarioItems_CreateDimension_Description")]
        public string Description { get; set; }

        [TranslatableDescription("ScenarioItems_CreateDimension_Tags")]
        public IEnumerable<string> Tags { get; set; }

        [TranslatableDescription("ScenarioItems_CreateDimension_Dimension")]
        public SimplifiedNxLibraryDimensionDef Dimension { get; set; }

        public CreateDimension()
        {
            Title = string.Empty;
            Description = string.Empty;
            Tags = Enumerable.Empty<string>();
        }

        private string _id;
        private bool _idOverride;

        /// <summary>
        /// Gives Dimension an empty definition after the base setup. The constructor leaves
        /// Dimension null and ExecuteAction dereferences it, so it must be set here or by the
        /// scenario before running.
        /// </summary>
        public override void CreateDocDummy()
        {
            base.CreateDocDummy();

            Dimension = new SimplifiedNxLibraryDimensionDef();
        }

        public override string Action { get { return "CreateDimension"; } }

        public override async Task ExecuteAction(int itemNumber)
        {
            // The generated GUID goes into _id without setting the override flag, so the next run
            // replaces it with a new one.
            if (!_idOverride)
            {
                _id = Guid.NewGuid().ToString();
            }
            var actionId = DoNotifyStartAction(itemNumber, Id, "dimension");

            var dimensionProperties = new DimensionProperties
            {
                MetaDef = new MetaAttributesDef
                {
                    Title = Title,
                    Description = Description,
                    Tags = Tags
                }
            };
            ((GenericDimensionProperties)dimensionProperties).Dim = Dimension.ToNxLibraryDimensionDef();
            
            State.EnqueueTask(
                State.Doc.CreateDimensionAsync(
                    Id,
                    dimensionProperties).ContinueWith(
                        dimension =>
                        {
                            // Reading Result rethrows if the create call failed. The object's own
                            // Id is used when present, otherwise the Id from its Info.
                            SheetObjects.CheckIdCreated(this, Id, dimension.Result.Id ?? dimension.Result.Info.Id, actionId, "dimension");
                        }, State.CancellationToken, TaskContinuationOptions.DenyChildAttach, TaskScheduler.Current));

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, Id, "dimension");
        }
    }
}
