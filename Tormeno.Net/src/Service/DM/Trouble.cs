/*
 * Records one trouble on a node with its kind, rating, creation time and an optional detail value.
 * Each instance takes the next number from a static counter as its ID. Equality and hash code use
 * only that ID, so two troubles with identical fields stay distinct, and changing DMRating does
 * not alter the hash.
 */
using System;

namespace Tormeno.Net.Service.DM
{
	public class Trouble
	{
		public Trouble(iNode node, eTroubleID id, DMRating rating, eTroubleValueDict val = eTroubleValueDict.None)
		{
			this.Node = node;
			this.TroubleID = id;
			this.DMRating = rating;
			this.Time = DateTime.Now;
			this.ID = id_counter;
			this.Value = val;

			id_counter += 1;
		}

		private static int id_counter;

		public iNode Node { get; private set; }
		public eTroubleID TroubleID { get; private set; }
		public DateTime Time { get; private set; }
		public DMRating DMRating { get; set; }
		public eTroubleValueDict Value { get; set; } // Дополнительное значение, уточнение
		public int ID { get; private set; }

		public override int GetHashCode()
		{
			return ID;
		}

		public override bool Equals(object obj)
		{
			var other_t = obj as Trouble;

			if (other_t == null)
				return false;

			return this.ID == other_t.ID;
		}

		public override string ToString()
		{
			return "Trouble " + this.TroubleID.ToString() + " - " + this.Node.FullName + " : " + this.DMRating.ToString() + (this.Value != eTroubleValueDict.None ? ",  Value: " + this.Value : String.Empty);
		}
	}
}
