/*
 * Describes an interface property whose type is resolved, and added if missing, through the host
 * interface. The UDDB constructor also copies the access level and the const flag.
 */
using System;
using Tormeno.Net.Desc;

namespace Tormeno.Net.Desc {
	public class Property: iProperty {
		public Property() {
			Attributes = new UDDB.AttributeList();
			AccessLevel = new UDDB.AccessLevel();
		}
		public Property(iInterface host, UDDB.Property o) : this() {
			UDDBStuff.copyFrom(this, o);
			Parent = host;
			AccessLevel.Level = o.Level.Level;
			Type = InterfaceStuff.resolve(host, o.Type);
			Const = o.Const;
		}

		public iType Type {
			get; set;
		}

		public bool Const {
			get;set;
		}

		public iInterface Parent {
			get; set;
		}

		/// <summary>
		/// Delegates to Type, so Type must be set before this is read.
		/// </summary>
		public bool Polymorphous {
			get { return Type.Polymorphous; }
		}

		public UDDB.AccessLevel AccessLevel {
			get; private set;
		}

		public int ID { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public UDDB.AttributeList Attributes { get; set; }
	}
}
