using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Драйвер АРП-953
    /// Использует драйвер АРП951 с передачей пустых пакетов, состояния и нулевого времени
    /// </summary>
    public static class Arp953
    {

        #region Global data

        /// <summary>
        /// Иникализация стандартных драйверов
        /// </summary>
        /// <param name="mgr"></param>
        public static void Install(ExportManager mgr)
        {
            // This is the АРП-95 №1 driver with empty packets, a state packet every fifth packet
            // and a zero time field turned on.
            mgr.RegisterExporter(name => new Arp951(true, true, true), Title, Description, null);
        }

        public const string Title = "АРП-95 №3";
        public const string Description = "Экспорт информации в систему 'Коринф'";

        #endregion
    }
}
