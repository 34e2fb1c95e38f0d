using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Tormeno.Net.Ports {
    // UDP Система может работать в двух режимах: RawMode и AggregateMode
    //  - RawMode предполагает, что один пакет вложен в одну датаграму. Задержка передачи минимальна,
    //  пропускная способность канала ограниченна из-за того что на каждый пакет кроме заголовка UDP,
    //  IP добавляется также заголовок Packet особого формата 
    //	- AggregateMode формат нагрузки - PSIG + packet + PSIG + packet + .....
    // 
    // При синхронизации протоколов код со стороны основного потока должен блокироваться(ждать когда поток
    // обмена закончит передачу пакетов)
    public class UDP : IDisposable, iLink {
        /// <summary>
        /// Four-byte marker put in front of every packet in aggregate mode; a receiver rejects a
        /// datagram at the first word that does not match it.
        /// </summary>
        const uint PacketSign=(((uint)'p')<<24)
                            |(((uint)'k')<<16)
                            |(((uint)'t')<<8)
                            |(((uint)' ')<<0);
        /// <summary>
        /// Aggregation stops adding packets once the written bytes plus the reserve reach this
        /// size, so a datagram stays near 1400 bytes.
        /// </summary>
        const int DatagramMaxSize=1400;
        /// <summary>
        /// Room kept back for one more serialized packet; for example, at WritePosition 1139,
        /// 1139+261=1400 is not below the limit, so the datagram is sent.
        /// </summary>
        const int PacketReserve=261;

        private UdpClient udp;
        private IPEndPoint remote_point=new IPEndPoint(IPAddress.Any, 0);
        private int error_count;

        Deque<iPacket> rx_que;
        Deque<iPacket> tx_que;
        SerialStream tx_stream;
        SerialStream rx_stream;

        public event TrafficMonitorDelegate onTraffic;
        volatile bool tx_complete;
        int rxcnt; int txcnt;

        private UDP(iLogNode parentLog) {
            ParentLogNode=parentLog;
            rx_que=new Deque<iPacket>(50);
            tx_que=new Deque<iPacket>(50);
            // Leaves headroom above DatagramMaxSize so the last packet appended still fits in the
            // buffer.
            tx_stream=new SerialStream(1432);
            rx_stream=new SerialStream((byte[])null, 0, 0);
            Ok=true;
            tx_complete=true;
        }
        public UDP(int local_port, int remote_port, iLogNode parentLog=null) : this(parentLog) {
            IPAddress remote=getLocalIP();
            RemoteSide=new IPEndPoint(remote, remote_port);
            LocalSide=new IPEndPoint(remote, local_port);
            init();
        }
        /// <summary>
        /// Дейтаграмма XX.XX.XX.XX:RP --> XX.XX.XX.XX:LP
        /// </summary>
        /// <param name="local_port"></param>
        /// <param name="remote_side"></param>
        public UDP(int local_port, IPEndPoint remote_side, iLogNode parentLog=null) : this(parentLog) {
            RemoteSide=new IPEndPoint(remote_side.Address, remote_side.Port);
            LocalSide=new IPEndPoint(getLocalIP(), local_port);
            init();
        }
        /// <summary>
        /// Дейтаграмма Local IP:LP --> &lt;remote_ip:RP&gt; , или другими словами
        /// Сокет слушает все Local интерфейсы. разрешение имени в IP производится
        /// один раз во время инициализации
        /// </summary>
        /// <param name="local_port"></param>
        /// <param name="host_name"></param>
        /// <param name="remote_port"></param>
        public UDP(int local_port, string host_name, int remote_port, iLogNode parentLog=null) : this(parentLog) {
            IPAddress remote=null;
            try {
                LocalSide=new IPEndPoint(getLocalIP(), local_port);
                // Any resolve failure leaves Ok false and skips init, so udp stays null and this
                // instance cannot send or receive.
                remote=selectIP4Address(Dns.GetHostEntry(host_name).AddressList);
                RemoteSide=new IPEndPoint(remote, remote_port);
            } catch(SocketException) {
                Ok=false;
            } catch(Exception) {
                Ok=false;
            }
            if(remote!=null)
                init();
        }
        /// <summary>
        /// Дейтаграмма local_side --> remote side
        /// </summary>
        /// <param name="local_side"></param>
        /// <param name="remote_side"></param>
        public UDP(IPEndPoint local_side, IPEndPoint remote_side, iLogNode parentLog=null) : this(parentLog) {
            RemoteSide=new IPEndPoint(remote_side.Address, remote_side.Port);
            LocalSide=new IPEndPoint(local_side.Address, local_side.Port);
            init();
        }
        /// <summary>
        /// Установка направления на основе структуры UdpPortHandle
        /// </summary>
        public UDP(UdpPortHandle handle, iLogNode parentLog=null) : this(parentLog) {
            RemoteSide=handle.RemotePoint;
            LocalSide=handle.LocalPoint;

            init();
        }
        /// <summary>
        /// RawMode is a simple mode - one datagram contain only one packet.
        /// AggregateMode mean that a datagram may contain more than one packet 
        /// This behavior control by setting property RawMode.
        /// </summary>
        public bool RawMode { get; set; }
        void init() {
            // Binds to LocalSide and fixes the peer, so Receive only yields datagrams from
            // RemoteSide.
            udp=new UdpClient(LocalSide);
            udp.Connect(RemoteSide);
        }

        /// <summary>
        /// Выбор первого IP адреса из набора принадлежащих текущему узлу,
        /// только ip4 адреса. Используйте этот метод для генерации Ip для UDP сокета.
        /// Если важны все IP адреса, то работайте напрямую с Dns классом или UdpClient.Client.
        /// Возвращает null если сетевой интерфейс отсутствует или
        /// невозможно определить Ip адреса.
        /// </summary>
        public static IPAddress getLocalIP() {
            try {
                // Any exception while resolving the local host gives null rather than throwing.
                return selectIP4Address(Dns.GetHostAddresses(Dns.GetHostName()));
            } catch { return null; }
        }
        /// <summary>
        /// Returns the first IPv4 address in array order, or null when there is none.
        /// </summary>
        public static IPAddress selectIP4Address(IPAddress[] arr) {
            if(arr==null) return null;

            for(int i=0; i<arr.Length; ++i)
                if(arr[i].AddressFamily==AddressFamily.InterNetwork)
                    return arr[i];

            return null;
        }

        public IPEndPoint RemoteSide { get; private set; }
        public IPEndPoint LocalSide { get; private set; }

        public iLogNode ParentLogNode { get; set; }
        /// <summary>
        /// true - FineState, false - signal upper about internal error.
        /// </summary>
        public bool Ok { get; private set; }
        #region iLink
        public iPacket recv() {
            if(rx_que.Empty) return null;
            return rx_que.pop();
        }
        public bool send(iPacket pkt) {
            if(tx_que.Full) return false;
            tx_que.push(pkt);
            return true;
        }
        public void tick(int dt) {
            if(rxcnt!=0||txcnt!=0) {
                if(onTraffic!=null)
                    onTraffic(null, rxcnt, txcnt);
                rxcnt=0; txcnt=0;
            }
        }
        public void tick_rx() {
            bool abort=false;
            // Stops once the receive queue is full, leaving further datagrams in the socket buffer
            // for later ticks.
            while(!abort&&udp.Available!=0&&!rx_que.Full) {
                try {
                    byte[] rx_data=udp.Receive(ref remote_point);
                    // при обработке ошибки мы должны "съесть" пакет с ошибкой или вызвать повторно receive
                    parser(rx_data);
                    rxcnt+=rx_data.Length;
                    // One good datagram clears the error count and restores Ok.
                    error_count=0; Ok=true;
                } catch(Exception ex) {
                    abort=true;
                    log(eLogType.Error, ex.ToString());
                    // Увеличим счетчик ошибок, если их слишком много то сообщим вышестоящим уровням о проблеме
                    error_count++;
                    // Only more than five consecutive errors mark the link as failed; a single
                    // error merely ends this tick's loop.
                    if(error_count>5) Ok=false;
                }
            }
        }
        public void tick_tx() {
            // Only one asynchronous send is in flight at a time; the loop goes on only if the send
            // completes synchronously before its check.
            while(tx_complete) {
                tx_stream.clear();
                if(RawMode) {// Just packet serialization
                    if(tx_que.Empty) return;
                    var pkt=tx_que.pop();
                    if(!pkt.serializePacket(tx_stream)) {
                        log(eLogType.Error, "Ошибка при сериализации пакета:"+pkt.ToString());
                        // A packet that fails to serialize is dropped, and the cleared stream
                        // stops anything from being sent.
                        tx_stream.clear();
                    }
                } else {	// Packet aggregation
                    while(!tx_que.Empty) {
                        int trunc=tx_stream.WritePosition;
                        if(trunc+PacketReserve>=DatagramMaxSize)
                            break; // fill datagramm routine
                        var pkt=tx_que.pop();
                        tx_stream.push_uint(PacketSign);
                        if(!pkt.serializePacket(tx_stream)) {
                            log(eLogType.Error, "Ошибка при сериализации пакета:"+pkt.ToString());
                            // Удалим все данные которые были внесены в поток
                            tx_stream.WritePosition=trunc;
                        }
                    }
                }
                // Nothing was queued or everything failed, so no empty datagram is sent.
                if(tx_stream.WritePosition==0) return;

                try {
                    // Cleared before BeginSend so the completion callback, which may run on
                    // another thread, is the one that sets it again.
                    tx_complete=false;
                    // Bytes are counted when handed to the socket, not when the send completes.
                    txcnt+=tx_stream.WritePosition;
                    udp.BeginSend(tx_stream.Host, tx_stream.WritePosition, (ar) => {
                        try {
                            udp.EndSend(ar);
                        } catch(Exception inex) {
                            log(eLogType.Error, inex.ToString());
                            error_count++;
                            if(error_count>5) Ok=false;
                        } finally { tx_complete=true; }
                    }, null);
                } catch(Exception ex) {
                    log(eLogType.Error, ex.ToString());
                    error_count++;
                    if(error_count>5) Ok=false;
                    // If BeginSend throws, its callback never runs, so the flag is restored here
                    // to keep later ticks sending.
                    tx_complete=true;
                }
            }
        }
        #endregion
        private bool parser(byte[] rx_data) {
            // Datagrams shorter than one signature word are ignored.
            if(rx_data.Length<4) return false;

            rx_stream.attach(rx_data, 0, rx_data.Length);

            if(RawMode) {
                Packet pkt=new Packet();
                if(!pkt.deserializePacket(rx_stream))
                    log(eLogType.Info, "Ошибка при десериализации пакета");
                else rx_que.push(pkt);
            } else {
                // Parsing stops once four bytes or fewer remain, so trailing padding of that size
                // is not read.
                while(rx_stream.Length>4) {
                    uint sig=rx_stream.pop_uint();
                    if(sig==PacketSign) {
                        Packet pkt=new Packet();
                        if(!pkt.deserializePacket(rx_stream))
                            log(eLogType.Info, "Ошибка при десериализации пакета");
                        else rx_que.push(pkt);
                    } else {
                        log(eLogType.Info, "Неизвестный протокол обмена:"+sig.ToString("X"));
                        // An unknown signature drops the rest of the datagram, but packets already
                        // parsed from it stay queued.
                        return false;
                    }
                }
            }

            return true;
        }

        public void Dispose() {
            if(udp!=null) udp.Close();
            udp=null;
        }

        public override string ToString() {
            return "UDP";
        }
        private void log(eLogType type, string msg) {
            if(ParentLogNode==null) return;
            ParentLogNode.write(this, type, msg);
        }

        #region iLink
        public iLogNode Logger { get { return ParentLogNode; } }
        #endregion
    }
}
