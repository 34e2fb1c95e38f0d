using System;
using System.Text;

namespace Tormeno.Net.Libs
{
	/// <summary>
	/// Typed push/pop over SerialStream: little-endian integers, fixed-point numbers, 1251-coded
	/// text and length-prefixed segments (the same layout as Tormeno.UDDB.Libs.BinaryStream).
	/// A push that does not fit and a pop past the written data throw SerialStreamOverflowException.
	/// </summary>
	public static class SerialStreamStuff
	{
		/// <summary>
		/// Start of a segment: the position of its 16-bit length field and, when reading, the
		/// length read from it.
		/// </summary>
		public struct Pointer
		{
			public int Position;
			public int Length;
		}

		static readonly double[] multipler = {
			1, 2 << 07, 2 << 15, 2 << 23, 2L << 31, 2L << 39, 2L << 47, 2L << 55
		};

		static Encoding encoder;
		static Encoding Encoder { get { return encoder ?? (encoder = Encoding.GetEncoding(1251)); } }

		#region push

		public static void push_byte(this SerialStream st, byte v)
		{
			if (!st.push(v)) throw new SerialStreamOverflowException("SerialStream is full");
		}
		public static void push_sbyte(this SerialStream st, sbyte v) { push_byte(st, (byte)v); }
		public static void push_ushort(this SerialStream st, ushort v)
		{
			push_byte(st, (byte)v);
			push_byte(st, (byte)(v >> 8));
		}
		public static void push_short(this SerialStream st, short v) { push_ushort(st, (ushort)v); }
		public static void push_uint(this SerialStream st, uint v)
		{
			push_ushort(st, (ushort)v);
			push_ushort(st, (ushort)(v >> 16));
		}
		public static void push_int(this SerialStream st, int v) { push_uint(st, (uint)v); }
		public static void push_ulong(this SerialStream st, ulong v)
		{
			push_uint(st, (uint)v);
			push_uint(st, (uint)(v >> 32));
		}
		public static void push_long(this SerialStream st, long v) { push_ulong(st, (ulong)v); }

		/// <summary>
		/// Writes value in bytesize bytes (1, 2, up to 4 as 4, up to 8 as 8).
		/// </summary>
		public static void push_integer(this SerialStream st, long value, int bytesize, bool sign)
		{
			if (sign)
			{
				if (bytesize == 1) push_sbyte(st, (sbyte)value);
				else if (bytesize == 2) push_short(st, (short)value);
				else if (bytesize <= 4) push_int(st, (int)value);
				else if (bytesize <= 8) push_long(st, value);
			}
			else
			{
				if (bytesize == 1) push_byte(st, (byte)value);
				else if (bytesize == 2) push_ushort(st, (ushort)value);
				else if (bytesize <= 4) push_uint(st, (uint)value);
				else if (bytesize <= 8) push_ulong(st, (ulong)value);
			}
		}

		/// <summary>
		/// Signed fixed point: value scaled by 2^(8*fraction_bytesize) in bytesize bytes.
		/// </summary>
		public static void push_fixedpoint(this SerialStream st, double value, int bytesize, int fraction_bytesize)
		{
			long n = (long)(value * multipler[fraction_bytesize]);
			push_integer(st, n, bytesize, true);
		}

		/// <summary>
		/// Unsigned integer of variable length: 7 bits a byte, low bits first, high bit set on
		/// every byte but the last.
		/// </summary>
		public static void push_uinteger(this SerialStream st, ulong v)
		{
			do
			{
				byte b = (byte)(v & 0x7F);
				v >>= 7;
				if (v != 0) b |= 0x80;
				push_byte(st, b);
			} while (v != 0);
		}

		/// <summary>
		/// The text's bytes with no length; the caller writes the length when it needs one.
		/// </summary>
		public static void push_data(this SerialStream st, string s)
		{
			byte[] b = Encoder.GetBytes(s ?? "");
			push_data(st, b, 0, b.Length);
		}

		/// <summary>
		/// The text in exactly len bytes: cut, or padded with zeros.
		/// </summary>
		public static void push_data(this SerialStream st, string s, int len)
		{
			byte[] b = Encoder.GetBytes(s ?? "");
			int n = Math.Min(b.Length, len);
			push_data(st, b, 0, n);
			for (int i = n; i < len; i++) push_byte(st, 0);
		}

