/*
 * Defines Instance, the abstract base for typed values of the description model, and
 * InstanceStuff, its extension helpers. Subclasses supply the type, the value, and text and binary
 * serialization. The base builds copy, clone and typed get/set on a save-then-load round trip
 * through a SerialStream, where leftover bytes mean a type mismatch. Containers expose children by
 * index, and name lookup and dotted-path selection walk them. Dynamic operators compare a value
 * with strings, numbers or other instances, and create maps each meta type to its instance class.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc {
	public abstract class Instance: System.Dynamic.DynamicObject, iEntity, IEquatable<Instance>, iSerializable, iObservable {
		public abstract bool Equals(Instance other);

		#region members


		/// <summary>
		/// Указатель на тип инстанса
		/// </summary>
		public abstract iType Class { get; }

		/// <summary>
		/// Доступ к текущему значению по Box/Unbox (dynamic: callers reach fields and convert through it)
		/// </summary>
		public abstract dynamic Value {
			get;
			set;
		}

		/// <summary>
		/// ID, Title, Text and Attributes read through to the class, and their setters drop the
		/// value. Only Name can be overridden per instance; it falls back to the class name when
		/// unset.
		/// </summary>
		public virtual int ID {
			get { return Class.ID; }
			set { }
		}

		protected string _name;

		public virtual string Name {
			get { return _name ?? Class.Name; }
			set { _name = value; }
			
		}
		public virtual string Title {
			get { return Class.Title; }
			set { }
		}
		public virtual string Text {
			get { return Class.Text; }
			set { }
		}
		public virtual UDDB.AttributeList Attributes {
			get { return Class.Attributes; }
			set { }
		}
		#endregion

		public abstract void parse(string value);

		public abstract void render(UDDB.Libs.StringStream dest);

		public abstract void resetToDefault();

		/// <summary>
		/// Round trip through a fresh stream: o saves and this loads. A non-empty stream afterwards
		/// means this read fewer bytes than o wrote. Any failure, including that one, surfaces as
		/// InstanceException without the original exception.
		/// </summary>
		public virtual void copyFrom(Instance o) {
			SerialStream dest = new SerialStream(1 << 15);

			try {
				o.save(dest);
				load(dest);
				if(dest.Length != 0)
					throw new Exception();
			}
			catch {
				throw new InstanceException("Проблема при копировании инстансов.");
			}
		}
		/// <summary>
		/// Creates a new instance of the same class and fills it with copyFrom, so it fails in the
		/// same ways.
		/// </summary>
		public virtual Instance clone() {
			Instance data = Class.instantiate();
			data.copyFrom(this);
			return data;
		}


		public abstract void save(SerialStream st);

		public abstract void load(SerialStream st);
		public abstract void load(UDDB.Libs.StringStream st);
		public abstract void save(UDDB.Libs.StringStream st);

		public abstract bool update(SerialStream st);

		#region Containers

		public virtual int ItemsCount {
			get { return 0; }
		}

		public virtual Instance getItem(int index) {
			return null;
		}

		/// <summary>
		/// The item of that name, or null.
		/// </summary>
		public Instance this[string name] {
			get { return getItem(name); }
		}

		/// <summary>
		/// Linear scan of the children; the first one with a matching name wins, and the result is
		/// null when none matches.
		/// </summary>
		public Instance getItem(string name) {
			int n = ItemsCount;
			for (int i = 0; i < n; i++)
				if (getItem(i).Name == name)
					return getItem(i);
			return null;
		}

		#endregion Containers

		#region Serialization

		/// <summary>
		/// On a rendering error, the partial text is discarded and a fixed notice is returned
		/// instead of throwing.
		/// </summary>
		public string render() {
			UDDB.Libs.StringStream ss = new UDDB.Libs.StringStream(1 << 12);
			try {
				render(ss);
			}
			catch {
				ss.clear();
				ss.push("Seialization failed. Sorry.");
			}
			return ss.ToString();
		}

		public override string ToString() {
			UDDB.Libs.StringStream ss = new UDDB.Libs.StringStream(1 << 12);
			try {
				render(ss);
			}
			catch {
				ss.clear();
				ss.push("Seialization failed. Sorry.");
			}
			// Same text as render(), prefixed by the meta type name and wrapped in parentheses.
			return Class.MetaType.ToString() + ":(" + ss.ToString() + ")";
		}


		#endregion serialization

		#region dynamic comparison
		/// <summary>
		/// Comparisons of a value with a plain one through the dynamic Value: an enum with a string
		/// compares its element name, a number-like value (integer, real, enum, bitfield) with a
		/// number compares numbers, a string value with a string compares text.
		/// </summary>
		public override bool TryBinaryOperation(System.Dynamic.BinaryOperationBinder binder, object arg, out object result) {
			int cmp;
			if (tryCompare(arg, out cmp)) {
				switch (binder.Operation) {
					case System.Linq.Expressions.ExpressionType.Equal: result = cmp == 0; return true;
					case System.Linq.Expressions.ExpressionType.NotEqual: result = cmp != 0; return true;
					case System.Linq.Expressions.ExpressionType.LessThan: result = cmp < 0; return true;
					case System.Linq.Expressions.ExpressionType.LessThanOrEqual: result = cmp <= 0; return true;
					case System.Linq.Expressions.ExpressionType.GreaterThan: result = cmp > 0; return true;
					case System.Linq.Expressions.ExpressionType.GreaterThanOrEqual: result = cmp >= 0; return true;
				}
			}
			// Operators other than the six comparisons, and arguments that tryCompare rejects,
			// fall back to the DynamicObject base.
			return base.TryBinaryOperation(binder, arg, out result);
		}

		/// <summary>
		/// cmp carries only a sign. An enum against a string gives 0 on an equal element name and 1
		/// otherwise, so with different names &gt; is true and &lt; is false. Another Instance
		/// gives 0 or 1 by Equals. A non-bool IConvertible becomes a double in the invariant
		/// culture: integer 5 against 7 gives cmp -1, so &lt; is true. Strings against values that
		/// are neither enum nor string, and bools, are rejected.
		/// </summary>
		private bool tryCompare(object arg, out int cmp) {
			cmp = 0;
			if (arg is string) {
				var s = (string)arg;
				if (this is EnumInstance) { cmp = ((EnumInstance)this).EnumName == s ? 0 : 1; return true; }
				if (this is StringInstance) { cmp = string.CompareOrdinal(((StringInstance)this).StringValue, s); return true; }
				return false;
			}
			if (arg is Instance) { cmp = Equals((Instance)arg) ? 0 : 1; return true; }
			if (arg is IConvertible && !(arg is bool)) {
				double d;
				if (!InstanceStuff.tryCastToDouble(this, out d)) return false;
				cmp = d.CompareTo(Convert.ToDouble(arg, System.Globalization.CultureInfo.InvariantCulture));
				return true;
			}
			return false;
		}
		#endregion

		#region hash
		public override int GetHashCode() {
			return InternalGetHashCode();
		}

		protected abstract int InternalGetHashCode();
		#endregion

		#region observable
		public abstract bool observe(iInstanceObserver observator);
		#endregion observable

		/// <summary>
		/// Фабрика. 
		/// </summary>
		public static Instance create(iType type) {
			// A null type gives null. Void shares one VoidInstance, and a meta type not listed
			// leaves r null.
			if (type == null)
				return null;
			Instance r = null;
			switch (type.MetaType) {
				case eMetaType.Void: r = VoidInstance.Instance; break;
				// Each case casts the type with as, so a type object of the wrong class reaches
				// the constructor as null.
				case eMetaType.Variant: r = new VariantInstance(type as VariantType); break;
				case eMetaType.Integer: r = new IntegerInstance(type as IntegerType); break;
				case eMetaType.Real: r = new RealInstance(type as RealType); break;
				case eMetaType.String: r = new StringInstance(type as StringType); break;
				case eMetaType.Enum: r = new EnumInstance(type as EnumType); break;
				case eMetaType.Bitfield: r = new BitfieldInstance(type as BitfieldType); break;
				case eMetaType.Array: r = new ArrayInstance(type as ArrayType); break;
				case eMetaType.Struct: r = new StructInstance(type as StructType); break;
				case eMetaType.Union: r = new UnionInstance(type as UnionType); break;
			}
			return r;
		}


		/// <summary>
		/// Casts the value into the requested integral type; in an unchecked context an
		/// out-of-range value wraps, so 300 as byte gives 44. Types not listed, such as float or
		/// decimal, return false with result null.
		/// </summary>
		public static bool tryConvertLong(long value, Type t, out object result)
		{
			result = null;
			
			if (t == typeof(int)) result = (int) value;
			else if (t == typeof(long)) result = (long) value;

			else if (t == typeof(sbyte)) result = (sbyte) value;
			else if (t == typeof(byte)) result = (byte) value;

			else if (t == typeof(uint)) result = (uint) value;
			else if (t == typeof(ulong)) result = (ulong) value;

			else if (t == typeof(short)) result = (short) value;
			else if (t == typeof(ushort)) result = (ushort) value;
			else
				return false;
			return true;
		}
	}

	public static class InstanceStuff {
		/// <summary>
		/// Only InstanceException counts as a parse failure; other exceptions propagate.
		/// </summary>
		public static bool tryParse(this Instance self, string text)
		{
			try {
				self.parse(text);
			}
			catch (InstanceException)
			{
				return false;
			}
			return true;
		}



		public static Instance getItem(this Instance self, string name)
		{
			int n = self.ItemsCount;
			for (int i = 0; i < n; i++)
				if (self.getItem(i).Name == name)
					return self.getItem(i);
			return null;
		}

		/// <summary>
		/// Descends one name per step and stops with null at the first missing child. An empty path
		/// returns self.
		/// </summary>
		public static Instance select(this Instance self, IEnumerable<string> path)
		{
			Instance s = self;
			foreach(string k in path) {
				if ((s = s.getItem(k)) == null)
					break;
			}
			return s;
		}

		public static Instance select(this Instance self, string path)
		{
			// Splits on dots, so a.b walks to child a, then to its child b.
			var p = path.Split('.');
			return select(self, p);
		}


		/// <summary>
		/// When the class implements iConstrain&lt;T&gt;, its check decides the result and the
		/// adjusted value. Otherwise the value is returned unchanged with 0.
		/// </summary>
		public static int saturate<T>(this Instance self, T value, out T saturated_value)
		{
			saturated_value = value;
			var c = self.Class as iConstrain<T>;
			return c != null ? c.check(value, out saturated_value) : 0;
		}

		/// <summary>
		/// Same round trip as copyFrom, but the source can be any iSerializable and the stream is
		/// created with 1 &lt;&lt; 8. Leftover bytes or any error raise InstanceException.
		/// </summary>
		public static void set(this Instance self, iSerializable src)
		{
			SerialStream ss = new SerialStream(1 << 8);
			try {
				src.save(ss);
				self.load(ss);
				if (ss.Length != 0) throw new Exception();
			}
			catch {
				throw new InstanceException("Несовпадение типов в операции Instance.set()");
			}
		}
		/// <summary>
		/// Mirror of set: this saves and dest loads.
		/// </summary>
		public static void get(this Instance self, iSerializable dest)
		{
			SerialStream ss = new SerialStream(1 << 8);
			try {
				self.save(ss);
				dest.load(ss);
				if (ss.Length != 0) throw new Exception();
			}
			catch {
				throw new InstanceException("Несовпадение типов в операции Instance.get()");
			}
		}

		public static int sizeOf(this Instance self)
		{
			// Saves into a fresh stream of the same capacity and reads its length after saving.
			SerialStream st = new SerialStream(1 << 12);
			self.save(st);
			return st.Length;
		}

		public static VariantInstance asVariant(this Instance self)
		{ return self as VariantInstance; }
		public static StructInstance asStruct(this Instance self)
		{ return self as StructInstance; }
		public static IntegerInstance asInteger(this Instance self)
		{ return self as IntegerInstance; }
		public static RealInstance asReal(this Instance self)
		{ return self as RealInstance; }
		public static EnumInstance asEnum(this Instance self)
		{ return self as EnumInstance; }
		public static BitfieldInstance asBitfield(this Instance self)
		{ return self as BitfieldInstance; }
		public static StringInstance asString(this Instance self)
		{ return self as StringInstance; }
		public static ArrayInstance asArray(this Instance self)
		{ return self as ArrayInstance; }
		public static T cast<T>(this Instance self) where T: Instance
		{ return self as T; }

		#region arith functionality

		/// <summary>
		/// Integer, Real, Enum and Bitfield convert; any other meta type returns false with ret 0.
		/// Real truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public static bool tryCastToLong(this Instance v, out long ret) {
			ret = 0;
			switch (v.Class.MetaType) {
				case eMetaType.Integer:
					ret = v.asInteger().IntegerValue;
					break;
				case eMetaType.Real:
					ret = (long)v.asReal().RealValue;
					break;
				case eMetaType.Enum:
					ret = v.asEnum().EnumValue;
					break;
				case eMetaType.Bitfield:
					ret = v.asBitfield().BitfieldValue;
					break;

				default:
					return false;
			}
			return true;
		}
		/// <summary>
		/// Accepts the same meta types as tryCastToLong, but without truncation.
		/// </summary>
		public static bool tryCastToDouble(this Instance v, out double ret) {
			ret = 0;
			switch (v.Class.MetaType) {
				case eMetaType.Integer:
					ret = v.asInteger().IntegerValue;
					break;
				case eMetaType.Real:
					ret = v.asReal().RealValue;
					break;
				case eMetaType.Enum:
					ret = v.asEnum().EnumValue;
					break;
				case eMetaType.Bitfield:
					ret = v.asBitfield().BitfieldValue;
					break;

				default:
					return false;
			}
			return true;
		}

		#endregion arith functionality

	}


}
