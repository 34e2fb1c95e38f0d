using System.Collections.Generic;

namespace Tormeno.Net.Libs
{
	public static class NamedExtension
	{
		/// <summary>
		/// The first item of that name, or the default (null) when none has it.
		/// </summary>
		public static T getByName<T>(this IEnumerable<T> self, string name) where T : iNamed
		{
			foreach (var it in self)
				if (it != null && it.Name == name) return it;
			return default(T);
		}
	}
}
