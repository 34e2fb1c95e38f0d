/*
 * Reads the reply to a card request from an Instance: a result code, the card itself, and two
 * integers, each taken from its own member of Value. The nested parts are filled by their own
 * DeserializeFrom methods.
 */
using System;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Получение карточки записи.
    /// </summary>
    public class CfgRepoCardResult : IUrbDeserializable
    {
        /// <summary>
        /// Результат.
        /// </summary>
        public CfgResultCodeV2 ResultCode { get; set; }

        /// <summary>
        /// Карточка записи.
        /// </summary>
        public CfgRepCard Card { get; set; }

        /// <summary>
        /// Версия.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Тэг.
        /// </summary>
        public int Tag { get; set; }

        #region IUrbDeserializable

        public void DeserializeFrom(Instance inst)
        {
            // A new object is created on every call, so ResultCode and Card objects from an
            // earlier read are replaced rather than overwritten in place.
            ResultCode = new CfgResultCodeV2();
            ResultCode.DeserializeFrom(inst.Value.rc);

            Card = new CfgRepCard();
            Card.DeserializeFrom(inst.Value.card);

            // Version and Tag are copied as plain integers, with no range check.
            Version = inst.Value.version;
            Tag = inst.Value.tag;
        }

        #endregion

        #region Object overloads

        /// <summary>
        /// The JSON includes the nested card in full, and any enum values are written as names
        /// rather than numbers.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert
                .SerializeObject(
                    this,
                    new StringEnumConverter());
        }

        #endregion
    }
}
