using Tormeno.Net;

namespace Tormeno.Net.URB {
	/// <summary>
	/// Попытка отправки запроса по не разрешенному адресу
	/// </summary>
	public class UnresolvedAddressException : NetException {
		public iNetAddress Address { get; private set; }
		/// <summary>
		/// Both base arguments are null, so the unresolved address is carried only by Address.
		/// </summary>
		public UnresolvedAddressException(iNetAddress addr) : base(null, null) {
			Address = addr;
		}
	}
}
