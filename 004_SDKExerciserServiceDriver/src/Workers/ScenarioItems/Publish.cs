/*
 * Publishes the open app to a stream chosen by display name. The stream list is read through the
 * State queue, and the first stream whose Name equals Stream exactly (case-sensitive) supplies the
 * id. Doc.PublishAsync is then queued with that id and Name and awaited through State.WaitAll.
 */
using System;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using Qlik.Sense.Client;
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using SDKExerciserService.Driver.Exceptions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_Publish")]
    public class Publish : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_Publish_Stream")]
        public string Stream { get; set; }

        [TranslatableDescription("ScenarioItems_Publish_Name")]
        public string Name { get; set; }

        public Publish()
        {
            Stream = "Everyone";
            Name = null;
        }

        public override string Action => "Publish";

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);

            var streamList = await State.App.GetStreamListAsync().EnqueueTask(State).ConfigureAwait(false);

            string streamId;

            // First throws InvalidOperationException when no stream matches, which becomes a
            // ScenarioException naming the stream. Any other exception is rethrown with its stack
            // intact.
            try
            {
                streamId = streamList.First(stream => stream.Name.Equals(Stream)).Id;
            }
            catch (Exception ex)
            {
                if (ex is InvalidOperationException)
                {
                    throw new ScenarioException($"Stream with name<{Stream}> not found.");
                }

                throw;
            }

            State.EnqueueTask(State.Doc.PublishAsync(streamId, Name));

            await State.WaitAll();

            DoNotifyEndAction(itemNumber, actionId);
        }
    }
}
