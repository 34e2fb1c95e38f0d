/*
 * Constructor half of the partial FfmSidCodeViewModel. It stores the beacon and prepares the menu
 * and display name. It also wires three CallbackSampler instances to the FFM's SID code, SID
 * configuration and SID alarm configuration getters, each feeding its own Update handler.
 */
using System;
using CommonKit;
using Caliburn.Micro;
using Net.Services.Beacons;
using Net.Services.FFMRev2;
using ElbeBex.RcuV2.Annotations;

namespace ElbeBex.RcuV2
{
    public partial class FfmSidCodeViewModel
    {
        /// <summary>
        /// Polls the received identification each second and the expected code and its alarm
        /// settings every five seconds, while the panel is shown.
        /// </summary>
        public FfmSidCodeViewModel([NotNull] IFfmBeacon ffm)
        {
            if (ffm == null) throw new ArgumentNullException(nameof(ffm));

            _ffm = ffm;
            // One token source feeds all three samplers, so they share a single cancellation
            // token.
            _cancel = new System.Threading.CancellationTokenSource();
            Menu = new BindableCollection<MenuItem>();
            DisplayName = RS.FfmSidCodeViewModel_FfmSidCodeViewModel_DisplayName;
            _isVisible = true;

            _rttSampler = new CallbackSampler<SISCodeResult>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(1), () => ffm.Ffm.GetSidCode(), _cancel.Token);
            _sidConfig = new CallbackSampler<SigIdConfig>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(5), () => ffm.Ffm.GetSidConfig(), _cancel.Token);
            _sidAlarmConfig = new CallbackSampler<SIDAlrmEn>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(5), () => ffm.Ffm.GetSidAlarmConfig(), _cancel.Token);
            // Subscriptions are made only after all samplers exist, and each result type goes to
            // its matching handler.
            _rttSampler.Subscribe(UpdateRtt);
            _sidConfig.Subscribe(UpdateSidConfig);
            _sidAlarmConfig.Subscribe(UpdateSidAlarmConfig);
        }
    }
}
