/*
 * Exports direction-finder results over a buffered serial flow by keeping the latest bearing and
 * frequency of sixteen channels and resending them as periodic binary packets. Data and State
 * update the per-channel memory. Tick ages faded channels and, every 1000/RepeateFreq ms once the
 * previous write has drained, serializes every visible channel into a packet made of 0xAA 0x55, a
 * count byte, the channel records and a checksum. Start must come before Tick, which throws while
 * Stream is null. With state sending on, a 0xAA 0xAA packet carrying the fault flag follows every
 * fifth data packet sent.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using NLog;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Драйвер протокола АРП-95(1)
    /// </summary>
    public class Arp951 : IIExportDriver, iLogger
    {
        private int _sendPacketCounter;

        #region Global data

        /// <summary>
        /// Иникализация стандартных драйверов
        /// </summary>
        /// <param name="mgr"></param>
        public static void install(ExportManager mgr)
        {
            // The factory ignores the instance name and builds the default variant: no empty
            // packets, no state packets, real fade times.
            mgr.RegisterExporter(inst_name => new Arp951(), Title, Description, null);
        }

        public const string Title = "АРП-95 №1";
        public const string Description = "Экспорт информации в системы 'ТОПАЗ 2000', 'АЛЬФА', 'НОРД'";

        #endregion

        /// <summary>
        /// Visible means the channel is still transmitted, and Active means the signal is on air;
        /// after going off air a channel stays visible and fades for about five seconds.
        /// </summary>
        private class Channel
        {
            public uint SendTimerSec { get; set; }
            /// <summary>
            /// В памяти имеются данные
            /// </summary>
            public bool Visible { get; private set; }

            /// <summary>
            /// Пеленг в градусах
            /// </summary>
            public UInt16 Peleng { get; private set; }

            /// <summary>
            /// Частота в КГц
            /// </summary>
            public uint Freq { get; private set; }

            /// <summary>
            /// Время с момента исчезновения из эфира, сек
            /// </summary>
            public uint Timer { get; private set; }

            /// <summary>
            /// Сигнал находится в эфире
            /// </summary>
            public bool Active { get; private set; }

            public Channel(Arp951 host, bool sendNullTime = false)
            {
                _sendNullTime = sendNullTime;
                Host = host;
                clear();
            }

            /// <summary>
            /// Only visible, inactive channels age, in milliseconds. Example: ticked every 200 ms
            /// after going off air, Timer reaches 5200 on the 26th tick, passes 5000 and the
            /// channel is dropped.
            /// </summary>
            public void tick(int dt)
            {
                if (!Visible)
                    return;

                if (Active)
                    return;

                // рассчитываеи время
                Timer += (uint)dt;

                // если период затух - то удал€ем его из пам€ти
                if (Timer > 5000u)
                {
                    Timer = 0;
                    Visible = false;
                }
            }
            /// <summary>
            /// Begin and Change record the signal and restart the timer; any other event marks it
            /// off air but keeps it visible so it fades. Example: 123.456 degrees becomes 12345 and
            /// 121 500 000 Hz becomes 121500 kHz, both truncated.
            /// </summary>
            public void data(double peleng, double frequency, int channel, ExportDataEventEnum eve)
            {
                if ((ExportDataEventEnum.Begin == eve) || (ExportDataEventEnum.Change == eve))
                {
                    Active = true;
                    // пеленг должен быть в градусах и умножен на 100
                    Peleng = (UInt16)(peleng * 100);
                    // частота - в кѓц
                    Freq = (uint)(frequency / 1000);
                    Timer = 0;
                    Visible = true;

                    return;
                }
                Active = false;
                Timer = 0;
            }
            /// <summary>
            /// Visible is left set, so the channel is still sent as faded until tick drops it.
            /// </summary>
            public void fail()
            {
                // считаем что во врем€ неисправности все сигналы в эфире исчезли
                Active = false;
            }

            public void clear()
            {
                Visible = false;
                Active = false;
            }
            /// <summary>
            /// A hidden channel writes nothing and returns false, so Send counts only channels that
            /// pushed a record.
            /// </summary>
            public bool serialize(global::Tormeno.Net.Libs.SerialStream st)
            {
                // если канал был затерт таймаутом то спать!
                if (!Visible)
                    return false;

                // пеленг должен быть в градусах и умножен на 100
                st.push_ushort(Peleng);

                // частота - в кѓц
                st.push_uint(Freq);

                if (_sendNullTime)
                {
                    st.push_uint(0);
                }
                else
                {
                    // Timer is in milliseconds, so this is whole seconds off air; for an active
                    // channel it is 0 because tick does not age it.
                    SendTimerSec = Timer/1000;
                    // кроме того если сигнал угас то передаем ненулевое врем€ чтобы приемник его не удалил
                    if (!Active)
                    {
                        // Example: 400 ms after fading, 400/1000 is 0, which becomes 1.
                        SendTimerSec = Math.Max(1, SendTimerSec);
                        st.push_uint(SendTimerSec);
                    }
                    else
                    {
                        // врем€ - в секундах с момента исчезновени€ сигнала из эфира
                        st.push_uint(SendTimerSec);
                    }
                }

                return Visible;
            }

            private Arp951 Host { get; set; }

            private readonly bool _sendNullTime;
        }

        private readonly Channel[] _channels = new Channel[16];
        /// <summary>
        /// The flags select protocol variants: packets with no channels, periodic state packets,
        /// and a fade time always sent as zero. Arp953 registers this class with all three set.
        /// </summary>
        public Arp951(bool sendEmpty = false, bool sendState = false, bool sendNullPelengTime = false)
        {
            Stream = null;
            for (int i = 0; i < 16; i++)
                _channels[i] = new Channel(this, sendNullPelengTime);

            RepeateFreq = 5;

            _sendEmptyPacket = sendEmpty;
            _sendState = sendState;
            _alarm = false;
        }

        /// <summary>
        /// Коэффициент повторени€
        /// </summary>
        public int RepeateFreq { get; set; }


        readonly global::Tormeno.Net.Libs.SerialStream _flow = new global::Tormeno.Net.Libs.SerialStream(200);

        public iBufferedFlow Stream { get; set; }

        /// <summary>
        /// Sets 8 data bits, no parity and one stop bit, and raises RTS and DTR; the baud rate is
        /// set by the caller.
        /// </summary>
        public void ChargePort(SerialPort port)
        {
            port.DataBits = 8;
            port.Parity = Parity.None;
            port.StopBits = StopBits.One;

            port.ReadBufferSize = 16;
            port.WriteBufferSize = 200;

            port.ReadTimeout = 0;
            port.WriteTimeout = 100;
            port.RtsEnable = true;
            port.DtrEnable = true;
        }
        /// <summary>
        /// Clears all channels, the fault flag and both counters so a restarted driver starts with
        /// an empty picture.
        /// </summary>
        public void Start(iBufferedFlow port, Instance param)
        {
            Stream = port;

            foreach (var ch in _channels)
                ch.clear();
            _alarm = false;
            _sendPacketCounter = 0;
            _timer = 0;
        }
        public void Stop()
        {
            Stream = null;
        }
        /// <summary>
        /// Channels are numbered 1..16; the error message shows the decremented value, so channel
        /// 17 is reported as 16.
        /// </summary>
        public void Data(double peleng, double frequency, int channel, ExportDataEventEnum eve)
        {
            channel--;
            if (channel < 0 || channel > 15)
                throw new ArgumentException("Невалидный номер канала - " + channel.ToString(CultureInfo.InvariantCulture));

            _channels[channel].data(peleng, frequency, channel, eve);
        }
        /// <summary>
        /// A non-Ok state also takes every channel off air, so all of them fade out five seconds
        /// later unless new data arrives.
        /// </summary>
        public void State(EExportState state)
        {
            if (state != EExportState.Ok)
                foreach (var ch in _channels)
                    ch.fail();

            _alarm = state != EExportState.Ok;
        }

        private bool _alarm;
        private readonly bool _sendEmptyPacket;
        private readonly bool _sendState;

        int _timer = 0;
        /// <summary>
        /// With the default RepeateFreq of 5 a packet goes out every 200 ms. Because of integer
        /// division, a RepeateFreq of 0 throws and one above 1000 sends on every drained tick.
        /// </summary>
        public void Tick(int dtMs)
        {
            if (Stream == null)
                throw new Exception("Порт отключен");

            foreach (var ch in _channels)
                ch.tick(dtMs);

            if (!Stream.WriteComplete)
                return;

            _timer += dtMs;
            if (_timer >= 1000/RepeateFreq)
            {
                var res = Send();

                if (_sendState)
                {
                    _sendPacketCounter += res ? 1 : 0;

                    // Only packets that Send actually wrote are counted, so skipped empty packets
                    // do not bring the state packet closer.
                    if (_sendPacketCounter >= 5)
                    {
                        _sendPacketCounter = 0;
                        SendState();
                    }
                }

                _timer = 0;
            }
        }

        /// <summary>
        /// The count byte is patched after the loop because the number of serialized channels is
        /// only known then. Returns false without writing when no channel is visible and empty
        /// packets are off.
        /// </summary>
        private bool Send()
        {
            _flow.clear();

            _flow.push_byte(0xAA);   // маркер начала пакета
            _flow.push_byte(0x55);   // маркер данных
            _flow.push_byte(0);      // кол-во замеров. Будет перезаписано впоследствии

            int cnt = 0;
            foreach (var ch in _channels)
            {
                if (ch.serialize(_flow))
                {
                    cnt++;
                    _logger.Trace(string.Format("Send to port: freq:{0}, time:{1} sec, peleng:{2:F2}, active: {3}, visible: {4} ", ch.Freq, ch.SendTimerSec, ch.Peleng/100.0, ch.Active, ch.Visible));
                }
            }

            // записываем кол-во замеров
            _flow.Host[2] = (byte)cnt;

            // если замера не было вообще то просто ничего не передаем нафиг
            if (cnt == 0 && !_sendEmptyPacket)
            {
                _flow.clear();
                return false;
            }

            // расчитываем контрольную сумму
            PushCrc();

            Stream.write(_flow.Host, 0, _flow.Length);
            return true;
        }

        private void SendState()
        {
            _flow.clear();

            _flow.push_byte(0xAA);   // маркер начала пакета
            _flow.push_byte(0xAA);   // маркер состояния
            _flow.push_byte(_alarm ? (byte)1 : (byte)0);      // признак неисправности

            // расчитываем контрольную сумму
            PushCrc();

            Stream.write(_flow.Host, 0, _flow.Length);
        }

        /// <summary>
        /// Sums every byte already buffered, header included, with end-around carry: once the sum
        /// passes 255, the low byte is kept and one is added. Example: 0xAA plus 0x55 is 255, and a
        /// count of 1 makes 256, which becomes 1.
        /// </summary>
        private void PushCrc()
        {
            int crc = 0;

            //“олько дл€ перехода между служебной информацией и историей нужно:
            // остаток от делени€ накопленной суммы на 256 увеличить на 1.
            for (int i = 0; i < _flow.Length; i++)
            {
                crc += _flow.Host[i];
                if (crc > 255)
                    crc = (crc & 0xFF) + 1;
            }
            _flow.push_byte((byte)crc);
        }
        #region iLogger

        /// <summary>
        /// ”зел логировани€
        /// 
        /// </summary>
        public iLogNode Logger { get; private set; }

        #endregion

        #region Why2TargetLogger

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
