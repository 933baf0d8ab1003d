/*
 * Performs a listbox search the way a user types it, one character at a time, and then accepts or
 * aborts the result. ExecuteAction finds the target listbox, either a session listbox for a named
 * field or dimension or an existing sheet object looked up by Name. It passes that listbox to
 * DoSearch, which enters selection mode, searches every prefix of SearchTerm, reads the layout to
 * see whether anything matched, and ends selections. Calls go through State's task queue; WaitAll
 * marks where queued work must finish, and the last one comes before the end notification.
 */
namespace SDKExerciserService.Driver.Workers.ScenarioItems
{
  using Common;
  using System;
  using Qlik.Engine;
  using Exceptions;
  using Extensions;
  using Logging;
  using System.Linq;
  using Qlik.Sense.Client;
  using System.Threading.Tasks;
  using Qlik.Sense.Client.Visualizations;

  public struct ObjectInfo
  {
    public ObjectInfo(string objectId, string type, string title)
    {
      ObjectId = objectId;
      Type = type;
      Title = title;
    }

    /// <summary>
    /// Type is taken from "visualization", falling back to "type" and then "Unknown"; a missing
    /// title also becomes "Unknown".
    /// </summary>
    public ObjectInfo(string objectId, AbstractStructure layout)
      : this(objectId,
        layout.Get("visualization", layout.Get("type", "Unknown")),
        layout.Get("title", "Unknown"))
    {
    }

    public string ObjectId { get; }
    public string Type { get; }
    public string Title { get; }
  }

  [TranslatableDescription("ScenarioItems_ObjectSearch")]
  public class ObjectSearch : ScenarioItem
  {
    public override string Action => GetType().Name;

