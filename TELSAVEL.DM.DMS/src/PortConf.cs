/*
 * Holds one port's settings: the constructor or make sets Direction, then load copies type, title,
 * option and priority from the instance's Value; Direction is never read from the instance.
 */
using System;

namespace TELSAVEL.DM.DMS
{
    public class PortConf
    {
        public int Direction;
        public ePortType Type;
        public string Title;
        public string Option;
        public int Priority;

        public PortConf(int dir=0)
        {
            Direction = dir;
            // Title and Option stay null until load runs.
            Type = ePortType.None;
        }
        public void load(Tormeno.Net.Desc.Instance v)
        {
            Type = (ePortType)(int)v.Value.type;
            Title = v.Value.name;
            Option = v.Value.option;
            Priority = v.Value.priority;
        }
        public static PortConf make(int direction, Tormeno.Net.Desc.Instance v)
        {
            PortConf ret = new PortConf(direction);
            ret.load(v);
            return ret;
        }
    }
}
