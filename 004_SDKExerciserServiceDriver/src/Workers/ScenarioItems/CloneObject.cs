/*
 * Clones the object named by Name Iterations times and records each returned clone id in the
 * session's ClonedObjects map. In Sequential mode each clone is awaited before the next one
 * starts. In Parallel mode every request is queued on the session, and a continuation records its
 * id. Both modes wait on all queued session tasks before reporting the end of the action.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_CloneObject")]
    public class CloneObject : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_CloneObject_Name")]
        public string Name { get; set; }

        [TranslatableDescription("ScenarioItems_CloneObject_Iterations")]
        public long Iterations { get; set; }

        [TranslatableDescription("ScenarioItems_CloneObject_Mode")]
        public CloneMode Mode { get; set; }

        public CloneObject()
        {
            // By default a single clone is made, sequentially.
            Iterations = 1;
            Mode = CloneMode.Sequential;
        }

        public enum CloneMode
        {
            [TranslatableDescription("ScenarioItems_CloneObject_CloneMode_Parallel")]
            Parallel,
            [TranslatableDescription("ScenarioItems_CloneObject_CloneMode_Sequential")]
            Sequential
        }

        public override string Action
        {
            get
            {
                return "CloneObject";
            }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, "", "", "");

            // Iterations is a long; zero or a negative value clones nothing, but start and end are
            // still notified.
            for (var i = 0; i < Iterations; i++)
            {
                switch (Mode)
                {
                    case CloneMode.Parallel:
                        // The continuation is skipped for faulted or cancelled clones, so a failed
                        // clone leaves no entry; when it runs, it runs synchronously on the
                        // completing thread.
                        State.EnqueueTask(State.Doc.CloneGenericObjectAsync(Name).EnqueueTask(State).ContinueWith(t =>
                        {
                            // The clone id is the key; a new key gets an empty value, and an
                            // existing key's value becomes the id itself.
                            State.ClonedObjects.AddOrUpdate(t.Result, "", (s, s1) => t.Result);
                        }, State.CancellationToken, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Current));
                        break;
                    case CloneMode.Sequential:
                        var cloneId = await State.Doc.CloneGenericObjectAsync(Name).EnqueueTask(State).ConfigureAwait(false);
                        State.ClonedObjects.AddOrUpdate(cloneId, "", (s, s1) => cloneId);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, "", "", "", "");
        }
    }
}
