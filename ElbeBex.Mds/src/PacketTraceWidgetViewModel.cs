/*
 * Polls the MDS service for ARINC packets every second and appends each packet as a row to a trace
 * list. A sampler calls Update on each tick, and its samples go to OnUpdate. OnUpdate tags every
 * packet with the time elapsed since the latest row with the same address and channel. The sampler
 * is disposed when the widget's Cancel token fires.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Net.Services.Mds;
using CommonKit;
using Net.Services;

namespace ElbeBex.Mds
{
    public class PacketTraceWidgetViewModel : WidgetViewModel
    {
        private readonly IMds _mds;
        private readonly ArincPacketTraceViewModel _trace;
        private readonly TimeSpan _period = TimeSpan.FromSeconds(1);
        private bool _isRecordEnabled = true;

        public PacketTraceWidgetViewModel(IMds mds)
        {
            Height = 20;
            _mds = mds;
            DisplayName = "Трассировка ARINC";
            ActivateItem(_trace = new ArincPacketTraceViewModel());
            // The one-second period is used for both timing arguments.
            var sampler = new CallbackSampler<ArincCustomPacket[]>(_period, _period, Update);
            Cancel.Register(() => sampler?.Dispose());
            sampler.Subscribe(OnUpdate, Cancel);
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            UpdatePanelTemaplte(WidgetPanelType.Dock);
        }

        public bool IsRecordEnabled
        {
            get { return _isRecordEnabled; }
            set
            {
                if (value == _isRecordEnabled) return;
                _isRecordEnabled = value;
                NotifyOfPropertyChange(() => IsRecordEnabled);
            }
        }

        private void OnUpdate(Sample<ArincCustomPacket[]> sample)
        {
            if (!sample.IsError && sample.Value != null)
            {
                foreach (var arincPacket in sample.Value)
                {
                    // LastOrDefault picks the newest matching row. If none exists, the subtraction
                    // yields null and the delta is blank. For example, packets at 10 s and 10.5 s
                    // show "+0:00:00.5".
                    var item = _trace.Items.LastOrDefault(a => a.Address == arincPacket.Address && a.Channel == arincPacket.Channel);
                    _trace.ActivateItem(new ArincPacketViewModel(arincPacket, arincPacket.DateTime - item?.DateTime));
                }
            }
        }

        private Task<ArincCustomPacket[]> Update()
        {
            // A null result makes OnUpdate add nothing, so hidden or paused widgets record no
            // packets.
            if (!IsVisible || !IsRecordEnabled)
                return Task.FromResult((ArincCustomPacket[])null);
            return _mds.GetPackets();
        }
    }
}
