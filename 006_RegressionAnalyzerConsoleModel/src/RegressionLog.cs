/*
 * Parses a line-based regression log into a list of scenario markers and message entries, then
 * links each message to the response data it led to. The constructor reads the file.
 * ProcessObjects then runs two parallel passes: the first parses message content and records the
 * SheetList entry, and the second needs that work done before it fills in sheet titles and related
 * data. ScenarioEventList cuts out the run of message entries between scenario markers and, within
 * it, pairs messages by id and gathers responses by handle. ResolveDuplicates makes visible entry
 * names unique.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace RegressionAnalyzerConsole.Model
{
    public class RegressionLog : List<IRegressionLogEntry>
    {
        /// <summary>
        /// Entry named "SheetList". It is set in the first pass of ProcessObjects and read in the
        /// second pass by FindTitleForChangeSheet. It stays null if no such entry exists.
        /// </summary>
        private RegressionLogEntry _sheetList;

        public RegressionLog(string filename)
        {
            ReadLogEntries(filename);
        }

        private void ReadLogEntries(string filename)
        {
            // Keys seen so far, each a scenario id joined to its action, used to number repeats.
            var ids = new List<string>();
            using (var file = new StreamReader(filename))
            {
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    if (line.StartsWith("SCENARIODATA"))
                    {
                        var scenarioEventEntry = new ScenarioEventEntry();

                        // A SCENARIODATA line needs at least four ';'-separated fields (tag, id,
                        // action, details), or the indexing below throws.
                        var items = line.Split(new [] {';'});
                        var id = items[1];
                        var action = items[2];
                        var details = items[3];

                        // Repeated id+action pairs get a numbered id. A second "A" with action
                        // "Open" becomes "A(1)". A third tries "A", then "A(1)", and settles on
                        // "A(2)". The suffix is always built on the raw id, so suffixes never
                        // stack.
                        var suffix = 1;
                        while (ids.Contains(id + action))
                        {
                            id = string.Format("{0}({1})", items[1], suffix);
                            suffix++;
                        }

                        ids.Add(id + action);

                        scenarioEventEntry.Id = id;
                        scenarioEventEntry.Action = action;
                        scenarioEventEntry.Details = details;

                        Add(scenarioEventEntry);
                    }
                    else if (line.StartsWith("SENT"))
                    {
                        // Drops the prefix so the entry parses the same text as unmarked lines,
                        // and flags the entry as Sent.
                        var regressionLogEntry = new RegressionLogEntry(line.Substring("SENT".Length))
                        {
                            TransmissionType = RegressionLogEntry.TransmissionTypes.Sent
                        };

                        Add(regressionLogEntry);
                    }
                    else
                    {
                        // Any other line, blank ones included, becomes an entry with the default
                        // transmission type.
                        var regressionLogEntry = new RegressionLogEntry(line);
                        Add(regressionLogEntry);
                    }
                }
                file.Close();
            }
        }

        /// <summary>
        /// Log files from 1.5.0 and below have repeat data added after each call.
        /// If there are no Sent messages, we will assume this is a log file with the old style.
        /// </summary>
        /// <returns>True if all entries are not flagged as Sent (1.6.0), false otherwise (1.5.x)</returns>
        public bool HasNoSentMessages()
        {
            // Only message entries count, so an empty log or one holding only scenario markers
            // also returns true.
            return this.OfType<RegressionLogEntry>().All(entry => entry.TransmissionType != RegressionLogEntry.TransmissionTypes.Sent);
        }

        public bool HasScenarioData()
        {
            return this.OfType<ScenarioEventEntry>().Any();
        }

        public void ProcessObjects()
        {
            // Errors from both passes are gathered here, so one failing entry does not stop the
            // others. They are thrown together at the end.
            var exceptions = new ConcurrentQueue<Exception>();

            // First pass: parses the content of every non-Sent message entry and remembers the
            // SheetList entry. It completes before the second pass starts, which that pass relies
            // on for parsed content and _sheetList.
            Parallel.ForEach(this, (obj) =>
            {
                try
                {
                    var regressionLogEntry = obj as RegressionLogEntry;
                    if(regressionLogEntry == null)
                        return;
                    if (regressionLogEntry.TransmissionType == RegressionLogEntry.TransmissionTypes.Sent)
                        return;
                    regressionLogEntry.ProcessContent();
                    if(regressionLogEntry.Name == "SheetList")
                        _sheetList = regressionLogEntry;
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            });

            // Second pass: replaces ChangeSheet details with sheet titles, and attaches response
            // data to each visible message entry other than SheetList.
            Parallel.ForEach(this, (obj) =>
            {
                try
                {
                    var regressionLogEntry = obj as RegressionLogEntry;
                    var scenarioEventEntry = obj as ScenarioEventEntry;
                    if (scenarioEventEntry != null && scenarioEventEntry.Action == "ChangeSheet")
                        FindTitleForChangeSheet(scenarioEventEntry);

                    if (regressionLogEntry == null)
                        return;
                    if (!regressionLogEntry.Visible)
                        return;
                    if (regressionLogEntry.Name == "SheetList")
                        return;
                    FindRelatedData(regressionLogEntry);
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            });

            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// Looks up the sheet id held in Details among the SheetList items. On a match that has a
        /// title, it replaces Details with that title, and if several items match, the last one
        /// wins. A null _sheetList throws here, and the error ends up in the aggregated exceptions.
        /// </summary>
        private void FindTitleForChangeSheet(ScenarioEventEntry scenarioEventEntry)
        {
            var sheetId = scenarioEventEntry.Details;

            // Only the first list GetList returns for this property path is searched.
            var items = _sheetList.GetList(new List<string> { "result", "qLayout", "qAppObjectList", "qItems" }).FirstOrDefault();
            if (items == null)
                return;

            foreach (var item in items)
            {
                // A missing qInfo or qMeta object throws when its properties are read.
                var id = ((JObject)item["qInfo"]).Properties().Where(p => p.Name.Equals("qId")).Select(p => p.Value)
                    .FirstOrDefault()?.ToString();
                var title = ((JObject)item["qMeta"]).Properties().Where(p => p.Name.Equals("title")).Select(p => p.Value)
                    .FirstOrDefault()?.ToString();

                if (title != null && id != null && id == sheetId)
                    scenarioEventEntry.Details = title;
            }
        }

        /// <summary>
        /// Entries without an id in their parsed content are skipped. For the rest, a partner
        /// message with the same id in the same run supplies the handle, and every response tied to
        /// that handle is appended to this entry.
        /// </summary>
        private void FindRelatedData(RegressionLogEntry regressionLogEntry)
        {
            var index = IndexOf(regressionLogEntry);

            // Request
            var id = regressionLogEntry.ContentObject.Properties().Where(p => p.Name.Equals("id")).Select(p => p.Value).FirstOrDefault();
            
            if(id == null)
                return;

            // Limits the search to the unbroken run of message entries around this one, so ids and
            // handles from other scenarios cannot match.
            var scenarioEventList = new ScenarioEventList(this, index);

            var callingEntry = scenarioEventList.CallingEntry(regressionLogEntry);

            // A missing partner means the log does not have the layout this code expects, so the
            // whole ProcessObjects call fails.
            if (callingEntry == null)
                throw new Exception(
                    "These log files were produced by an older version of Garvovex Scalability Tools and are not compatible with this version.");

            // This is a position within the run, not within the whole log, which is what
            // DataByHandle expects.
            var callingEntryIndex = scenarioEventList.IndexOf(callingEntry);
            
            var handle = callingEntry.GetValue("handle");
            var allData = scenarioEventList.DataByHandle(handle, callingEntryIndex);

            if (allData.Count > 0)
                regressionLogEntry.AppendDataFrom(allData);
        }

        public void ResolveDuplicates()
        {
            // Counts how many visible entries have used each original name so far. The first keeps
            // its name, the second "Sheet" becomes "Sheet(1)", and the third becomes "Sheet(2)".
            // Hidden entries and scenario markers are neither renamed nor counted.
            var names = new Dictionary<string, int>();
            foreach (var obj in this)
            {
                var regressionLogEntry = obj as RegressionLogEntry;
                if (regressionLogEntry == null)
                    continue;
                if (!regressionLogEntry.Visible)
                    continue;

                var name = regressionLogEntry.Name;
                var newName = name;
                var index = names.ContainsKey(name) ? names[name] : 0;
                if (index != 0)
                {
                    newName = string.Format("{0}({1})", name, index);
                }
                names[name] = index + 1;
                regressionLogEntry.Name = newName;
            }
        }
    }

    /// <summary>
    /// Contiguous run of message entries, bounded by scenario markers or the ends of the log.
    /// </summary>
    class ScenarioEventList : List<RegressionLogEntry>
    {
        /// <summary>
        /// someIndexWithinScenario should point at a message entry. For the list [S, R, R, R, S]
        /// and index 2, the forward scan stops at 3 and the backward scan at 1, so the run holds
        /// items 1 through 3.
        /// </summary>
        public ScenarioEventList(IReadOnlyList<IRegressionLogEntry> list, int someIndexWithinScenario)
        {
            var startIndex = someIndexWithinScenario;
            var endIndex = someIndexWithinScenario;

            for (var i = someIndexWithinScenario; i < list.Count; i++)
            {
                if (!(list[i] is RegressionLogEntry))
                    break;
                endIndex = i;
            }

            for (var i = someIndexWithinScenario - 1; i >= 0; i--)
            {
                if (!(list[i] is RegressionLogEntry))
                    break;
                startIndex = i;
            }

            for (var i = startIndex; i <= endIndex; i++)
            {
                var entry = list[i] as RegressionLogEntry;
                Add(entry);
            }
        }

        /// <summary>
        /// A packet is valid when its parsed content has an id property. A null ContentObject
        /// counts as invalid.
        /// </summary>
        private static bool ValidPacket(RegressionLogEntry entry)
        {
            var id = entry.ContentObject?.Properties().Where(p => p.Name.Equals("id")).Select(p => p.Value).FirstOrDefault();
            return id != null;
        }

        /// <summary>
        /// Returns the first other entry, in run order, that is valid, has a handle and shares
        /// myEntry's id, or null if there is none.
        /// </summary>
        public RegressionLogEntry CallingEntry(RegressionLogEntry myEntry)
        {
            // Request
            var id = myEntry.GetValue("id");
            var result = this.Where((entry) => ValidPacket(entry) && entry.GetValue("handle") != null && entry.GetValue("id") == id).
                FirstOrDefault((obj) => obj != myEntry);

            return result;
        }

        /// <summary>
        /// Gets all of the data associated with a handle
        /// </summary>
        /// <param name="handle">The same of the scenarioEvent that spawned the data</param>
        /// <param name="index"></param>
        /// <returns>A list of RegressionLogEntries that contain the data from the scenarioEvent</returns>
        public List<RegressionLogEntry> DataByHandle(string handle, int index)
        {
            // index must be the calling entry's position in this run.
            var regressionLogEntry = this[index];

            var data = new List<RegressionLogEntry>();

            // For each message on the handle, takes the first Received entry in the run with the
            // same id. Messages with no Received answer add nothing.
            foreach (var entry in RequestsByHandle(handle, index, regressionLogEntry))
            {
                var requestId = entry.GetValue("id");

                var result = this.Where((entry2) => ((ValidPacket(entry2)) && (entry2.GetValue("id") == requestId) && (entry2.TransmissionType == RegressionLogEntry.TransmissionTypes.Received))).
                    FirstOrDefault();

                if (result != null)
                    data.Add(result);
            }

            // Ids must parse as integers or the sort throws. The sort puts responses in ascending
            // id order, for example 7, 12, 30, whatever order the scans found them in.
            data.Sort((a, b) => int.Parse(a.GetValue("id")) - int.Parse(b.GetValue("id")));

            return data;
        }

        /// <summary>
        /// Collects valid entries carrying the handle, scanning forward from after startIndex and
        /// backward from before it. Each scan stops, without collecting it, at the first entry that
        /// has the calling entry's method on the same handle, which bounds the data to this call.
        /// Results come out as forward hits, then the caller, then backward hits nearest first.
        /// </summary>
        private IEnumerable<RegressionLogEntry> RequestsByHandle(dynamic handle, int startIndex, RegressionLogEntry callingEntry)
        {
            var results = new List<RegressionLogEntry>();
            var method = callingEntry.GetValue("method");

            for (var current = startIndex + 1; current < Count; current++)
            {
                var entry = this[current];
                if ((entry.GetValue("method") == method) && (entry.GetValue("handle") == handle))
                    break;
                if ((ValidPacket(entry)) && (entry.GetValue("handle") == handle))
                {
                    results.Add(entry);
                }  
            }

            results.Add(callingEntry);

            for (var current = startIndex - 1; current >= 0; current--)
            {
                var entry = this[current];
                if ((entry.GetValue("method") == method) && (entry.GetValue("handle") == handle))
                    break;
                if ((ValidPacket(entry)) && (entry.GetValue("handle") == handle))
                {
                    results.Add(entry);
                }
            }

            return results;
        }
    }
}
