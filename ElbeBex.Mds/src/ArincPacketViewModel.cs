/*
 * Wraps one ARINC packet as a table row. It keeps raw address, channel and time values for
 * lookups, plus display strings: hex data, rendered data or "N/A", an octal address, a short time
 * and an optional "+" delta. Filter matches a text against these strings.
 */
using System;
using Net;
using Net.Services;
using Net.Services.Mds;

namespace ElbeBex.Mds
{
    public class ArincPacketViewModel : TableItemViewModel
    {
        public ArincPacketViewModel(ArincCustomPacket arincPacket, TimeSpan? delta)
        {
            Data = $"0x{arincPacket.Data:X}";
            DataString = arincPacket.DataInstance?.render() ?? "N/A";
            StringDateTime = arincPacket.DateTime.ToString("g");
            DateTime = arincPacket.DateTime;
            DeltaDateTime = delta.HasValue ? "+" + delta.Value.ToString("g") : string.Empty;
            Address = arincPacket.Address;
            // Octal address with a subscript marker, e.g. address 10 becomes "12₈".
            StringAddress = $"{Convert.ToString(arincPacket.Address, 8)}₈";
            StringChannel = arincPacket.Channel.ToString();
            Channel = arincPacket.Channel;
        }

        public string                StringChannel { get; }
        public int                   Channel       { get; }
        public string                Data          { get; }
        public string                DataString    { get; }
        public int                   Address       { get; }
        public string                StringAddress { get; }
        public string                DeltaDateTime { get; }
        public TimeSpan              DateTime      { get; }
        public string                StringDateTime { get; }

        /// <summary>
        /// The non-short-circuit | evaluates every Contains call. A null DataString counts as no
        /// match.
        /// </summary>
        public override bool Filter(string value) => StringChannel.Contains(value) | Data.Contains(value) | StringAddress.Contains(value) |
                                                     (DataString?.Contains(value) ?? false);
    }
}
