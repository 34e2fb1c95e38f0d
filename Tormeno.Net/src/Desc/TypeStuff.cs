/*
 * Extension helpers for types: name lookup in compounds, null-safe instantiation, and the hash
 * ingredients behind structural type comparison.
 */
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc {
	public static class TypeStuff {

		public static iTypeProxy getItem(this iCompound self, string name) {
			int n = self.ItemsCount;
			for (int i = 0; i < n ; i++)
				if(self.getItem(i).Name == name)
					return self.getItem(i);
			return null;
		}


		/// <summary>
		/// this.Class.instantiate
		/// </summary>
		public static Instance New(this iType self)
		{
			return self?.instantiate();
		}

		/// <summary>
		/// structural compatibility
		/// </summary>
		public static bool Equals(this iType self, iType other)
		{
			if(self==other) return true;
			// Distinct objects count as equal when their type hashes match.
			return self.getTypeHash() == other.getTypeHash();
		}


		/// <summary>
		/// The hash covers the name, meta type, polymorphous flag and supertype hash, so two types
		/// that agree on these hash equally.
		/// </summary>
		public static void __calcHash(this iType t, Hash h)
		{
			__calcHash((iEntity)t, h);
			h.add((int)t.MetaType);
			h.add(t.Polymorphous);
			h.add(t.SuperType);
		}
		public static void __calcHash(this iEntity t, Hash h)
		{
			h.add(t.Name);
		}

		public static string getExplicitTitle(this iTypeProxy p)
		{
			// Null when the proxy's title equals the type's name; otherwise the title.
			return p.Title==p.Type?.Name ? null : p.Title;
		}
		public static string getExplicitText(this iTypeProxy p)
		{
			return p.Text==p.Type?.Text ? null : p.Text;
		}

		public const char cTypeMangleChar = '$';
	}
}
