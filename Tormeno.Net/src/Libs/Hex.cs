namespace Tormeno.Net.Libs
{
	public static class Hex
	{
		/// <summary>
		/// Parses up to 16 hex digits; false on an empty text, a non-hex character or more digits.
		/// </summary>
		public static bool hex2bin(string str, out ulong value)
		{
			value = 0;
			if (string.IsNullOrEmpty(str) || str.Length > 16) return false;
			foreach (char c in str)
			{
				int d = JSON.TokenizerHelper.decodeHexChar(c);
				if (d < 0) return false;
				value = (value << 4) | (uint)d;
			}
			return true;
		}
	}
}
