/*
 * Describes a named constant of an interface. The UDDB constructor copies the descriptive fields
 * and access level, resolves the constant's type against the host interface, and fills a fresh
 * instance of that type with the definition's value.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc {
	public class Define : iDefine {
		public Define() {
			Attributes = new UDDB.AttributeList();
			AccessLevel = new UDDB.AccessLevel();
		}
		public Define(iInterface host, UDDB.Define o) : this() {
			Parent = host;
			UDDBStuff.copyFrom(this, o);
			AccessLevel.Level = o.Level.Level;
			// Type is resolved first because the value is created from it, and the UDDB value then
			// crosses over as serialized bytes.
			Type = InterfaceStuff.resolve(host, o.Type);
			Value = Type.instantiate();
			var s = new UDDB.Libs.BinaryStream(0x8000);
			o.Instance.serialize(s);
			byte[] x = new byte[s.Length];
			s.pop(x,0);
			Value.load(new Libs.SerialStream(x, 0, x.Length));
		}
		
		public Instance Value { get; set; }

		public iType Type { get; set; }

		public iInterface Parent { get; set; }

		public bool Polymorphous {
			get { return Value.Class.Polymorphous; }
		}

		public AccessLevel AccessLevel { get; private set; }


		public int ID { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string Text { get; set; }
		public AttributeList Attributes {
			get; set;
		}
	}
}
