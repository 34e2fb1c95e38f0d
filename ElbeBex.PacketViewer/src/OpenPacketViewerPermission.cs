/*
 * A permission exported to the host. Its ID is the name the tool links pass to the auth service to
 * decide whether the packet tools are available.
 */
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.PacketViewer
{
    [Export(typeof(UserPermission))]
    public class OpenPacketViewerPermission : UserPermission
    {
        public const string ID = "OpenPacketViewerPermission";

        public OpenPacketViewerPermission()
        {
            Name = ID;
            DisplayName = "Доступ к трассировке пакетов";
        }
    }
}
