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

        /// <summary>
        /// Stat is shown by this window but not conducted, so the window activates and closes it;
        /// its polling ends when the window closes.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            ((IActivate)Stat).Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            ((IDeactivate)Stat).Deactivate(close);
            base.OnDeactivate(close);
        }
    }
}
