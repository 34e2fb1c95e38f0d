/*
 * Plain data holder of three numeric identifiers and a title string.
 */
using Tormeno.Net.Desc;

namespace TELSAVEL.DM.DMS {
    public class Identity
    {
        public ushort vid;

        public ushort cid;

        public uint sn;

        public string infra_title;
    }
}
