/*
 * Exports, through MEF, the permission that CfgDumpDeviceLink checks by its ID before it offers
 * the configuration dump window.
 */
using ElbeBex.Core;
using System.ComponentModel.Composition;

namespace ElbeBex.Cfg
{
    [Export(typeof(UserPermission))]
    public class OpenCfgDumpPermission : UserPermission
    {
        public const string ID = "OpenCfgDumpPermission";

        public OpenCfgDumpPermission()
        {
            Name = ID;
            DisplayName = RS.OpenCfgDumpPermission_OpenCfgDumpPermission_DisplayName;
        }
    }
}
