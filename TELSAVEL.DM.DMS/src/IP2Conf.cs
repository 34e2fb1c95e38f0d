/*
 * Builds a configuration from a Tormeno.Net.Desc.Instance: make sets the ID and calls load, which
 * fills a PortConf from the "port" item and reads six direction slots plus an update time. Slots
 * holding eGroup.None are dropped, and each kept value is paired with its slot index.
 */
using System.Collections.Generic;

namespace TELSAVEL.DM.DMS
{
    public class IP2Conf
    {
        public static IP2Conf make(int direction, Tormeno.Net.Desc.Instance v)
        {
            IP2Conf ret = new IP2Conf(direction);
            ret.load(v);
            return ret;
        }

        /// <summary>
        /// Capacity 6 matches the six direction slots load reads; entries are appended in slot
        /// order.
        /// </summary>
        private List<KeyValuePair<int, eGroup>> dirs = new List<KeyValuePair<int, eGroup>>(6);

        /// <summary>
        /// UpdateTime stays 1000 until load replaces it.
        /// </summary>
        public IP2Conf(int id=0)
        {
            ID = id;
            UpdateTime = 1000;
        }

        public int ID
        {
            get; private set;
        }
        public PortConf Port
        {
            get; set;
        }
        public IReadOnlyList<KeyValuePair<int, eGroup>> Directions
        {
            get { return dirs;}
        }
        public int UpdateTime
        {
            get; set;
        }


        public void load(Tormeno.Net.Desc.Instance v)
        {
            Port = new PortConf();
            Port.load(v.getItem("port"));

            // Slot indices run 0 to 5; if dir_a is None and dir_b is set, the first entry is (1,
            // dir_b), so gaps show which slots were empty.
            int order = 0;
            tryAddDirection((eGroup)(int)v.Value.dir_a, order++);
            tryAddDirection((eGroup)(int)v.Value.dir_b, order++);
            tryAddDirection((eGroup)(int)v.Value.dir_c, order++);
            tryAddDirection((eGroup)(int)v.Value.dir_d, order++);
            tryAddDirection((eGroup)(int)v.Value.dir_e, order++);
            tryAddDirection((eGroup)(int)v.Value.dir_f, order++);
            UpdateTime = (int)v.Value.time;
        }

        /// <summary>
        /// dirs is not cleared anywhere, so a second load appends after earlier entries.
        /// </summary>
        private bool tryAddDirection(eGroup g, int order)
        {
            if (g == eGroup.None) return false;

            dirs.Add(new KeyValuePair<int, eGroup>(order, g));
            return true;
        }

    }
}
