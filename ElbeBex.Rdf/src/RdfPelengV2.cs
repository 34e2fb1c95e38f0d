/*
 * Copies one bearing report out of a dynamic instance into typed properties, one field each, with
 * the wire field peleng stored as Direction.
 */
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfPelengV2 : IUrbDeserializable
    {
        public int Age { get; set; }
        public int Pid { get; set; }
        public int Freq { get; set; }
        public double Direction { get; set; }
        public int ChannelNumber { get; set; }

        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst)
        {
            Age = inst.Value.age;
            Pid = inst.Value.pid;
            Freq = inst.Value.freq;
            Direction = inst.Value.peleng;
            ChannelNumber = inst.Value.channelNumber;
        }
    }
}