		public static void push_data(this SerialStream st, byte[] src, int off, int count)
		{
			if (st.write(src, off, count) != count) throw new SerialStreamOverflowException("SerialStream is full");
		}

		#endregion push

		#region pop

		public static byte pop_byte(this SerialStream st)
		{
			int v = st.pop();
			if (v < 0) throw new SerialStreamOverflowException("SerialStream is empty");
			return (byte)v;
		}
		public static sbyte pop_sbyte(this SerialStream st) { return (sbyte)pop_byte(st); }
		public static ushort pop_ushort(this SerialStream st)
		{
			int lo = pop_byte(st);
			return (ushort)(lo | (pop_byte(st) << 8));
		}
		public static short pop_short(this SerialStream st) { return (short)pop_ushort(st); }
		public static uint pop_uint(this SerialStream st)
		{
			uint lo = pop_ushort(st);
			return lo | ((uint)pop_ushort(st) << 16);
		}
		public static int pop_int(this SerialStream st) { return (int)pop_uint(st); }
		public static ulong pop_ulong(this SerialStream st)
		{
			ulong lo = pop_uint(st);
			return lo | ((ulong)pop_uint(st) << 32);
		}
		public static long pop_long(this SerialStream st) { return (long)pop_ulong(st); }

		public static long pop_integer(this SerialStream st, int bytesize, bool sign)
		{
			long n = 0;
			if (sign)
			{
				if (bytesize == 1) n = pop_sbyte(st);
				else if (bytesize == 2) n = pop_short(st);
				else if (bytesize <= 4) n = pop_int(st);
				else if (bytesize <= 8) n = pop_long(st);
			}
			else
			{
				if (bytesize == 1) n = pop_byte(st);
				else if (bytesize == 2) n = pop_ushort(st);
				else if (bytesize <= 4) n = pop_uint(st);
				else if (bytesize <= 8) n = (long)pop_ulong(st);
			}
			return n;
		}

		public static double pop_fixedpoint(this SerialStream st, int bytesize, int fraction_bytesize)
		{
			return (double)pop_integer(st, bytesize, true) / multipler[fraction_bytesize];
		}

		public static ulong pop_uinteger(this SerialStream st)
		{
			ulong v = 0;
			int shift = 0;
			byte b;
			do
			{
				b = pop_byte(st);
				v |= (ulong)(b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80) != 0);
			return v;
		}

		/// <summary>
		/// Reads len bytes as 1251-coded text; trailing zeros are dropped.
		/// </summary>
		public static object pop_data(this SerialStream st, int len)
		{
			if (len > st.Length) throw new SerialStreamOverflowException("SerialStream is empty");
			byte[] b = new byte[len];
			st.read(b, 0, len);
			int n = len;
			while (n > 0 && b[n - 1] == 0) n--;
			return Encoder.GetString(b, 0, n);
		}

		#endregion pop

		#region segments

		/// <summary>
		/// Reserves the 16-bit length of a segment; end_write_segment fills it in.
		/// </summary>
		public static Pointer begin_write_segment(this SerialStream st)
		{
			var p = new Pointer { Position = st.WritePosition };
			push_ushort(st, 0);
			return p;
		}

		public static void end_write_segment(this SerialStream st, Pointer p)
		{
			int end = st.WritePosition;
			int len = end - p.Position - 2;
			st.WritePosition = p.Position;
			push_ushort(st, (ushort)len);
			st.WritePosition = end;
		}

		public static Pointer begin_read_segment(this SerialStream st)
		{
			var p = new Pointer { Position = st.ReadPosition };
			p.Length = pop_ushort(st);
			return p;
		}

		/// <summary>
		/// True when the reader stands exactly at the end of the segment.
		/// </summary>
		public static bool end_read_segment(this SerialStream st, Pointer p)
		{
			return st.ReadPosition == p.Position + 2 + p.Length;
		}

		/// <summary>
		/// Moves the reader to the end of the segment, whatever was read of it.
		/// </summary>
		public static void skip_read_segment(this SerialStream st, Pointer p)
		{
			st.ReadPosition = p.Position + 2 + p.Length;
		}

		#endregion segments
	}
}
