/*
 * Computes a 64-bit table-driven CRC, most significant bit first, with a zero start value and no
 * final inversion, and keeps the 64-bit register as two 32-bit halves. The static constructor
 * fills both 256-entry tables once, before any call. calc runs a byte range from a zero state,
 * while the accumulate overloads advance a state the caller holds. Feeding each byte of a range to
 * accumulate(ref acc, byte) from acc = 0 gives the same value as calc.
 */
namespace Tormeno.Net.Libs {
	internal static class CRC64 {
		private const uint cnCRC_64_H = 0x42F0E1EB;
		private const uint cnCRC_64_L = 0xA9EA3693;

		private static readonly uint[] TableCRCHigh;
		private static readonly uint[] TableCRCLow;

		static CRC64() {
			TableCRCHigh = new uint[256];
			TableCRCLow = new uint[256];
			BuildTable64();
		}

		public static ulong calc(byte[] data, int offset, int size) {
			uint hi = 0;
			uint lo = 0;
			for (int i = 0; i < size; i++) {
				// The index is the register's top byte xor the input byte; the shift carries lo's
				// top byte into hi, so the two halves move as one 64-bit left shift by 8.
				byte n = (byte)((hi >> 24) ^ data[offset++]);
				hi = ((hi << 8) | ((lo & 0xFF000000) >> 24)) ^ TableCRCHigh[n];
				lo = (lo << 8) ^ TableCRCLow[n];
			}
			return ((ulong)hi << 32) | lo;
		}

		public static void accumulate(ref ulong acc, uint data) {
			uint hi = (uint)(acc >> 32);
			uint lo = (uint)acc;
			for (int i = 0; i < 4; i++) {
				// Bytes of data are taken low byte first.
				byte n = (byte)((hi >> 24) ^ (data & 0xFF));
				data >>= 8;
				hi = ((hi << 8) | ((lo & 0xFF000000) >> 24)) ^ TableCRCHigh[n];
				lo = (lo << 8) ^ TableCRCLow[n];
			}
			acc = ((ulong)hi << 32) | lo;
		}

		public static void accumulate(ref ulong acc, byte data) {
			uint hi = (uint)(acc >> 32);
			uint lo = (uint)acc;
			byte n = (byte)((hi >> 24) ^ data);
			hi = ((hi << 8) | ((lo & 0xFF000000) >> 24)) ^ TableCRCHigh[n];
			lo = (lo << 8) ^ TableCRCLow[n];
			acc = ((ulong)hi << 32) | lo;
		}

		private static void BuildTable64() {
			uint[] reg = new uint[4];
			uint[] reg_comp = new uint[4];
			reg[0] = 0;
			reg[1] = 0;
			for (uint i = 0; i < 256; i++) {
				reg_comp[0] = 0;
				reg_comp[1] = 0;
			
				reg[1] = i;
				reg[0] = reg[1] << 24;
				reg[1] = 0;
			
				for (uint j = 0; j < 8; j++) {
					if (((reg[0] ^ reg_comp[0]) & 0x80000000) != 0) {
						reg_comp[0] = ((reg_comp[0] << 1) | ((reg_comp[1] & 0x80000000)>>31)) ^ cnCRC_64_H;
						reg_comp[1] = (reg_comp[1] << 1) ^ cnCRC_64_L;
					} else {
						reg_comp[0] = (reg_comp[0] << 1) | ((reg_comp[1] & 0x80000000)>>31);
						reg_comp[1] = (reg_comp[1] << 1);
					}
					reg[0] = (reg[0] << 1) | ((reg[1] & 0x80000000)>>31);
					reg[1] = (reg[1] << 1);
				}
				TableCRCHigh[i] = reg_comp[0];
				TableCRCLow[i] = reg_comp[1];
			}
		}
	}
}
