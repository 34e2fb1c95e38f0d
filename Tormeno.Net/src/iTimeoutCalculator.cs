namespace Tormeno.Net
{
    /// <summary>
    /// Predicts how long to wait for a reply, from a base, a per-hop and a broadcast timeout.
    /// </summary>
    public interface iTimeoutCalculator
    {
        int Timeout { get; set; }
        int HopTimeout { get; set; }
        int BroadcastTimeout { get; set; }

        /// <summary>
        /// Рассчитывает таймаут ожидания ответа от станции, имеющей указанный адрес.
        /// </summary>
        /// <param name="addr">Адрес станции.</param>
        /// <returns>Таймаут ожидания ответа в секундах</returns>
        int calcTimeout(iNetAddress addr);
        
        /// <summary>
        /// Рассчитывает таймаут ожидания ответа от станции, имеющей указанный путь
        /// </summary>
        /// <param name="addr">путь к цели.</param>
        /// <returns>Таймаут ожидания ответа в секундах.</returns>
        int calcTimeout(NetPath addr);
    }

    
}
