/*
 * Evaluates comparison operators between two instances. Equality and inequality delegate to
 * Instance.Equals. The four ordering operators go to a private helper that converts both operands
 * to a common numeric form and applies the matching long or double predicate from the static
 * fields. Operands that are not numeric-like make the helper throw InstanceTypeMissmatchException.
 */
using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc {
	public static class InstanceComparer {
		public static bool compare(eComparisonOperator op, Instance a, Instance b)
		{
			switch(op) {
				case eComparisonOperator.Equal: return a.Equals(b);
				case eComparisonOperator.NotEqual: return !a.Equals(b);
				case eComparisonOperator.Less: return compare(a, b, long_less_comparer, double_less_comparer);
				case eComparisonOperator.Great: return compare(a, b, long_great_comparer, double_great_comparer);
				case eComparisonOperator.LessEqual: return compare(a, b, long_lessEqual_comparer, double_lessEqual_comparer);
				case eComparisonOperator.GreatEqual: return compare(a, b, long_greatEqual_comparer, double_greatEqual_comparer);
				default:
					// Any operator value outside the six listed ends here.
					throw new ArgumentOutOfRangeException(nameof(op), op, null);
			}
		}

		public static bool equal(Instance a, Instance b)
		{ return compare(eComparisonOperator.Equal, a, b); }
		public static bool notEqual(Instance a, Instance b)
		{ return compare(eComparisonOperator.NotEqual, a, b); }
		public static bool less(Instance a, Instance b)
		{ return compare(eComparisonOperator.Less, a, b); }
		public static bool great(Instance a, Instance b)
		{ return compare(eComparisonOperator.Great, a, b); }
		public static bool lessEqual(Instance a, Instance b)
		{ return compare(eComparisonOperator.LessEqual, a, b); }
		public static bool greatEqual(Instance a, Instance b)
		{ return compare(eComparisonOperator.GreatEqual, a, b); }

		/// <summary>
		/// If either side is Real, both are compared as doubles, so Integer 3 against Real 2.5 with
		/// Great gives 3.0 &gt; 2.5, true. Otherwise both go through tryCastToLong, so Integer,
		/// Enum and Bitfield compare as long. Any other meta type fails the cast and throws.
		/// </summary>
		private static bool compare(Instance a, Instance b, Func<long, long, bool> int_op, Func<double, double, bool> real_op)
		{
			if(a.Class.MetaType == eMetaType.Real || b.Class.MetaType == eMetaType.Real) {
				double av, bv;
				if(!a.tryCastToDouble(out av))
					throwException(a);
				if(!b.tryCastToDouble(out bv))
					throwException(b);
				return real_op(av, bv);
			}
			long ai, bi;
			if(!a.tryCastToLong(out ai))
				throwException(a);
			if(!b.tryCastToLong(out bi))
				throwException(b);
			return int_op(ai, bi);
		}
		/// <summary>
		/// Always throws; the message names the offending operand's meta type.
		/// </summary>
		private static void throwException(Instance v) {
			throw new InstanceTypeMissmatchException($"Значение типа {v.Class.MetaType} не может участвовать в операциях сранения.");
		}

		/// <summary>
		/// The predicates are built once and shared by every call.
		/// </summary>
		private static readonly Func<long, long, bool> long_less_comparer = (long a, long b) => { return a < b; };
		private static readonly Func<long, long, bool> long_great_comparer = (long a, long b) => { return a > b; };
		private static readonly Func<long, long, bool> long_lessEqual_comparer = (long a, long b) => { return a <= b; };
		private static readonly Func<long, long, bool> long_greatEqual_comparer = (long a, long b) => { return a >= b; };

		private static readonly Func<double, double, bool> double_less_comparer = (double a, double b) => { return a < b; };
		private static readonly Func<double, double, bool> double_great_comparer = (double a, double b) => { return a > b; };
		private static readonly Func<double, double, bool> double_lessEqual_comparer = (double a, double b) => { return a <= b; };
		private static readonly Func<double, double, bool> double_greatEqual_comparer = (double a, double b) => { return a >= b; };
	}
}
