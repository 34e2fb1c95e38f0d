/*
 * Shows the work hours of both kits, polled from a PC driver. Init creates and initialises the
 * driver, then starts a timer that reads the counters one second later and every five seconds
 * after that. Disposing the returned object stops the timer and releases the driver. A poll that
 * starts while an earlier read is still running is skipped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.UrbNet;
using ElbeBex.View;
using System.Reactive.Linq;

namespace ElbeBex.Rcu
{
    public class KitStatViewModel : StateValueCollectionViewModel, IDisposable
    {
        private IPCDriver _pcDriver;
        private IDisposable _timer;
        /// <summary>
        /// Holds 0 when idle and 1 while a read is in flight. It is changed only with Interlocked,
        /// because UpdateStat returns at its first await and timer ticks can overlap.
        /// </summary>
        private int _updateStatBusy = 0;
        private Logger _logger = LogManager.GetCurrentClassLogger();

        public KitStatViewModel()
        {
            DisplayName = "Наработка";
        }

        public async Task<IDisposable> Init(string virtualPath)
        {
            _pcDriver = UrbNetService.Instance.CreateService<IPCDriver>();
            await _pcDriver.Init(virtualPath);

            _timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5))
                .Subscribe(_ => UpdateStat());

            return this;
        }

        private async void UpdateStat()
        {
            if (Interlocked.CompareExchange(ref _updateStatBusy, 1, 0) != 0) return;

            try
            {
                var workTime = await _pcDriver.ReadKitStat();
                // Hours use the whole total rather than the Hours component, so 1 day 2 h 5 min is
                // shown as "26 часов 5 мин".
                this["1 комплект"].Set($"{Math.Floor(workTime.Kit1WorkTime.TotalHours):F0} часов {workTime.Kit1WorkTime.Minutes:F0} мин", ValueStateEnum.Normal);
                this["2 комплект"].Set($"{Math.Floor(workTime.Kit2WorkTime.TotalHours):F0} часов {workTime.Kit2WorkTime.Minutes:F0} мин", ValueStateEnum.Normal);
            }
            catch (Exception ex)
            {
                // Any failure of the read marks both rows unknown and is logged. The next tick
                // tries again.
                this["1 комплект"].Set("Неизвестно", ValueStateEnum.Unknown);
                this["2 комплект"].Set("Неизвестно", ValueStateEnum.Unknown);
                _logger.Error(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _updateStatBusy, 0);
            }
        }

        /// <summary>
        /// Requires Init to have run first, since both fields are only set there.
        /// </summary>
        public async void Dispose()
        {
            _timer.Dispose();
            await _pcDriver.DisposeAsync();
        }
    }
   

}
