// Stand-in for the devices on the network: the DIAG interface of a stand-in device, served by 030's
// DiagServer where the device has a diagnostic description.
using System;
using Tormeno.Net;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.Diag.Server;

namespace Devices
{
    public partial class StandIn
    {
        private static Library diag_library;

        /// <summary>The DIAG server of the device (null where the description answers DIAG).</summary>
        public DiagServer Diag { get; private set; }

        partial void installDiag()
        {
            if (diag_library == null)
                diag_library = new Library(NetManager.Instance.DeviceLibrary);
            try
            {
                Diag = new DiagServer(Device, diag_library);
            }
            catch (ArgumentException)
            {
                // No diagnostic description for this VID: the description answers DIAG.
            }
        }
    }
}
