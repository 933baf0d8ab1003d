/*
 * Runs one global search against the session's engine document as a scenario step, then optionally
 * selects associations for a chosen match. ExecuteAction resolves the term (fixed, or a random
 * line from a cached file), clamps MatchIndex, scopes the search to current selections when any
 * exist, and sends the terms either whole or as simulated keystrokes. Every engine call goes
 * through State's task queue, and State.WaitAll is awaited before results are read and again after
 * the selection. SearchFile caches are static, keyed by file name and shared by every GlobalSearch
 * in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SDKExerciserService.Driver.Exceptions;
using SDKExerciserService.Driver.Common;
using SDKExerciserService.Driver.Extensions;
using SDKExerciserService.Driver.Logging;
using Qlik.Engine;
using Qlik.Sense.Client;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    [TranslatableDescription("ScenarioItems_GlobalSearch")]
    public class GlobalSearch : ScenarioItem
    {
        /// <summary>
        /// Caps both the group page and the item page, and sets the upper bound of MatchIndex, so
        /// valid indexes run 0 to 4.
        /// </summary>
        private const int RESULT_COUNT = 5;
        [TranslatableDescription("ScenarioItems_GlobalSearch_SearchMode")]
        public enum SearchModes
        {
            [TranslatableDescription("ScenarioItems_GlobalSearch_SearchMode_ExplicitSearchTerm")]
            ExplicitSearchTerm,
            [TranslatableDescription("ScenarioItems_GlobalSearch_SearchMode_RandomSearchTermsFromFile")]
            RandomSearchTermsFromFile
        }
        public override string Action { get { return "GlobalSearch"; } }

        /// <summary>
        /// SearchMode is left at its default, ExplicitSearchTerm, so a new item throws in
        /// GetSearchTerm until SearchTerm holds non-blank text.
        /// </summary>
        public GlobalSearch()
        {
            SearchTerm = string.Empty;
            MatchIndex = 0;
            MakeSelection = true;
        }

        [TranslatableDescription("ScenarioItems_GlobalSearch_SearchMode")]
        public SearchModes SearchMode { get; set; }
        [TranslatableDescription("ScenarioItems_GlobalSearch_Terms")]
        public string SearchTerm { get; set; }

        [GuiFlag("File")]
        [TranslatableDescription("ScenarioItems_GlobalSearch_SearchTermsFileName")]
        public string SearchTermsFileName { get; set; }
        [TranslatableDescription("ScenarioItems_GlobalSearch_FastTyper")]
        public bool FastTyper { get; set; }
        [TranslatableDescription("ScenarioItems_GlobalSearch_MakeSelection")]
        public bool MakeSelection { get; set; }
        [TranslatableDescription("ScenarioItems_GlobalSearch_MatchIndex")]
        public int MatchIndex { get; set; }

        public override async Task ExecuteAction(int itemNumber)
        {
            // The term is resolved before the start notification, so a missing term or unreadable
            // file throws before any action id exists.
            string mySearchTerm = GetSearchTerm();

            int actionId = DoNotifyStartAction(itemNumber, "", "", "");

            // Out-of-range indexes are logged as warnings and written back to the property, so the
            // clamp sticks for later runs: -3 becomes 0 and 7 becomes 4.
            if (MatchIndex < 0)
            {
                ScenarioLogger.LogError(State, string.Format("Illegal index defined for global search <{0}> changing to 0", MatchIndex), ScenarioLogger.ErrorLevel.WARNING, Action, actionId, "", "Search", "");
                MatchIndex = 0;
            }
            if (MatchIndex > RESULT_COUNT - 1)
            {
                ScenarioLogger.LogError(State, string.Format("Illegal index defined for global search <{0}> changing to {1}", MatchIndex, RESULT_COUNT - 1), ScenarioLogger.ErrorLevel.WARNING, Action, actionId, "", "Search", "");
                MatchIndex = RESULT_COUNT - 1;
            }

            // If the current-selection object holds at least one selection, the search is limited
            // to it; otherwise it runs on a cleared state.
            SearchContextType context =
                (await SessionObjects.GetOrCreateCurrentSelectionAsync(State).EnqueueTask(State).ConfigureAwait(false)).Selections.Any()
                    ? SearchContextType.CurrentSelections
                    : SearchContextType.Cleared;

            var searchOptions = new SearchCombinationOptions
            {
                Context = context,
                SearchFields = null
            };

            var searchPage = new SearchPage
            {
                Count = 4,
                GroupOptions = new[]
                {
                    new SearchGroupOptions
                    {
                        GroupType = SearchGroupType.GenericObjectsType,
                        Offset = 0,
                        Count = RESULT_COUNT
                    }
                },
                GroupItemOptions = new[]
                {
                    new SearchGroupItemOptions
                    {
                        GroupItemType = SearchGroupItemType.GenericObject,
                        Offset = 0,
                        Count = RESULT_COUNT
                    }
                }
            };

            // Splits on single spaces only, so "a  b" yields "a", "", "b"; the empty term is sent
            // as is in fast mode and adds no keystrokes in slow mode.
            var terms = mySearchTerm.Split(' ');

            Task<SearchSuggestionResult> finalSuggestTask = null;
            Task<SearchResult> finalResultTask = null;

            // Fast mode sends the complete term list once, as a single suggest and results
            // request.
            if (FastTyper)
            {
                finalSuggestTask = State.Doc.SearchSuggestAsync(searchOptions, terms).EnqueueTask(State);
                finalResultTask = State.Doc.SearchResultsAsync(searchOptions, terms, searchPage).EnqueueTask(State);
            }
            else
            {
                // Slow mode simulates typing. For "ab cd" it sends [a], [ab], [ab, c], [ab, cd],
                // pausing TYPER_DELAY after each pair, and the pause honours the session's
                // cancellation token. Only the last pair of tasks is kept for reading.
                List<string> finishedTerms = Enumerable.Empty<string>().ToList();
                foreach (var  term in terms)
                {
                    for (int currentSearchIndex = 1; currentSearchIndex <= term.Length; currentSearchIndex++)
                    {
                        var termList = new List<string>(finishedTerms) {term.Substring(0, currentSearchIndex)};

                        finalSuggestTask = State.Doc.SearchSuggestAsync(searchOptions, termList).EnqueueTask(State);
                        finalResultTask = State.Doc.SearchResultsAsync(searchOptions, termList, searchPage).EnqueueTask(State);
                        await Task.Delay(GlobalValues.TYPER_DELAY, State.CancellationToken);
                    }

                    finishedTerms.Add(term);
                }
            }
            // Drains every queued request, including the intermediate keystroke searches, before
            // the final tasks are awaited.
            await State.WaitAll();
            // Both tasks stay null only when nothing was sent, which happens in slow mode when
            // every term is empty.
            if (finalSuggestTask == null || finalResultTask == null)
            {
                throw new ScenarioException(@"Error searching for search terms<" + SearchTerm + ">");
            }

            var result = await finalResultTask;
            await finalSuggestTask;
            // Counts result groups, not individual matches.
            var resultCount = result.SearchGroupArray.ToList().Count;
            

            if (MakeSelection)
            {
                
                // Only file mode skips the selection when no groups came back; in explicit mode
                // the selection is still requested with zero results.
                if (SearchMode == SearchModes.RandomSearchTermsFromFile && resultCount == 0)
                {
                    ScenarioLogger.LogError(State, "No results for search term <" + mySearchTerm + ">, skipping selection", ScenarioLogger.ErrorLevel.WARNING, Action, actionId, "", "Search", "");
                }
                else
                {
                    // Selects using the full term list and the clamped MatchIndex; the queued call
                    // completes at the WaitAll below.
                    State.EnqueueTask(State.Doc.SelectAssociationsAsync(searchOptions, terms, MatchIndex, false));
                }
            }

            await State.WaitAll();

            // Notify end of execute
            DoNotifyEndAction(itemNumber, actionId, "", "", @"Used search term: <" + mySearchTerm.Replace("\t", "") + ">", "");
        }

        /// <summary>
        /// Explicit mode rejects null or blank text; file mode returns whatever line is drawn,
        /// blank lines included.
        /// </summary>
        private string GetSearchTerm()
        {
            switch (SearchMode)
            {
                case SearchModes.ExplicitSearchTerm:
                    if (string.IsNullOrWhiteSpace(SearchTerm))
                    {
                        throw new ScenarioException("Empty search terms for Global Search");
                    }
                    return SearchTerm;
                case SearchModes.RandomSearchTermsFromFile:
                    return SearchFile.GetInstance(SearchTermsFileName).GetSearchTerm(State);
            }

            throw new ScenarioException("Illegal search mode");
        }

        /// <summary>
        /// Holds one cached line array per file name, shared across items and sessions that use the
        /// same name.
        /// </summary>
        private class SearchFile
        {
            private static readonly Dictionary<string, SearchFile> _instances = new Dictionary<string, SearchFile>();
            private string[] _searchTermsFromFile;
            readonly string _searchTermsFileName = "";

            private SearchFile(string searchTermsFileName)
            {
                _searchTermsFileName = searchTermsFileName;
            }
            
            /// <summary>
            /// Synchronized on a static method locks on the type, so concurrent callers cannot both
            /// add the same key; a null name throws from the dictionary.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            public static SearchFile GetInstance(string searchTermsFileName)
            {
                if (_instances.ContainsKey(searchTermsFileName))
                {
                    return _instances[searchTermsFileName];
                }
                var instance = new SearchFile(searchTermsFileName);
                _instances.Add(searchTermsFileName, instance);
                return instance;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            public string GetSearchTerm(SessionState state)
            {
                // The file is read on first use only; later edits to it are not picked up by this
                // instance.
                if (_searchTermsFromFile == null)
                {
                    _searchTermsFromFile = File.ReadLines(_searchTermsFileName).ToArray();
                }
                // Next(n) returns 0 to n-1, so each line is equally likely; for an empty file
                // Next(0) returns 0 and the indexing throws.
                var index = state.Random.Next(_searchTermsFromFile.Length);
                return _searchTermsFromFile[index];
            }
        }
    }
}
