using System;
using Tormeno.Net.Gears;

namespace Tormeno.Net.Driver.RCU
{
	public enum eCompleteResultCode
	{
		Ok,
		FalseReply,
		AccessDenied,
		NetError
	}

	public enum eRCUClientEvent
	{
		Offline,
		Online,
		Warning,
		Handshake,
		Updated
	}

	public interface iRCUClient : IDisposable
	{
		/// <summary>
		/// State gives the link status; onEvent reports Offline, Online and other changes.
		/// </summary>
		iLinkState State { get; }
		/// <summary>
		/// The completer defaults to null, so a command can be sent without waiting for its result.
		/// </summary>
		void control(eCommand cmd, RCUCompliter compliter = null);
		void mode(ComplexStatus.eMode mode, RCUCompliter compliter = null);
		bool Active { get; set; }
		int AutoUpdateTimeout { get; set; }
		int ConnectionDropThreshold { get; set; }
		ComplexStatus Status { get; }
		event Action<iRCUClient, eRCUClientEvent> onEvent;
	}

	public interface iRCUServer
	{
		string ComplexID { get; set; }
		/// <summary>
		/// Handlers return bool, which the server uses to accept or refuse the request.
		/// </summary>
		Func<iRCUServer, ComplexStatus.eMode, bool> onMode { get; set; }
		Func<iRCUServer, eCommand, bool> onCommand { get; set; }
		Func<iRCUServer, ComplexStatus> onGetStatus { get; set; }
	}
}
