/*
 * Tree leaf holding one typed value. Assigning Value sends the new text to the parent, recomputes
 * the rating from the old and new values through the handler, and then passes the value on to an
 * optional trouble adapter. A rating change goes up as a separate message only when the rating
 * really differs. Resetting returns the rating to Unknown, restores the default value and clears
 * the trouble map.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM
{
	public class Leaf<T> : iNode where T: System.IEquatable<T>
	{
		private static readonly List<iNode> empty_list = new List<iNode>();
		private T state;
		private T def_value;
		private DMRating rank;
		private TroubleMap troubles;

		public Leaf(iNode group, string name, DMHandler<T> handler, iControlledValue<T> trouble_adapter = null)
		{
			Parent = group;
			Name = name;
			DMRatingHandler = handler;
			TroubleAdapter = trouble_adapter;
			this.troubles = new TroubleMap(this);
			FullName = NodeStuff.buildFullName(this);
			group.addItem(this);
		}

		/// <summary>
		/// The chained constructor registers the leaf and builds FullName first. The default is
		/// then written straight to the field, so it produces no message and no rating.
		/// </summary>
		public Leaf(iNode group, string name, DMHandler<T> handler, T deep_reset_value) : this(group, name, handler)
		{
			this.def_value = deep_reset_value;
			this.state = deep_reset_value;
		}

		public string Name { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public string FullName { get; private set; }
		public eNodeType Type { get { return eNodeType.Leaf; } }
		public object Tag { get; set; }
		public iNode Parent { get; private set; }
		public virtual IEnumerable<iNode> Items { get { return Leaf<T>.empty_list; } }
		public virtual string getValue() { return Value.ToString(); }
		public virtual void addItem(iNode state) { throw new NotSupportedException(); }
		public virtual void bubbling(Message msg) { Parent.bubbling(msg); }

		public DMHandler<T> DMRatingHandler { get; set; }
		public iControlledValue<T> TroubleAdapter { get; set; }
		public iTroubleList Troubles { get { return troubles; } }

		public T Value
		{
			get { return state; }
			set
			{
				// Equal values stop here, so they produce no message, no rating change and no
				// adapter update.
				if (value.Equals(state))
					return;

				var old_state = state;
				state = value;

				Parent.bubbling(new ValueMessage(this, state.ToString()));

				this.DMRating = DMRatingHandler.Invoke(old_state, state);

				if (TroubleAdapter != null)
					TroubleAdapter.Value = state;
			}
		}

		public DMRating DMRating
		{
			get { return rank; }
			private set
			{
				if (rank.Equals(value))
					return;

				rank = value;
				Parent.bubbling(new DMRatingMessage(this, value));
			}
		}

		/// <summary>
		/// If the default differs from the current value, the Value setter recomputes the rating
		/// and can replace Unknown at once. If the default is equal, the rating stays Unknown.
		/// </summary>
		public void reset2Unknown()
		{
			this.DMRating = DMRating.Unknown;
			this.Value = def_value;
			this.troubles.resetAllTroubles();
		}
	}
}
