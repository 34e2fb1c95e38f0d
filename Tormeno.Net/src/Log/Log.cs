/*
 * Log nodes form a tree through Parent, and a written message travels upward by bubbling, with
 * each node applying its own type filter. DupAssasinLogNode wraps another node and shares its
 * Name, Parent and Filter. It suppresses a message whose hash was already let through within
 * DeduplicationTime, using a bounded history that tick ages out. LogSystem turns each accepted
 * message into a Message whose sender is a slash-joined path of node names plus the sender text.
 * It keeps these in a fixed-capacity queue that recycles the oldest entry, raises onMessage, and
 * forwards the message to its own parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Log {

    /// <summary>
    /// Time is known only through tick(dt): timestamp is the sum of all dt, in the same units as
    /// DeduplicationTime.
    /// </summary>
    public class DupAssasinLogNode : iLogNode, iSyncObject {
        /// <summary>
        /// History pruning runs at most once per 1000 units of accumulated dt.
        /// </summary>
        private const int cUpdateTime = 1000;

        private class Record {
            public ulong Hash;
            public long Timestamp;
        }

        /// <summary>
        /// Unordered: tick removes a record by moving the last record into its slot.
        /// </summary>
        private readonly List<Record> history;
        private int timer;
        private long timestamp;


        public DupAssasinLogNode(iLogNode host, int history_size = 10) {
            Host = host;
            DeduplicationTime = 10000;
            HistorySize = history_size;
            this.history = new List<Record>(HistorySize);
        }

        public iLogNode Host { get; set; }
        public int DeduplicationTime { get; set; }
        public int HistorySize { get; set; }


        /// <summary>
        /// Example: timer 900 plus dt 250 gives 1150, so pruning runs and 150 carries over, which
        /// keeps the cadence from drifting. A removed slot is refilled with the last record. For i
        /// above 0 the step back makes the loop revisit slot i.
        /// </summary>
        public void tick(int dt) {
            timestamp += dt;
            timer += dt;
            if (timer < cUpdateTime)
                return;
            timer -= cUpdateTime;

            var macro_dedup_interval = timestamp - DeduplicationTime;
            for (var i = 0; i < history.Count; i++) {
                if (history[i].Timestamp < macro_dedup_interval) {
                    history[i] = history[history.Count - 1];
                    history.RemoveAt(history.Count - 1);
                    if (i > 0)
                        i--;
                }
            }
        }

        /// <summary>
        /// The sender hash fills the low bits, the text hash is shifted into the upper 32 bits, and
        /// the type is added. A null sender counts as 0, and text must not be null.
        /// </summary>
        private ulong getHash(object sender, eLogType type, string text) {
            return ((ulong)(sender?.GetHashCode() ?? 0)) + (((ulong)text.GetHashCode()) << 32) + ((ulong)type);
        }

        /// <summary>
        /// Returns true when the message should pass. The scan goes from the last index down and
        /// remembers the record with the smallest timestamp as the eviction victim. Example with
        /// DeduplicationTime 10000: a hash seen at 2000 is suppressed at 9000, because 7000 is not
        /// over 10000. It passes at 13000, and its timestamp becomes 13000. An unseen hash is
        /// appended while the history is below HistorySize; otherwise it replaces the oldest
        /// record.
        /// </summary>
        private bool dedup(ulong hash) {

            int worst_item_inx = -1;
            long worst_item_timestamp = long.MaxValue;

            for (var i = history.Count - 1; i >= 0; i--) {
                var item = history[i];

                if (item.Timestamp < worst_item_timestamp) {
                    worst_item_inx = i;
                    worst_item_timestamp = item.Timestamp;
                }

                if (item.Hash == hash) {
                    if (timestamp - item.Timestamp > DeduplicationTime) {
                        item.Timestamp = timestamp;
                        return true;
                    }
                    return false;
                }
            }

            var new_rec = new Record { Hash = hash, Timestamp = timestamp };

            if (history.Count < HistorySize)
                history.Add(new_rec);
            else
                history[worst_item_inx] = new_rec;

            return true;
        }



        /// <summary>
        /// These delegate to Host, so the wrapper and the wrapped node share one name, parent and
        /// filter.
        /// </summary>
        public string Name { get { return Host.Name; } set { Host.Name = value; } }
        public iLogNode Parent { get { return Host.Parent; } set { Host.Parent = value; } }
        public eLogType Filter { get { return Host.Filter; } set { Host.Filter = value; } }

        /// <summary>
        /// Child loggers hang off the wrapper, so their messages pass through dedup before reaching
        /// the parent.
        /// </summary>
        public iLogNode createLogger(string name) { return new LogNode(this, name); }

        /// <summary>
        /// Nothing is stored here. With no parent the message is dropped, and otherwise it goes on
        /// to the parent with this node as source.
        /// </summary>
        public void write(object sender, eLogType type, string text) {
            if (Parent == null)
                return;

            if (!Filter.HasFlag(type))
                return;

            if (!dedup(getHash(sender, type, text)))
                return;

            Parent.bubbling(this, sender, type, text);
        }

        /// <summary>
        /// Forwards with the original source intact, after the same parent, filter and dedup checks
        /// as write.
        /// </summary>
        public void bubbling(iLogNode source, object sender, eLogType type, string text) {
            if (Parent == null)
                return;

            if (!Filter.HasFlag(type))
                return;

            if (!dedup(getHash(sender,type,text)))
                return;

            Parent.bubbling(source,sender,type,text);
        }

    }

    public class LogSystem : iLogNode {
        public class Message {
            public eLogType type;
            public string sender;
            public string text;
            public Message(eLogType t, string s, string txt) {
                type = t; sender = s; text = txt;
            }

        }

        public event LogListener onMessage;

        /// <summary>
        /// Bounded by capacity: once full, push reuses the oldest Message object instead of
        /// allocating.
        /// </summary>
        private Queue<Message> history = null;
        private int capacity;
        /// <summary>
        /// Shared builder, cleared at the start of every push.
        /// </summary>
        private StringBuilder sb = new StringBuilder(1024);
        private iLogNode parent;
        public LogSystem(string name, int history_depth = 256) {
            Name = name;
            history = new Queue<Message>(history_depth);
            capacity = history_depth;
            parent = null;
            Filter = eLogType.Trace | eLogType.Info | eLogType.Warn | eLogType.Error;
        }

        public int HistoryLength { get { return history.Count; } }
        /// <summary>
        /// Consumes the oldest stored message; null when none remain.
        /// </summary>
        public Message getMessage() {
            if (history.Count == 0)
                return null;
            return history.Dequeue();
        }

        /// <summary>
        /// Recurses to the root first, so the names come out root-to-leaf. Example: root "sys",
        /// child "net", source "Dir:1" gives "sys/net/Dir:1/".
        /// </summary>
        private void path_builder(iLogNode node) {
            if (node.Parent != null)
                path_builder(node.Parent);
            sb.Append(node.Name);
            sb.Append('/');
        }
        /// <summary>
        /// With a null sender the trailing slash is trimmed; otherwise sender.ToString() follows
        /// it, for example "sys/net/Dir:1/Channel". When full, the dequeued oldest Message is
        /// overwritten and re-enqueued, so a Message kept from onMessage changes once it becomes
        /// the oldest.
        /// </summary>
        private void push(iLogNode source, object sender, eLogType type, string text) {
            sb.Length = 0;
            if (source != null)
                path_builder(source);
            if (sender == null) {
                if (sb.Length > 0)
                    sb.Length--;
            } else
                sb.Append(sender.ToString());

            Message msg;
            if (history.Count < capacity) {
                msg = new Message(type, sb.ToString(), text);
            } else {
                msg = history.Dequeue();

                msg.type = type;
                msg.sender = sb.ToString();
                msg.text = text;
            }
            history.Enqueue(msg);
            if (onMessage != null)
                onMessage(msg.type, msg.sender, msg.text);
        }

        public string Name { get; set; }
        public eLogType Filter { get; set; }
        public iLogNode Parent { get { return parent; } set { parent = value; } }

        /// <summary>
        /// The child starts with a copy of this node's current filter; later changes here do not
        /// reach it.
        /// </summary>
        public iLogNode createLogger(string name) {
            var filter = Filter;
            return new LogNode(this, name) { Filter = filter };
        }

        public void write(object sender, eLogType type, string text) {
            if (!Filter.HasFlag(type))
                return;

            push(this, sender, type, text);
            if (parent != null)
                parent.bubbling(this, sender, type, text);
        }

        /// <summary>
        /// Stores the message under the original source's path, but passes itself as source to its
        /// own parent.
        /// </summary>
        public void bubbling(iLogNode source, object sender, eLogType type, string text) {
            if (!Filter.HasFlag(type))
                return;

            push(source, sender, type, text);
            if (parent != null)
                parent.bubbling(this, sender, type, text);
        }

    }
}
