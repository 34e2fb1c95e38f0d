/*
 * Describes an interface event. The UDDB constructor copies the descriptive fields and access
 * level, then builds the argument list against the host so that argument types resolve in that
 * interface.
 */
namespace Tormeno.Net.Desc {
	public class Event : iEvent {
		private readonly ArgumentList args;
		public Event() {
			Attributes = new UDDB.AttributeList();
			args = new ArgumentList();
			AccessLevel = new UDDB.AccessLevel();
		}

		public Event(iInterface host, UDDB.Event o) :this() {
			UDDBStuff.copyFrom(this, o);
			Parent = host;
			AccessLevel.Level = o.Level.Level;
			args.copyFrom(host, o.Args);
		}


		public ArgumentList Args {
			get { return args; }
		}

		public iInterface Parent {
			get; set;
		}
		/// <summary>
		/// An event counts as polymorphous exactly when its argument list does.
		/// </summary>
		public bool Polymorphous {
			get { return args.Polymorphous; }
		}

		public UDDB.AccessLevel AccessLevel {
			get; private set;
		}


		public int ID {
			get;set;
		}

		public string Name {
			get;set;
		}

		public string Title {
			get;set;
		}

		public string Text {
			get;set;
		}

		public UDDB.AttributeList Attributes {
			get;set;
		}
	}
}
