/*
 * Holds a record card's five fields and copies them to and from an Instance's Value by member
 * name. A card written with SerializeTo reads back unchanged with DeserializeFrom. The two flags
 * travel as integers, and the three counts travel as plain integers.
 */
using System;
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Карточка записи.
    /// </summary>
    public class CfgRepCard : IUrbType
    {
        /// <summary>
        /// Активность записи.
        /// </summary>
        public bool SimpleMode { get; set; }

        /// <summary>
        /// Верификация записи.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// Контрольная сумма записи.
        /// </summary>
        public int Hash { get; set; }

        /// <summary>
        /// Количество поднаборов в записи.
        /// </summary>
        public int Records { get; set; }

        /// <summary>
        /// Размерность массива.
        /// </summary>
        public int Capacity { get; set; }

        #region IUrbSerializable

        public void SerializeTo(Instance inst)
        {
            // Flags are written as 1 or 0 rather than as booleans, which is the form
            // DeserializeFrom expects when it compares them with zero.
            inst.Value.simple_mode = SimpleMode ? 1 : 0;
            inst.Value.valid = Valid ? 1 : 0;
            inst.Value.hash = Hash;
            inst.Value.records = Records;
            inst.Value.capacity = Capacity;
        }

        public void DeserializeFrom(Instance inst)
        {
            // The member is cast to int before the comparison, and any nonzero value counts as
            // true. For example, 2 or -1 reads as true and is written back as 1.
            SimpleMode = (int)inst.Value.simple_mode != 0;
            Valid = (int)inst.Value.valid != 0;
            Hash = inst.Value.hash;
            Records = inst.Value.records;
            Capacity = inst.Value.capacity;
        }

        #endregion

        #region Object overloads

        /// <summary>
        /// Produces JSON text with each property under its own name, for example SimpleMode true
        /// and Hash as a number.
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
