/*
 * Declares the transport pipeline contracts. A transport node holds directions, which are
 * pipelines addressed by Int32 ids. Each pipeline has a socket, statistics, a mode and a state.
 * Layers link to each other through Input and Output and belong to one pipeline. Node changes are
 * reported through NodeEvent, and received packets through RecvPacketListener.
 */
using System;
using Tormeno.Net.Ports;
using Tormeno.Net.Log;
using Tormeno.Net.Graph;
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Pipeline
{
	public enum eState
	{
		Unpluged,
		Offline,
		Online
	}

	/// <summary>
	/// DirectionEvent carries a direction id, its eState and an extra Int32 argument.
	/// </summary>
	public delegate void DirectionEvent(Int32 id, eState eid, Int32 arg);
	public delegate void NodeEvent(eNodeEvent event_id, Int32 arg);

	public enum eNodeEvent
	{
		DirectionOnline,
		DirectionOffline,
		DirectionUnpluged,
		NodeEchosUpdated
	}

	/// <summary>
	/// Flags values are distinct bits, so modes combine, e.g. Bus | Virtual = 9.
	/// </summary>
	[Flags]
	public enum eMode
	{
		Bus = 1,
		Line = 2,
		Dumb = 4,
		Virtual = 8
	}

	public interface iLayer : iLink, iSyncNetObject, iSyncObject, iBubblingStage<iPacket, eSendResult>
	{
		iPipeline Direction { get; set; }
		iLayer Output { get; set; }
		iLayer Input  { get; set; }
		void die();
	}

	public interface iPipeline : iLink, iSyncNetObject, iSyncObject, iBubblingStage<iPacket, eSendResult>, iLogger
	{
		Int32 ID { get; set; }

		iTransportNode Node { get; set; }
		iSocket Socket { get; }
		void die();
		Statistics Stats { get; }
		eMode Mode { get; set; }
		eState State { get; }
	}

	public interface iTransportNode : iSyncNetObject, iSyncObject, iLogger, iNode
	{
		/// <summary>
		/// desire_id defaults to -1 when omitted. addDirection returns an Int32, and
		/// removeDirection and getDirection take an Int32 item id.
		/// </summary>
		Int32 addDirection(iPipeline item, Int32 desire_id = -1);
		iPipeline removeDirection(Int32 item_id);
		iPipeline getDirection(Int32 item_id);
		Proto.EchoManager Echos { get; }

		Int32 DirectionCount { get; }
		void bubbling(iPipeline src, Object sender, iPacket data, eSendResult code);
		void die();

		event NodeEvent onNodeEvent;
		event Action<iPacket> RecvPacketListener;
	}
}
