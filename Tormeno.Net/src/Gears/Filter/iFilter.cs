/*
 * A filter holds a settable condition and a settable action over one value type.
 */
using System;

namespace Tormeno.Net.Gears.Filter
{
	public interface iCondition<in T>
	{
		bool test(T v);
	}

	public interface iFilter<T>
	{
		iCondition<T> Condition { get; set; }
		Action<T> Action { get; set; }
		bool filter(T v);
	}
}
