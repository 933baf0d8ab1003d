/*
 * Destroys generic objects in the current document: either every object tracked in
 * State.ClonedObjects or the single object named by Name. In parallel mode the destroy requests
 * are only enqueued and run together until State.WaitAll. In sequential mode each request is
 * awaited before the next one starts. After the end notification the all-cloned modes clear the
 * tracking set, while specific mode removes only the named entry.
 */
using System;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using System.Threading.Tasks;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_DestroyObject")]
    class DestroyObject : ScenarioItem
    {
        public enum DeletionMode
        {
            [TranslatableDescription("ScenarioItems_DestroyObject_DeletionMode_ParallelAllCloned")]
            ParallelAllCloned,
            [TranslatableDescription("ScenarioItems_DestroyObject_DeletionMode_SequentialAllCloned")]
            SequentialAllCloned,
            [TranslatableDescription("ScenarioItems_DestroyObject_DeletionMode_Specific")]
            Specific
        };

        [TranslatableDescription("ScenarioItems_DestroyObject_Mode")]
        public DeletionMode Mode { get; set; }

        [TranslatableDescription("ScenarioItems_DestroyObject_Name")]
        public string Name { get; set; }

        public DestroyObject()
        {
            Mode = DeletionMode.Specific;
            Name = string.Empty;
        }

        public override string Action {
            get { return "DestroyObject"; }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber);
            switch (Mode)
            {
                case DeletionMode.ParallelAllCloned:
                    // No type filter applies here, so every tracked object gets a destroy request
                    // whatever its type.
                    foreach (var clonedObject in State.ClonedObjects)
                    {
                        State.EnqueueTask(State.Doc.DestroyGenericObjectAsync(clonedObject.Key));
                    }
                    break;

                case DeletionMode.SequentialAllCloned:
                    foreach (var clonedObject in State.ClonedObjects)
                    {
                        await State.Doc.DestroyGenericObjectAsync(clonedObject.Key).EnqueueTask(State).ConfigureAwait(false);
                    }
                    break;

                case DeletionMode.Specific:
                    if (!string.IsNullOrWhiteSpace(Name))
                    {
                        await State.Doc.DestroyGenericObjectAsync(Name).EnqueueTask(State).ConfigureAwait(false);
                        string removedObject;
                        // The entry is removed only if it is tracked; a failed removal of a
                        // tracked id is logged as a warning, not thrown.
                        if (State.ClonedObjects.ContainsKey(Name) && !State.ClonedObjects.TryRemove(Name, out removedObject))
                        {
                            ScenarioLogger.LogError(State, "Failed to remove " + Name + " from cloned objects list", ScenarioLogger.ErrorLevel.WARNING);
                        }
                    }
                    else
                    {
                        // An empty name is logged as an error, and the item still goes on to
                        // WaitAll and its end notification.
                        ScenarioLogger.LogError(State, "No object name specified for destroy object scenario item", ScenarioLogger.ErrorLevel.ERROR);
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId);
            // Clearing happens after WaitAll and does not depend on the value any destroy call
            // returned.
            if (Mode == DeletionMode.ParallelAllCloned || Mode == DeletionMode.SequentialAllCloned)
            {
                State.ClonedObjects.Clear();
            }
        }
    }
}
