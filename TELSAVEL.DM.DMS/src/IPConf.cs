/*
 * Holds a configuration read from a Tormeno.Net.Desc.Instance: make sets the ID and calls load,
 * which builds a PortConf from the "port" item and copies two direction values and an update time.
 */
namespace TELSAVEL.DM.DMS
{
    public class IPConf
    {
        public static IPConf make(int direction, Tormeno.Net.Desc.Instance v)
        {
            IPConf ret = new IPConf(direction);
            ret.load(v);
            return ret;
        }

        /// <summary>
        /// Both directions stay eGroup.None and UpdateTime stays 1000 until load replaces them.
        /// </summary>
        public IPConf(int id = 0)
        {
            ID = id;
            DirectionA = eGroup.None;
            DirectionB = eGroup.None;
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
        public eGroup DirectionA
        {
            get; set;
        }
        public eGroup DirectionB
        {
            get; set;
        }
        public int UpdateTime
        {
            get; set;
        }


        public void load(Tormeno.Net.Desc.Instance v)
        {
            Port = new PortConf();
            Port.load(v.getItem("port"));
            // Unlike IP2Conf, a None value is stored as read rather than skipped.
            DirectionA = (eGroup)(int)v.Value.dir_a;
            DirectionB = (eGroup)(int)v.Value.dir_b;
            UpdateTime = (int)v.Value.time;
        }
    }

}
