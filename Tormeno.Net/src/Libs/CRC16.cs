namespace Tormeno.Net.Libs
{
	/// <summary>
	/// CRC-16 of packets and records (reflected polynomial 0xA001, start value 0xFFFF).
	/// </summary>
	public static class CRC16
	{
		public const ushort Initial = 0xFFFF;

		static readonly ushort[] table = build();

		static ushort[] build()
		{
			var t = new ushort[256];
			for (int i = 0; i < 256; i++)
			{
				ushort c = (ushort)i;
				for (int k = 0; k < 8; k++)
					c = (ushort)((c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1);
				t[i] = c;
			}
			return t;
		}

		/// <summary>
		/// Folds one byte into crc.
		/// </summary>
		public static ushort calc(ushort crc, byte b)
		{
			return (ushort)((crc >> 8) ^ table[(crc ^ b) & 0xFF]);
		}

		public static ushort calc(byte[] buf, int off, int len)
		{
			ushort crc = Initial;
			for (int i = 0; i < len; i++) crc = calc(crc, buf[off + i]);
			return crc;
		}

		public static ushort calc(byte[] buf, int len)
		{
			return calc(buf, 0, len);
		}

		/// <summary>
		/// CRC of the first len bytes waiting in the collection (they stay in it).
		/// </summary>
		public static ushort calc(SerialCollection buf, int len)
		{
			ushort crc = Initial;
			for (int i = 0; i < len; i++) crc = calc(crc, buf[i]);
			return crc;
		}
	}
}
