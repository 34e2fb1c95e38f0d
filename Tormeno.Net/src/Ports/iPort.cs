/*
 * Declares port handling in several roles. iPort opens, closes and flushes, and reports state
 * changes and traffic. iPortHolder is a graph edge that is charged with a port and connected to a
 * virtual net at a path. iPortExplorer creates ports and holders, keeps holders added or removed,
 * and charges them. iPortal is an edge bound to a port and a local socket.
 */
using System;
using System.IO.Ports;
using Tormeno.Net.Graph;
using Tormeno.Net.Pkt;
using Tormeno.Net.Log;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pipeline;

namespace Tormeno.Net.Ports
{
	/*
	 * Интерфейс iPort представляет порт во вчех его проявлениях.
	 * Пользователь интерфейса — iPortHolder
	 * Менеджер объектов — iPortExplorer
	 */

	public enum ePortState
	{
		Opened,
		Closed,
		Failed
	}

	public delegate void PortStateChanged(iPort sender, ePortState new_state);
	/// <summary>
	/// Traffic is reported as separate rx and tx byte counts for the sending port.
	/// </summary>
	public delegate void TrafficMonitorDelegate(iPort sender, Int32 rx_bytes_count, Int32 tx_bytes_count);
	public delegate void OnChargeHolder(iPortHolder holder, bool charged);


	public interface iTrafficMonitor
	{
		event TrafficMonitorDelegate onTraffic;
	}

	public interface iPort : IDisposable, iSyncNetObject, iSyncObject, iLink, iTrafficMonitor
	{
		String PortID { get; set; }
		bool open();
		void close();
		/// <summary>
		/// The two flags choose the receive and transmit sides independently.
		/// </summary>
		void flush(bool rx, bool tx);
		ePortState State { get; }
		event PortStateChanged onStateChanged;
		Exception LastException { get; }
	}

	public interface iPortExplorer : iSyncNetObject, iSyncObject
	{
		String Type { get; }
		Int32 RefreshTime { get; set; }
		/// <summary>
		/// portID defaults to null and priority to 0x7F, which is 127.
		/// </summary>
		iPortHolder createHolder(String portID = null, byte priority = 0x7F);
		iPort createPort();
		void addPortHolder(iPortHolder holder);
		void removePortHolder(iPortHolder holder);
		bool chargeHolder(iPortHolder holder);
	}

	/// <summary>
	/// IComparable&lt;iPortHolder&gt; lets holders be ordered with standard sorting calls.
	/// </summary>
	public interface iPortHolder : iEdge, iSyncNetObject, iSyncObject, IComparable<iPortHolder>
	{
		Exception LastPortException { get; }
		String Label { get; set; }
		bool Disabled { get; set; }

		iPortExplorer Explorer { get; }
		iVirtualNet Net { get; }
		NetPath Path { get; }
		iSocket LocalSocket { get; set; }
		String PortID { get; }
		byte Priority { get; }
		iPort Port { get; }

		/// <summary>
		/// charge takes a port, and onCharge reports the holder with a charged flag. On the
		/// explorer, chargeHolder returns bool.
		/// </summary>
		void charge(iPort p);
		void connect(iVirtualNet net, NetPath path);
		void disconnect();

		event OnChargeHolder onCharge;
		eState LogicalState { get; }
		void emulateConnectionFailure(int timeout);

		// Статистика для дисплея
		TrafficHistory History { get; }
	}

	public interface iPortal : iEdge
	{
		iPort Port { get; set; }
		iSocket LocalSocket { get; set; }
	}
}
