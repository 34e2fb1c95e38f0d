/*
 * Describes a record layout as an ordered list of uniquely named fields, each paired with a Type;
 * Record uses this order to index its values. Fields are appended with add, found by a linear name
 * search, and makeRecord yields a Record whose values are all null. getHash fills the cached Hash
 * from the name, title, description and each field on its first call, then returns that same
 * object on later calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using TELSAVEL.Net.Services.Probe.Lib;

namespace TELSAVEL.Net.Services.Probe.Data {
    public class RecordDescriptor : iHashable, IReadOnlyList<KeyValuePair<string, Type>>
    {
        readonly List<KeyValuePair<string, Type>> items = new List<KeyValuePair<string, Type>>();
        Hash hash = new Hash();

        public RecordDescriptor()
        {
        }

        public long DSID { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Desc { get; set; }

        public void add(string name, Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            // A duplicate name throws and leaves the list unchanged. The check scans the whole
            // list, so adding n fields costs about n²/2 comparisons.
            if (indexOf(name) != -1)
                throw new ArgumentException($"An element with the name '{name}' already exists");

            items.Add(new KeyValuePair<string, Type>(name, type));
        }

        public IEnumerator<KeyValuePair<string, Type>> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => items.Count;

        public KeyValuePair<string, Type> this[int index] => items[index];

        public int indexOf(string name)
        {
            for (var i = 0; i < items.Count; i++)
            {
                // This is an ordinal, case-sensitive comparison, so "Speed" and "speed" are
                // separate fields.
                if (items[i].Key == name) return i;
            }

            return -1;
        }

        public Record makeRecord()
        {
            return new Record(this);
        }

        public Hash getHash()
        {
            // Once the cached hash is non-zero it is returned as is, so fields or texts changed
            // after the first call are not reflected.
            if (!hash.isZero) return hash;

            hash.add(Name);
            hash.add(Title);
            hash.add(Desc);

            foreach (var it in items)
            {
                hash.add(it.Key);
                // Each field adds its name and then its Type's own hash, walking the fields in
                // list order.
                hash.add(it.Value.getHash());
            }

            return hash;
        }
    }
}
