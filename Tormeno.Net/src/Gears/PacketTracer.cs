/*
 * Routes packet-trace notifications to a listener. PacketTracerProxy turns a pair of delegates
 * into an iPacketTracer and skips whichever delegate is null. TraceImplant is attached to a
 * SocketProxy and passes each received or sent packet on to its listener. Disposing it detaches it
 * from the host.
 */
using System;

namespace Tormeno.Net.Gears
{
    class PacketTracerProxy : iPacketTracer
    {
        public PacketTracerProxy(Action<iPacket> rx, Action<iPacket> tx)
        {
            Rx = rx;
            Tx = tx;
        }

        public Action<iPacket> Rx { get; set; }
        public Action<iPacket> Tx { get; set; }

        public void rx(iPacket pkt)
        {
            if (Rx != null)
                Rx(pkt);
        }

        public void tx(iPacket pkt)
        {
            if (Tx != null)
                Tx(pkt);
        }
    }

    class TraceImplant : IDisposable, iPacketTracer
    {
        SocketProxy host;
        iPacketTracer listener;

        public TraceImplant(SocketProxy host, iPacketTracer listener)
        {
            this.host = host;
            this.listener = listener;
        }

        public TraceImplant(SocketProxy host, Action<iPacket> rx, Action<iPacket> tx)
        {
            this.host = host;
            this.listener = new PacketTracerProxy(rx, tx);
        }


        public void Dispose()
        {
            // The host is asked to drop this implant before the references are cleared, so the
            // host stops calling rx and tx on it.
            host.unsubscribe(this);
            listener = null;
            host = null;
        }

        public void rx(iPacket pkt)
        {
            listener.rx(pkt);
        }

        public void tx(iPacket pkt)
        {
            listener.tx(pkt);
        }
    }
}
