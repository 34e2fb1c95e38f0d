/*
 * Composable predicates over a value of type T. Test wraps a delegate, True and False are
 * constants with shared Value instances, and Not, And, Or, Xor, All and Any combine other
 * conditions into trees. ToString renders the tree; new And<int>(x => x > 0, x => x < 10) prints
 * "(Test & Test)", because delegates get wrapped in unnamed Tests. Evaluation follows the C#
 * operators: And and Or stop after the first operand that decides the result, while Xor always
 * runs both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Gears.Filter {
	// iCondition<in T> is declared once, in iFilter.cs.

	public class Test<T> : iCondition<T> {
		public Test(Func<T, bool> checker, string name = null) {
			this.Checker = checker;
			this.Name = name;
		}
		public string Name { get; set; }
		public Func<T, bool> Checker { get; set; }
		public bool test(T v) {
			// A Test without a Checker returns false rather than throwing.
			return (this.Checker == null) ? false : this.Checker(v);
		}
		public override string ToString() {
			return !string.IsNullOrEmpty(Name) ? Name : "Test";
		}
	}

	public class True<T> : iCondition<T> {
		public bool test(T v) { return true; }
		public override string ToString() { return "true"; }

		/// <summary>
		/// True has no state, so one shared instance per T serves every use.
		/// </summary>
		public readonly static iCondition<T> Value = new True<T>();
	}

	public class False<T> : iCondition<T> {
		public bool test(T v) { return false; }
		public override string ToString() { return "false"; }

		public readonly static iCondition<T> Value = new False<T>();
	}

	public class Not<T> : iCondition<T> {
		public Not(iCondition<T> condition) { this.Condition = condition; }
		public Not(Func<T, bool> condition) { this.Condition = new Test<T>(condition, null); }
		public iCondition<T> Condition { get; set; }
		public bool test(T v) {
			return !(this.Condition.test(v));
		}
		public override string ToString() { return "!" + Condition.ToString(); }
	}

	public class And<T> : iCondition<T> {
		public And(iCondition<T> a, iCondition<T> b) { this.A = a; this.B = b; }
		public And(Func<T, bool> a, Func<T, bool> b) : this(new Test<T>(a, null), new Test<T>(b, null)) { }
		public iCondition<T> A { get; set; }
		public iCondition<T> B { get; set; }

		public bool test(T v) {
			// && short-circuits: for x = -1 in the example above, the second test is never
			// evaluated.
			return this.A.test(v) && this.B.test(v);
		}

		public override string ToString() { return new StringBuilder().Append('(').Append(A.ToString()).Append(" & ").Append(B.ToString()).Append(')').ToString(); }
	}

	public class Or<T> : iCondition<T> {
		public Or(iCondition<T> a, iCondition<T> b) { this.A = a; this.B = b; }
		public Or(Func<T, bool> a, Func<T, bool> b) : this(new Test<T>(a, null), new Test<T>(b, null)) { }
		public iCondition<T> A { get; set; }
		public iCondition<T> B { get; set; }

		public bool test(T v) {
			return this.A.test(v) || this.B.test(v);
		}
		public override string ToString() { return new StringBuilder().Append('(').Append(A.ToString()).Append(" | ").Append(B.ToString()).Append(')').ToString(); }
	}

	public class Xor<T> : iCondition<T> {
		public Xor(iCondition<T> a, iCondition<T> b) { this.A = a; this.B = b; }
		public Xor(Func<T, bool> a, Func<T, bool> b) : this(new Test<T>(a, null), new Test<T>(b, null)) { }
		public iCondition<T> A { get; set; }
		public iCondition<T> B { get; set; }

		public bool test(T v) {
			// Both operands are always evaluated; the result is true only when exactly one of them
			// is true.
			return this.A.test(v) ^ this.B.test(v);
		}
		public override string ToString() { return new StringBuilder().Append('(').Append(A.ToString()).Append(" ^ ").Append(B.ToString()).Append(')').ToString(); }
	}

	public class All<T> : iCondition<T> {
		List<iCondition<T>> conditions = new List<iCondition<T>>();

		public All() { }

		/// <summary>
		/// With no arguments, new All&lt;T&gt;() binds to the parameterless constructor, so these
		/// params overloads run only for one or more items.
		/// </summary>
		public All(params Func<T, bool>[] items) {
			for (int i = 0; i < items.Length; ++i) {
				this.addCondition(items[i]);
			}
		}

		public All(params iCondition<T>[] items) {
			for (int i = 0; i < items.Length; ++i) {
				this.addCondition(items[i]);
			}
		}

		public IEnumerable<iCondition<T>> Conditions { get { return this.conditions; } }


		public void addCondition(iCondition<T> c) {
			// Null entries are rejected up front, so test and ToString can call every stored
			// condition without null checks.
			if (c == null) { throw new ArgumentNullException("c"); }
			this.conditions.Add(c);
		}

		public void addCondition(Func<T, bool> c) {
			if (c == null) { throw new ArgumentNullException("c"); }
			this.conditions.Add(new Test<T>(c, null));
		}

		/// <summary>
		/// Stops at the first false; an empty All is true.
		/// </summary>
		public bool test(T v) {
			foreach (var item in conditions) {
				if (item.test(v) == false) {
					return false;
				}
			}
			return true;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("all(");
			foreach (iCondition<T> item in this.conditions) {
				sb.Append(item.ToString());
				sb.Append(", ");
			}
			if (this.conditions.Count > 0) {
				// Removes the last ", " separator, giving for example "all(Test, true)"; an empty
				// list prints "all()".
				sb.Length -= 2;
			}
			sb.Append(")");
			return sb.ToString();
		}
	}

	public class Any<T> : iCondition<T> {
		List<iCondition<T>> conditions = new List<iCondition<T>>();

		public Any() { }

		public Any(params Func<T, bool>[] items) {
			for (int i = 0; i < items.Length; ++i) {
				this.addCondition(items[i]);
			}
		}

		public Any(params iCondition<T>[] items) {
			for (int i = 0; i < items.Length; ++i) {
				this.addCondition(items[i]);
			}
		}

		public IEnumerable<iCondition<T>> Conditions { get { return this.conditions; } }

		public void addCondition(iCondition<T> c) {
			if (c == null) { throw new ArgumentNullException("c"); }
			this.conditions.Add(c);
		}

		public void addCondition(Func<T, bool> c) {
			if (c == null) { throw new ArgumentNullException("c"); }
			this.conditions.Add(new Test<T>(c, null));
		}

		/// <summary>
		/// Stops at the first true; an empty Any is false, the opposite of an empty All.
		/// </summary>
		public bool test(T v) {
			foreach (var item in conditions) {
				if (item.test(v)) {
					return true;
				}
			}
			return false;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("any(");
			foreach (iCondition<T> item in this.conditions) {
				sb.Append(item.ToString());
				sb.Append(", ");
			}
			if (this.conditions.Count > 0) {
				sb.Length -= 2;
			}
			sb.Append(")");
			return sb.ToString();
		}
	}
}
