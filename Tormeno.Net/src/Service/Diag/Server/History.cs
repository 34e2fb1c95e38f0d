using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.Diag.Server
{
   /// <summary>
   /// Ring of the addresses of changed causes, with commits: a commit marks the current end, and
   /// pull gives every address pushed since a commit. A commit is kept while the addresses after
   /// it are still in the ring.
   /// </summary>
   public class History
   {
      private readonly UInt16[] ring;
      private long pushed;
      private UInt16 last_commit;
      private readonly Dictionary<UInt16, long> commits = new Dictionary<UInt16, long>();

      public History(int capacity)
      {
         ring = new UInt16[Math.Max(1, capacity)];
      }

      public int Capacity { get { return ring.Length; } }

      public int CommitCount { get; private set; }

      public void push(UInt16 address)
      {
         ring[pushed % ring.Length] = address;
         pushed++;
      }

      /// <summary>
      /// Ids run 1..65535 and wrap; 0 is never given.
      /// </summary>
      public UInt16 commit()
      {
         last_commit = (UInt16)(last_commit == UInt16.MaxValue ? 1 : last_commit + 1);
         commits[last_commit] = pushed;
         CommitCount++;
         var stale = new List<UInt16>();
         foreach (var kv in commits)
            if (pushed - kv.Value > ring.Length) stale.Add(kv.Key);
         foreach (var k in stale) commits.Remove(k);
         return last_commit;
      }

      public bool hasCommit(UInt16 id)
      {
         long pos;
         return commits.TryGetValue(id, out pos) && pushed - pos <= ring.Length;
      }

      /// <summary>
      /// Copies the addresses pushed since the commit (oldest first, at most max) and gives their
      /// count; 0 for an unknown commit.
      /// </summary>
      public UInt32 pull(UInt16 commit_id, UInt16[] dst, UInt32 max)
      {
         if (!hasCommit(commit_id)) return 0;
         long from = commits[commit_id];
         UInt32 n = 0;
         for (long p = from; p < pushed && n < max && n < dst.Length; p++)
            dst[n++] = ring[p % ring.Length];
         return n;
      }
   }
}