    [TranslatableDescription("ScenarioItems_ObjectSearch_Id")]
    public string Name { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_Field")]
    public string Field { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_SearchTerm")]
    public string SearchTerm { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_ObjectType")]
    public ObjectTypeEnum ObjectType { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_ApplySelections")]
    public bool ApplySelections { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_ErrorOnEmpty")]
    public bool ErrorOnEmpty { get; set; }

    [TranslatableDescription("ScenarioItems_ObjectSearch_ObjectType")]
    public enum ObjectTypeEnum
    {
      [TranslatableDescription("ScenarioItems_ObjectSearch_ObjectType_Field")]
      Field,
      [TranslatableDescription("ScenarioItems_ObjectSearch_ObjectType_Listbox")]
      Listbox,
    }

    /// <summary>
    /// Defaults search a field, accept the selection on a hit and log an error when nothing
    /// matches.
    /// </summary>
    public ObjectSearch()
    {
      Name = string.Empty;
      Field = string.Empty;
      SearchTerm = string.Empty;
      ObjectType = ObjectTypeEnum.Field;
      ApplySelections = true;
      ErrorOnEmpty = true;
    }

    public override async Task ExecuteAction(int itemNumber)
    {
      var actionId = DoNotifyStartAction(itemNumber);

      switch (ObjectType)
      {
        case ObjectTypeEnum.Field:
          if (string.IsNullOrWhiteSpace(Field))
          {
            throw new ScenarioException("No field name defined for ObjectSearch in field");
          }
          // Both list requests start here, before either is awaited, so they run together.
          var fieldListTask = SessionObjects.GetOrCreateFieldListAsync(State).EnqueueTask(State).ConfigureAwait(false);
          var dimensionListTask = SessionObjects.GetOrCreateDimensionListAsync(State).EnqueueTask(State).ConfigureAwait(false);

          var fieldList = (await (await fieldListTask)
            .GetLayoutAsync().EnqueueTask(State).ConfigureAwait(false)).FieldList;
          // Matching is exact and case-sensitive; a field name wins over a dimension with the same
          // title.
          var isField = fieldList.Items.Any(field => field.Name.Equals(Field));

          var dimensionList = (await (await dimensionListTask)
              .GetLayoutAsync().EnqueueTask(State).ConfigureAwait(false)).DimensionList;
          // A name that is neither a field nor a dimension title is rejected before any listbox is
          // created.
          if (!isField && (dimensionList.Items.FirstOrDefault(dc => dc.Data.Title.Equals(Field)) == null))
          {
            throw new ScenarioException($"Field<{Field}> is not a searchable field");
          }

          if (dimensionList.Items.Any())
          {
            // At most seven listboxes are created, e.g. indices 0 to 6 when the app has ten
            // dimensions; fields are used only when there are no dimensions.
            for (var i = 0; i < 7 && i < dimensionList.Items.Count(); i++)
            {
              var item = dimensionList.Items.ElementAt(i);
              State.EnqueueTask(SessionObjects.GetOrCreateDimensionSessionListboxAsync(State, item.Info.Id));
            }
          }
          else
          {
            for (var i = 0; i < 7 && i < fieldList.Items.Count(); i++)
            {
              State.EnqueueTask(SessionObjects.GetOrCreateFieldListboxAsync(State, fieldList.Items.ElementAt(i).Name));
            }
          }
          await State.WaitAll();
          // For a dimension, First cannot fail here because the earlier check proved a title
          // matches.
          var listbox = isField
            ? await SessionObjects.GetOrCreateFieldListboxAsync(State, Field).EnqueueTask(State).ConfigureAwait(false)
            : await SessionObjects.GetOrCreateDimensionSessionListboxAsync(State, dimensionList.Items.First(dc => dc.Data.Title.Equals(Field)).Info.Id).EnqueueTask(State).ConfigureAwait(false);

          if (listbox == null)
          {
            throw new ScenarioException($"Failed to get searchable object for field<{Field}>");
          }

          await DoSearch(st => listbox.SearchForAsync(st), listbox, actionId);
          break;
        case ObjectTypeEnum.Listbox:
          // An entry whose value is not an IListbox leaves listbox2 null and raises the exception
          // below.
          var listbox2 = State.SheetObjects.FirstOrDefault(o => o.Key.Equals(Name)).Value as IListbox;
          if (listbox2 == null)
          {
            throw new ScenarioException($"Listbox<{Name}> not found among sheet objects");
          }
          await DoSearch(s => listbox2.SearchForAsync(s), listbox2, actionId);
          break;
        default:
          throw new NotImplementedException($"Object type {ObjectType} not yet supported");
      }
      // This wait also covers the EndSelections call DoSearch leaves queued, so the end
      // notification follows it.
      await State.WaitAll();
      DoNotifyEndAction(itemNumber, actionId);
    }

    private async Task DoSearch(Func<string, Task<bool>> doSearch, IListbox listbox, int actionId)
    {
      // Awaited first so every search below runs inside selection mode.
      await listbox.BeginSelectionsAsync().EnqueueTask(State);
      // For SearchTerm "abc" this searches "a", "ab", then "abc", with TYPER_DELAY before each
      // prefix after the first. An empty term issues no search at all.
      for (var i = 1; i <= SearchTerm.Length; i++)
      {
        var searchfor = SearchTerm.Substring(0, i);
        if (i != 1)
        {
          await Task.Delay(GlobalValues.TYPER_DELAY);
        }
        if (i == SearchTerm.Length)
        {
          // Only the full term is awaited and checked; a false result throws with the term and
          // target in the message.
          var rc = await doSearch(searchfor).EnqueueTask(State).ConfigureAwait(false);
          if (!rc)
          {
            throw new ScenarioException($"Search failed term<{SearchTerm}> Field<{Field}> Id<{Name}> ObjectType<{ObjectType}> Current search<{searchfor}>");
          }
        }
        else
        {
          // Shorter prefixes are queued without waiting, as typed keystrokes would be.
          State.EnqueueTask(doSearch(searchfor));
        }
      }

      var layout = (ListboxLayout)await State.GetLayoutAndUpdateDataAsync(listbox).ConfigureAwait(false);
      // The wait also drains the prefix searches still queued.
      await State.WaitAll();

      // A Cardinal above zero is taken as the search having found values.
      if (layout.ListObject.DimensionInfo.Cardinal > 0)
      {
        // protect: true is passed when accepting; ApplySelections false discards the hits instead.
        State.EnqueueTask(ApplySelections
          ? listbox.AcceptSearchAsync(protect: true)
          : listbox.AbortSearchAsync());
      }
      else
      {
        // The search is aborted on no hits, and the error is logged only when ErrorOnEmpty is set.
        State.EnqueueTask(listbox.AbortSearchAsync());
        if (ErrorOnEmpty)
        {
          ScenarioLogger.LogError(State,
            $"No search result found. term<{SearchTerm}> Field<{Field}> Id<{Name}> ObjectType<{ObjectType}>",
            ScenarioLogger.ErrorLevel.ERROR, Action, actionId, objectType: "listbox");
        }
      }
      await State.WaitAll();

      // Queued rather than awaited; the caller's WaitAll finishes it.
      State.EnqueueTask(listbox.EndSelectionsAsync(accept: true));
    }
  }
}
