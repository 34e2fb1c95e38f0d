/*
 * Reads the narr and wide fields of a descriptor instance into read-only Narrow and Wide doubles,
 * using explicit casts.
 */
using Tormeno.Net.Desc;
namespace ElbeBex.UrbNet
{
    public class MonDevChannelRtt : IUrbDeserializable
    {
        public double Narrow { get; private set; }
        public double Wide { get; private set; }

        public void DeserializeFrom(Tormeno.Net.Desc.Instance inst)
        {
            Narrow = (double)(inst.Value.narr);
            Wide = (double)(inst.Value.wide);
        }
    }
}
