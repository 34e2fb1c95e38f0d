/*
 * Builds a set of Topic objects from an enumeration, keyed by item value, where each value is a
 * bit position in a 32-bit mask. load(uint) turns a mask into the list of topics whose bits are
 * set. Lookup by value goes through the dictionary, and lookup by name scans the topics one by
 * one.
 */
using System.Collections.Generic;
using Tormeno.Net.Desc;

namespace TELSAVEL.Net.Services.Probe.Model
{
    public class Topics
    {
 
        public Topics(EnumType _enum)
        {
            // A null enumeration is rejected at once, instead of failing inside load.
            if (_enum == null)
                throw new System.NullReferenceException();
            Enum = _enum;
            load();
        }

        public EnumType Enum { get; private set; }
        public IEnumerable<Topic> Items { get { return topics.Values; } }
        public int Count { get { return topics.Count; } }
        public Topic getTopic(int value)
        {
            Topic p;
            if (topics.TryGetValue(value, out p))
                return p;
            return null;
        }

        public Topic getTopic(string name)
        {
            foreach (Topic topic in topics.Values)
            {
                if (topic.Name == name)
                    return topic;
            }
            return null;
        }

        public List<Topic> load(uint value)
        {
            List<Topic> l = new List<Topic>();
            foreach (Topic it in topics.Values)
            {
                // For example, the mask 0x5 selects the topics with ID 0 and ID 2.
                if ((value & (1 << it.ID)) != 0)
                    l.Add(it);
            }
            return l;
        }

        private void load()
        {
            foreach (EnumTypeItem it in Enum.Elements)
            {
                // A value outside 0..31 cannot be a bit of a 32-bit mask, so it aborts loading
                // with ProbeException; a duplicate value makes Add throw.
                if ((it.Value < 0) || (it.Value > 31))
                {
                    throw new ProbeException(string.Format("Ошибка при описании списка тем. Тема {0}.{1} имеет значение {2}. Диапазон допустимых значений [0, 31).", Enum.Name, it.Name, it.Value));
                }
                topics.Add((int)it.Value, new Topic(it));
            }
        }

        private Dictionary<int, Topic> topics = new Dictionary<int, Topic>();
    }
}
