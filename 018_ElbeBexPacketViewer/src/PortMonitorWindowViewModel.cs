using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.PacketViewer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PortMonitorWindowViewModel : Screen
    {
        /// <summary>
        /// Each window builds its own statistics model bound to the shared UrbNet service instance.
        /// </summary>
        public PortMonitorWindowViewModel()
        {
            Stat = new PortStatisticViewModel(UrbNetHelper.GetPacketTracer(UrbNetService.Instance));
        }

        public PortStatisticViewModel Stat { get; set; }
    }
}
