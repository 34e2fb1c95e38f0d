/*
 * Fills storage capacity, free space and a repository id list from a dynamic Instance, and renders
 * itself as JSON.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Tormeno.Net.Desc;
using Newtonsoft.Json;

namespace ElbeBex.UrbNet
{
    public class CfgCard : IUrbDeserializable
    {
      public  int Capacity { get; set; }
     public   int FreeSpace { get; set; }
      public int[] RepoList { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            Capacity = inst.Value.store_capacity;
            FreeSpace = inst.Value.free_space;
            // The cast to ArrayInstance is needed to read ItemsCount; another type throws here
            // after Capacity and FreeSpace are already set.
            var size = ((ArrayInstance) inst.Value.repo_list).ItemsCount;
            // Items 0 to size-1 are read in order, so size 3 yields items 0, 1, 2 and size 0 an
            // empty array.
            RepoList = Observable.Range(0,size).Select(a => (int) (inst.Value.repo_list.getItem(a).Value))
                .ToEnumerable().ToArray();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
