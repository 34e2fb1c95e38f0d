/*
 * Defines the permission that gates the probe window, identified by the ID string that the device
 * and tool links check.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Probe
{
    [Export(typeof(UserPermission))]
    public class OpenProbePermission : UserPermission
    {
        public const string ID = "OpenProbePermission";
        public OpenProbePermission()
        {
            this.Name = ID;
            DisplayName = ProbeRS.OpenProbePermission_OpenProbePermission_DisplayName;
        }
    }
}
