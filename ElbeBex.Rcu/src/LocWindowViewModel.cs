/*
 * Builds four LocModRttViewModel panels and polls the LOC driver every two seconds, passing each
 * of four readings to its own panel through OnNext. CreateILSDriver stores the driver it returns
 * in _loc. After base.Init, Init creates the panels and starts polling only when _loc is non-null.
 * Each poll runs through UpdateLocModRtt, which guards itself with an interlocked flag so that a
 * tick is skipped while the previous poll is still running. On any error, all four panels receive
 * null.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LocWindowViewModel : ILSWindowViewModelBase
    {
        private ILOCDriver2 _loc;

        private LocModRttViewModel _narrowActive;

        private LocModRttViewModel _narrowPassive;

        private LocModRttViewModel _wideActive;

        private LocModRttViewModel _widePassive;

        /// <summary>
        /// Holds 0 when no poll is running and 1 while UpdateLocModRtt is reading. Timer ticks
        /// arrive on pool threads, so it is changed only through Interlocked.
        /// </summary>
        private int _updateLocModRttBusy;

        [ImportingConstructor]
        public LocWindowViewModel(IWindowManager windowManager) : base(windowManager)
        {
        }

        public override async Task Init(DeviceInfo info)
        {
            await base.Init(info);
            // If no driver was stored, no panels are created and no timer starts, so the four
            // panel properties stay null.
            if (_loc != null)
            {
                InitCommonRtt(_loc);
            }
        }

        private void InitCommonRtt(ILOCDriver2 driver)
        {
            NarrowActive = new LocModRttViewModel
            {
                DisplayName = "Основной УК",
            };

            NarrowPassive = new LocModRttViewModel
            {
                DisplayName = "Резервный УК"
            };

            WideActive = new LocModRttViewModel
            {
                DisplayName = "Основной ШК"
            };

            WidePassive = new LocModRttViewModel
            {
                DisplayName = "Резервный ШК"
            };

            // The first tick comes after 1 ms and later ticks every 2 s. The subscription is added
            // to Handlers rather than discarded.
            Handlers.Add(Observable.Timer(TimeSpan.FromMilliseconds(1.0),TimeSpan.FromSeconds(2.0)).Subscribe(_ =>
            {
                UpdateLocModRtt();
            }));
        }

        public LocModRttViewModel NarrowActive
        {
            get { return _narrowActive; }
            set
            {
                if (Equals(value, _narrowActive)) return;
                _narrowActive = value;
                NotifyOfPropertyChange(() => NarrowActive);
            }
        }

        public LocModRttViewModel NarrowPassive
        {
            get { return _narrowPassive; }
            set
            {
                if (Equals(value, _narrowPassive)) return;
                _narrowPassive = value;
                NotifyOfPropertyChange(() => NarrowPassive);
            }
        }

        public LocModRttViewModel WideActive
        {
            get { return _wideActive; }
            set
            {
                if (Equals(value, _wideActive)) return;
                _wideActive = value;
                NotifyOfPropertyChange(() => WideActive);
            }
        }

        public LocModRttViewModel WidePassive
        {
            get { return _widePassive; }
            set
            {
                if (Equals(value, _widePassive)) return;
                _widePassive = value;
                NotifyOfPropertyChange(() => WidePassive);
            }
        }

        /// <summary>
        /// This is async void because the timer callback cannot await it, and every exception is
        /// caught inside. The four reads run in order, so if the third read fails, the first two
        /// panels have already been updated before the catch sets all four to null.
        /// </summary>
        private async void UpdateLocModRtt()
        {
            // CompareExchange writes 1 only if the flag was 0, and it returns the old value. A
            // returned 1 means an earlier poll is still awaiting the driver, so this tick is
            // dropped. For example, a poll that takes 5 s causes the next two ticks to be skipped.
            if (1 == Interlocked.CompareExchange(ref _updateLocModRttBusy, 1, 0))
            {
                return;
            }

            try
            {
                NarrowActive.OnNext(await _loc.GetLocModNarrowActiveRtt());
                NarrowPassive.OnNext(await _loc.GetLocModNarrowPassiveRtt());
                WideActive.OnNext(await _loc.GetLocModWideActiveRtt());
                WidePassive.OnNext(await _loc.GetLocModWidePassiveRtt());
            }
            catch (Exception ex)
            {
                NarrowActive.OnNext(null);
                NarrowPassive.OnNext(null);
                WideActive.OnNext(null);
                WidePassive.OnNext(null);
                Logger.Trace(ex, "Ошибка чтения телеметрии модуляторов");
            }
            finally
            {
                // The flag is cleared in finally, so a failed poll does not block every later
                // tick.
                Interlocked.Exchange(ref _updateLocModRttBusy, 0);
            }
        }

        /// <summary>
        /// The same instance is kept in _loc, where the RTT polling reads it.
        /// </summary>
        protected override IILSDriver2 CreateILSDriver()
        {
            _loc = UrbNetHelper.GetLOC(UrbNetService.Instance);
            return _loc;
        }
    }
}
