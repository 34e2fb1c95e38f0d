/*
 * List of bearing records rebuilt from an Instance's items.
 */
using System.Collections.Generic;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfPelengArrayV2 : List<RdfPelengV2>, IUrbDeserializable
    {
        public void DeserializeFrom(Instance inst)
        {
            // Clearing first makes each call replace the contents, so items from an earlier
            // snapshot never remain alongside new ones.
            Clear();
            for (var i = 0; i < inst.ItemsCount; i++)
            {
                RdfPelengV2 p = new RdfPelengV2();
                p.DeserializeFrom(inst.getItem(i));
                Add(p);
            }
        }

    }
}
