/*
 * Declares the URB contract: device identity, update notifications for serial number, GUID, net
 * time and path, a settable console function, and trace output selected by flag options.
 */
using System;

namespace Tormeno.Net.Driver.URB
{
	/// <summary>
	/// The values are distinct bits, so options combine, e.g. Error | Warning = 6, and TraceOption
	/// can hold such a mix.
	/// </summary>
	[Flags]
	public enum eTraceOption
	{
		Critical = 1,
		Error = 2,
		Warning = 4,
		Info = 8
	}

	public interface iURB
	{
		DeviceCard DevCard { get; }
		event Action<UInt32> onUpdateSN;
		event Action<GUID> onUpdateGUID;
		event Action<NetTime> onUpdateNetTime;
		event Action<Point> onUpdateAPath;

		GUID GUID { get; }
		Func<string, string> Console { get; set; }

		iNetAddress TraceReceiver { get; }
		eTraceOption TraceOption { get; }
		void Trace(eTraceOption option, String line);
		event Action<iNetAddress, String> onTrace;
	}
}
