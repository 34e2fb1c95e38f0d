/*
 * Abstract inner tree node that keeps its children, a rating and a dotted full name. A rating
 * change is raised to onDMRatingChanged subscribers first and then sent through the virtual
 * bubbling, which by default hands it to the parent.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM
{
	public abstract class Node : iNode
	{
		private DMRating rank;
		public event Action<Node,DMRating> onDMRatingChanged;

		/// <summary>
		/// The node is added to its parent before FullName is built. A null parent makes it a root
		/// whose full name is just its Name.
		/// </summary>
		public Node(iNode parent, string name)
		{
			this.Parent = parent;
			this.Name = name;
			if (this.Parent != null)
				this.Parent.addItem(this);

			this.FullName = NodeStuff.buildFullName(this);
		}

		public string Name { get; set; }
		public string Text { get; set; }
		public string FullName { get; protected set; }
		public string Title { get; set; }
		public iNode Parent { get; private set; }
		public abstract string getValue();
		public abstract eNodeType Type { get; }

		private List<iNode> items = new List<iNode>();
		public IEnumerable<iNode> Items { get { return this.items; } }
		public void addItem(iNode item)
		{
			if (item == null) throw new ArgumentNullException("item");
			this.items.Add(item);
		}

		public virtual void bubbling(Message msg) { Parent.bubbling(msg); }
		public object Tag { get; set; }
		public iTroubleList Troubles { get; set; }

		public DMRating DMRating
		{
			get { return this.rank; }
			set
			{
				if (this.rank.Equals(value)) return;

				this.rank = value;
				if (this.onDMRatingChanged != null) this.onDMRatingChanged(this, this.rank);
				this.bubbling(new DMRatingMessage(this, this.rank));
			}
		}

		public abstract void tick(int dt);
		public virtual void reset2Unknown()
		{
			this.DMRating = DMRating.Unknown;
		}
	}
}
