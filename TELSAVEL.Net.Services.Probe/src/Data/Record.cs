/*
 * Holds one row of values laid out by a RecordDescriptor, where value i belongs to descriptor
 * field i and takes its name and Type from that field. The indexers and the enumerator build a new
 * RecordItem on every access by pairing descriptor entry i with value i. Because RecordItem is a
 * struct, setting Value on a returned item leaves the record's own array unchanged. Name lookups
 * go through Descriptor.indexOf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tormeno.Net.Libs;

namespace TELSAVEL.Net.Services.Probe.Data
{
    public class Record : IReadOnlyList<Record.RecordItem>
    {
        public struct RecordItem
        {
            public RecordItem(string name, Type type, iValue val) {
                Name = name;
                Type = type;
                Value = val;
            }
            public RecordItem(KeyValuePair<string, Type> t, iValue val) {
                Name = t.Key;
                Type = t.Value;
                Value = val;
            }

            public Type Type { get; private set; }
            public string Name { get; private set; }
            public iValue Value { get; set; }
        }

        readonly iValue[] items;

        /// <summary>
        /// The array is sized to desc.Count at this point. By default every slot stays null;
        /// passing false fills each slot with a default instance from that field's Type.
        /// </summary>
        public Record(RecordDescriptor desc, bool leave_items_null = true)
        {
            Descriptor = desc;
            items = new iValue[desc.Count];

            if (leave_items_null) return;

            for (var i = 0; i < desc.Count; i++)
            {
                // desc[i].Value is the field's Type, so a RealType field gets a RealValue holding
                // 0.
                items[i] = desc[i].Value.makeInstance();
            }
        }

        public RecordDescriptor Descriptor { get; private set; }

        public int Count => Descriptor.Count;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<RecordItem> GetEnumerator()
        {
            for (var i = 0; i < Descriptor.Count; i++)
            {
                yield return new RecordItem(Descriptor[i], items[i]);
            }
        }

        public RecordItem this[int index] => new RecordItem(Descriptor[index], items[index]) ;

        public RecordItem this[string name]
        {
            get
            {
                // An unknown name gives -1, and Descriptor[-1] then throws
                // ArgumentOutOfRangeException from the underlying list.
                var inx = Descriptor.indexOf(name);
                return new RecordItem(Descriptor[inx], items[inx]);
            }
        }

        /// <summary>
        /// Slots are null for a record built with the default flag, and anything enumerating them
        /// must allow for that.
        /// </summary>
        public IEnumerable<iValue> Items => items;

        public iValue getItem(int inx)
        {
            return items[inx];
        }

        public iValue getItem(string name)
        {
            // An unknown name gives -1, and items[-1] throws IndexOutOfRangeException.
            return items[Descriptor.indexOf(name)];
        }

        public void load(SerialStream st)
        {
            
        }

        public void save(SerialStream st)
        {
            
        }
    }
}
