/*
 * Holds the settings of a translator link and writes them into a description struct instance by
 * field name. makeMail gives a preset for the ProbeMail destination with fixed limits and
 * timeouts. save copies every field into the item of the same name, so each name passed to getItem
 * has to exist in the struct.
 */
namespace TELSAVEL.Net.Services.Probe.Driver
{
    using System;
    using System.Text;
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;

    public class TranslaterConfig
    {
        public eDestination dest;

        public string address;
        public UInt16 traffic_limit;
        public UInt16 burst_traffic_limit;
        public UInt16 ping_timeout;
        public byte close_on_missing_ping;
        public UInt16 drop_timeout_low_priority;
        public UInt16 drop_timeout_hi_priority;
        public UInt32 close_on_message_limit;
        public UInt32 close_on_time_limit;
        public byte close_on_translation_error;

        public static TranslaterConfig makeMail()
        {
            return new TranslaterConfig()
            {
                dest = eDestination.ProbeMail,
                address = String.Empty,
                traffic_limit = 100,
                burst_traffic_limit = 10,
                ping_timeout = 20,
                close_on_missing_ping = 3,
                drop_timeout_low_priority = 30,
                drop_timeout_hi_priority = 60,
                close_on_message_limit = 0,
                close_on_time_limit = 0,
                close_on_translation_error = 0
            };
        }

        public void save(StructInstance inst)
        {
            // The address is encoded with code page 1251 and at most 13 bytes are copied, so a
            // 20-character address keeps only its first 13 bytes.
            var a = Encoding.GetEncoding(1251).GetBytes(address);
            ((VariantInstance)inst.getItem("address")).copyFrom(a, 0, a.Length > 13 ? 13 : a.Length);
            // Each numeric field is widened or converted to int before assignment, whatever its
            // own width.
            inst.getItem("dest").Value = (int)dest;
            inst.getItem("traffic_limit").Value = (int)traffic_limit;
            inst.getItem("burst_traffic_limit").Value = (int)burst_traffic_limit;
            inst.getItem("ping_timeout").Value = (int)ping_timeout;
            inst.getItem("close_on_missing_ping").Value = (int)close_on_missing_ping;
            inst.getItem("drop_timeout_low_priority").Value = (int)drop_timeout_low_priority;
            inst.getItem("drop_timeout_hi_priority").Value = (int)drop_timeout_hi_priority;
            inst.getItem("close_on_message_limit").Value = (int)close_on_message_limit;
            inst.getItem("close_on_time_limit").Value = (int)close_on_time_limit;
            inst.getItem("close_on_translation_error").Value = (int)close_on_translation_error;
        }
    }
}
