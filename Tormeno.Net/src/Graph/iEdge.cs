/*
 * Declares a graph in which nodes expose sockets by id. Edges bind sockets, send and receive
 * packets for a given side, and name a socket's opposite side.
 */
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Graph
{
	public interface iEdge
	{
		void die();
		bool bind(iSocket sock);
		bool unbind(iSocket sock);
		iSocket getOppositeSide(iSocket self);
		bool Connected { get; }
		bool Local { get; }
		bool Ok { get; }
		iPacket recv(iSocket side);
		bool send(iSocket side, iPacket pkt);
	}

	public interface iNode
	{
		iSocket getSocket(int id);
	}

	public interface iSocket
	{
		int ID { get; }
		iNode Node { get; }
		iEdge Edge { get; set; }
		bool Ok { get; }
	}
}
