/*
 * Adapts the UDP link to iPort. open parses port_id into endpoints on a background task and
 * reports Opened at once; tick polls that task, creates the UDP link when the task has finished,
 * then forwards tick and watches the link's health and received traffic. recv, send and
 * tick_rx/tick_tx forward to the link only after it exists, so until then send returns false and
 * recv returns null.
 */
using Tormeno.Net.Log;
using System;
using System.Threading.Tasks;

namespace Tormeno.Net.Ports
{
    /// <summary>
    /// Специализация класса UDP. Взаимодействие с интерфейсом iPort.
    /// PortID handle format &lt;LocalIP | LocalHost&gt;:&lt;LocalPort&gt;&lt;RemoteIP | RemoteHost&gt;:&lt;RemotePort&gt;
    /// </summary>
    public class UdpPort : iPort {
        /// <summary>
        /// Parsing may resolve host names through DNS, which is why it runs as a task.
        /// </summary>
        Task<UdpPortHandle> resolver;
        UDP udp;
        String port_id;
        ePortState state;
        /// <summary>
        /// Set by open and cleared by close or when tick consumes the task, so a task that finishes
        /// after close is ignored.
        /// </summary>
        bool async_address_resolve_state;

        // Watchdog params совершенно не связан с поддержанием канала активносним, это
        // задача протокола, а не порта. Watchdog проверяет только то, что отправленные
        // в канал данные фактиески уходят
        const int cWatchdogTimeout=30000;
        /// <summary>
        /// Counts down from cWatchdogTimeout; it is reloaded when a window expires and when a new
        /// link is created.
        /// </summary>
        int watchdog_timer;
        /// <summary>
        /// Sum of bytes received in the current watchdog window.
        /// </summary>
        int watchdog_traffic;

        public UdpPort(iLogNode parent_log) {
            Logger=new BufferedLogNode(parent_log, "UDP", 20);
            state=ePortState.Closed;
        }

        public bool RawMode { get; set; }
        public Exception LastException { get; private set; }

        #region iPort
        public string PortID { get { return port_id; } set { port_id=value; } }
        public bool open() {
            // Reopening first disposes any existing link.
            if(State!=ePortState.Closed) close();

            resolver=Task.Factory.StartNew(() => {
                return new UdpPortHandle() { Handle=port_id };
            });

            async_address_resolve_state=true;

            State=ePortState.Opened;
            return true;
        }
        public void close() {
            async_address_resolve_state=false;
            if(udp!=null) { udp.Dispose(); udp=null; }
            State=ePortState.Closed;
        }

        public void flush(bool rx, bool tx) {
        }
        public ePortState State {
            get { return state; }
            set {
                // All events is decouple,
                // this subsystem can`t influence into logical parts
                if(value!=state) {
                    state=value;

                    // The event is raised only on an actual change of state.
                    if(onStateChanged!=null)
                        onStateChanged(this, state);
                }
                state=value;
            }
        }
        public event PortStateChanged onStateChanged;
        public event TrafficMonitorDelegate onTraffic;
        #endregion
        #region IDisposable
        public void Dispose() {
            close();
        }
        #endregion
        #region iLink
        public void tick(int dt) {
            if(async_address_resolve_state) {
                if(resolver==null) {
                    async_address_resolve_state=false;
                    State=ePortState.Failed;
                } else if(resolver.IsCompleted) {
                    async_address_resolve_state=false;
                    try {
                        // IsCompleted is also true for a faulted task; in that case
                        // resolver.Result throws, and the exception is recorded in LastException
                        // and the port marked Failed.
                        udp=new UDP(resolver.Result, Logger);
                        udp.RawMode=RawMode;
                        udp.onTraffic+=Udp_onTraffic;
                        watchdog_timer=cWatchdogTimeout;
                    } catch(Exception e) {
                        LastException=e;
                        Logger.write(null, eLogType.Error, "Open port ID:'"+port_id+"' + exception:"+e.ToString());
                        State=ePortState.Failed;
                    }
                } else if(resolver.IsFaulted||resolver.IsCanceled) {
                    async_address_resolve_state=false;
                    State=ePortState.Failed;
                }
            }
            if(udp!=null) {
                udp.tick(dt);
                // The link reports Ok false after more than five consecutive receive or send
                // errors.
                if(udp.Ok==false) State=ePortState.Failed;

                watchdog_timer-=dt;
                // When a window ends with no received bytes the port fails. With dt of 100, the
                // timer reaches -100 on the 301st tick.
                if(watchdog_timer<0) {
                    watchdog_timer=cWatchdogTimeout;
                    if(watchdog_traffic==0) State=ePortState.Failed;
                    watchdog_traffic=0;
                }
            }
        }

        void Udp_onTraffic(iPort sender, int rx_bytes_count, int tx_bytes_count) {
            // Only received bytes feed the watchdog. The event is re-raised with this port as
            // sender because the link passes null.
            watchdog_traffic+=rx_bytes_count;
            if(onTraffic!=null)
                onTraffic(this, rx_bytes_count, tx_bytes_count);
        }

        public void tick_rx() { if(udp!=null) udp.tick_rx(); }
        public void tick_tx() { if(udp!=null) udp.tick_tx(); }
        #endregion

        public iLogNode Logger { get; private set; }


        public iPacket recv() {
            if(udp!=null) return udp.recv();
            return null;
        }

        public bool send(iPacket pkt) {
            return udp!=null&&udp.send(pkt);
        }

        public override string ToString() {
            return PortID;
        }
    }
}
