/*
 * Polls the marker driver for its power supply reading and exposes the latest result as Value,
 * with a HasError flag. The timer fires one second after construction and then every three
 * seconds, skipping ticks while a read is pending. A failed read sets HasError and clears Value to
 * null; a successful read does the reverse. Dispose ends the polling.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    public class MarkerPowerSupplyViewModel : Screen, IDisposable
    {
        private readonly IMarkerDriver _driver;
        private bool _hasError;
        private IDisposable _timer;
        private MarkerPowerSupply _value;
        private bool _busy;

        public MarkerPowerSupplyViewModel(IMarkerDriver driver)
        {
            _driver = driver;
            _timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3))
                .Where(_=>!_busy)
                .Subscribe(_ =>
                {
                    UpdateRtt();
                });
            DisplayName = "Питание";
        }

        private async void UpdateRtt()
        {
            _busy = true;
            try
            {
                // The continuation may resume on a thread-pool thread, so the setters below are
                // not guaranteed to run on the UI thread.
                var s = await _driver.ReadPowerSupply().ConfigureAwait(false);
                Value = s;
                HasError = false;
            }
            catch (Exception)
            {
                HasError = true;
                Value = null;
            }
            finally
            {
                _busy = false;
            }
        }


        public MarkerPowerSupply Value
        {
            get { return _value; }
            set
            {
                // The static Equals treats two nulls as equal, so repeated failures raise no
                // further Value notifications.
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
