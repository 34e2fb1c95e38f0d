/*
 * Extension helpers for the well-known enums. The ID methods are plain casts of the enum value.
 * getServiceName and getInterfaceName map specific members to fixed strings.
 */
using System;

namespace Tormeno.Net
{
    public static class WellKnownStuff
    {
        
        /// <summary>
        /// Returns a fixed name for Unknown, NetTime and Metrics. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string getServiceName(this WellKnownNetService sid)
        {
            switch (sid)
            {
                case WellKnownNetService.Unknown:
                    return "Unknown";
                case WellKnownNetService.NetTime:
                    return "NetTimeService";
                case WellKnownNetService.Metrics:
                    return "NetMetricsService";
                default:
                    throw new ArgumentOutOfRangeException("sid");
            }
        }

        /// <summary>
        /// The enum value itself is the interface ID. VirtualDevice uses it to look up descriptions
        /// and install drivers.
        /// </summary>
        public static int getInterfaceID(this WellKnownInterface ifc)
        {
            return (int)ifc;
        }

        /// <summary>
        /// Same cast as getFolderID, so a config folder value can be used directly as an interface
        /// ID.
        /// </summary>
        public static int getInterfaceID(this WellKnownCFGFolder fid)
        {
            return (int)fid;
        }

        /// <summary>
        /// Maps well-known interfaces to fixed names. Private gives the literal placeholder
        /// "%DEVICE_NAME%", not a real device name. F1 to F10 and every unlisted value give null,
        /// so callers must handle a null name.
        /// </summary>
        public static string getInterfaceName(this WellKnownInterface ifc)
        {
            switch (ifc)
            {
                case WellKnownInterface.Urb:
                    {
                        return "URB";
                    }

                case WellKnownInterface.Node:
                    {
                        return "NODE";
                    }

                case WellKnownInterface.Cpx:
                    {
                        return "CPX";
                    }

                case WellKnownInterface.Cfg:
                    {
                        return "CFG";
                    }

                case WellKnownInterface.Infra:
                    {
                        return "INFRA";
                    }

                case WellKnownInterface.Flow:
                    {
                        return "FLOW";
                    }

                case WellKnownInterface.Probe:
                    {
                        return "PROBE";
                    }

                case WellKnownInterface.RCU_C:
                    {
                        return "RCU_C";
                    }

                case WellKnownInterface.Diag:
                    {
                        return "DIAG";
                    }

                case WellKnownInterface.Private:
                    {
                        return "%DEVICE_NAME%";
                    }

                case WellKnownInterface.F1:
                case WellKnownInterface.F2:
                case WellKnownInterface.F3:
                case WellKnownInterface.F4:
                case WellKnownInterface.F5:
                case WellKnownInterface.F6:
                case WellKnownInterface.F7:
                case WellKnownInterface.F8:
                case WellKnownInterface.F9:
                case WellKnownInterface.F10:
                    {
                        return null;
                    }

                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// The enum value is the device VID. DeviceFactory casts WellKnownDevice.Hub the same way
        /// to build the hub's card.
        /// </summary>
        public static int getDeviceVid(this WellKnownDevice d)
        {
            return (int)d;
        }

        /// <summary>
        /// The enum value is the echo ID.
        /// </summary>
        public static int getEchoID(this WellKnownEcho s)
        {
            return (int)s;
        }

        /// <summary>
        /// The enum value is the folder ID.
        /// </summary>
        public static int getFolderID(this WellKnownCFGFolder s)
        {
            return (int)s;
        }
    }

    
}
