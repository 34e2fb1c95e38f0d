/*
 * Shows seven discrete ILS output signals as rows of name plus state, refreshed about once a
 * second. A sampler calls Update for each sample and passes the result to OnUpdate, which feeds
 * the indicator to every row. OnUpdate instead marks all rows unknown when the sample is an error
 * or has no value. Visibility comes from IsForThisBlock, and Update skips the service call while
 * the widget is hidden.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using Net.Services;

namespace ElbeBex.Mds.Expert
{
    public class IlsIndicatorViewModel : WidgetWithBlockTypeUpdateViewModel
    {
        private readonly IMds _mds;
        private readonly TimeSpan _period = TimeSpan.FromSeconds(1);

        public IlsIndicatorViewModel(IMds mds, IUddbNetService svc)
        {
            _mds = mds;

            // The sampler takes Update as its value source and uses _period for both time
            // arguments; each sample is passed to OnUpdate.
            var sampler = new CallbackSampler<SIlsInputIndicator>(_period, _period, Update);
            sampler.Subscribe(OnUpdate, Cancel);
            // Disposing the sampler when Cancel fires stops the polling together with the widget.
            Cancel.Register(() => sampler?.Dispose());

            Width = 3;
            DisplayName = "Выходные дискретные сигналы ILS";
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.PchOnItemProxyType().Title, a => a.Other.PchOn));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.PoodgItemProxyType().Title, a => a.Other.Poodg));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.PoodkItemProxyType().Title, a => a.Other.Poodk));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.ProdgItemProxyType().Title, a => a.Other.Prodg));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.ProdkItemProxyType().Title, a => a.Other.Prodk));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.SchgReadyItemProxyType().Title, a => a.Other.SchgReady));
            ActivateItem(new ValueWithStateViewModel<SIlsInputIndicator>(a => a.Other.SchkReadyItemProxyType().Title, a => a.Other.SchkReady));

            // The indicator is built from the device library rather than read from the service, so
            // rows get an initial update before any sample arrives.
            var dl = new SIlsInputIndicator(svc.DeviceLibrary);

            // Rows are reset to the unknown look first, then each gets one update from the
            // library-based indicator.
            SetAllToUnknown();
            foreach (var wf in Items.Cast<ValueWithStateViewModel<SIlsInputIndicator>>().IgnoreNulls())
            {
                wf.Update(dl);
            }
        }

        private void OnUpdate(Sample<SIlsInputIndicator> sample)
        {
            // A null value also comes from Update whenever the widget is hidden, so a hidden
            // widget keeps showing unknown.
            if (sample.IsError || sample.Value == null)
            {
                SetAllToUnknown();
                return;
            }

            foreach (var wf in Items.Cast<ValueWithStateViewModel<SIlsInputIndicator>>().IgnoreNulls())
            {
                wf.Update(sample.Value);
            }
        }

        private void SetAllToUnknown() => Items.Cast<ValueWithStateViewModel>().ForEach(a =>
        {
            a.Icon.IconBrush = Brushes.Gray;
            a.Icon.IconName = "help_circle_outline";
            a.Icon.DisplayName = "Неизвестно";
            a.Value = "Неизвестно";
        });

        /// <summary>
        /// Returning a completed null task avoids querying the service for a block that is not
        /// connected.
        /// </summary>
        private Task<SIlsInputIndicator> Update() => IsVisible ? _mds.IlsInputIndicator() : Task.FromResult<SIlsInputIndicator>(null);

        protected override void IsForThisBlock(EConnectedBlocksEnum value)
        {
            // The widget is shown only when the connected block is Block70.
            IsVisible = value == EConnectedBlocksEnum.Block70;
        }
    }
}
