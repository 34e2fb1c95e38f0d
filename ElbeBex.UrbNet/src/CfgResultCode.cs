/*
 * Turns a result code that arrives as text into a ResultCodeEnum value, and can print itself as
 * JSON with the code shown by name. Seven spellings are accepted. Any other text throws
 * ArgumentOutOfRangeException and leaves Value as it was.
 */
using System;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class CfgResultCode : IUrbDeserializable
    {
        /// <summary>
        /// Код ошибки.
        /// </summary>
        public ResultCodeEnum Value { get; set; }

        #region Object overloads

        /// <summary>
        /// Prints the code by name, for example {"Value":"Ok"} rather than a number.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert
                .SerializeObject(
                    this,
                    new StringEnumConverter());
        }

        #endregion

        #region IUrbDeserializable

        public void DeserializeFrom(Instance inst)
        {
            // The whole Value is cast to string, not a member of it. The match is exact and
            // case-sensitive, so "ok" or "OK" falls through to default.
            switch ((string)inst.Value)
            {
                case "Ok":
                    Value = ResultCodeEnum.Ok;
                    break;

                case "UnknownAddress":
                    Value = ResultCodeEnum.UnknownAddress;
                    break;

                case "UnknownName":
                    Value = ResultCodeEnum.UnknownName;
                    break;

                case "TypeMissmath":
                    Value = ResultCodeEnum.TypeMissmath;
                    break;

                case "VeryLongRecord":
                    Value = ResultCodeEnum.VeryLongRecord;
                    break;

                // The incoming text "BadRecordCRC" maps to the member spelled BadRecordCrc. The
                // other six texts match their member names exactly.
                case "BadRecordCRC":
                    Value = ResultCodeEnum.BadRecordCrc;
                    break;

                case "ReadOnlyRecord":
                    Value = ResultCodeEnum.ReadOnlyRecord;
                    break;

                // Unknown text ends up here, and so does a null Value, because a switch on a null
                // string picks default.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }
}
