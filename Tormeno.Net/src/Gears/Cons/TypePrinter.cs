/*
 * Prints the layout of a value, one line per visited item, indented by depth + 1 tabs. open
 * increments depth and close decrements it, so the items visited between them are printed one tab
 * deeper. Enumerations also list their elements one level below their own line. Every visit
 * returns true, so the walk continues into nested items.
 */
using System;
using System.Text;
using Tormeno.Net.Desc;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Gears.Cons {
	/// <summary>
	/// Prints the layout of a value (names, kinds and types, one line per item, nested items
	/// indented) through writeLine, walking it as an iInstanceObserver.
	/// </summary>
	public class TypePrinter : iInstanceObserver {
		readonly Action<string> writeLine;
		int depth;

		public TypePrinter(Action<string> writeLine) {
			this.writeLine = writeLine;
		}

		/// <summary>
		/// For example, at depth 0, an item named speed of class Int16 with title Speed gives a
		/// tab, then "speed : integer Int16 - Speed". The class name and the title are left out
		/// when they are empty or equal to the item's name.
		/// </summary>
		void line(Instance inst, string kind) {
			var sb = new StringBuilder();
			sb.Append('\t', depth + 1);
			sb.Append(inst.Name);
			sb.Append(" : ");
			sb.Append(kind);
			if (inst.Class != null && !string.IsNullOrEmpty(inst.Class.Name) && inst.Class.Name != inst.Name) {
				sb.Append(' ');
				sb.Append(inst.Class.Name);
			}
			if (!string.IsNullOrEmpty(inst.Title) && inst.Title != inst.Name) {
				sb.Append(" - ");
				sb.Append(inst.Title);
			}
			writeLine(sb.ToString());
		}

		public bool _void() { writeLine(new string('\t', depth + 1) + "void"); return true; }
		public bool integer(IntegerInstance inst) { line(inst, "integer"); return true; }
		public bool real(RealInstance inst) { line(inst, "real"); return true; }
		public bool str(StringInstance inst) { line(inst, "string"); return true; }
		/// <summary>
		/// Elements are listed as "name = value", followed by " - title" when there is a title.
		/// </summary>
		public bool enumeration(EnumInstance inst) {
			line(inst, "enum");
			var t = inst.Class as iEnumType;
			if (t != null)
				foreach (var e in t.Elements)
					writeLine(new string('\t', depth + 2) + e.Name + " = " + e.Value + (string.IsNullOrEmpty(e.Title) ? "" : " - " + e.Title));
			return true;
		}
		/// <summary>
		/// The kind shows the array's current length, for example array[4].
		/// </summary>
		public bool array(ArrayInstance inst) { line(inst, "array[" + inst.Length + "]"); return true; }
		public bool bitfield(BitfieldInstance inst) { line(inst, "bitfield"); return true; }
		public bool structure(StructInstance inst) { line(inst, "struct"); return true; }
		public bool tuple(Tuple inst) { line(inst, "tuple"); return true; }
		public bool variant(VariantInstance inst) { line(inst, "variant"); return true; }
		public bool union(UnionInstance inst) { line(inst, "union"); return true; }

		/// <summary>
		/// Every item visited until the matching close is indented one tab more.
		/// </summary>
		public bool open(Instance openedValue, int itemsCount, bool runtime) {
			depth++;
			return true;
		}

		public void close() {
			depth--;
		}
	}
}
