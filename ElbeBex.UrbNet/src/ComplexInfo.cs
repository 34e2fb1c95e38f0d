using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace ElbeBex.UrbNet
{
    public class ComplexInfo : IUrbType
    {
        public int Cid { get; set; }
        public List<ComplexItem> Items { get; set; }
        public ComplexParams Params { get; set; }

        /// <summary>
        /// Both collections start non-null, so the deserialize methods can fill them directly.
        /// </summary>
        public ComplexInfo() 
        { 
            Items = new List<ComplexItem>();
            Params = new ComplexParams();
        }

        #region IUrbDeserializable Members

        // Получение информации о комплексе по его дескриптору
        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst) 
        {
            Cid = inst.Value.cid;
            Params.DeserializeFrom(inst.Value.param);
            // Items is cleared before refilling, so calling this again on the same object replaces
            // the list rather than appending duplicates; an empty descriptor array leaves it
            // empty.
            Items.Clear();
            // The items value is cast to ArrayInstance, so a descriptor whose items is not an
            // array fails here after Cid and Params are already overwritten.
            var items = (global::Tormeno.Net.Desc.ArrayInstance) inst.Value.items;
            for (var i = 0; i < items.ItemsCount; i++)
            {
                var item = new ComplexItem();
                item.DeserializeFrom(items.getItem(i));
                Items.Add(item);
            }
        }
        public void DeserializeFromProfile(global::Tormeno.Net.Desc.Profile.ComplexProfile prof)
        {
            Cid = prof.CID;
            Params.DeserializeFromProfile(prof.Data.Param);
            Items.Clear();
            //Так как при десериализации объекта list-ы не чистятся, нужно чистить их вручную.
            var items = prof.Data.Units;
            for (var i = 0; i < items.Count; i++)
            {
                var item = new ComplexItem();
                item.DeserializeFromProfile(items.getItem(i));
                Items.Add(item);
            }
        }
        #endregion // End of IUrbDeserializable Members

        #region IUrbSerializable Members

        // Сохранение информации о комплексе в дескриптор
        public void SerializeTo(global::Tormeno.Net.Desc.Instance inst)
        {
            inst.Value.cid = Cid;
            Params.SerializeTo(inst.Value.param);
            // Сначала увеличим размер массива объектов, а затем - заполним его. 
            // Это надо делать для того, что бы массив отразился в качестве Array, а не Hash
            var instItems = (global::Tormeno.Net.Desc.ArrayInstance) inst.Value.items;
            // Growing the length first makes the descriptor emit items as an ordered array, not a
            // hash; each slot is then filled by index, so item i lands at position i.
            instItems.Length = Items.Count;
            for (var i = 0; i < Items.Count; i++)
                Items[i].SerializeTo(instItems.getItem(i));
        }

        #endregion // End of IUrbSerializable Members

        public override string ToString()
        {
            // The whole object, including Items and Params, is written out as JSON text.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
