namespace Tormeno.Net {
	using System;


	/// <summary>
	/// Исключение для всех целей
	/// </summary>
	public class NetException : Exception {
		/// <summary>
		/// Both arguments are optional, so it can be thrown with no message.
		/// </summary>
		public NetException(string text = null, Exception innerException = null) : base(text, innerException) {
		}
	}
}
