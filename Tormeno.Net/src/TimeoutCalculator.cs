namespace Tormeno.Net
{
    /// <summary>
    /// Простейший калькулятор задержки, используемый по умолчанию
    /// </summary>
    public class TimeoutCalculator : iTimeoutCalculator
    {
        public TimeoutCalculator()
        {
            Timeout = 300;
            HopTimeout = 1000;
            BroadcastTimeout = 10000;
        }

        public TimeoutCalculator(int timeout, int hop_timeout, int broadcast_timeout)
        {
            Timeout = timeout;
            HopTimeout = hop_timeout;
            BroadcastTimeout = broadcast_timeout;
        }

        public int Timeout { get; set; }
        public int HopTimeout { get; set; }
        public int BroadcastTimeout { get; set; }

        /// <summary>
        /// Рассчитать таймаут исходя из типа сетевого адреса получателя
        /// </summary>
        /// <param name="addr">Описание сетевого адреса</param>
        /// <returns>Таймаут в миллисекундах</returns>
        public int calcTimeout(iNetAddress addr)
        {
            // Base plus one hop timeout per response-time unit; with the defaults, a factor of 2
            // gives 300+2*1000=2300 ms.
            return Timeout + addr.getResponseTimeFactor() * HopTimeout;
        }

        public int calcTimeout(NetPath addr)
        {
            // Uses the path length as the hop count; a 3-hop path gives 300+3*1000=3300 ms.
            return Timeout + addr.Length * HopTimeout;
        }

        /// <summary>
        /// Рассчитать таймаут исходя из типа сетевого адреса получателя
        /// </summary>
        /// <param name="addr">Описание сетевого адреса</param>
        /// <returns>Таймаут в миллисекундах</returns>
        public static int defaultCalculator(iNetAddress addr)
        {
            // Fixed constants independent of any instance; a factor of 1 gives 1500 ms.
            return 500 + addr.getResponseTimeFactor() * 1000;
        }
    }
}
