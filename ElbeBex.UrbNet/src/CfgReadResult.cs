/*
 * Unpacks a read reply: the result code and record descriptor are decoded through their own
 * DeserializeFrom, while the data Instance is stored undecoded.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElbeBex.UrbNet
{
    public class CfgReadResult : IUrbDeserializable
    {
        public CfgResultCode ResultCode { get; set; }
        public CfgRecordDescriptor Descriptor { get; set; }
       /// <summary>
       /// JsonIgnore keeps the raw Instance out of the JSON that ToString produces.
       /// </summary>
       [JsonIgnore] public Instance Data { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Fresh objects on every call, so a reused result keeps nothing from an earlier reply.
            ResultCode = new CfgResultCode();
            ResultCode.DeserializeFrom(inst.Value.result_code);
            Descriptor = new CfgRecordDescriptor();
            Descriptor.DeserializeFrom(inst.Value.desc);
            Data = inst.Value.data;

        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, new StringEnumConverter() );
        }
    }
}
