/*
 * A Pipeline is one direction of a transport node: a chain of layers linked by Input/Output,
 * starting at a SocketLayer that talks to a graph edge. Layers passed to factory are stacked on
 * top of the socket. send, recv, tick_rx, tick_tx and tick all enter at the top layer, and
 * ChannelLayer passes reads, sends and the rx/tx ticks down to its Input. Send outcomes travel the
 * other way: bubbling goes up through Output links to the Pipeline, which counts them and hands
 * them to its node. ChannelLayer adds acknowledgements, retransmission, heartbeats and link state,
 * and reports state changes to the Pipeline through internalEvent.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Pkt;
using System;

namespace Tormeno.Net.Pipeline {
    public static class LayerStuff {
        /// <summary>
        /// Splices node between self and its old output and copies self's Direction into it.
        /// Returning node lets factory track the new top.
        /// </summary>
        public static iLayer insertAfter(this iLayer self, iLayer node) {
            node.Direction = self.Direction;

            node.Input = self;
            node.Output = self.Output;

            if (self.Output != null)
                self.Output.Input = node;

            self.Output = node;
            return node;
        }

        /// <summary>
        /// Mirror of insertAfter. On a SocketLayer it throws, because that layer's Input setter
        /// refuses assignment.
        /// </summary>
        public static iLayer insertBefore(this iLayer self, iLayer node) {
            node.Direction = self.Direction;

            node.Input = self.Input;
            node.Output = self;

            if (self.Input != null)
                self.Input.Output = node;

            self.Input = node;
            return node;
        }

        /// <summary>
        /// Relinks the neighbours to each other; the removed layer keeps its own Input and Output
        /// values.
        /// </summary>
        public static iLayer remove(this iLayer self) {
            if (self.Input != null)
                self.Input.Output = self.Output;
            if (self.Output != null)
                self.Output.Input = self.Input;
            return self;
        }

        public static iLayer first(this iLayer self) {
            var ret = self;
            while (ret.Input != null)
                ret = ret.Input;
            return ret;
        }

        public static iLayer last(this iLayer self) {
            var ret = self;
            while (ret.Output != null)
                ret = ret.Output;
            return ret;
        }
    }

    /// <summary>
    /// Bottom layer of a pipeline. Outgoing packets wait in tx_que until tick_tx hands them to the
    /// edge, while incoming packets are read straight from the edge.
    /// </summary>
    public class SocketLayer : iSocket, iLayer {
        private Deque<iPacket> tx_que;
        private iEdge edge;

        public SocketLayer(int buffer_size = 50) {
            Ok = true;
            tx_que = new Deque<iPacket>(buffer_size);
        }

        /// <summary>
        /// Setting the edge reports online or unplugged to the Pipeline only when no layer sits
        /// above; with a ChannelLayer above, that layer owns the link state. Direction must be a
        /// Pipeline for the cast.
        /// </summary>
        public iEdge Edge {
            get {
                return edge;
            }
            set {
                edge = value;
                if (Output == null)
                    ((Pipeline)Direction).internalEvent(this, (edge==null)? Pipeline.eInternalEvent.ChannelUnpluged : Pipeline.eInternalEvent.ChannelOnline);
            }
        }
        public bool Ok { get; private set; }

        public int ID => Direction.ID;
        public iNode Node => Direction.Node;


        public iPipeline Direction { get; set; }
        public iLayer Output { get; set; }
        public iLayer Input { get { return null; } set { throw new NotImplementedException("Must be NULL"); } }


        public void die() {
            if (Edge != null)
                Edge.unbind(this);
        }

        public iPacket recv() {
            if (Edge != null)
                return Edge.recv(this);
            return null;
        }

        /// <summary>
        /// A full buffer refuses the packet and leaves it with the caller.
        /// </summary>
        public bool send(iPacket pkt) {
            if (tx_que.Full)
                return false;
            tx_que.push(pkt);
            return true;
        }

        public void tick_rx() {
        }

        /// <summary>
        /// Without an edge, or with an edge that is not Ok, every queued packet is reported upward
        /// as Unbinded and discarded. Otherwise the head is peeked and popped only after the edge
        /// accepts it. A refusal stops the loop and leaves the rest for the next tick.
        /// </summary>
        public void tick_tx() {
            while (!tx_que.Empty) {
                if ((Edge == null) || (!Edge.Ok)) {
                    bubbling(this, tx_que.pop() , eSendResult.Unbinded);
                    continue;
                }

                var pkt = tx_que.peek();

                if (!Edge.send(this, pkt))
                    break;

                tx_que.pop();
                bubbling(this, pkt, eSendResult.Ok);
            }
        }

        public void tick(int dt) {
        }

        /// <summary>
        /// Sends the outcome to the layer above, or to the pipeline itself when this is the top
        /// layer.
        /// </summary>
        public void bubbling(object sender, iPacket data, eSendResult code) {
            if (Output != null)
                Output.bubbling(sender, data, code);
            else
                Direction.bubbling(sender, data, code);
        }
    }

    /// <summary>
    /// Heartbeat timer driven by ChannelLayer.tick; it either waits for the ack of the heartbeat it
    /// sent or counts toward sending the next one.
    /// </summary>
    class Heart {
        private ChannelLayer host;
        private bool wait;
        private ushort pid;
        private int timer;
        private int lost_count;

        public Heart(ChannelLayer host) {
            this.host = host;
            wait = false;
            pid = 0;
            timer = 0;
        }

        /// <summary>
        /// While waiting, each CHANNEL_ASYNC_WAIT_ACK_TIMEOUT without an ack counts a loss, and the
        /// third loss in a row takes an Online channel Offline. The interval gains (pid &amp; 0x0F)
        /// * 10, so pid 0x1234 adds 40, 0 to 150 in all. If the ticket queue is full, the timer is
        /// not reset and sending is retried on the next tick, though pid already holds the new
        /// value.
        /// </summary>
        public void tick(int dt) {
            if (dt == 0) return;

            timer += dt;
            if (wait) {
                if (timer > host.Timing.CHANNEL_ASYNC_WAIT_ACK_TIMEOUT) {
                    timer = 0;
                    wait = false;
                    lost_count++;
                    if (lost_count >= 3) {
                        lost_count = 0;
                        if (host.State == ChannelLayer.eState.Online)
                            host.State = ChannelLayer.eState.Offline;
                    }
                }
                return;
            }

            var to = (host.State == ChannelLayer.eState.Unpluged) ? host.Timing.CHANNEL_UNPLUGED_HEARTBEAT_TIMEOUT : host.Timing.CHANNEL_HEARTBEAT_TIMEOUT;
            to += (pid & 0x0F) * 10;

            if ((timer > to) && host.trySendHeartbeat(out pid)) {
                timer = 0;
                wait = true;
            }
        }

        /// <summary>
        /// Succeeds only for the pid of the heartbeat still outstanding, and clears the loss count.
        /// </summary>
        public bool tryAck(ushort ack_pid) {
            if (!wait) return false;
            if (pid != ack_pid) return false;
            wait = false;
            timer = 0;
            lost_count = 0;
            return true;
        }

        /// <summary>
        /// Any traffic postpones the next heartbeat, but an outstanding wait is not cancelled.
        /// </summary>
        public void reset() {
            if (!wait)
                timer = 0;
        }
    }

    public class ChannelLayer : iLayer {
        public enum eState {
            Unpluged, Online, Offline
        }

        /// <summary>
        /// Pids of recently received data packets, kept for 1500 so a Repeate of an already
        /// delivered packet is acked without being delivered twice.
        /// </summary>
        private DelayQueue<ushort> rx_history;
        private Deque<iPacket> rx_que;
        private Deque<iPacket> tx_que;
        /// <summary>
        /// Pids owed an Ack. The ack goes out when the delay expires unless send removes the pid
        /// first.
        /// </summary>
        private DelayQueue<ushort> autoack_que;
        /// <summary>
        /// Sent data packets awaiting Ack or Nack; an entry that expires triggers a resend or a
        /// drop in tick.
        /// </summary>
        private DelayQueue<iPacket> waitack_que;
        /// <summary>
        /// Control frames (Ack, Nack, Heartbeat) built by say; tick_tx sends these before any data.
        /// </summary>
        private Deque<iPacket> ticket_que;
        private Heart heart;
        private eState state;
        /// <summary>
        /// Tickets handed to Input whose result has not yet bubbled back.
        /// </summary>
        private int tx_tickets_count;

        /// <summary>
        /// In sync mode nothing new is sent while a ticket is in flight or a data packet awaits
        /// ack; async mode allows up to 5 packets awaiting ack.
        /// </summary>
        public bool AsyncMode { get; set; }
        /// <summary>
        /// When set, the peer's Async flag from a received Heartbeat or Ack decides AsyncMode.
        /// </summary>
        public bool AutoSelectAsyncMode { get; set; }

        public ChannelLayer(int capacity) {
            AutoSelectAsyncMode = true;
            AsyncMode = false;

            state = eState.Unpluged;
            heart = new Heart(this);
            rx_que = new Deque<iPacket>(capacity);
            tx_que = new Deque<iPacket>(capacity);
            ticket_que = new Deque<iPacket>(30);
            rx_history = new DelayQueue<ushort>(30);
            autoack_que = new DelayQueue<ushort>(50);
            waitack_que = new DelayQueue<iPacket>(50);
            Timing = new ProtoTiming();
            tx_tickets_count = 0;
        }

        public int SilentTimer { get; private set; }
        /// <summary>
        /// A real change is mapped to the matching Pipeline event and passed to the host; setting
        /// the same state does nothing.
        /// </summary>
        public eState State {
            get {
                return state;
            }
            set {
                if (state == value)
                    return;

                state = value;
                Pipeline.eInternalEvent ev = Pipeline.eInternalEvent.ChannelUnpluged;
                switch (state) {
                    case eState.Unpluged: ev = Pipeline.eInternalEvent.ChannelUnpluged; break;
                    case eState.Online: ev = Pipeline.eInternalEvent.ChannelOnline; break;
                    case eState.Offline: ev = Pipeline.eInternalEvent.ChannelOffline; break;
                }
                Host.internalEvent(this, ev);
            }
        }
        public iProtoParam Timing { get; private set; }
        /// <summary>
        /// Generates a fresh pid; false when the ticket queue is full.
        /// </summary>
        public bool trySendHeartbeat(out ushort pid) {
            pid = PIDFactory.generatePID();
            return say(pid, ChannelFrame.eCommand.Heartbeat);
        }

        public iPipeline Direction { get; set; }
        public iLayer Output { get; set; }
        public iLayer Input { get; set; }

        private static System.Func<ushort, ushort, bool> UshortComparer = (a, b) => a == b;
        public void die() {
        }

        public iPacket recv() {
            if (rx_que.Empty)
                return null;

            return rx_que.pop();
        }

        /// <summary>
        /// High-priority packets jump to the front. The ChannelTimer tag sets how long the packet
        /// may sit unsent. Removing its pid from autoack_que cancels a pending separate Ack for
        /// that pid.
        /// </summary>
        public bool send(iPacket pkt) {
            if (tx_que.Full)
                return false;
            if (pkt.isHiPriority())
                tx_que.push_front(pkt);
            else
                tx_que.push(pkt);

            pkt.Tags.add(ePacketTags.ChannelTimer, Timing.CHANNEL_TXQUEUE_ROTTEN_TIMEOUT);

            autoack_que.remove(pkt.getPID());
            heart.reset();

            return true;
        }

        /// <summary>
        /// Drains every packet the lower layer has and handles each one through receive.
        /// </summary>
        public void tick_rx() {
            Input.tick_rx();

            while (true) {
                var pkt = Input.recv();
                if (pkt == null)
                    break;

                receive(pkt);
            }
        }

        /// <summary>
        /// In sync mode only one ticket goes out per call. The ticket's result bubbles back during
        /// Input.tick_tx at the end of the call, which brings tx_tickets_count back to 0. A packet
        /// that already carries a resend counter goes out as Repeate. The head is popped only after
        /// Input accepts it and it is registered in waitack_que, with a deadline of the ack timeout
        /// plus 100.
        /// </summary>
        public void tick_tx() {
            while (!ticket_que.Empty) {
                if (!AsyncMode && ((tx_tickets_count != 0) || (waitack_que.Length != 0)))
                    break;

                var pkt = ticket_que.pop();

                if (!Input.send(pkt)) {
                    Host.Logger.write(this, eLogType.Error, "Ошибка при отправке билетика");
                    break;
                }
                tx_tickets_count++;
            }

            while (!tx_que.Empty) {
                if (AsyncMode ? (waitack_que.Length >= 5) : ((tx_tickets_count != 0) || (waitack_que.Length != 0)))
                    break;

                var pkt = tx_que.peek();

                PacketStuff.CHN(pkt).Cmd = pkt.Tags.contains(ePacketTags.ChannelRepSendCounter) ? ChannelFrame.eCommand.Repeate : ChannelFrame.eCommand.Send;

                if (!Input.send(pkt) || waitack_que.Full) {
                    break;
                }

                waitack_que.push(pkt, ((AsyncMode ? Timing.CHANNEL_ASYNC_WAIT_ACK_TIMEOUT : Timing.CHANNEL_SYNC_WAIT_ACK_TIMEOUT) + 100));

                tx_que.pop();
            }

            Input.tick_tx();
        }

        /// <summary>
        /// Any state but Unpluged falls to Unpluged after CHANNEL_MAX_SILENT_TIME without received
        /// traffic. The rotten loop pops and re-pushes each queued packet once, which keeps the
        /// order. Example: a ChannelTimer of 300 with dt 100 becomes 200 and stays; at 0 or below
        /// the packet is dropped as ChannelRotten.
        /// </summary>
        public void tick(int dt) {
            if (dt == 0) return;

            heart.tick(dt);

            if (State != eState.Unpluged) {
                SilentTimer += dt;
                if (SilentTimer > Timing.CHANNEL_MAX_SILENT_TIME) {
                    SilentTimer = 0;
                    State = eState.Unpluged;
                }
            }

            iPacket rotten_check = null;
            for (var i = tx_que.Length; i > 0; i--) {
                rotten_check = tx_que.pop();
                rotten_check.Tags[ePacketTags.ChannelTimer] -= dt;

                if (rotten_check.Tags[ePacketTags.ChannelTimer] > 0)
                    tx_que.push(rotten_check);
                else {
                    confirm(rotten_check, eSendResult.ChannelRotten);
                    Host.Stats.inc(Statistics.Value.ChannelPacketDroped);
                }
            }

            // Delayed acks that came due are queued as Ack tickets.
            autoack_que.tick(dt);
            while (autoack_que.ReadyCount > 0) {
                var pid = autoack_que.pop();
                say(pid, ChannelFrame.eCommand.Ack);
            }

            rx_history.tick(dt);
            rx_history.drop();

            // An expired packet with a resend counter below 2 is queued again with counter + 1.
            // Once the counter is 2, the next expiry drops it as ChannelTripleTimeout and takes a
            // non-Unpluged channel Offline.
            waitack_que.tick(dt);
            while (waitack_que.ReadyCount > 0) {
                rotten_check = waitack_que.pop();
                int repeat;
                rotten_check.Tags.tryGet(ePacketTags.ChannelRepSendCounter, out repeat);
                if (repeat >= 2) {
                    confirm(rotten_check, eSendResult.ChannelTripleTimeout);
                    Host.Stats.inc(Statistics.Value.ChannelPacketDroped);
                    if (State != eState.Unpluged) State = eState.Offline;
                    continue;
                }
                if (tx_que.Full) {
                    confirm(rotten_check, eSendResult.TrafficJam);
                    Host.Stats.inc(Statistics.Value.ChannelPacketDroped);
                    continue;
                }
                rotten_check.Tags.add(ePacketTags.ChannelRepSendCounter, repeat + 1);
                tx_que.push(rotten_check);
                Host.Stats.inc(Statistics.Value.ChannelSendRepeated);
            }
        }

        /// <summary>
        /// Results from the layer below. A ticket always decrements the in-flight count and is
        /// never reported upward. For data, Ok is ignored here because success is confirmed only by
        /// the peer's Ack. Any failure removes the packet from waitack_que and reports it upward at
        /// once.
        /// </summary>
        public void bubbling(object sender, iPacket data, eSendResult code) {
            if (data.Tags.contains(ePacketTags.ChannelTicket)) {
                tx_tickets_count--;
                if (tx_tickets_count < 0)
                    Host.Logger.write(this, eLogType.Warn, "tx_tickets_count:" + tx_tickets_count);

                if ((code == eSendResult.Ok) && (PacketStuff.CHN(data).Cmd == ChannelFrame.eCommand.Heartbeat))
                    Host.Stats.inc(Statistics.Value.ChannelHeartbeatSended);
                data = null;
            } else {
                if (code != eSendResult.Ok) {
                    waitack_que.remove(data);
                    confirm(data, code);
                    Host.Logger.write(this, eLogType.Warn, "send error:" + code.HumanFriendlyName());
                }
            }
        }

        private void confirm(iPacket data, eSendResult code) {
            // Reports to the layer above, or to the Pipeline when this is the top layer.
            iBubblingStage<iPacket, eSendResult> r = (Output != null) ? (iBubblingStage<iPacket, eSendResult>)Output : Direction;
            r.bubbling(this, data, code);
        }

        private bool say(ushort pid, ChannelFrame.eCommand cmd) {
            if (ticket_que.Full)
                return false;
            var tic = new Packet(pid, cmd);
            tic.Tags.add(ePacketTags.ChannelTicket);
            ticket_que.push(tic);
            return true;
        }

        /// <summary>
        /// Every received frame resets the silence timer and postpones the heartbeat.
        /// </summary>
        private void receive(iPacket pkt) {
            var chnf = PacketStuff.CHN(pkt);
            var pid = chnf.PID;

            heart.reset();
            this.SilentTimer = 0;

            switch (chnf.Cmd) {
                case ChannelFrame.eCommand.Heartbeat:
                    if (AutoSelectAsyncMode)
                        AsyncMode = chnf.Async;
                    this.State = eState.Online;
                    say(pid, ChannelFrame.eCommand.Ack);
                    break;
                case ChannelFrame.eCommand.Repeate:
                    // A Repeate whose pid is in rx_history was already delivered, so it is only
                    // acked.
                    if (rx_history.find(pid) >= 0) {
                        say(pid, ChannelFrame.eCommand.Ack);
                        break;
                    }
                    goto case ChannelFrame.eCommand.Send;
                case ChannelFrame.eCommand.Send:
                    if (rx_que.Full) {
                        say(pid, ChannelFrame.eCommand.Nack);
                        Host.Logger.write(this, eLogType.Warn, "Переполнение приемной очереди");

                        Host.Stats.inc(Statistics.Value.ChannelPacketDroped);
                        break;
                    }

                    // The pid is remembered before delivery so that a later Repeate of it is
                    // recognised.
                    rx_history.forced_push(pid, 1500);
                    Host.Stats.inc(Statistics.Value.ChannelPacketReceived);

                    // A packet matching one of ours awaiting ack is acked at once and confirms
                    // ours. Otherwise the ack is delayed, unless autoack_que is full, in which
                    // case it goes out at once.
                    var wp = waitack_que.remove(pkt);
                    if (wp != null) {
                        say(pid, ChannelFrame.eCommand.Ack);
                        confirm(wp, eSendResult.Ok);
                        Host.Stats.inc(Statistics.Value.ChannelPacketSended);
                    } else if (autoack_que.Full)
                        say(pid, ChannelFrame.eCommand.Ack);
                    else
                        autoack_que.push(pkt.getPID(), Timing.CHANNEL_AUTOACK_TIMEOUT);

                    rx_que.push(pkt);
                    break;
                case ChannelFrame.eCommand.Ack:
                    State = eState.Online;
                    if (AutoSelectAsyncMode)
                        AsyncMode = chnf.Async;

                    var ackp = waitack_que.remove(pkt);
                    if (ackp != null) {
                        confirm(ackp, eSendResult.Ok);
                        Host.Stats.inc(Statistics.Value.ChannelPacketSended);
                    } else {
                        // An Ack with no matching data packet may be the reply to the outstanding
                        // heartbeat; otherwise it is counted as a mismatch.
                        if (heart.tryAck(pid))
                            Host.Stats.inc(Statistics.Value.ChannelHBAcked);
                        else
                            Host.Stats.inc(Statistics.Value.ChannelAckMissmath);
                    }
                    break;
                case ChannelFrame.eCommand.Nack:
                    var nackp = waitack_que.remove(pkt);
                    if (nackp != null) {
                        // A Nack for a packet awaiting ack takes the channel Offline and reports
                        // the packet as Nacked.
                        State = eState.Offline;
                        confirm(nackp, eSendResult.Nacked);
                        Host.Stats.inc(Statistics.Value.ChannelPacketDroped);
                    } else
                        Host.Stats.inc(Statistics.Value.ChannelNackMissmath);
                    break;
            }
        }

        /// <summary>
        /// Direction must be a Pipeline for the cast.
        /// </summary>
        private Pipeline Host => (Pipeline)Direction;

        public override string ToString() {
            return Direction.ToString() + ".ChannelLayer";
        }
    }

    public class Pipeline : iPipeline, Tormeno.Net.Log.iLogger {
        public enum eInternalEvent {
            ChannelUnpluged,
            ChannelOnline,
            ChannelOffline
        }

        SocketLayer socket;
        iLayer last_layer;
        iTransportNode node;
        int id;
        eState state;

        /// <summary>
        /// The logger has no name or parent until ID and Node are set; the chain starts as the
        /// socket alone, and it is both first and last layer.
        /// </summary>
        public Pipeline() {
            Logger = new LogNode(null, string.Empty);
            id = -1;
            Node = null;
            Stats = new Statistics();
            socket = new SocketLayer();
            socket.Direction = this;
            last_layer = socket;
            reset();
        }

        /// <summary>
        /// Each layer is stacked above the current top and becomes the new top. Example:
        /// factory(new ChannelLayer(100)) gives socket then channel, with last_layer the channel.
        /// </summary>
        public void factory(params iLayer[] layers) {
            foreach (var l in layers) {
                l.Direction = this;
                last_layer = last_layer.insertAfter(l);
            }
        }

        public void internalEvent(object sender, eInternalEvent eve) {
            switch (eve) {
                case eInternalEvent.ChannelOffline: State = eState.Offline; break;
                case eInternalEvent.ChannelOnline: State = eState.Online; break;
                case eInternalEvent.ChannelUnpluged: State = eState.Unpluged; break;
            }
        }

        /// <summary>
        /// A real change is logged and raises onStateChanged with the id, the new state and 0.
        /// </summary>
        public eState State {
            get {
                return state;
            }
            set {
                if (state == value)
                    return;

                state = value;

                Logger.write(null, eLogType.Info, "change state: " + state);
                onStateChanged?.Invoke(id, state, 0);
            }
        }

        public Statistics Stats { get; private set; }
        public eMode Mode {
            get;
            set;
        }

        private void reset() {
            State = eState.Unpluged;
            Mode = eMode.Line;
        }

        public iLogNode Logger { get; private set; }
        public event DirectionEvent onStateChanged;

        /// <summary>
        /// The logger name shows the id in hex: 26 becomes "Dir:1A".
        /// </summary>
        public int ID {
            get {
                return id;
            }
            set {
                id = value;
                Logger.Name = "Dir:" + id.ToString("X");
            }
        }
        /// <summary>
        /// The logger's parent follows the node's logger; a null node leaves it without a parent.
        /// </summary>
        public iTransportNode Node {
            get { return node; }
            set {
                node = value;
                Logger.Parent = node?.Logger;
            }
        }
        public iSocket Socket { get { return socket; } }

        /// <summary>
        /// Walks from the socket upward and reads Output before calling die on each layer.
        /// </summary>
        public void die() {
            State = eState.Unpluged;
            iLayer node = socket;
            while (node != null) {
                iLayer tmp = node;
                node = node.Output;
                tmp.die();
            }
        }
        public iPacket recv() {
            var ret = last_layer.recv();
            if (ret != null)
                Stats.inc(Statistics.Value.RxPacket);
            return ret;
        }
        public bool send(iPacket pkt) {
            return last_layer.send(pkt);
        }
        public void tick_rx() {
            last_layer.tick_rx();
        }

        public void tick(int dt) {
            last_layer.tick(dt);
        }

        public void tick_tx() {
            last_layer.tick_tx();
        }

        /// <summary>
        /// End of the upward result path: each result counts as TxPacket or FailedTxPacket, then
        /// goes to the node.
        /// </summary>
        public void bubbling(object sender, iPacket data, eSendResult code) {
            Stats.inc((code == eSendResult.Ok) ? Statistics.Value.TxPacket : Statistics.Value.FailedTxPacket);
            if (Node != null)
                Node.bubbling(this, sender, data, code);
        }

        public override string ToString() {
            return "[" + ID + "]";
        }
    }

    public class Statistics {
        public enum Value {
            RxByte,
            TxByte,
            RxPacket,
            TxPacket,
            FailedTxPacket,

            ChannelHeartbeatSended,
            ChannelPacketDroped,
            ChannelPacketSended,
            ChannelPacketReceived,
            ChannelSendRepeated,
            ChannelHBAcked,
            ChannelAckMissmath,
            ChannelNackMissmath
        }
        long[] array;
        int count;
        public Statistics() {
            // One counter per Value, found by counting the enum's names; this works because the
            // values number from 0 without gaps.
            count = Enum.GetNames(typeof(Value)).Length;
            array = new long[count];
            clear();
        }

        public void clear() {
            // clear takes a lock on the array, while inc and acc use Interlocked operations
            // without that lock.
            lock (array) {
                for (var i = 0; i < array.Length; i++)
                    array[i] = 0;
            }
        }

        public void inc(Value inx) { System.Threading.Interlocked.Increment(ref array[(int)inx]); }
        public void acc(Value inx, long value) { System.Threading.Interlocked.Add(ref array[(int)inx], value); }

        public int ItemCount => count;

        public long this[int inx] => array[inx];
        public long this[Value inx] => array[(int)inx];
    }
}
