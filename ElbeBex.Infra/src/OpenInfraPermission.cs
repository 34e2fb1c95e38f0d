/*
 * Permission exported for the user system. InfraDeviceLink.CheckDevice checks its ID to decide
 * whether the infra window is offered.
 */
namespace ElbeBex.Infra
{
    using ElbeBex.Core;

    using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;

    [Export(typeof(UserPermission))]
    public class OpenInfraPermission : UserPermission
    {
        public const string ID = "OpenOpenInfraPermission";

        public OpenInfraPermission()
        {
            this.Name = ID;
            this.DisplayName = RS.OpenInfraPermission_OpenInfraPermission_SetNetworkDeviceName;
        }
    }
}
