/*
 * Wraps one port as a graph edge with two socket slots, a local and a remote. charge swaps the
 * wrapped port, moves the traffic subscription to the new port so History only records the current
 * port, and raises onCharge. connect and disconnect register the holder with the explorer and
 * clear its net and path. tick counts down the emulated-failure timer and advances History and the
 * port. recv and send reach the port only for the local socket.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Log;
using Tormeno.Net.Pipeline;
using System;

namespace Tormeno.Net.Ports {
    public class PortHolder : iPortHolder, iEdge, IComparable<iPortHolder> {
        
        public PortHolder(iPortExplorer host, string portID, byte priority) {
            Explorer=host;
            PortID=portID;
            Priority=priority;
            History=new TrafficHistory(32, true);
            disabled=false;
        }

        private bool disabled;
        private iSocket local_sock;
        private iSocket remote_sock;
        /// <summary>
        /// While positive, send and recv drop packets; tick subtracts dt from it, so it is in the
        /// same units as dt.
        /// </summary>
        private int fail_timer;

        public iSocket LocalSocket {
            get { return local_sock; }
            set {
                // Setting null unbinds the old socket and then does nothing more, because
                // bind(null) returns false.
                if(local_sock==value) return;
                // Замещаем сокет, если сокет новый то unbind не выполнится
                unbind(local_sock);
                bind(value);
            }
        }
        public iPortExplorer Explorer { get; private set; }
        public iVirtualNet Net { get; private set; }
        public NetPath Path { get; private set; }
        public string PortID { get; private set; } // Defined by port parser in PortRegistry as PortCreator
        /// <summary>
        /// Приоритет портов позволяет производить сортировку и упорядочивать порты
        /// так, чтобы на большую скорость подрузались первыми.
        /// </summary>
        public byte Priority { get; private set; }
        public iPort Port { get; private set; }
        /// <summary>
        /// is for show tag in WinForms
        /// </summary>
        public String Label { get; set; }

        public Exception LastPortException { get; private set; }
        /// <summary>
        /// The old port's handler is removed before the new one is added, so traffic is never
        /// counted twice. LastPortException takes the old port's exception first, then the new
        /// port's if it has one. onCharge receives true while a port is held.
        /// </summary>
        public void charge(iPort p) {
            if(Port==null&&p==null) return;
            if(Port==p) return;

            if(Port!=null) {
                Port.onTraffic-=Port_onTraffic;
                if(Port.LastException!=null)
                    LastPortException=Port.LastException;
            }
            if(p!=null) {
                p.onTraffic+=Port_onTraffic;
                if(p.LastException!=null)
                    LastPortException=p.LastException;
            }

            Port=p;

            if(onCharge!=null)
                onCharge(this, Port!=null);
        }

        void Port_onTraffic(iPort sender, int rx_bytes_count, int tx_bytes_count) {
            History.add(rx_bytes_count, tx_bytes_count);
        }
        public void connect(iVirtualNet net, NetPath path) {
            // Net and Path are stored before registration, so the explorer already sees them when
            // it adds the holder.
            this.Net=net; Path=path;
            Explorer.addPortHolder(this);
        }
        public void disconnect() {
            // charge(null) raises onCharge(false) before the holder leaves the explorer.
            if(Port!=null) {
                Port.close();
                charge(null);
            }

            Explorer.removePortHolder(this);
            Path=null;
            this.Net=null;
        }

        public bool Disabled {
            get { return disabled; }
            set {
                if(disabled==value) return;
                disabled=value;
                // Disabling closes and drops the current port; enabling does not open one.
                if(disabled&&Port!=null) {
                    Port.close();
                    charge(null);
                }
            }
        }

        public eState LogicalState {
            get {
                if(Port==null) return eState.Unpluged;
                if(this.Net==null||Path==null) return eState.Unpluged;

                // The path is cloned so that pop_back leaves the stored Path intact. The popped
                // last element is the direction index on the parent device: a path ending in 3
                // yields the state of direction 3 on the device at the shorter path.
                NetPath back=Path.clone();
                int dir=back.pop_back();
                iVirtualDevice device=this.Net.getDevice(back);
                if(device==null) return eState.Unpluged;
                return device.Hub.getDirectionState(dir);
            }
        }

        public void emulateConnectionFailure(int timeout) {
            fail_timer=timeout;
        }

        public TrafficHistory History { get; }
        public event OnChargeHolder onCharge;

        #region iEdge
        public void die() {
            // Unbinding clears each socket's Edge. Port is set to null directly, so onCharge is
            // not raised and the traffic handler stays attached.
            unbind(local_sock);
            unbind(remote_sock);
            if(Port!=null) {
                Port.close();
                Port=null;
            }
        }

        public bool bind(iSocket sock) {
            // The first free slot is filled, local before remote. Binding a socket that is already
            // bound returns true; when both slots are taken it returns false.
            if(sock==null) return false;

            if(local_sock==sock||remote_sock==sock) return true;

            if(local_sock==null) {
                local_sock=sock;
                sock.Edge=this;
                return true;
            }
            if(remote_sock==null) {
                remote_sock=sock;
                sock.Edge=this;
                return true;
            }
            return false;
        }
        public bool unbind(iSocket sock) {
            if(sock==null) return false;

            if(local_sock==sock) {
                local_sock=null;
                sock.Edge=null;
                return true;
            } else if(remote_sock==sock) {
                remote_sock=null;
                sock.Edge=null;
                return true;
            } else
                return false;
        }
        public iSocket getOppositeSide(iSocket self) {
            // A socket that is in neither slot yields null.
            if(local_sock==self) return remote_sock;
            else if(remote_sock==self) return local_sock;
            return null;
        }


        public bool Connected { get { return local_sock!=null||remote_sock!=null; } }
        public bool Local { get { return false; } }
        public bool Ok { get { return Port!=null&&Port.State==ePortState.Opened; } }
        public iPacket recv(iSocket side) {
            if(Port==null) return null;
            // During emulated failure one packet is taken off the port and discarded, so the
            // port's queue keeps draining.
            if(fail_timer>0) {
                // eat packet
                Port.recv();
                return null;
            }

            if(local_sock==side)
                return Port.recv();

            return null;
        }
        public bool send(iSocket side, iPacket pkt) {
            if(Port==null) return false;
            // A dropped packet still reports success, so callers behave as if it was sent.
            if(fail_timer>0) {
                // eat packet
                return true;
            }
            return local_sock==side&&Port.send(pkt);
        }
        public void tick(int dt) {
            if(fail_timer>0) {
                fail_timer-=dt;
            }
            History.tick(dt);
            if(Port!=null) {
                Port.tick(dt);
                // This is overwritten on every tick, including with null once the port has no
                // error.
                LastPortException=Port.LastException;
            }
        }
        public void tick_rx() {
            if(Port!=null)
                Port.tick_rx();
        }
        public void tick_tx() {
            if(Port!=null)
                Port.tick_tx();
        }
        #endregion
        /// <summary>
        /// Holders without a PortID sort before those with one. Otherwise they sort by Priority
        /// ascending: priority 2 against 5 gives -1, and equal priorities give 0.
        /// </summary>
        public int CompareTo(iPortHolder o) {
            if(PortID==null&&o.PortID!=null) { return -1; }
            if(PortID!=null&&o.PortID==null) { return 1; }

            if(Priority==o.Priority) return 0;

            if(Priority>=o.Priority) return 1;
            else return -1;
        }
        public override string ToString() {
            return "PortHolder "+Explorer.Type+" "+(string.IsNullOrEmpty(PortID) ? "''" : PortID);
        }

    }
}
