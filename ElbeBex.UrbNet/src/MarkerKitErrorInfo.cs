/*
 * Collects the titles of all nonzero integer flags in a structure instance and sets IsError when
 * at least one was found.
 */
using System.Collections.Generic;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class MarkerKitErrorInfo : IUrbDeserializable
    {
        public MarkerKitErrorInfo()
        {
            LastErrors = new List<string>();
        }

        public bool IsError { get; set; }
        public List<string> LastErrors { get; set; }

        public void DeserializeFrom(Tormeno.Net.Desc.Instance inst)
        {
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                // Each item is cast to IntegerInstance, and its title is read from the same index
                // of the instance's struct type; for example, item values 0, 5, 0 add only the
                // title of member 1.
                if(((IntegerInstance)inst.getItem(i)).IntegerValue != 0)
                {
                    StructType cl = (StructType)inst.Class;
                    LastErrors.Add(cl.getItem(i).Title);
                }
            }
            IsError = LastErrors.Count != 0;
        }
    }
}
