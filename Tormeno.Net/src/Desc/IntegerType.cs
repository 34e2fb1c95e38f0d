/*
 * Describes a fixed-width integer type by byte size and signedness, deriving the Min/Max range
 * from those two settings whenever either one changes. Values are checked against that range by
 * clamping. A type hash is computed lazily from the shared type data plus the size, sign, default
 * and range.
 */
using Tormeno.UDDB;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc
{
	/// <summary>
	/// Целочисленный тип
	/// значения по умолчанию находится в пределах min..max
	/// </summary>
	public class IntegerType : iIntegerType
	{
		public long Default { get; set; }
		private int size;
		private bool signed;

		private Hash hash = new Hash();

		/// <summary>
		/// Only sizes 1, 2, 4 and 8 assign a range; any other size leaves Min and Max as they were.
		/// </summary>
		private void updateMinMax()
		{
			if (signed)
			{
				switch (size)
				{
					case 1: Max = 0x07F; Min = -0x080; break;
					case 2: Max = 0x07FFF; Min = -0x08000; break;
					case 3: break;
					case 4: Max = 0x07FFFFFFF; Min = -0x080000000L; break;
					case 8: Max = 0x07FFFFFFFFFFFFFFF; Min = long.MinValue; break;
				}
			}
			else
			{
				switch (size)
				{
					case 1: Max = 0x0FF; Min = 0; break;
					case 2: Max = 0x0FFFF; Min = 0; break;
					case 3: break;
					case 4: Max = 0x0FFFFFFFF; Min = 0; break;
					case 8: Max = 0x07FFFFFFFFFFFFFFF; Min = 0; break;
				}
			}
		}

		#region Construction
		public IntegerType()
		{
			Attributes = new UDDB.AttributeList();
			// Size is set first, while signed is still false, so Min and Max briefly become
			// 0..0xFFFFFFFF. Setting Signed to true then recomputes them as
			// -0x80000000..0x7FFFFFFF.
			Size = 4;
			Signed = true;
			Default = 0;
		}

		public IntegerType(UDDB.IntegerType t)
		{
			Attributes = new UDDB.AttributeList();
			UDDBStuff.copyFrom(this, t);
			Size = t.Bytesize;
			Signed = t.Signed;
			Default = t.Default;
			// Min and Max are assigned after Size and Signed so the stored range overrides the one
			// derived from them.
			Min = t.Min;
			Max = t.Max;
			Units = t.Unit;
		}
		#endregion

		#region iIntegerType implemenationt
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				// Recomputes only on a real change; setting the same value keeps any Min/Max
				// assigned directly.
				if (size != value)
				{
					size = value; updateMinMax();
				}
			}
		}

		public bool Signed
		{
			get
			{
				return signed;
			}
			set
			{
				if (signed != value)
				{
					signed = value; updateMinMax();
				}
			}
		}
		#endregion

		#region iType implementation
		public string Units
		{
			get;
			set;
		}

		public Instance instantiate()
		{
			return new IntegerInstance(this);
		}

		public iType SuperType
		{
			get { return null; }
		}

		public bool Polymorphous
		{
			get { return false; }
		}

		public eMetaType MetaType
		{
			get { return eMetaType.Integer; }
		}

		public UDDB.AttributeList Attributes
		{
			get;
			set;
		}

		public bool DuckEqual(iType o)
		{
			if (!(o is iIntegerType)) return false;
			iIntegerType t = o as iIntegerType;
			// Only width and signedness are compared; range, default and names are ignored.
			return t.Size == Size && t.Signed == Signed;
		}
		#endregion

		#region iEntity
		public int ID
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public string Text
		{
			get;
			set;
		}
		#endregion

		#region iConstrain implementation
		public long Min { get; set; }

		public long Max { get; set; }

		/// <summary>
		/// Returns -1 below Min, 1 above Max, or 0 otherwise, and outputs the clamped value. For
		/// example, with a range of -128..127, 200 yields 127 and 1.
		/// </summary>
		public int check(long value, out long saturated_value)
		{
			if (value < Min)
			{
				saturated_value = Min; return -1;
			}
			if (value > Max)
			{
				saturated_value = Max; return 1;
			}
			saturated_value = value;
			return 0;
		}
		#endregion

		public ulong getTypeHash()
		{
			// The hash is built once, on the first call while it is still empty, and reused
			// afterwards.
			if (hash.isZero)
			{
				TypeStuff.__calcHash(this, hash);
				hash.add(Size);
				hash.add(Signed);
				hash.add(Default);
				hash.add(Min);
				hash.add(Max);
			}
			return hash.Value;
		}

		public override string ToString()
		{
			return Name + " - integer type, size:" + Size + " signed:" + Signed;
		}
	}
}
