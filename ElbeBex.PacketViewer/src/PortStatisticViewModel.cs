/*
 * Polls the packet tracer service once a second for per-direction statistics and keeps one
 * DirectionViewModel for each plugged direction, with their angles spread evenly round a circle.
 * Each reply adds or updates plugged directions and drops unplugged ones, and any change to the
 * item list recomputes the angles. The poll timer starts in the constructor and is disposed only
 * when the model is closed.
 */
using Caliburn.Micro;
using NLog;
using ElbeBex.UrbNet;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;

namespace ElbeBex.PacketViewer
{
    public class PortStatisticViewModel : Conductor<DirectionViewModel>.Collection.AllActive
    {
        private readonly IPacketTracerService _service;
        private readonly IDisposable _timer;
        private int _activeFlag;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public PortStatisticViewModel(IPacketTracerService service)
        {
            _service = service;
            Items.CollectionChanged += (s, a) =>
            {
                Calculate();
            };
            _timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)).Subscribe(_ => Update());
        }

        private async void Update()
        {
            // Skips this tick while the previous request is still pending, so slow replies never
            // overlap. The flag is cleared in finally, even after a failure.
            if (Interlocked.CompareExchange(ref _activeFlag, 1, 0) == 1) return;

            try
            {
                var s = await _service.GetStatistic();
                // The index within Dirs becomes the Direction key, so directions are matched by
                // position in the reply; an unbound direction's slot is null and counts as unplugged.
                foreach (var i in s.Dirs.Select((a, i) => new {a, i}))
                {
                    if (i.a != null && i.a.IsPluged)
                        AddOrUpdate(i.i, i.a);
                    else
                        TryRemove(i.i);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and the current items stay as they were until the next
                // tick.
                _logger.Error(e, "Error ask hub stat");
            }
            finally
            {
                Interlocked.Exchange(ref _activeFlag, 0);
            }
        }

        private void TryRemove(int i)
        {
            var item = Items.FirstOrDefault(a => a.Direction == i);
            if (item != null)
            {
                Items.Remove(item);
            }
            Calculate();
        }

        private void AddOrUpdate(int i, DirectionStat stat)
        {
            var item = Items.FirstOrDefault(a => a.Direction == i);
            if (item == null)
            {
                item = new DirectionViewModel() { Direction = i };
                Items.Add(item);
            }
            item.Update(stat);

            Calculate();
        }

        private void Calculate()
        {
            if (Items.Count == 0)
                return;

            // Integer step: 3 directions give 0, 120 and 240 degrees, and 7 directions give a step
            // of 51.
            var s = 360 / Items.Count;
            for (int i = 0; i < Items.Count; i++)
                Items[i].Angle = i * s;
        }

        protected override void OnDeactivate(bool close)
        {
            // Plain deactivation keeps the polling going; only closing stops the timer.
            if (close)
                _timer.Dispose();
            base.OnDeactivate(close);
        }
    }
}
