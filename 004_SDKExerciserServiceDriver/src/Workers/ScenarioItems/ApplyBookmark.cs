/*
 * Applies a document bookmark chosen by its title. It lists the session's bookmarks, compares each
 * title case-insensitively with the Title setting after pattern substitution, and applies the
 * first match. A missing match or a failed apply is logged as a warning, not thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using SDKExerciserService.Driver.SimplifiedObjects;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_ApplyBookmark")]
    public class ApplyBookmark : ScenarioItem
    {
        [TranslatableDescription("ScenarioItems_ApplyBookmark_Title")]
        public string Title { get; set; }

        public ApplyBookmark()
        {
        }

        public override string Action
        {
            get
            {
                return "ApplyBookmark";
            }
        }

        public override async Task ExecuteAction(int itemNumber)
        {
            var actionId = DoNotifyStartAction(itemNumber, "", "bookmark", "");

            // Only the user's title is substituted. Thread is passed as -1, so {thread} becomes
            // "-1", and {userNo} stays as written; "Sales {session}" in session 3 matches a
            // bookmark titled "sales 3".
            Func<string, string, bool> equalTitle = (userInput, check) => check.Equals(WorkerMethods.ReplacePattern(userInput, State.SessionNumber, -1, -1, State.UserName, GlobalValues.IterationCount), StringComparison.InvariantCultureIgnoreCase);
            var bookmarks = await SessionObjects.CreateBookmarkListAsync(State);
            var id = bookmarks.Items.Where(bookmark => equalTitle(Title, bookmark.Data.Title)).Select(bookmark => bookmark.Info.Id).FirstOrDefault();
            var applyBookmark = false;
            if (!string.IsNullOrEmpty(id))
            {
                applyBookmark = await State.Doc.ApplyBookmarkAsync(id);
            }

            // When nothing matched, id is null, so the warning shows an empty id.
            if (!applyBookmark)
            {
                ScenarioLogger.LogError(State, "Bookmark <" + Title + "> with id <" + id + "> not found, skipping apply", ScenarioLogger.ErrorLevel.WARNING, Action, actionId, "", "bookmark", "");
            }

            await State.WaitAll();
            DoNotifyEndAction(itemNumber, actionId, id, "bookmark", "", "");
        }
    }
}
