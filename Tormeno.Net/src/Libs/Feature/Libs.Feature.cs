/*
 * Declares a covariant composite exposing its items as a read-only list.
 */
using System.Collections.Generic;

namespace Tormeno.Net.Libs.Feature
{
	public interface iComposite<out T>
	{
		IReadOnlyList<T> Items { get; }
	}
}
