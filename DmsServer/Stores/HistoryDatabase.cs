/*
 * Keeps DM history records in a list loaded from and appended to an optional text file. The
 * constructor reads the file line by line and drops lines that do not parse. insert adds a record
 * to memory and appends one formatted line to the file. query filters the whole list, slices one
 * page from it and reports the counts to the completer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using TELSAVEL.DM.DMS;
using Tormeno.Net.Service.DM;

namespace DmsServer.Stores
{
    /// <summary>
    /// The history of DM events (iHistoryDatabase) in memory, appended to a text file one record a
    /// line when a path is given. A query is the client's HistoryQueryVer1 as JSON (Begin, End,
    /// TextSearch, each optional): records from Begin to End whose text (HistoryRecord's ToString)
    /// contains TextSearch, any case; an empty query takes all. Results keep the order of insertion.
    /// </summary>
    public class HistoryDatabase : iHistoryDatabase
    {
        private readonly List<HistoryRecord> records = new List<HistoryRecord>();

        /// <summary>
        /// Each line goes through tryParse, so a malformed line is skipped instead of stopping the
        /// load.
        /// </summary>
        public HistoryDatabase(string path = null)
        {
            Path = path;
            if (Path != null && File.Exists(Path))
            {
                foreach (var line in File.ReadAllLines(Path))
                {
                    HistoryRecord rec;
                    if (tryParse(line, out rec))
                        records.Add(rec);
                }
            }
        }

        public string Path { get; }

        public IReadOnlyList<HistoryRecord> Records => records;

        /// <summary>
        /// The line is appended immediately, so the file grows in the same order as the list.
        /// </summary>
        public void insert(HistoryRecord rec)
        {
            records.Add(rec);
            if (Path != null)
                File.AppendAllLines(Path, new[] { format(rec) });
        }

        public void query(string query, uint skip, int take, Action<bool, iHistoryQueryResult> completer)
        {
            // System.Text.Json matches property names by exact case by default, so the JSON keys
            // must be written Begin, End and TextSearch. Both time bounds are inclusive.
            var q = string.IsNullOrEmpty(query) ? new Query() : JsonSerializer.Deserialize<Query>(query);
            var filtered = records.Where(r => (q.Begin == null || r.Timestamp >= q.Begin) && (q.End == null || r.Timestamp <= q.End)
                && (string.IsNullOrEmpty(q.TextSearch) || r.ToString().IndexOf(q.TextSearch, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            // skip is capped at int.MaxValue for Skip, and a negative take is treated as 0. With
            // 10 filtered records, skip 8 and take 5 give 2 records, SkipedCount 8 and TakedCount
            // 2. Skip 15 gives SkipedCount 10 and TakedCount 0.
            var page = filtered.Skip((int)Math.Min(skip, int.MaxValue)).Take(Math.Max(take, 0)).ToList();
            completer(true, new Result
            {
                Records = page,
                AllRecordsCount = (uint)records.Count,
                FilteredCount = (uint)filtered.Count,
                SkipedCount = Math.Min(skip, (uint)filtered.Count),
                TakedCount = (uint)page.Count,
            });
        }

        /// <summary>
        /// Deleting the file matters: otherwise the next start would load the cleared records
        /// again.
        /// </summary>
        public void clear()
        {
            records.Clear();
            if (Path != null && File.Exists(Path))
                File.Delete(Path);
        }

        private class Query
        {
            public DateTime? Begin { get; set; }
            public DateTime? End { get; set; }
            public string TextSearch { get; set; }
        }

        private class Result : iHistoryQueryResult
        {
            public IEnumerable<HistoryRecord> Records { get; set; }
            public uint AllRecordsCount { get; set; }
            public uint FilteredCount { get; set; }
            public uint SkipedCount { get; set; }
            public uint TakedCount { get; set; }
        }

        // ticks;trace id;object handle;trouble (or empty);rating (or empty)
        private static string format(HistoryRecord r)
        {
            // Trouble and Rating are written as empty fields when they are unset, so every line
            // has exactly five fields.
            return string.Join(";",
                r.Timestamp.Ticks.ToString(CultureInfo.InvariantCulture),
                ((int)r.TraceID).ToString(CultureInfo.InvariantCulture),
                r.ObjectHandle.ToString(CultureInfo.InvariantCulture),
                r.Trouble.HasValue ? ((int)r.Trouble.Value).ToString(CultureInfo.InvariantCulture) : "",
                r.Rating.HasValue ? ((int)r.Rating.Value).ToString(CultureInfo.InvariantCulture) : "");
        }

        private static bool tryParse(string line, out HistoryRecord rec)
        {
            rec = default(HistoryRecord);
            var f = line.Split(';');
            long ticks;
            int id, handle;
            // Only the first three fields are required to be numbers. An empty or non-numeric
            // fourth or fifth field leaves Trouble or Rating unset instead of rejecting the line.
            if (f.Length != 5
                || !long.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
                || !int.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                || !int.TryParse(f[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out handle))
                return false;
            rec = new HistoryRecord((eTraceID)id, handle, new DateTime(ticks));
            int v;
            if (int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                rec.Trouble = (eTroubleIDExt)v;
            if (int.TryParse(f[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
                rec.Rating = (DMRating.eDMRating)v;
            return true;
        }
    }
}
