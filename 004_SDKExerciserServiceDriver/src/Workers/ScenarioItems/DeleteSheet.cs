/*
 * Deletes sheets from the current document in one of three modes and reports the ids it removed
 * when the action ends. It can destroy one sheet by id, destroy every sheet tracked in
 * State.ClonedObjects with value "sheet" one after another, or pick the sheets the current user
 * may delete from the sheet list metadata. Removed ids are also dropped from State.ClonedObjects.
 * Requests for the stream list, app layout and app properties are enqueued, and all queued work is
 * awaited with State.WaitAll before the end notification.
 */
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using SDKExerciserService.Driver.Common;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_DeleteSheet")]
    public class DeleteSheet : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_DeleteSheet_DeletionType")]
        public enum DeletionType
        {
            Specific,
            AllCloned,
            AllPersonal,
        } ;

        /// <summary>
        /// Defaults to AllCloned in the constructor; Name is read only in Specific mode, where it
        /// is the object id passed to DestroyGenericObjectAsync.
        /// </summary>
        public DeletionType DeletionMode { get; set; }

        [GuiFlag("HasSheetId")]
        public string Name { get; set; }

        public override string Action {
            get { return "DeleteSheet"; }
        }

        public DeleteSheet()
        {
            DeletionMode = DeletionType.AllCloned;
            Name = string.Empty;
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, objectType: Contracts.ObjectTypeNames.Sheet);

            // Enqueued without awaiting; it completes together with the other queued tasks at
            // State.WaitAll below.
            State.EnqueueTask(State.App.GetStreamListAsync());
            var deletedSheets = new List<string>();
            switch (DeletionMode)
            {
                case DeletionType.Specific:
                    // Specific mode needs an id; an empty or whitespace Name aborts the item with
                    // a ScenarioException.
                    if (string.IsNullOrWhiteSpace(Name))
                    {
                        throw new ScenarioException(string.Format("{0}:No sheet name defined! Deletion mode<{1}> ", nameof(DeleteSheet), DeletionMode));
                    }
                    if (!await State.Doc.DestroyGenericObjectAsync(Name).EnqueueTask(State))
                    {
                        throw new ScenarioException("Failed to delete sheet<" + Name + ">");
                    }
                    deletedSheets.Add(Name);
                    break;
                case DeletionType.AllCloned:
                    // Each cloned sheet is destroyed and awaited in turn; a failed destroy is
                    // logged as a warning and the loop goes on with the rest.
                    foreach (var clonedSheet in State.ClonedObjects.Where(o=>o.Value=="sheet"))
                    {
                        if (await State.Doc.DestroyGenericObjectAsync(clonedSheet.Key).EnqueueTask(State))
                        {
                            deletedSheets.Add(clonedSheet.Key);
                        }
                        else
                        {
                            ScenarioLogger.LogError("Failed to delete cloned sheet<" + clonedSheet.Key + ">", ScenarioLogger.ErrorLevel.WARNING, State.UserName, State.AppSessionName, State.ApplicationName, State.VirtualUserId, Action, actionId, Name, Contracts.ObjectTypeNames.Sheet);
                        }
                    }
                    // Tracked entries are removed after the loop, so State.ClonedObjects is not
                    // changed while it is being enumerated, and only sheets actually destroyed
                    // leave it.
                    deletedSheets.ForEach(deletedSheet =>
                        {
                            string removedSheet;
                            State.ClonedObjects.TryRemove(deletedSheet, out removedSheet);
                        });
                    break;
                case DeletionType.AllPersonal:
                    var sheetsList = await State.GetSheetListItemsAsync();
                    // Because && binds tighter than ||, a sheet qualifies if it is unpublished,
                    // owned by the current user and grants the delete privilege, or if it is
                    // tracked as cloned and has neither owner nor privileges metadata. The owner
                    // test joins userDirectory and userId with a backslash and ignores case, so
                    // directory DIR and userId bob match a UserName of dir\BOB. A sheet with no
                    // published flag counts as published and fails the first branch.
                    var deletableSheets = sheetsList
                        .Select(sheet => new {sheet, owner = sheet.Meta.Get("owner", (AbstractStructure) null)})
                        .Select(c => new {c, userId = c.owner?.Get("userId", string.Empty) ?? string.Empty})
                        .Select(c => new {c, userDirectory = c.c.owner?.Get("userDirectory", string.Empty) ?? string.Empty})
                        .Select(c => new {c, privileges = c.c.c.sheet.Meta.Get("privileges", (IEnumerable<string>) null)})
                        .Where(c => (!c.c.c.c.sheet.Meta.Get("published", true))
                            && (State.UserName.Equals(c.c.userDirectory + "\\" + c.c.c.userId, StringComparison.InvariantCultureIgnoreCase))
                            && (c.privileges?.Any(p => p.Equals("delete", StringComparison.InvariantCultureIgnoreCase)) == true)
                            || (State.ClonedObjects.ContainsKey(c.c.c.c.sheet.Info.Id) && c.c.c.c.owner == null && c.privileges == null))
                        .Select(c => c.c.c.c.sheet);

                    // The query is lazy and is evaluated here once; each id is added to the
                    // deleted list after its destroy call is awaited.
                    foreach (var deletableSheet in deletableSheets)
                    {
                        await State.Doc.DestroyGenericObjectAsync(deletableSheet.Info.Id).EnqueueTask(State).ConfigureAwait(false);
                        deletedSheets.Add(deletableSheet.Info.Id);
                    }
                    // Only ids present in State.ClonedObjects are removed from it.
                    foreach (var sheet in deletedSheets.Where(sheet => State.ClonedObjects.ContainsKey(sheet)))
                    {
                        string removedSheet;
                        State.ClonedObjects.TryRemove(sheet, out removedSheet);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            State.EnqueueTask(State.Doc.GetAppLayoutAsync());
            State.EnqueueTask(State.Doc.GetAppPropertiesAsync());
            await State.WaitAll();
            // Details lists the deleted ids separated by commas, for example Deleted sheets:
            // a1,b2, with nothing after the colon when none were removed.
            DoNotifyEndAction(itemNumber, actionId, objectType: Contracts.ObjectTypeNames.Sheet, details: string.Format("Deleted sheets: {0}", string.Join(",", deletedSheets)));
        }
    }
}
