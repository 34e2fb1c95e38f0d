/*
 * Read-only proxy that pairs a type with an interface; every descriptive property forwards to the
 * wrapped type.
 */
using System;

namespace Tormeno.Net.Desc {
	public class GlobalType : iTypeProxy {
		public GlobalType(iInterface ifc, iType type) {
			Interface = ifc;
			Type = type;
		}

		public iInterface Interface {
			get; private set;
		}

		public iType Type {
			get; private set;
		}

		public int ID {
			get { return Type.ID; }
			// Each setter throws NotSupportedException; names and texts can only change on the
			// wrapped type itself.
			set { throw new NotSupportedException();  }
		}

		public string Name
		{
			get { return Type.Name; }
			set { throw new NotSupportedException();  }
		}

		public string Title
		{
			get { return Type.Title; }
			set { throw new NotSupportedException();  }
		}

		public string Text
		{
			get { return Type.Text; }
			set { throw new NotSupportedException();  }
		}

		public UDDB.AttributeList Attributes
		{
			get { return Type.Attributes; }
			set { throw new NotSupportedException();  }
		}
	}
}
