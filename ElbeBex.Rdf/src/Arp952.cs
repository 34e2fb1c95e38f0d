/*
 * Exports direction-finder events as five-byte frames rather than periodic snapshots. Data sends a
 * Start frame when a channel comes on air and an End frame when it leaves. Tick repeats an Online
 * frame for each on-air channel every OnlineStateAckTimeout ms and, once the port has drained,
 * sends a heartbeat for one channel in turn every HeartbeatTimeout ms. Every frame carries the
 * alarm flag last set by State.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace ElbeBex.Rdf
{

    /// <summary>
    /// Драйвер АРП-95(2)
    /// </summary>
    public class Arp952 : IIExportDriver, iLogger
    {
        public int OnlineStateAckTimeout { get; set; }
        public int HeartbeatTimeout { get; set; }

        #region Glob static data

        public static void Install(ExportManager mgr)
        {
            mgr.RegisterExporter(name => new Arp952(), Title, Description, null);
        }

        public const string Title = "АРП-95 №2";
        public const string Description = "Экспорт информации в системы 'СИНТЕЗ', “РАДУГА–2”, 'ВНИИРА–ОВД', радиолокатор МВРЛ–СВК";

        #endregion

        class Channel
        {
            public bool Online;
            public int Peleng;
            public int Timer;

            public void Clear()
            {
                Online = false;
                Timer = 0;
                Peleng = 0;
            }
        }

        enum ETask
        {
            Online,
            Start,
            End,
            Heartbeat
        };

        /// <summary>
        /// The frame is 2; then the channel in bits 0-3 with the alarm in bit 5; then the low 7
        /// bearing bits; then the high 5 bearing bits with the task in bits 5-6; then 3. Bit 7 is
        /// set in the three middle bytes. Example: channel 0, bearing 1024, Start and no alarm give
        /// 2, 128, 128, 168, 3. When fewer than five buffer bytes are free, the frame is dropped
        /// with a warning.
        /// </summary>
        void Send(iBufferedFlow st, ETask type, bool alarm, int channel, int peleng)
        {
            if (st == null) return;

            if (st.BytesToWrite < 5)
            {
                if (Logger != null)
                    Logger.write(this, eLogType.Warn, "Сообщение пеленгатора потеряно из за переполнения передающего буфера ");
                return;
            }

            channel = channel & 15;
            peleng = peleng & 0xFFF;

            var dest = new byte[5];
            dest[0] = 2;
            dest[1] = (byte)(channel | ((alarm) ? 32 : 0) | 128);
            dest[2] = (byte)(peleng & 127 | 128);
            dest[3] = (byte)((peleng >> 7) | ((int)type << 5) | 128);
            dest[4] = 3;
            st.write(dest, 0, 5);
        }

        public Arp952()
        {
            Stream = null;
            for (int i = 0; i < 16; i++)
                _channels[i] = new Channel();

            OnlineStateAckTimeout = 1000;
            HeartbeatTimeout = 10000;
        }

        readonly Channel[] _channels = new Channel[16];
        public iBufferedFlow Stream { get; set; }

        /// <summary>
        /// Sets 8 data bits, even parity and one stop bit; the large write buffer lets frames queue
        /// while the line is slow.
        /// </summary>
        public void ChargePort(System.IO.Ports.SerialPort port)
        {
            port.DataBits = 8;
            port.Parity = System.IO.Ports.Parity.Even;
            port.StopBits = System.IO.Ports.StopBits.One;

            port.ReadBufferSize = 16;
            port.WriteBufferSize = 4096;

            port.ReadTimeout = 0;
            port.WriteTimeout = 10;
            port.RtsEnable = true;
            port.DtrEnable = true;
        }
        public void Start(iBufferedFlow port, Instance param)
        {
            Stream = port;
            foreach (var ch in _channels)
                ch.Clear();
            _hbTimer = 0;
            _hbChannel = 0;
            _alarmState = false;
        }
        public void Stop()
        {
            Stream = null;
        }
        /// <summary>
        /// Bearings are scaled so that 360 degrees spans 4096 steps: 90 degrees gives 1024, and 360
        /// gives 4096, which Send masks to 0.
        /// </summary>
        public void Data(double peleng, double frequency, int channel, ExportDataEventEnum eve)
        {
            channel--; // С 1-ого по 16-ый

            if (channel < 0 || channel > 15)
                throw new System.ArgumentException("Невалидный номер канала - " + channel, "channel");

            // peleng: from 0.0...360.0 to 0...4095
            _channels[channel].Peleng = (int)(peleng / 0.087890625);

            // An End for a channel that is not online only clears the flag, so no unmatched End
            // frame goes out.
            if (eve == ExportDataEventEnum.End)
            {
                if (_channels[channel].Online)
                    Send(Stream, ETask.End, _alarmState, channel, _channels[channel].Peleng);
                _channels[channel].Online = false;
                return;
            }

            // Start goes out only on the transition to online; later events just refresh the
            // bearing and restart the repeat timer.
            if (!_channels[channel].Online)
                Send(Stream, ETask.Start, _alarmState, channel, _channels[channel].Peleng);

            _channels[channel].Online = true;
            _channels[channel].Timer = 0;
        }

        public void State(EExportState state)
        {
            // The flag is true exactly when the state is not Ok, and that value goes into bit 5 of
            // every frame.
            _alarmState = state != EExportState.Ok;
        }


        int _hbTimer;
        int _hbChannel;
        bool _alarmState;
        /// <summary>
        /// A null Stream skips the tick quietly. Online frames do not wait for the port to drain;
        /// only the heartbeat does.
        /// </summary>
        public void Tick(int dtMs)
        {
            if (Stream == null)
                return;

            for (int i = 0; i < 16; i++)
                if (_channels[i].Online)
                {
                    _channels[i].Timer += dtMs;
                    if (_channels[i].Timer >= OnlineStateAckTimeout)
                    {
                        _channels[i].Timer = 0;
                        Send(Stream, ETask.Online, _alarmState, i, _channels[i].Peleng);
                    }
                }


            // heartbeat
            _hbTimer += dtMs;

            // Если Буфер на вывод не опустел - значит терминал/модем не выдает отправленные сообщения
            // не обрабатывать сообщение  
            if(!Stream.WriteComplete)
                return;
            // The heartbeat timer keeps growing while the port is busy, so the heartbeat goes out
            // on the first drained tick after the timeout. It cycles through channels 0..15 using
            // each stored bearing, which is 0 after Start.
            if (_hbTimer >= HeartbeatTimeout)
            {
                _hbTimer = 0;
                Send(Stream, ETask.Heartbeat, _alarmState, _hbChannel, _channels[_hbChannel].Peleng);
                _hbChannel = (_hbChannel + 1) & 15;
            }

        }
        #region iLogger

        /// <summary>
        /// Узел логирования
        /// 
        /// </summary>
        public iLogNode Logger { get; private set; }

        #endregion
    }
}
