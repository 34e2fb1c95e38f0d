namespace Tormeno.Net {
	using System;

	/// <summary>
	/// Методы расширения для устранения проверок на нул
	/// </summary>
	public static class Extension {
		/// <summary>
		/// Two nulls are equal; a single null is never equal to a value.
		/// </summary>
		public static bool safeEquals<T>(this IEquatable<T> self, T o) where T : class {
			if (self == null && o == null)
				return true;
			if (self == null || o == null) // если одно из них нул (но не оба сразу)
				return false;
			return self.Equals(o);
		}
	}
}
