/*
 * Describes one record by a packed address, a map and a name, copying these to and from a dynamic
 * descriptor Instance in both directions.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElbeBex.UrbNet
{
    public class CfgRecordDescriptor : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        /// <summary>
        /// Leaves Address and Map at 0 and Name null until DeserializeFrom fills them.
        /// </summary>
        public CfgRecordDescriptor()
        {
        }
        public CfgRecordDescriptor(int repoId, int index)
        {
            // repoId goes above the low 8 bits and index into them: repoId 2, index 5 gives 512 |
            // 5 = 517; an index above 255 spills into the repoId bits.
            Address = repoId << 8 | index;
        }

        public int Address { get; set; }
        public int Map { get; set; }
        public string Name { get; set; }

        public void SerializeTo(Instance descriptor)
        {
            descriptor.Value.address = Address;
            descriptor.Value.map = Map;
            // A null Name is written as an empty string, so reading back gives empty, not null.
            descriptor.Value.name = Name ?? string.Empty;
        }
        public void DeserializeFrom(Instance descriptor)
        {
            Address = descriptor.Value.address;
            Map = descriptor.Value.map;
            Name = descriptor.Value.name;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new StringEnumConverter());
        }
    }
}
