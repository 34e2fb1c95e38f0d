/*
 * Turns a result-code instance returned by the device into a ResultCodeV2Enum by matching its
 * string value. It also renders itself as JSON with enum names for logging. CfgDumpService uses it
 * for removeRepo and createRepo results.
 */
using System;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElbeBex.UrbNet
{
    public class CfgResultCodeV2 : IUrbDeserializable
    {
        public ResultCodeV2Enum Value { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // The instance value is cast to string and matched exactly, including case. Any other
            // string throws ArgumentOutOfRangeException instead of falling back to a default.
            switch ((string) inst.Value)
            {
                case "Ok":
                    Value = ResultCodeV2Enum.Ok;
                    break;
                case "UnknownFolder":
                    Value = ResultCodeV2Enum.UnknownFolder;
                    break;
                case "AlreadyExist":
                    Value = ResultCodeV2Enum.AlreadyExist;
                    break;
                case "IncorectFolderID":
                    Value = ResultCodeV2Enum.IncorectFolderID;
                    break;
                case "ToManyFolder":
                    Value = ResultCodeV2Enum.ToManyFolder;
                    break;
                case "ToBigFolder":
                    Value = ResultCodeV2Enum.ToBigFolder;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override string ToString()
        {
            // The string enum converter writes the name, so an Ok code logs as {"Value":"Ok"}
            // rather than as a number.
            return JsonConvert.SerializeObject(this, new StringEnumConverter());
        }
    }
}
