/*
 * Keeps an ordered list of unit descriptors, and packs each one's direction, kit, optional flag
 * and VID into one 32-bit word. The Item.save and Item.load layout is what load and save move
 * through a Desc array of bitfield instances, with one element per item in list order. Title is
 * not part of the word, so the copy methods carry it separately.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Driver.CPX
{
	public class Units
	{
		#region Item

		public class Item
		{
			private int dir;

			public Item()
			{
				Optional = false;
				Direction = 0;
				VID = 0;
				Kit = eKit.Unused;
			}

			public int Direction
			{
				get { return dir; }
				set
				{
					// Masking with 15 changes any value outside 0..15, so values such as 16 or -1
					// throw here.
					if (value != (value & 15))
						throw new System.Exception("Параметр Direction должен быть в диапазоне [0, 15]");
					dir = value;
				}
			}

			public string Title
			{
				get;
				set;
			}

			public eKit Kit
			{
				get;
				set;
			}

			public int VID
			{
				get;
				set;
			}

			public bool Optional
			{
				get;
				set;
			}

			public void copyFrom(Item o)
			{
				Title = o.Title;
				load(o.save());
			}

			public uint save()
			{
				// The word layout is bits 0-3 direction, bits 4-5 kit, bit 6 optional and bits
				// 16-31 VID; for example, VID 5, Kit 2, Optional and direction 3 give 0x50063.
				int vid = (VID & 65535) << 16;
				uint v = (uint)(Optional ? 64 : 0) | (((uint)Kit & 3) << 4) | ((uint)dir & 15);
				return (uint)vid | v;
			}

			public void load(uint data)
			{
				VID = (int)(data >> 16);
				int v = (int)data & 65535;
				// This assigns the backing field directly, and the mask keeps it within 0..15, so
				// load does not throw on stray bits 7-15.
				dir = v & 15;
				Kit = (eKit)((v >> 4) & 3);
				Optional = ((v & 64) != 0);
			}
		} 
		#endregion

		#region CTOR

		List<Units.Item> items = new List<Item>();

		public Units()
		{
		} 
		#endregion

		#region members

		public void copyFrom(Units o)
		{
			clear();
			foreach (var it in o.Items)
			{
				var jt = new Item();
				jt.copyFrom(it);
				items.Add(jt);
			}
		}

		public void copyFromWithTitleSafe(Units o)
		{
			clear();
			foreach (var it in o.Items)
			{
				var jt = new Item();
				jt.load(it.save());
				if (it.Title != null) jt.Title = it.Title;
				items.Add(jt);
			}
		}

		public void clear()
		{
			items.Clear();
		}

		public int Count { get { return items.Count; } }

		public IEnumerable<Item> Items { get { return items; } }

		public Item getItemByDirection(int dir)
		{
			// Returns the first item with that direction, or null if there is none.
			return (from it in Items where it.Direction == dir select it).FirstOrDefault();
		}

		public Item getItem(int inx)
		{
			return items[inx];
		}

		public void add(Units.Item it)
		{
			if (it == null) throw new System.ArgumentNullException("it");
			items.Add(it);
		}

		public void load(Tormeno.Net.Desc.Instance inst)
		{
			var arr = inst as Tormeno.Net.Desc.ArrayInstance;
			items.Clear();
			// Replaces the current items with one item per array element, decoding each element's
			// bitfield value.
			for (int i = 0; i < arr.Length; ++i)
			{
				var sub = arr.getItem(i) as Tormeno.Net.Desc.BitfieldInstance;
				var item = new Item();
				item.load((uint)sub.BitfieldValue);
				add(item);
			}
		}

		public void save(Tormeno.Net.Desc.Instance inst)
		{
			var arr = inst as Tormeno.Net.Desc.ArrayInstance;
			for (int i = 0; i < Count; ++i)
			{
				var sub = arr.add() as Tormeno.Net.Desc.BitfieldInstance;
				sub.BitfieldValue = items[i].save();
			}
		} 
		#endregion
	}
}
