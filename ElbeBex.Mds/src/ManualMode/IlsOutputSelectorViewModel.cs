/*
 * Presents four switches for the ILS-85 output selector and writes them to the device. Each slider
 * reads its title and state from a BIlsOutputSelector and knows how to write its state back. After
 * Init, any switch change posts to the base class's WriteRequested, which reads the device value,
 * applies the switches and sends it. Device samples arriving through OnNext refresh the sliders
 * unless a write is in progress.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class IlsOutputSelectorViewModel : OutputSelectorViewModel<BIlsOutputSelector>, IObserver<Sample<BIlsOutputSelector>>
    {
        private readonly SliderViewModel<BIlsOutputSelector> _control;
        private readonly SliderViewModel<BIlsOutputSelector> _rpmBan;
        private readonly SliderViewModel<BIlsOutputSelector> _mngDataG;
        private readonly SliderViewModel<BIlsOutputSelector> _mngDataK;
        public IlsOutputSelectorViewModel(IWindowManager windowManager, global::Tormeno.Net.Desc.iDeviceLibrary lib) : base(windowManager)
        {
            DisplayName = "Входные сигналы ILS-85";
            // Builds a value from the library so the sliders have something to show before the
            // first device sample.
            WriteValue = new BIlsOutputSelector(lib);

            // Each slider takes a title getter, a bool getter and a writer. Here true means РУС
            // and false means РДУ. The ban slider reads true for any value other than Запрещено
            // and writes Разрешено or Запрещено. The two data sliders map their bool directly.
            // Activation order sets display order, so K appears before G.
            _control = new SliderViewModel<BIlsOutputSelector>(a => a.ControlItemProxyType().Title, a => a.Control == EControlEnum.РУС, (val, src) => src.Control = val ? EControlEnum.РУС : EControlEnum.РДУ) { LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star), RightColumnGridWidth = new System.Windows.GridLength(160) };
            ActivateItem(_control);
            _rpmBan = new SliderViewModel<BIlsOutputSelector>(a => a.PcBanItemProxyType().Title, a => a.PcBan != EPkBanEnum.Запрещено, (val, a) => a.PcBan = val ? EPkBanEnum.Разрешено : EPkBanEnum.Запрещено) { LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star), RightColumnGridWidth = new System.Windows.GridLength(160) };
            ActivateItem(_rpmBan);
            _mngDataK = new SliderViewModel<BIlsOutputSelector>(a => a.ManagementDataKItemProxyType().Title, a => a.ManagementDataK, (val, a) => a.ManagementDataK = val) { LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star), RightColumnGridWidth = new System.Windows.GridLength(160) };
            ActivateItem(_mngDataK);
            _mngDataG = new SliderViewModel<BIlsOutputSelector>(a => a.ManagementDataGItemProxyType().Title, a => a.ManagementDataG, (val, a) => a.ManagementDataG = val) { LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star), RightColumnGridWidth = new System.Windows.GridLength(160) };
            ActivateItem(_mngDataG);

            Update(WriteValue);
        }

        private Net.Services.Mds.IMds _driver;
        public void Init(IAscd driver, System.Threading.CancellationToken cancel)
        {
            _driver = driver.Driver;

            // Each switch change is reduced to a Unit and fed into WriteRequested until cancel
            // fires.
            _control.OnSwitchChanged.Select(_ => Unit.Default).Subscribe(WriteRequested, cancel);
            _rpmBan.OnSwitchChanged.Select(_=>Unit.Default).Subscribe(WriteRequested, cancel);
            _mngDataG.OnSwitchChanged.Select(_ => Unit.Default).Subscribe(WriteRequested, cancel);
            _mngDataK.OnSwitchChanged.Select(_=>Unit.Default).Subscribe(WriteRequested, cancel);

            // Sets visibility at once from the current connected-blocks value. IsInit is set last,
            // so the base class ignores write requests until this point.
            OnNext(driver.BlocksConnected.Value);
            IsInit = true;
        }

        public void OnNext(Sample<BIlsOutputSelector> value)
        {
            // While a write runs, incoming samples are dropped so they cannot move the sliders
            // back mid-write; error and null samples are ignored too.
            if (IsInProgress) { return; }
            if (!value.IsError && value.Value != null)
            {
                WriteValue = value.Value;
                Update(WriteValue);
            }
        }

        public override void OnNext(EConnectedBlocksEnum value)
        {
            // Unlike the base version, this shows the panel only for OnlyRpm, not for AllBlocks.
            switch (value)
            {
                case EConnectedBlocksEnum.OnlyMrm:
                case EConnectedBlocksEnum.OnlyRprm:
                case EConnectedBlocksEnum.AllBlocks:
                case EConnectedBlocksEnum.None:
                    IsVisible = false;
                    break;
                case EConnectedBlocksEnum.OnlyRpm:
                    IsVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        protected override BIlsOutputSelector WriteValue { get; set; }

        protected override System.Threading.Tasks.Task SetOutputSelector(BIlsOutputSelector values)
        {
            // The driver hands a target object to the callback, and copyFrom fills its instance
            // from the given value's instance.
            return _driver.SetIlsOutputSelector(a => { a.GetInstance().copyFrom(values.GetInstance()); });
        }

        protected override System.Threading.Tasks.Task<BIlsOutputSelector> GetOutputSelector()
        {
           return _driver.GetIlsOutputSelector();
        }
    }
}
