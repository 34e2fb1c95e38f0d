/*
 * Keeps trace messages in memory, each with index references into a shared identity table. insert
 * turns the subject and object identities into table indexes, gives those indexes to the message,
 * and then stores its saved bytes with the timestamp and action. query filters the entries, skips
 * some, and packs the rest into a blob that is limited by size. resolveIdentity turns an index
 * back into its identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TELSAVEL.DM.DMS;
using Tormeno.Net.Service.Trace.Entities;

namespace DmsServer.Stores
{
    /// <summary>
    /// The trace store (iTraceStore) in memory: an identity table (subject and object devices, each
    /// kept once, indexed from 0) and the received trace messages saved with their identity
    /// indexes. A query filters by time, subject, object and global action, and returns as many
    /// saved messages as fit in cMaxBlobSize bytes, each as one length byte and the message bytes.
    /// </summary>
    public class TraceStore : iTraceStore
    {
        /// <summary>
        /// This is the upper limit on the blob's total size, counting each one-byte length prefix.
        /// </summary>
        public const int cMaxBlobSize = 200;

        private class Entry
        {
            public DateTime Timestamp;
            public ushort? Subject;
            public ushort? Object;
            public ushort? ActionGroup;
            public byte? ActionID;
            public byte[] Data;
        }

        private readonly List<Identity> identities = new List<Identity>();
        private readonly List<Entry> entries = new List<Entry>();

        public IReadOnlyList<Identity> Identities => identities;

        public int Count => entries.Count;

        /// <summary>
        /// The index is returned whether or not it exists; the completer gets false and null when
        /// the index is past the end of the table.
        /// </summary>
        public ushort resolveIdentity(ushort id_inx, Action<bool, ushort, Identity> completer)
        {
            if (id_inx < identities.Count)
                completer(true, id_inx, identities[id_inx]);
            else
                completer(false, id_inx, null);
            return id_inx;
        }

        public void insert(DmsTraceStoreMessage msg)
        {
            var subj = indexOf(msg.getSubjectIdentity());
            var obj = indexOf(msg.getObjectIdentity());
            // Indexes are assigned before save is called.
            msg.assignIdentityIndex(subj, obj);

            var e = new Entry { Timestamp = msg.Message.Timestamp, Subject = subj, Object = obj, Data = msg.save() };
            // Action group and ID are filled in only when the message's action is a
            // GlobalActionField with a description; otherwise the entry does not match any action
            // filter.
            var action = (msg.Message.Message.Action as GlobalActionField)?.Action?.Description;
            if (action != null)
            {
                e.ActionGroup = (ushort)action.Service.ID;
                e.ActionID = (byte)action.ID;
            }
            entries.Add(e);
        }

        public void query(TraceQuery query, uint skip, Action<bool, uint, uint, uint, byte[]> completer)
        {
            var filtered = entries.Where(e => match(query, e)).ToList();
            var blob = new MemoryStream();
            foreach (var e in filtered.Skip((int)Math.Min(skip, int.MaxValue)))
            {
                // Packing stops at the first entry that is longer than 255 bytes or would overflow
                // the blob, even if later entries would fit. With 60-byte messages, each takes 61
                // bytes: three make 183, and a fourth would reach 244, so three are returned.
                if (e.Data.Length > byte.MaxValue || blob.Length + 1 + e.Data.Length > cMaxBlobSize)
                    break;
                blob.WriteByte((byte)e.Data.Length);
                blob.Write(e.Data, 0, e.Data.Length);
            }
            completer(true, (uint)entries.Count, (uint)filtered.Count, Math.Min(skip, (uint)filtered.Count), blob.ToArray());
        }

        public void clear()
        {
            entries.Clear();
            identities.Clear();
        }

        private ushort? indexOf(Identity id)
        {
            if (id == null)
                return null;
            // Identities are matched on vid, cid and sn. A non-null infra_title on a repeat
            // identity replaces the stored one.
            int inx = identities.FindIndex(i => i.vid == id.vid && i.cid == id.cid && i.sn == id.sn);
            if (inx < 0)
            {
                identities.Add(id);
                inx = identities.Count - 1;
            }
            else if (id.infra_title != null)
            {
                identities[inx].infra_title = id.infra_title;
            }
            return (ushort)inx;
        }

        private static bool match(TraceQuery q, Entry e)
        {
            if (q == null)
                return true;
            if (q.TimeMin.HasValue && e.Timestamp < q.TimeMin.Value) return false;
            if (q.TimeMax.HasValue && e.Timestamp > q.TimeMax.Value) return false;
            // Filters compare nullable values, so an entry with no subject or object never matches
            // a query that sets that field.
            if (q.Subject.HasValue && e.Subject != q.Subject) return false;
            if (q.Object.HasValue && e.Object != q.Object) return false;
            if (q.ActionGroup.HasValue && e.ActionGroup != q.ActionGroup) return false;
            if (q.ActionID.HasValue && e.ActionID != q.ActionID) return false;
            return true;
        }
    }
}
