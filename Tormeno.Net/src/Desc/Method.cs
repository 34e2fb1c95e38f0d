/*
 * Describes an interface method. The UDDB constructor copies the descriptive fields and access
 * level, builds the arguments against the host interface, then resolves the return type there,
 * adding it to the host if it is absent.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;

using Tormeno.Net.Pkt;
using Tormeno.UDDB;

namespace Tormeno.Net.Desc {
	public class Method : iMethod {
		private readonly ArgumentList args;
		public Method() {
			Attributes = new UDDB.AttributeList();
			args = new ArgumentList();
			AccessLevel = new UDDB.AccessLevel();
		}

		public Method(iInterface host, UDDB.Method o) : this() {
			UDDBStuff.copyFrom(this, o);
			Parent = host;
			AccessLevel.Level = o.Level.Level;
			args.copyFrom(host, o.Args);
			RetType = InterfaceStuff.resolve(host, o.ReturnedType);
		}

		public iType RetType {
			get;set;
		}

		public ArgumentList Args {
			get { return args; }
		}

		public iInterface Parent {
			get; set;
		}

		/// <summary>
		/// Polymorphous when the return type or any argument is. This reads RetType, so it needs a
		/// resolved return type.
		/// </summary>
		public bool Polymorphous {
			get { return RetType.Polymorphous || args.Polymorphous; }
		}

		public UDDB.AccessLevel AccessLevel {
			get;
			private set;
		}

		public int ID {
			get;
			set;
		}

		public string Name {
			get;
			set;
		}

		public string Title {
			get;
			set;
		}

		public string Text {
			get;
			set;
		}

		public AttributeList Attributes {
			get;
			set;
		}
	}
}
