/*
 * Polls the marker driver for real-time telemetry every three seconds after a one-second delay,
 * and exposes the last reading as Value plus a HasError flag. Ticks arriving while a read is still
 * pending are filtered out by _busy. The NonShared MEF export gives each importer its own
 * instance, and with it its own timer. On any read failure Value becomes null and HasError true;
 * Dispose ends the polling.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{

    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class MarkerRttViewModel : Screen, IDisposable
    {
        private readonly IMarkerDriver _driver;
        private bool _hasError;
        private IDisposable _timer;
        private MarkerRealTimeTelemetry _value;
        private bool _busy;

        public MarkerRttViewModel(IMarkerDriver driver)
        {
            _driver = driver;
            DisplayName = "Телеметрия";
            _timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3))
                .Where(_ => !_busy)
                .Subscribe(_ =>
                {
                    UpdateRtt();
                });
        }

        /// <summary>
        /// Called as async void from the timer callback, so the catch is what keeps a driver
        /// exception from escaping this method.
        /// </summary>
        private async void UpdateRtt()
        {
            _busy = true;
            try
            {
                var t = await _driver.ReadTelemetry().ConfigureAwait(false);
                Value = t;
                HasError = false;
            }
            catch (Exception)
            {
                HasError = true;
                Value = null;
            }
            finally
            {
                // Cleared in finally so one failed read does not stop all later ticks.
                _busy = false;
            }
        }


        public MarkerRealTimeTelemetry Value
        {
            get { return _value; }
            set
            {
                // The static Equals treats two nulls as equal, so consecutive failures notify only
                // once.
                if (Equals(value, _value)) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value.Equals(_hasError)) return;
                _hasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }

}
