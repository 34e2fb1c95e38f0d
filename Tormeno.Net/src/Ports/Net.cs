/*
 * Implements packet ports over FTDI USB devices and RS-232 serial ports, plus explorers that find
 * such ports and hand them to port holders, a two-socket portal edge, traffic counters and a
 * per-second traffic history. Each port class gives its own byte-stream members to a FrameDetector
 * whose Input is the port itself. tick_rx moves decoded packets into a bounded receive queue,
 * tick_tx hands queued outgoing packets to the detector, and tick handles error-driven auto-close
 * and traffic reporting. PortExplorer.tick periodically runs discovery, releases ports that are no
 * longer Opened and charges empty holders through chargeHolder. The Map namespace defines nodes
 * that each own sixteen numbered links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Tormeno.UDDB;
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;


namespace Tormeno.Net.Ports {

    /// <summary>
    /// Packet port on the FTDI device named by PortID. Bytes pass through read, write and copyFrom,
    /// the framer turns them into frames, and two bounded deques sit between the framer and callers
    /// of send and recv.
    /// </summary>
    public class FTDIPort : iPort, iSyncObject, iLogger, iBufferedFlow {
        private iLogNode log;
        private FTDI port;
        private FrameDetector framer;
        /// <summary>
        /// Staging area for copyFrom, so each device write there moves at most 256 bytes.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Both queues are bounded: send refuses a packet when tx_que is full, and tick_rx drops a
        /// received packet with a warning when rx_que is full.
        /// </summary>
        private Deque<iPacket> tx_que;
        private Deque<iPacket> rx_que;
        private ePortState state;
        private string port_id;
        /// <summary>
        /// Incremented by every failed device call and zeroed by every successful read or write.
        /// tick closes the port once it exceeds 5, that is after six failures in a row.
        /// </summary>
        private int error_count = 0;
        /// <summary>
        /// rxcnt and txcnt hold the bytes moved since the last tick. tick reports them through
        /// onTraffic and then zeroes them.
        /// </summary>
        private int rxcnt = 0;
        private int txcnt = 0;
        public Exception LastException { get; private set; }

        public string PortID {
            get { return port_id; }
            set { port_id = value; }
        }

        /// <summary>
        /// State is set through the field, so construction raises no onStateChanged event. Device
        /// errors reported by the FTDI callback go to this port's own log node as Error entries.
        /// The callback's id argument is not used.
        /// </summary>
        public FTDIPort(iLogNode parent_log, int rx_queue_size = 10, int tx_queue_size = 5) {
            log = new BufferedLogNode(parent_log, "USB", 20);
            buffer = new byte[256];
            state = ePortState.Closed;
            port = new FTDI(delegate (string id, string err, string txt) {
                LogStuff.msg(log, "FTDI", eLogType.Error, txt, " code:", err, null);
            });
            // The port is both the framer's third constructor argument and its Input, so the
            // framer pulls and pushes bytes through this object's read, write and BytesTo*
            // members.
            framer = new FrameDetector(15, 5, this) {
                Input = this
            };
            tx_que = new Deque<iPacket>(tx_queue_size);
            rx_que = new Deque<iPacket>(rx_queue_size);
        }

        /// <summary>
        /// On success the device is set to 115200 baud, 8 data bits, 1 stop bit, no parity and no
        /// flow control. Both device buffers are purged, latency is set and the error count is
        /// cleared before the state becomes Opened. A failed open sets Failed instead.
        /// </summary>
        public bool open() {
            bool res = port.open(PortID);
            if (res) {
                port.BaundRate = FTDI.eBaundRate._115200;
                port.setDataCharacteristics(FTDI.WordLength._8, FTDI.StopBits._1, FTDI.Parity.None);
                port.setFlowControl(FTDI.FlowControl.None, 0, 0);
                port.setTimeout(0, 0);
                // Purging here discards bytes left from before the open, so the framer does not
                // start on stale data.
                port.purge_RXBBuff();
                port.purge_TXBBuff();
                port.LatencyTimer = 5;
                error_count = 0;
                State = ePortState.Opened;
                return res;
            } else {
                State = ePortState.Failed;
                return res;
            }
        }

        /// <summary>
        /// The state change raises onStateChanged only if the port was not already Closed.
        /// </summary>
        public void close() {
            port.close();
            State = ePortState.Closed;
        }

        /// <summary>
        /// Purging received bytes also resets the framer, so a frame half-assembled from the
        /// discarded bytes is dropped. Neither flag touches tx_que or rx_que.
        /// </summary>
        public void flush(bool rx, bool tx) {
            if (rx) {
                port.purge_RXBBuff();
                framer.resetDetector();
            }
            if (tx) {
                port.purge_TXBBuff();
            }
        }

        /// <summary>
        /// The setter is private. It raises onStateChanged and writes a trace entry only on a real
        /// change, so closing twice logs once.
        /// </summary>
        public ePortState State {
            get { return state; }
            private set {
                if (state == value) {
                    return;
                }
                state = value;
                if (onStateChanged != null) {
                    onStateChanged(this, state);
                }
                Logger.write(this, eLogType.Trace, "Change state to " + state);
            }
        }

        public event PortStateChanged onStateChanged;
        public event TrafficMonitorDelegate onTraffic;

        public void Dispose() {
            close();
        }

        /// <summary>
        /// Expected to be called regularly with elapsed time. An Opened port whose device no longer
        /// reports open, or whose error count is over 5, is closed and marked Failed. The framer is
        /// ticked in every state.
        /// </summary>
        public void tick(int dt) {
            if (State == ePortState.Opened) {
                if ((!port.isOpened()) || (error_count > 5)) {
                    Logger.write(this, eLogType.Info, "Автозакрытие порта из за большого числа ошибок.");
                    error_count = 0;
                    port.close();
                    State = ePortState.Failed;
                }
            }
            framer.tick(dt);
            // The event fires only when bytes moved, and each report covers only the period since
            // the previous tick.
            if ((rxcnt != 0) || (txcnt != 0)) {
                onTraffic?.Invoke(this, rxcnt, txcnt);
                rxcnt = 0;
                txcnt = 0;
            }
        }

        /// <summary>
        /// Drains every frame the framer has ready. Only frames with ID 90 that are also Packet
        /// objects are queued. Other frames are dropped without a log entry.
        /// </summary>
        public void tick_rx() {
            framer.tick_rx();
            iFrame frame;
            while ((frame = framer.recv()) != null) {
                if (frame.ID == 90) {
                    if (frame is Packet new_pkt) {
                        if (!rx_que.Full) {
                            rx_que.push(new_pkt);
                        } else {
                            Logger.write(this, eLogType.Warn, "Принятый пакет потерян из за переполнения приемного буфера.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A packet is popped only after the framer accepts it. If the framer refuses, the packet
        /// stays queued, the loop stops, and it is offered again on the next call.
        /// </summary>
        public void tick_tx() {
            while (!tx_que.Empty) {
                if (!framer.send(tx_que.peek())) {
                    break;
                }
                tx_que.pop();
            }
            framer.tick_tx();
        }

        /// <summary>
        /// count 0 returns at once, and a negative count means all free space reported by
        /// BytesToWrite. Data moves in chunks of at most 256 bytes until count runs out or src
        /// returns 0. For example, count 600 is sent as 256, 256 and 88. A failed write counts an
        /// error and returns the bytes sent before it.
        /// </summary>
        public int copyFrom(iFlow src, int count = -1) {
            int res = 0;
            uint written = 0;
            if (count == 0) {
                return 0;
            }
            if (count < 0) {
                count = BytesToWrite;
            }
            while (count > 0) {
                int readed = src.read(buffer, 0, Math.Min(count, buffer.Length));
                if (readed == 0) {
                    break;
                }
                if (!port.write(buffer, 0, readed, ref written)) {
                    error_count++;
                    return res;
                }
                count -= readed;
                res += readed;
                txcnt += readed;
                error_count = 0;
            }
            return res;
        }
        /// <summary>
        /// Reads straight into dest. A failed device read counts an error and returns 0. A
        /// successful read clears the error count and adds to the rx traffic counter, even when it
        /// returns 0 bytes.
        /// </summary>
        public int read(byte[] dest, int offset, int count) {
            uint readed = 0;
            if (!port.read(dest, offset, count, ref readed)) {
                error_count++;
                return 0;
            }
            error_count = 0;
            rxcnt += (int)readed;
            return (int)readed;
        }
        /// <summary>
        /// A zero count returns before touching the device. Otherwise the result is the byte count
        /// the device reports as written.
        /// </summary>
        public int write(byte[] src, int offset, int count) {
            uint written = 0;
            if (count == 0) {
                return 0;
            }
            if (!port.write(src, offset, count, ref written)) {
                error_count++;
                return 0;
            }
            error_count = 0;
            txcnt += (int)written;
            return (int)written;
        }
        /// <summary>
        /// Bytes waiting in the device's receive queue. A failed status query counts an error and
        /// reports 0.
        /// </summary>
        public int BytesToRead {
            get {
                uint rx = 0;
                uint events = 0;
                if (!port.getQueueStatus(ref rx, ref events)) {
                    error_count++;
                    return 0;
                }
                return (int)rx;

            }
        }
        /// <summary>
        /// Free space is computed against a fixed 512-byte transmit capacity. For example, 100
        /// bytes pending gives 412, and anything over 512 pending gives 0. A failed query counts an
        /// error and reports 0.
        /// </summary>
        public int BytesToWrite {
            get {
                uint rx = 0;
                uint tx = 0;
                if (!port.getQueueStatus(ref rx, ref tx)) {
                    error_count++;
                    return 0;
                }
                if (tx <= 512) {
                    return 512 - (int)tx;
                }
                return 0;
            }
        }
        /// <summary>
        /// True once the device's transmit queue is empty. A failed status query counts an error
        /// and also reports true.
        /// </summary>
        public bool WriteComplete {
            get {
                uint rx = 0;
                uint tx = 0;
                if (!port.getQueueStatus(ref rx, ref tx)) {
                    error_count++;
                    return true;
                }
                return tx == 0;
            }
        }

        

        public iLogNode Logger => log;

        public override string ToString() {
            return PortID;
        }
        #region iLink -realisation-

        /// <summary>
        /// Returns null when nothing is queued. It never waits for data.
        /// </summary>
        public iPacket recv() {
            if (rx_que.Empty) {
                return null;
            }
            return rx_que.pop();
        }

        /// <summary>
        /// Returns false without blocking when the transmit queue is full. The packet is sent to
        /// the wire only by a later tick_tx.
        /// </summary>
        public bool send(iPacket pkt) {
            if (tx_que.Full) {
                return false;
            }
            tx_que.push(pkt);
            return true;
        }

        #endregion
    }










    /// <summary>
    /// Driver presence is checked once, in the constructor. Without the driver, discovery does
    /// nothing and chargeHolder always returns false.
    /// </summary>
    public class FTDIPortExplorer : PortExplorer {
        private iLogNode log;
        private bool present;
        public const string TypeName = "USB";
        /// <summary>
        /// Serial numbers found by the last discovery. chargeHolder removes each entry it uses, so
        /// a serial is given to at most one port per discovery pass.
        /// </summary>
        private List<string> discovered_ports = new List<string>();

        public FTDIPortExplorer(iLogNode parentLog) {
            log = parentLog;
            present = true;
            if (!FTDI.isDriverPresent) {
                present = false;
                log?.write(this, eLogType.Warn, "FTDI driver not found. USB ports disabled.");
            }
        }

        public override string Type => TypeName;

        public override iPort createPort() {
            return new FTDIPort(log, 10, 5);
        }

        /// <summary>
        /// Clears the list and refills it with the serial number reported for each device the
        /// search finds.
        /// </summary>
        public override void discovery() {
            if (!present) {
                return;
            }
            discovered_ports.Clear();
            FTDI.searchValidDevice((int inx, string sn) => {
                discovered_ports.Add(sn);
                return true;
            });
        }

        /// <summary>
        /// A holder without a PortID takes the last discovered serial. Otherwise only an exact
        /// match is used. For example, with [A, B] a holder with a null ID gets B and the list
        /// becomes [A]. The entry is removed before opening, so a failed open is not retried until
        /// the next discovery. A port that fails to open is disposed and not given to the holder.
        /// </summary>
        public override bool chargeHolder(iPortHolder holder) {
            if (!present) {
                return false;
            }
            if (discovered_ports.Count == 0) {
                return false;
            }
            iPort port = null;
            if (holder.PortID == null) {
                // Просто любой порт 
                port = createPort();
                port.PortID = discovered_ports[discovered_ports.Count - 1];
                discovered_ports.RemoveAt(discovered_ports.Count - 1);
            } else {
                // Конкретный порт
                int inx = discovered_ports.FindIndex((string v) => v == holder.PortID);
                if (inx < 0) {
                    return false;
                }
                port = createPort();
                port.PortID = discovered_ports[inx];
                discovered_ports.RemoveAt(inx);
            }
            if (!port.open()) {
                port.Dispose();
                return false;
            }
            holder.charge(port);
            return true;
        }
    }





    /// <summary>
    /// Accumulates byte counts reported by others and publishes them for its port on tick. Nothing
    /// is raised when both counts are zero, and clear discards pending counts without reporting
    /// them.
    /// </summary>
    public class TrafficMonitor : iTrafficMonitor {
        public event TrafficMonitorDelegate onTraffic;

        private int txc;
        private int rxc;
        private iPort port;

        public TrafficMonitor(iPort p) {
            port = p;
            txc = 0;
            rxc = 0;
        }
        
        public void tick() {
            if ((rxc == 0) && (txc == 0)) {
                return;
            }
            onTraffic?.Invoke(port, rxc, txc);
            rxc = 0;
            txc = 0;
        }
        public void addReceived(int cnt) {
            rxc += cnt;
        }
        public void addTransmitted(int cnt) {
            txc += cnt;
        }
        public void clear() {
            rxc = 0;
            txc = 0;
        }
    }









    /// <summary>
    /// Edge with two socket slots. The first socket bound fills the local slot and the next fills
    /// the remote one. Only the local side reaches Port: recv and send from the remote side return
    /// null or false.
    /// </summary>
    public class Portal : iPortal, iEdge {
        private iSocket local_sock;
        private iSocket remote_sock;

        public Portal(iPort port = null) {
            Port = port;
        }

        #region iPortal -realisation-

        public virtual iPort Port {
            get; set;
        }

        /// <summary>
        /// The current local socket is unbound first, so bind then finds the local slot empty. If
        /// value is already the remote socket, bind returns true and leaves it in the remote slot.
        /// Setting null just clears the local slot.
        /// </summary>
        public iSocket LocalSocket {
            get => local_sock;
            set {
                if (local_sock == value) {
                    return;
                }
                unbind(local_sock);
                bind(value);
            }
        }
        /// <summary>
        /// Unbinds both sides, which also clears each socket's Edge reference.
        /// </summary>
        public void die() {
            unbind(local_sock);
            unbind(remote_sock);
        }
        #endregion






        #region iEdge -realisation-
        /// <summary>
        /// Binding a null socket fails, and binding one already held succeeds without change.
        /// Otherwise the local slot is filled first, then the remote one, and the call fails once
        /// both are taken. The socket's Edge is pointed at this portal.
        /// </summary>
        public bool bind(iSocket sock) {
            if (sock == null) {
                return false;
            }
            if ((local_sock == sock) || (remote_sock == sock)) {
                return true;
            }
            if (local_sock == null) {
                local_sock = sock;
                sock.Edge = this;
                return true;
            } else if (remote_sock == null) {
                remote_sock = sock;
                sock.Edge = this;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clears whichever slot holds the socket and resets its Edge. Returns false for null or
        /// for a socket this portal does not hold.
        /// </summary>
        public bool unbind(iSocket sock) {
            if (sock == null) {
                return false;
            }
            if (local_sock == sock) {
                local_sock = null;
                sock.Edge = null;
                return true;
            } else if (remote_sock == sock) {
                remote_sock = null;
                sock.Edge = null;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the socket in the other slot, which may be null. Returns null for a socket that
        /// is not bound here.
        /// </summary>
        public iSocket getOppositeSide(iSocket self) {
            if (local_sock == self) {
                return remote_sock;
            } else if (remote_sock == self) {
                return local_sock;
            }
            return null;
        }
        public bool Connected => (local_sock != null) || (remote_sock != null);
        public bool Local => false; // запрет на переход в другую сеть закрывает логический разрыв между этой и другой сетями
        /// <summary>
        /// A portal without a port counts as Ok. Otherwise only a Failed port makes it not Ok, so
        /// Closed and Opened both count as Ok.
        /// </summary>
        public bool Ok {
            get {
                if (Port == null) {
                    return true;
                }
                return Port.State != ePortState.Failed;
            }
        }
        #endregion






        #region iLink( iPortal ) -realisation-
        /// <summary>
        /// Only the local side reads from the port. Any other side gets null.
        /// </summary>
        public iPacket recv(iSocket side) {
            if (Port == null) {
                return null;
            }
            if (side == local_sock) {
                return Port.recv();
            }
            return null;
        }

        public bool send(iSocket side, iPacket pkt) {
            if (Port == null) {
                return false;
            }
            if (side == local_sock) {
                return Port.send(pkt);
            }
            return false;
        }
        #endregion
    }




    /// <summary>
    /// Collects byte counts through add, and tick moves them into a ring of per-second slots. RxAcc
    /// and TxAcc keep running totals since the last clear.
    /// </summary>
    public class TrafficHistory : iSyncObject {
        private int timer;
        private int[] rxl;
        private int[] txl;
        private int rxacc;
        private int txacc;
        private int head;


        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="length">Длина листа измерений трафика (в секундах записи истории)</param>
        public TrafficHistory(int length = 32, bool fill_on_startup = true) {
            // The ring size is fixed here, and Length counts how many slots hold data, up to that
            // size.
            rxl = new int[length];
            txl = new int[length];
            clear();
            if (fill_on_startup) {
                for (int i = 0; i < length; i++) {
                    add(0, 0);
                }
            }
        }



        public int Length { get; private set; }
        /// <summary>
        /// Running totals since clear. They use long, unlike the per-second int slots, and can also
        /// be set from outside.
        /// </summary>
        public long RxAcc { get; set; }
        public long TxAcc { get; set; }
        // Data per timeline
        //              time ->
        //              |----|----|----|----|----|----|----|
        // bytes/sec  
        // rx       <=> 10   12    13  15    18        10
        // tx       <=> 5     2     6   1     5        11
        public IEnumerable<KeyValuePair<int, int>> Timeline {
            get {
                // Walks backwards from the slot just before head, so the newest second comes
                // first. Only Length slots are yielded.
                for (int dx = 0; dx < Length; dx++) {
                    // Example: ring of 4 slots, head 1 and Length 3 gives indices 0, then -1
                    // wrapped to 3, then 2.
                    int inx = head - 1 - dx;
                    if (inx < 0) {
                        inx += rxl.Length;
                    }
                    yield return new KeyValuePair<int, int>(rxl[inx], txl[inx]);
                }
            }
        }




        /// <summary>
        /// Adds to the accumulators for the current second and to the running totals. The ring
        /// itself changes only in tick.
        /// </summary>
        public void add(int rx, int tx) {
            rxacc += rx;
            txacc += tx;
            RxAcc += rx;
            TxAcc += tx;
        }


        /// <summary>
        /// Resets head, Length and all accumulators. Old slot values stay in the arrays but
        /// Timeline no longer reaches them. The tick timer is not reset.
        /// </summary>
        public void clear() {
            head = 0;
            rxacc = 0;
            txacc = 0;
            Length = 0;
            TxAcc = 0;
            RxAcc = 0;
        }

        /// <summary>
        /// The remainder above 1000 is kept, and at most one slot is pushed per call. For example,
        /// dt 2500 pushes once and leaves timer at 1500, so the next call pushes again.
        /// </summary>
        public void tick(int dt) {
            timer += dt;
            if (timer < 1000) {
                return;
            }
            timer -= 1000;
            push(rxacc, txacc);
            rxacc = 0;
            txacc = 0;
        }
        /// <summary>
        /// Writes at head, then advances head with wraparound. Length grows until the ring is full
        /// and stays there, so older seconds are overwritten.
        /// </summary>
        private void push(int rx, int tx) {
            rxl[head] = rx;
            txl[head] = tx;
            head++;
            if (head >= rxl.Length) {
                head = 0;
            }
            if (Length < rxl.Length) {
                Length++;
            }
        }
    }












    /// <summary>
    /// SerialPort that runs the blocking Open on a long-running task. The result is collected only
    /// when tick is called.
    /// </summary>
    public class AsyncSerialPort : System.IO.Ports.SerialPort {
        private Task open_task;
        private bool opening;
        public Exception LastException { get; private set; }

        public AsyncSerialPort() : base() {
        }

        /// <summary>
        /// Ignored while an open is already in flight. An exception thrown by Open ends up in the
        /// task's Exception property, which tick copies.
        /// </summary>
        public void OpenAsync() {
            if (opening) {
                return;
            }
            open_task = Task.Factory.StartNew(Open, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            opening = true;
        }
        public bool isOpening => opening;
        /// <summary>
        /// Reports false while an open is in flight, otherwise the base IsOpen.
        /// </summary>
        public bool isOpen => opening ? false : IsOpen;

        /// <summary>
        /// Until this runs, isOpening stays true even after the task has finished. LastException
        /// becomes null after a successful open, since Task.Exception is null when the task did not
        /// fault.
        /// </summary>
        public void tick() {
            if ((open_task != null) && open_task.IsCompleted) {
                LastException = open_task.Exception;
                opening = false;
                open_task = null;
            }
        }
    }

    /// <summary>
    /// Serial-port counterpart of FTDIPort with the same queue, framer and tick flow. The open is
    /// asynchronous, so the I/O members return 0 while it is in flight, and they turn exceptions
    /// into error_count increments.
    /// </summary>
    public class RS232Port : iPort, iSyncObject, iLogger, iBufferedFlow {
        private iLogNode log;
        private AsyncSerialPort port;
        private FrameDetector framer;
        private Deque<iPacket> rx_que;
        private Deque<iPacket> tx_que;
        private int error_count;
        private ePortState state;
        private byte[] buffer;
        private int rxcnt = 0;
        private int txcnt = 0;

        /// <summary>
        /// The string is wrapped as the argument list of an attr(...) attribute and parsed. The
        /// name comes from a name, port or id argument, in that order, or else from the first
        /// argument. The baud rate is read only when there is more than one argument, from br,
        /// baudrate, bitrate, rate or speed, or else from the second argument. It must parse as an
        /// int, otherwise an ArgumentException is thrown. With a single argument baudrate stays -1.
        /// </summary>
        public static void parsePortOption(string str, out string port_name, out int baudrate ) {
            port_name = null;
            baudrate = -1;
            var attr = Tormeno.UDDB.Attribute.constructor("attr("+str+")",0, false);
            if(attr == null || attr.ArgsCount == 0) {
                throw new ArgumentException("Не могу разобрать строку параметров для SerialPort - '" + str + "'");
            }
            if (!attr.tryGetArg("name", out port_name)) {
                if (!attr.tryGetArg("port", out port_name)) {
                    if (!attr.tryGetArg("id", out port_name)) {
                        port_name = attr.getArg(0).Value;
                    }
                }
            }
            if (attr.ArgsCount > 1) {
                if (!attr.tryGetArg("br", out string a)) {
                    if (!attr.tryGetArg("baudrate", out a)) {
                        if (!attr.tryGetArg("bitrate", out a)) {
                            if (!attr.tryGetArg("rate", out a)) {
                                if (!attr.tryGetArg("speed", out a)) {
                                    a = attr.getArg(1).Value;
                                }
                            }
                        }
                    }
                }
                if (!int.TryParse(a, out int br)) {
                    throw new ArgumentException("Не могу разобрать параметр baudrate для SerialPort - '" + a + "'");
                }
                baudrate = br;
            }
        }

        public int BaudRate { get; set; }
        public string PortName { get; set; }

        /// <summary>
        /// A non-positive baud_rate falls back to 115200.
        /// </summary>
        public RS232Port(iLogNode parent_log, int baud_rate = 0, int rx_queue_size = 10, int tx_queue_size = 5) {
            log = new BufferedLogNode(parent_log, "RS-232", 20);
            port = new AsyncSerialPort();
            buffer = new byte[256];

            framer = new FrameDetector(15, 5, this) {
                Input = this
            };
            rx_que = new Deque<iPacket>(rx_queue_size);
            tx_que = new Deque<iPacket>(tx_queue_size);
            state = ePortState.Closed;

            BaudRate = baud_rate;
            if (BaudRate <= 0) {
                BaudRate = 115200;
            }
        }
        public event PortStateChanged onStateChanged;
        public event TrafficMonitorDelegate onTraffic;

        public Exception LastException { get; private set; }

        private string port_id;
        /// <summary>
        /// The setter parses the value at once and can throw ArgumentException. port_id is stored
        /// before parsing. A parsed rate of zero or less keeps the current BaudRate.
        /// </summary>
        public string PortID {
            get { return port_id; }
            set {
                port_id = value;
                parsePortOption(port_id, out string pn, out int br);
                PortName = pn;
                if (br > 0) {
                    BaudRate = br;
                }
            }
        }

        /// <summary>
        /// Configures the serial port and only starts the open. The method returns true and sets
        /// Opened at once, and the real outcome is seen later in tick. LastException here can only
        /// carry the result of an earlier attempt, because tick is what fills port.LastException.
        /// </summary>
        public bool open() {
            if (port.isOpen) {
                close();
            }
            error_count = 0;
            port.PortName = PortName;
            port.DataBits = 8;
            port.StopBits = System.IO.Ports.StopBits.One;
            port.ReadBufferSize = 4096;
            port.WriteBufferSize = 256;
            port.ReadTimeout = 0;
            // -1 is SerialPort's infinite timeout, so Write blocks until its bytes are accepted.
            // write limits each call to the free buffer space.
            port.WriteTimeout = -1;
            port.BaudRate = BaudRate;
            port.DtrEnable = true;
            port.RtsEnable = true;


            port.OpenAsync();

            if (port.LastException != null) {
                LastException = port.LastException;
            }
            State = ePortState.Opened;
            return true;
        }
        public void close() {
            try {
                port.Close();
            } catch {
                // ignore disconnect exceptions
            }
            State = ePortState.Closed;
        }
        /// <summary>
        /// A discard failure counts as an error. The framer is still reset when rx is requested.
        /// </summary>
        public void flush(bool rx, bool tx) {
            try {
                if (rx) {
                    port.DiscardInBuffer();
                }
                if (tx) {
                    port.DiscardOutBuffer();
                }
            } catch {
                error_count++;
            }
            if (rx) {
                framer.resetDetector();
            }
        }
        /// <summary>
        /// Unlike FTDIPort, the setter is public. It fires the event and trace entry only on a real
        /// change.
        /// </summary>
        public ePortState State {
            get { return state; }
            set {
                if (value == state) {
                    return;
                }
                state = value;
                if (onStateChanged != null) {
                    onStateChanged(this, state);
                }
                Logger.write(this, eLogType.Trace, "Change state to " + state);
            }
        }
        public void Dispose() {
            port.Dispose();
            State = ePortState.Closed;
        }
        /// <summary>
        /// port.tick runs first, so a finished open is collected before the checks below. More than
        /// 5 errors close the port and mark it Failed. A port still marked Opened that is neither
        /// open nor opening becomes Closed, which is how a failed async open or a lost device is
        /// noticed.
        /// </summary>
        public void tick(int dt) {
            port.tick();
            if (error_count > 5) {
                error_count = 0;
                try {
                    port.Close();
                } catch {
                    // ignore
                }
                log.write(this, eLogType.Info, "Автозакрытие порта из за большого числа ошибок.");
                State = ePortState.Failed;
            }

            if (!port.isOpen && (State == ePortState.Opened) && !port.isOpening) {
                State = ePortState.Closed;
            }


            framer.tick(dt);
            if ((rxcnt != 0) || (txcnt != 0)) {
                onTraffic?.Invoke(this, rxcnt, txcnt);
                rxcnt = 0;
                txcnt = 0;
            }
        }

        public void tick_rx() {
            framer.tick_rx();
            iFrame frame;
            while ((frame = framer.recv()) != null) {
                if (frame.ID == 90) {
                    if (frame is Packet new_pkt) {
                        if (!rx_que.Full) {
                            rx_que.push(new_pkt);
                        } else {
                            Logger.write(this, eLogType.Warn, "Принятый пакет потерян из за переполнения приемного буфера.");
                        }
                    }
                }
            }
        }

        public void tick_tx() {
            while (!tx_que.Empty) {
                if (!framer.send(tx_que.peek())) {
                    break;
                }
                tx_que.pop();
            }
            framer.tick_tx();
        }

        public iLogNode Logger => log;
        /// <summary>
        /// False while opening. An exception counts an error and reports true.
        /// </summary>
        public bool WriteComplete {
            get {
                try {
                    return (!port.isOpening) && (port.BytesToWrite == 0);
                } catch {
                    error_count++;
                    return true;
                }
            }
        }
        public int BytesToRead {
            get {
                try {
                    return port.isOpening ? 0 : port.BytesToRead;
                } catch {
                    error_count++;
                    return 0;
                }
            }
        }
        /// <summary>
        /// Free space in the 256-byte write buffer set by open. For example, 56 bytes pending gives
        /// 200. Reports 0 while opening or on an exception.
        /// </summary>
        public int BytesToWrite {
            get {
                try {
                    return port.isOpening ? 0 : port.WriteBufferSize - port.BytesToWrite;
                } catch {
                    error_count++;
                    return 0;
                }
            }
        }
        /// <summary>
        /// Works like the FTDI version but uses the blocking SerialPort.Write. An exception stops
        /// the loop and counts an error, and the bytes of the chunk that threw are not included in
        /// the result.
        /// </summary>
        public int copyFrom(iFlow src, int count = -1) {
            int res = 0;
            if (port.isOpening) {
                return 0;
            }
            if (!port.IsOpen) {
                return 0;
            }
            if (count == 0) {
                return 0;
            }
            if (count < 0) {
                count = BytesToWrite;
            }
            try {
                while (count > 0) {
                    int readed = src.read(buffer, 0, Math.Min(count, buffer.Length));
                    if (readed == 0) {
                        break;
                    }
                    port.Write(buffer, 0, readed);
                    count -= readed;
                    res += readed;
                    txcnt += readed;
                    error_count = 0;
                }
            } catch (Exception e) {
                LastException = e;
                Logger.write(this, eLogType.Warn, "copyFrom - " + e.ToString());
                error_count++;
            }
            return res;
        }
        public int read(byte[] dest, int offset, int count) {
            int readed = 0;
            try {
                if (port.isOpening) {
                    return 0;
                }
                if (!port.IsOpen) {
                    return 0;
                }
                // With ReadTimeout 0, SerialPort.Read throws TimeoutException when no data is
                // waiting. Checking BytesToRead first keeps an idle line from counting as an
                // error.
                if (port.BytesToRead == 0) {
                    return 0;
                }
                readed = port.Read(dest, offset, count);
                rxcnt += readed;
                error_count = 0;
            } catch (Exception e) {
                LastException = e;
                Logger.write(this, eLogType.Warn, "read - " + e.ToString());
                error_count++;
            }
            return readed;
        }
        public int write(byte[] src, int offset, int count) {
            try {
                if (port.isOpening) {
                    return 0;
                }
                if (!port.IsOpen) {
                    return 0;
                }
                // Clamps count so pending plus new bytes stays below the buffer size. For example,
                // with a 256-byte buffer, 200 pending and count 100, only 55 bytes are written.
                if ((port.BytesToWrite + count) >= port.WriteBufferSize) {
                    count = port.WriteBufferSize - port.BytesToWrite - 1;
                }
                port.Write(src, offset, count);
                txcnt += count;
                error_count = 0;
            } catch (Exception e) {
                LastException = e;
                Logger.write(this, eLogType.Warn, "write - " + e.ToString());
                error_count++;
                count = 0;
            }
            return count;
        }

        public override string ToString() {
            return PortID;
        }

        #region iLink -realisation-
        public iPacket recv() {
            if (!rx_que.Empty) {
                return rx_que.pop();
            }
            return null;
        }

        public bool send(iPacket pkt) {
            if (tx_que.Full) {
                return false;
            }
            tx_que.push(pkt);
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Nothing is discovered for serial ports. Every holder must carry its own PortID, which
    /// RS232Port parses.
    /// </summary>
    public class RS232PortExplorer : PortExplorer {
        private iLogNode log;
        public const string TypeName = "Serial";
        public RS232PortExplorer(iLogNode parentLog) {
            log = parentLog;
        }
        public override string Type => TypeName;

        public override iPort createPort() {
            return new RS232Port(log, 0, 10, 5);
        }
        public override void discovery() {
            // nothing can be discovered here. all work described in "parsePortOption" call.
        }
        /// <summary>
        /// open only starts the connection, so the holder is charged before the device is actually
        /// open. A failed open later turns the port Closed, and PortExplorer.tick then releases it
        /// from the holder.
        /// </summary>
        public override bool chargeHolder(iPortHolder holder) {
            if (holder.PortID == null) {
                return false;
            }
            iPort port = null;
            port = createPort();
            port.PortID = holder.PortID;
            try {
                port.open();
                holder.charge(port);
                return true;
            } catch {
                port.Dispose();
                return false;
            }
        }
    }




    /// <summary>
    /// Base for port explorers. It keeps a sorted holder list and ticks each holder on every call.
    /// Every RefreshTime units of dt it runs discovery, releases ports that are not Opened, and
    /// charges each enabled empty holder through the subclass's chargeHolder.
    /// </summary>
    public abstract class PortExplorer : iPortExplorer, iSyncNetObject {
        private int timer;


        public abstract void discovery();
        public abstract bool chargeHolder(iPortHolder holder);
        public abstract string Type { get; }
        public abstract iPort createPort();



        private List<iPortHolder> holders = new List<iPortHolder>();

        public PortExplorer() {
            RefreshTime = 5000;
            // The timer starts 1000 below RefreshTime, so the first refresh comes after 1000 units
            // rather than a full period.
            timer = RefreshTime - 1000;
        }
        public int RefreshTime { get; set; }
        public virtual iPortHolder createHolder(string portID = null, byte priority = 127) {
            return new PortHolder(this, portID, priority);
        }
        /// <summary>
        /// Duplicates are found by reference and ignored. The list is re-sorted after every add,
        /// and that order is the order in which holders are charged.
        /// </summary>
        public void addPortHolder(iPortHolder holder) {
            if (holders.FindIndex((iPortHolder v) => v == holder) >= 0) {
                return;
            }
            holders.Add(holder);
            holders.Sort();
        }
        public void removePortHolder(iPortHolder holder) {
            holders.Remove(holder);
        }
        public virtual void tick(int dt) {
            foreach (iPortHolder holder in holders) {
                holder.tick(dt);
            }

            // A zero dt still ticks the holders but never advances the refresh timer.
            if (dt == 0) {
                return;
            }

            timer += dt;
            if (timer >= RefreshTime) {
                // Any time above RefreshTime is dropped, unlike TrafficHistory's timer.
                timer = 0;
                if (holders.Any((iPortHolder holder) =>
                    (holder.Port == null) && (!holder.Disabled))) {
                    // Discovery runs only when at least one enabled holder lacks a port.
                    discovery();
                }
                foreach (iPortHolder holder in holders) {
                    if (holder.Port != null) {
                        // A port that is not Opened is closed and taken from its holder. The
                        // continue means that holder is charged again only on a later refresh.
                        if (holder.Port.State != ePortState.Opened) {
                            holder.Port.close();
                            holder.charge(null);
                        }
                        continue;
                    }
                    if (holder.Disabled) {
                        continue;
                    }
                    chargeHolder(holder);
                }
            }
        }
        public void tick_rx() {
            foreach (iPortHolder holder in holders) {
                holder.tick_rx();
            }
        }
        public void tick_tx() {
            foreach (iPortHolder holder in holders) {
                holder.tick_tx();
            }
        }

    }
}

namespace Tormeno.Net.Map {
    /// <summary>
    /// Numbered link owned by a Node. Pair starts as null and can be set from outside.
    /// </summary>
    public class Link {
        public Link(Node parent, int id) {
            Parent = parent;
            ID = id;
            Pair = null;
        }
        public Node Parent { get; private set; }
        public int ID { get; private set; }
        public Link Pair { get; set; }
    }

    /// <summary>
    /// Each node creates sixteen links in its constructor, numbered 0 to 15 and parented to itself.
    /// The indexer returns them directly, so an index outside 0 to 15 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public abstract class Node {
        private Link[] dirs = new Link[16];

        public Node() {
            Path = new NetPath();
            for (int i=0;i<dirs.Length;i++) {
                dirs[i] = new Link(this, i);
            }
        }

        public abstract void onPlaced();
        public abstract void onLink(int direction_id);
        public abstract void onUnlink(int direction_id);
        public abstract void onDroped();

        public NetPath Path { get; private set; }
        public int Weight { get; set; }
        public Link this[int dir] => dirs[dir];
    }
}
