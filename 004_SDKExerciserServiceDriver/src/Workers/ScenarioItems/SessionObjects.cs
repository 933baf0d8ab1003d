/*
 * Caches the session objects a client creates for each open App. Each key, whether a list name,
 * "Field:" plus a field or "Dimension:" plus a dimension, is created on the engine once, and every
 * later caller awaits the same task. The cache is a ConditionalWeakTable keyed by the App object,
 * so its entries go away once that App is no longer referenced, and a newly opened App starts
 * empty. The current selection and the bookmark list are not kept in this cache.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Qlik.Engine;
using Qlik.Sense.Client;
using Qlik.Sense.Client.Visualizations;

namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
    /// <summary>
    /// The session objects a client keeps in its open app (field and dimension lists, listboxes
    /// for searching), created on first use and reused while the app stays open, and the lists it
    /// reads (current selections, bookmarks).
    /// </summary>
    public static class SessionObjects
    {
        /// <summary>
        /// Each App gets a ConcurrentDictionary, so several tasks of one session can ask for the
        /// same key at once.
        /// </summary>
        private static readonly ConditionalWeakTable<App, ConcurrentDictionary<string, Task<GenericObject>>> Created =
            new ConditionalWeakTable<App, ConcurrentDictionary<string, Task<GenericObject>>>();

        private static async Task<T> GetOrCreateAsync<T>(SessionState state, string key, System.Func<Task<T>> create) where T : GenericObject
        {
            var created = Created.GetOrCreateValue(state.Doc);
            // Under a race GetOrAdd may run the factory more than once, but all callers get the
            // one stored task. A creation that fails stays stored as a faulted task, so later
            // calls for that key rethrow it.
            return (T)await created.GetOrAdd(key, k => CreateAsync(create)).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns the typed task into a Task&lt;GenericObject&gt;, so objects of any GenericObject
        /// subtype fit in one dictionary.
        /// </summary>
        private static async Task<GenericObject> CreateAsync<T>(System.Func<Task<T>> create) where T : GenericObject
        {
            return await create().ConfigureAwait(false);
        }

        public static Task<CurrentSelection> GetOrCreateCurrentSelectionAsync(SessionState state)
        {
            return state.Doc.GetCurrentSelectionAsync();
        }

        public static Task<FieldList> GetOrCreateFieldListAsync(SessionState state)
        {
            return GetOrCreateAsync(state, "FieldList", () => state.Doc.GetFieldListAsync());
        }

        public static Task<DimensionList> GetOrCreateDimensionListAsync(SessionState state)
        {
            return GetOrCreateAsync(state, "DimensionList", () => state.Doc.GetDimensionListAsync());
        }

        /// <summary>
        /// A session listbox on the field.
        /// </summary>
        public static Task<Listbox> GetOrCreateFieldListboxAsync(SessionState state, string field)
        {
            // The same field always maps to the same listbox while the App is alive.
            return GetOrCreateAsync(state, "Field:" + field, () => state.Doc.CreateGenericSessionObjectAsync(new ListboxProperties
            {
                ListObjectDef = new ListObjectDef { Def = new NxInlineDimensionDef { FieldDefs = new[] { field } } }
            }));
        }

        /// <summary>
        /// A session listbox on the library dimension with the given id or title.
        /// </summary>
        public static Task<Listbox> GetOrCreateDimensionSessionListboxAsync(SessionState state, string dimension)
        {
            return GetOrCreateAsync(state, "Dimension:" + dimension, async () =>
            {
                // The lookup runs inside the creation, so it happens only on the first request for
                // this key.
                var dimensions = (await (await GetOrCreateDimensionListAsync(state).ConfigureAwait(false)).GetLayoutAsync().ConfigureAwait(false)).DimensionList.Items;
                // A match on id or title gives the library id; with no match the given text is
                // used as the id. Example: asked for "Region" where a dimension titled Region has
                // id abc, the listbox gets LibraryId abc and is cached under "Dimension:Region", a
                // separate entry from "Dimension:abc".
                var id = System.Linq.Enumerable.FirstOrDefault(dimensions, d => d.Info.Id == dimension || d.Data.Title == dimension)?.Info.Id ?? dimension;
                return await state.Doc.CreateGenericSessionObjectAsync(new ListboxProperties { ListObjectDef = new ListObjectDef { LibraryId = id } }).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Not cached despite its name: each call requests a bookmark list object and reads its
        /// layout.
        /// </summary>
        public static async Task<NxContainerEntryList> CreateBookmarkListAsync(SessionState state)
        {
            var bookmarkList = await state.Doc.GetBookmarkListAsync().ConfigureAwait(false);
            return (await bookmarkList.GetLayoutAsync().ConfigureAwait(false)).BookmarkList;
        }
    }
}
