using System;
using Tormeno.Net.Gears;

namespace Tormeno.Net.Driver.RCU
{
	// eCompleteResultCode, eRCUClientEvent and iRCUClient are declared once, in RCUIface.cs.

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
