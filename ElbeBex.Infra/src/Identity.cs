/*
 * Maps a device identity to and from the name and use_static_apath fields of an Instance value.
 */
namespace ElbeBex.Infra
{
    using global::Tormeno.Net.Desc;

    using ElbeBex.UrbNet;

    public class Identity : IUrbType
    {
        public string Name { get; set; }

        public bool UseStaticAPath { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            Name = inst.Value.name;
            // Stored as an int: any nonzero value reads as true, and SerializeTo writes back 1 or
            // 0.
            UseStaticAPath = (int)inst.Value.use_static_apath != 0;
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.name = Name;
            inst.Value.use_static_apath = UseStaticAPath ? 1 : 0;
        }
    }

}
