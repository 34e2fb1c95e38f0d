/*
 * Extension methods on iVirtualNet attach packet tracers to one direction of a device's hub and
 * return the IDisposable from implantTracer, or null when no device is found at the path. Each
 * overload that takes a single path pops its last element off as the direction, calls the overload
 * with an explicit direction, and then pushes that element back, so the caller's path ends as it
 * was. The overload that takes booleans writes the traced packets to the device logger and can
 * filter them by packet type.
 */
using System;
namespace Tormeno.Net
{
    /// <summary>
    /// Класс позваляет подключиться к пакету любому пакетному исполнителю. ( iVirtualDevice::Hub )
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// Объект передается в вызов метода Trace::enableTrace()
        /// В данном перечислителе задаются правила,позволяющие определить 
        /// какие пакеты на какие каналы связи следует выводить
        /// </summary>
        [Flags]
        public enum ePacketTraceOption
        {
            /// <summary>
            /// Bit n stands for the packet type with value n, and Full, with no bits set, turns
            /// filtering off entirely.
            /// </summary>
            Full = 0,
            System = 1,
            Error = 2,
            ExceptCommand = System | Error,
            Command = 4,
            ExceptError = System | Command,
            ExceptSystem = Error | Command,
            All = ExceptSystem | System,
        }

        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath2Device, int directionID, Gears.iPacketTracer listener)
        {
            var dev = self.getDevice(virtualPath2Device);
            if (dev == null)
                return null;
            return dev.Hub.implantTracer(directionID, listener);
        }
        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath, Gears.iPacketTracer listener)
        {
            var d = virtualPath.pop_back();
            // The path has already lost its last element, so it now leads to the device and d is
            // the direction within its hub.
            var rs = enableTrace(self, virtualPath, (int)d, listener);
            virtualPath.push_back(d);
            return rs;
        }
        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath2Device, int directionID, Action<iPacket> rx, Action<iPacket> tx)
        {
            var dev = self.getDevice(virtualPath2Device);
            if (dev == null)
                return null;
            return dev.Hub.implantTracer(directionID, rx, tx);
        }
        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath, Action<iPacket> rx, Action<iPacket> tx)
        {
            var d = virtualPath.pop_back();
            var rs = enableTrace(self, virtualPath, (int)d, rx, tx);
            virtualPath.push_back(d);
            return rs;
        }

        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath2Device, int directionID, bool rx, bool tx, ePacketTraceOption option = ePacketTraceOption.Full)
        {
            var dev = self.getDevice(virtualPath2Device);
            if (dev == null)
                return null;
            Action<iPacket> R = null, T = null;
            // The direction is printed in hex, so direction 26 gives the prefix "[1A] RX ".
            var rxs = "[" + directionID.ToString("X") + "] RX ";
            var txs = "[" + directionID.ToString("X") + "] TX ";
            if (option != ePacketTraceOption.Full)
            {
                if (rx)
                    // Сообщение i>[2][F1] System: from [.0.0] to [.0] / Setrightdirection to 3
                    R = (pkt) =>
                    {
                        var t = pkt.render();
                        // The packet is rendered and its type picks a bit. A type of 2 gives mask
                        // 4, so with ExceptCommand (3) the check 3 & 4 is 0 and the packet is not
                        // logged.
                        if ((((int)option) & (1 << ((int)t.type))) != 0)
                            dev.Logger.write(rxs, eLogType.Trace, t.ToString());
                    };
                if (tx)
                    T = (pkt) =>
                    {
                        var t = pkt.render();
                        if ((((int)option) & (1 << ((int)t.type))) != 0)
                            dev.Logger.write(txs, eLogType.Trace, t.ToString());
                    };
            }
            else
            {
                if (rx)
                    R = (pkt) =>
                    {
                        // With no filtering, the packet is logged as its own string without being
                        // rendered first.
                        dev.Logger.write(rxs, eLogType.Trace, pkt.ToString());
                    };
                if (tx)
                    T = (pkt) =>
                    {
                        dev.Logger.write(txs, eLogType.Trace, pkt.ToString());
                    };
            }
            // When a direction is not requested, its action stays null and is passed to
            // implantTracer as null.
            return dev.Hub.implantTracer(directionID, R, T);
        }
        public static IDisposable enableTrace(this iVirtualNet self, NetPath virtualPath, bool rx, bool tx, ePacketTraceOption option = ePacketTraceOption.Full)
        {
            var d = virtualPath.pop_back();
            var rs = enableTrace(self, virtualPath, (int)d, rx, tx, option);
            virtualPath.push_back(d);
            return rs;
        }
    }
}
