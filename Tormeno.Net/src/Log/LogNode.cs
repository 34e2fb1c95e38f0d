/*
 * Two log nodes that form a tree. A message written at any node climbs the parent links through
 * bubbling until it reaches a node with no parent. Each node drops the message if its Filter lacks
 * that type. LogNode only forwards messages, while BufferedLogNode also keeps the latest messages
 * written directly to it in a bounded queue. The node that first received a message travels upward
 * as source, so the nodes above can tell where it came from.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Log {
	/// <summary>
	/// Регистратор событий. Не имеет буфера сообщений. Все отработанные сообщения передает родительскому регистратору.
	/// </summary>
	public class LogNode : iLogNode {

		public LogNode (iLogNode parent, string name) {
			this.Name = name;
			this.Parent = parent;
			// The default filter admits these four types. Any other type is stopped at this node
			// both in write and in bubbling.
			this.Filter = eLogType.Trace | eLogType.Info | eLogType.Warn | eLogType.Error;
		}

		#region Properties
		public string Name { get; set; }
		public iLogNode Parent { get; set; }
		public eLogType Filter { get; set; }
		#endregion

		public iLogNode createLogger (string name) { return new LogNode(this, name); }

		public void write (object sender, eLogType type, string text) {
			// A node without a parent has nowhere to forward to, so the message ends here.
			if(Parent == null) return;
			if(!Filter.HasFlag(type)) return;
			Parent.bubbling(this, sender, type, text);
		}

		/// <summary>
		/// Forwards a message that came from a descendant, passing the original source unchanged so
		/// each ancestor sees the node where it was written.
		/// </summary>
		public void bubbling (iLogNode source, object sender, eLogType type, string text) {
			if(Parent == null) return;
			if(!Filter.HasFlag(type)) return;
			Parent.bubbling(source, sender, type, text);
		}
	}

	/// <summary>
	/// Messages arriving through bubbling from child loggers are forwarded but not buffered. Only
	/// write fills the queue.
	/// </summary>
	public class BufferedLogNode : iLogNode {
		private Queue<LogSystem.Message> que;
		private int queue_size;

		public BufferedLogNode (iLogNode parent, string name, int buffer_size_in_msg = 20) {
			this.Name = name;
			this.Parent = parent;
			this.Filter = eLogType.Trace | eLogType.Info | eLogType.Warn | eLogType.Error;
			this.queue_size = buffer_size_in_msg;
			que = new Queue<LogSystem.Message>(queue_size);
		}

		#region Properties
		public string Name { get; set; }
		public iLogNode Parent { get; set; }
		public eLogType Filter { get; set; }
		#endregion

		/// <summary>
		/// The child is a plain LogNode, so its messages bubble through this node without entering
		/// its buffer.
		/// </summary>
		public iLogNode createLogger (string name) { return new LogNode(this, name); }

		public void write (object sender, eLogType type, string text) {
			// The message is queued before the Filter test, so a filtered-out type still appears
			// in Messages when write is called directly.
			push(new LogSystem.Message(type, sender == null ? null : sender.ToString(), text));
			if(Parent == null) return;
			if(!Filter.HasFlag(type)) return;
			Parent.bubbling(this, sender, type, text);
		}

		public void bubbling (iLogNode source, object sender, eLogType type, string text) {
			if(Parent == null) return;
			if(!Filter.HasFlag(type)) return;
			Parent.bubbling(source, sender, type, text);
		}

		public IEnumerable<LogSystem.Message> Messages {
			get {return que;}
		}

		private void push (LogSystem.Message msg) {
			// Keeps at most queue_size entries: with the default of 20, the 21st push first drops
			// the oldest. A size of zero or less still holds one message, because once Count > 0
			// every push dequeues before enqueuing.
			if(que.Count > 0 && que.Count >= queue_size) que.Dequeue();
			que.Enqueue(msg);
		}
	}
}
