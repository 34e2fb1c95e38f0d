/*
 * Presents a pipeline with a single ChannelLayer as an iLink. A FakeNode serves as the pipeline's
 * node: it relays echo-map changes as node events and turns failed sends into confirmation packets
 * queued on the adapter. The SocketProxy callback switches LocalMode when its socket reports a
 * change. In local mode recv and send go through the proxy and the tick calls skip the pipeline;
 * otherwise everything goes through the pipeline. Queued confirmations are always returned by recv
 * before any data packet.
 */
using System;
using Tormeno.Net.Gears;
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Pipeline;
using Tormeno.Net.Ports;

namespace Tormeno.Net.Proto {
    /// <summary>
    /// Act as virtual device op operating system
    /// Encapsulate Pipeline.Pipeline with one direction and ChannelLayer.
    /// Provide interface iSocket for bind with ports.
    /// If no ports is connected then this object directly communicate with
    /// vmcode application. Other way this object act as adapter for pipeline.
    /// </summary>
    public class ChannelAdapter : iLink {
        /// <summary>
        /// Only the events, bubbling, Logger and Echos are usable; every other member throws
        /// NotSupportedException.
        /// </summary>
        private class FakeNode : iTransportNode {
            public FakeNode(ChannelAdapter host) {
                Host = host;
                Echos = new EchoManager();
                // Any change in an echo map becomes NodeEchosUpdated with the direction id, which
                // the adapter passes on through node_onNodeEvent.
                Echos.OnChanged += (iEchoManager manager, int dir_id) => {
                    if(onNodeEvent!=null)
                        onNodeEvent(eNodeEvent.NodeEchosUpdated, dir_id);
                };
            }
            public ChannelAdapter Host { get; private set; }
            public int addDirection(iPipeline item, int desire_id = -1) {
                throw new NotSupportedException();
            }
            public iPipeline removeDirection(int item_id) {
                throw new NotSupportedException();
            }
            public iPipeline getDirection(int item_id) {
                throw new NotSupportedException();
            }
            public int DirectionCount {
                get { throw new NotSupportedException(); }
            }
            public event NodeEvent onNodeEvent;
            public event Action<iPacket> RecvPacketListener;
            public void bubbling(iPipeline src, Object sender, iPacket data, eSendResult code) {
                // Successful sends produce nothing. Other codes become a confirmation packet
                // carrying the converted transport result, and a warning is logged even when no
                // packet was created.
                if(code==eSendResult.Ok) return;

                Packet pkt=(Packet)PacketStuff.createConfirmation(data, SendResultStuff.convertToTransportResultCode(code));

                if(pkt!=null)
                    Host.pushConfirmation(pkt);

                Host.Logger.write(Host, eLogType.Warn, "Transmittion error:"+code.ToString()+" PID:"+PacketStuff.getPID(data));
            }
            public void die() {
                throw new NotSupportedException();
            }
            public void tick_rx() {
                throw new NotSupportedException();
            }
            public void tick_tx() {
                throw new NotSupportedException();
            }
            public void tick(int dt) {
                throw new NotSupportedException();
            }
            public iLogNode Logger {
                get { return Host.Logger; }
            }
            public EchoManager Echos { get; private set; }
            public iSocket getSocket(int id) {
                throw new NotSupportedException();
            }
        }

        public event NodeEvent onNodeEvent;
        private Pipeline.Pipeline pipe;
        private iLogNode log;
        private Deque<iPacket> confirmation; // The buffer in the device that contains pending confirmation packets(to up-link)
        private SocketProxy sock;

        public ChannelAdapter(Graph.iNode host, iLogNode log, int capacity=50) {
            this.log=log;
            pipe=new Pipeline.Pipeline();
            // The node is attached and subscribed before factory builds the layers.
            pipe.Node=new FakeNode(this);
            pipe.Node.onNodeEvent+=new NodeEvent(node_onNodeEvent);
            pipe.ID=0;
            pipe.factory(new iLayer[]{
                                   new ChannelLayer(capacity)
                               });

            pipe.onStateChanged+=pipe_onStateChanged;

            sock=new Gears.SocketProxy(pipe.Socket, (socket, e) => {
                // A null argument leaves LocalMode unchanged; otherwise it follows the argument's
                // Local flag.
                if(e!= null) LocalMode=e.Local;
            });

            sock.Node=host;
            sock.ID=0;
            // for send confirmation packets
            confirmation=new Deque<iPacket>(capacity);
            // Default for uninitialized pipeline
            LocalMode=true;
        }

        /// <summary>
        /// Translate FakeNode event
        /// </summary>
        /// <param name="event_id"></param>
        /// <param name="arg"></param>
        void node_onNodeEvent(eNodeEvent event_id, int arg) {
            if(onNodeEvent!=null) onNodeEvent(event_id, arg);
        }
        void pipe_onStateChanged(int id, eState eid, int arg) {
            if(onNodeEvent==null) return;

            switch(eid) {
                case eState.Unpluged: onNodeEvent(eNodeEvent.DirectionUnpluged, id);
                    break;
                case eState.Offline: onNodeEvent(eNodeEvent.DirectionOffline, id);
                    break;
                case eState.Online: onNodeEvent(eNodeEvent.DirectionOnline, id);
                    break;
                // Any pipeline state other than these three throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException("eid");
            }
        }

        /// <summary>
        /// Return virtual socket object
        /// </summary>
        public SocketProxy Socket { get { return sock; } }

        /// <summary>
        /// If true then adapter in local mode. 
        /// That means this object not bind with ports
        /// </summary>
        public bool LocalMode { get; private set; }

        /// <summary>
        /// put packet in the head of receive queue
        /// </summary>
        public void pushConfirmation(iPacket pkt) {
            // When the queue is full, one queued confirmation is dropped to make room, so the
            // newest confirmation is never lost.
            if(confirmation.Full)
                confirmation.pop();

            confirmation.push(pkt);
        }

        #region iLink
        public iTransportNode Node { get { return pipe.Node; } }
        public Pipeline.eState State { get { return pipe.State; } }
        public Pipeline.eMode Mode { get { return pipe.Mode; } set { pipe.Mode=value; } }
        public iPacket recv() {
            if(!confirmation.Empty) return confirmation.pop();

            // In local mode the proxy is read from the pipeline socket's side.
            iPacket pkt=LocalMode ? sock.recv(pipe.Socket) : pipe.recv();
            if(pkt!=null)
                // direction_id not used in the ChannelAdapter context
                pkt.Tags.add(ePacketTags.SourceDirection, 0);

            return pkt;
        }
        public bool send(iPacket pkt) {
            return LocalMode ? sock.send(pipe.Socket, pkt) : pipe.send(pkt);
        }
        public void tick_rx() {
            if(!LocalMode)
                pipe.tick_rx();
        }
        public void tick_tx() {
            if(!LocalMode)
                pipe.tick_tx();
        }
        public void tick(int dt) {
            // In local mode the pipeline is not ticked at all.
            if(!LocalMode)
                pipe.tick(dt);
        }

        public iLogNode Logger { get { return log; } }
        #endregion
        public override string ToString() {
            return "ChannelAdapter";
        }
    }
}
