using System;

namespace Tormeno.Net.Gears.Filter {
	// iFilter<T> is declared once, in iFilter.cs (with Condition and Action).

	/// <summary>
	/// Runs Action on the values that match Condition; both must be set before filter is called.
	/// </summary>
	public class Filter<T> : iFilter<T> {
		public Filter() { }
		public Filter(iCondition<T> cond, Action<T> action) {
			this.Condition = cond;
			this.Action = action; ;
		}
		public Action<T> Action { get; set; }
		public iCondition<T> Condition { get; set; }

		/// <summary>
		/// Returns true only when the condition matched and the action ran.
		/// </summary>
		public bool filter(T v) {
			if (this.Condition.test(v)) {
				this.Action(v);
				return true;
			}
			return false;
		}
	}
}
