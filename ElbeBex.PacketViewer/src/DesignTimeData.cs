/*
 * Designer sample data: a shared list of DirectionViewModel items that a dispatcher-bound timer
 * grows to 16 and shrinks back to 8. The timer first fires after one second and then every three,
 * and each tick lays the angles out again.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace ElbeBex.PacketViewer
{
    public class DesignTimeData
    {
        private static BindableCollection<DirectionViewModel> _items = new BindableCollection<DirectionViewModel>();
        private static bool _negative;

        public BindableCollection<DirectionViewModel> Items { get; set; }

        static DesignTimeData()
        {
            Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3))
                .ObserveOnDispatcher()
                .Subscribe(Generate);
        }

        private static void Generate(long l)
        {
            // Hysteresis: at 16 items the tick switches to removing, and at 8 or fewer it switches
            // back to adding, so the count keeps cycling between the two.
            if (_items.Count >= 16)
                _negative = true;
            if (_items.Count <= 8)
                _negative = false;

            if (!_negative)
                _items.Add(new DirectionViewModel());
            else
                _items.Remove(_items.First());

            Calculate();
        }

        private static void Calculate()
        {
            if (_items.Count == 0)
                return;

            // Integer division: 7 items give a step of 51, so the angles run from 0 to 306;
            // directions are numbered from 1.
            var s = 360 / _items.Count;
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Direction = i + 1;
                _items[i].Angle = i * s;
            }
        }

        public static DesignTimeData Instance => new DesignTimeData() {Items = _items};
    }
}
