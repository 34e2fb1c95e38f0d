/*
 * One port direction in the statistics view: its number, its angle for layout, and a child list of
 * named counters. Update writes the transmit, receive and drop counts through the name-keyed
 * indexer, which creates a counter the first time a name appears.
 */
using Caliburn.Micro;
using ElbeBex.UrbNet;
using System.Linq;

namespace ElbeBex.PacketViewer
{
    public class DirectionViewModel : Conductor<DirectionStatItem>.Collection.AllActive
    {
        private double _angle;
        private int _direction;

        public DirectionViewModel()
        {
            // Sample counters appear only in the designer; at run time the list starts empty and
            // fills on the first Update.
            if (Execute.InDesignMode)
            {
                ActivateItem(new DirectionStatItem() { DisplayName = "Rx pkt", Value = 15645.ToString() });
                ActivateItem(new DirectionStatItem() { DisplayName = "Tx pkt", Value = 15645.ToString() });
                ActivateItem(new DirectionStatItem() { DisplayName = "Drop pkt", Value = 15645.ToString() });
            }
        }

        public double Angle
        {
            get { return _angle; }
            set
            {
                if (value.Equals(_angle)) return;
                _angle = value;
                NotifyOfPropertyChange(() => Angle);
            }
        }

        public int Direction
        {
            get { return _direction; }
            set
            {
                if (value == _direction) return;
                _direction = value;
                NotifyOfPropertyChange(() => Direction);
            }
        }

        public string this[string name]
        {
            set
            {
                // Lookup is by DisplayName, so each name maps to one counter. A missing counter is
                // added straight to Items and then given the value.
                var item = Items.FirstOrDefault(a => a.DisplayName == name);
                if (item == null)
                    Items.Add(item = new DirectionStatItem() {DisplayName = name});
                item.Value = value;
            }
        }

        public void Update(DirectionStat stat)
        {
            this["Tx pkt"] = stat.TxPkt.ToString();
            this["Rx pkt"] = stat.RxPkt.ToString();
            this["Drop pkt"] = stat.DropPkt.ToString();
        }
    }
}
