/*
 * Exception types for instance handling, all derived from InstanceException. The serialization
 * exception carries a dotted field path that grows as it is rewrapped from the inner field to the
 * outer one.
 */
using System;

namespace Tormeno.Net.Desc {
	public class InstanceException : NetException {
		public InstanceException(string msg = null) : base(msg) { }
		public InstanceException(Exception e, string msg = null) : base(msg, e) { }
	}

	public class InstanceSerializationException : InstanceException {
		public InstanceSerializationException(string msg = null) : base(msg) { }
		public InstanceSerializationException(Exception e, string msg = null) : base(e, msg) { }

		/// <summary>
		/// Prefixes the inner path with this field: inner path b rewrapped with field a gives a.b.
		/// With no inner path, the result is just a.
		/// </summary>
		public InstanceSerializationException(InstanceSerializationException e, string field_name, string msg = null) : base(e, msg)
		{
			Path = e.Path == null ? field_name : field_name + "." + e.Path;
		}

		public InstanceSerializationException(Exception e, string field_name, string msg = null) : base(e, msg)
		{
			Path = field_name;
		}

		public string Path { get; private set; }

		/// <summary>
		/// Path comes first, so a null Path yields text that starts with the separator.
		/// </summary>
		public override string ToString()
		{
			return Path + " - " +Message;
		}
	}
	public class InstanceArgumentException : InstanceException {
		public InstanceArgumentException(string msg = null) : base(msg) { }
		public InstanceArgumentException(Exception e, string msg = null) : base(e, msg) { }
	}

	public class InstanceTypeMissmatchException : InstanceException {
		public InstanceTypeMissmatchException(string msg = null) : base(msg) { }
		public InstanceTypeMissmatchException(Exception e, string msg = null) : base(e, msg) { }
	}

}
