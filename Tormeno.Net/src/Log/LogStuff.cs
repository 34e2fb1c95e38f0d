/*
 * Extension helpers that build message text and pass it to an iLogNode's write. The node's Filter
 * is checked first, so a filtered-out type costs no concatenation or formatting. msg joins up to
 * four parts, and format uses string.Format.
 */
using System.Text;

namespace Tormeno.Net.Log {
	public static class LogStuff {
		/// <summary>
		/// A single builder is shared by every msg call and emptied at the start of each one. The
		/// text is taken out with ToString before write is called.
		/// </summary>
		private static readonly StringBuilder sb = new StringBuilder(2048);

		public static void msg (this iLogNode self, eLogType type, string a1, object a2, object a3 = null, object a4 = null) {
			msg(self, null, type, a1, a2 == null ? null : a2.ToString(), a3 == null ? null : a3.ToString(), a4 == null ? null : a4.ToString());
		}
		public static void msg (this iLogNode self, eLogType type, string a1, string a2, string a3 = null, string a4 = null) {
			msg(self, null, type, a1, a2, a3, a4);
		}
		public static void msg (this iLogNode self, object sender, eLogType type, string a1, string a2, string a3 = null, string a4 = null) {
			if(!self.Filter.HasFlag(type)) return;
			sb.Length = 0;
			// Null or empty parts are skipped and no separator is added, so ("a", null, "b") gives
			// "ab".
			if(!string.IsNullOrEmpty(a1)) sb.Append(a1);
			if(!string.IsNullOrEmpty(a2)) sb.Append(a2);
			if(!string.IsNullOrEmpty(a3)) sb.Append(a3);
			if(!string.IsNullOrEmpty(a4)) sb.Append(a4);
			self.write(sender, type, sb.ToString());
		}
		public static void format (this iLogNode self, eLogType type, string f, params object[] args) {
			format(self, null, type, f, args);
		}
		public static void format (this iLogNode self, object sender, eLogType type, string format, params object[] args) {
			if(!self.Filter.HasFlag(type)) return;
			// string.Format runs only after the filter passes, so a format error surfaces only for
			// admitted types.
			self.write(sender, type, string.Format(format, args));
		}
	}
}
