/*
 * Drives registered objects through one tick in five phases: pre_tick for very-sync objects,
 * tick_rx for net objects, tick(dt) for all of them, tick_tx for net objects, then post_tick.
 * Registering a more specific object also places it in each broader list, so a very-sync object
 * sits in all three.
 */
using System.Collections.Generic;

namespace Tormeno.Net
{
    public class TickSequencer : iSyncObject
    {
        private List<iSyncObject> s_list;
        private List<iSyncNetObject> sn_list;
        private List<iVerySyncNetObject> vsn_list;

        public TickSequencer()
        {
            s_list = new List<iSyncObject>();
            sn_list = new List<iSyncNetObject>();
            vsn_list = new List<iVerySyncNetObject>();
        }

        public void register(iSyncObject o)
        {
            s_list.Add(o);
        }
        public void register(iSyncNetObject o)
        {
            sn_list.Add(o);
            // The cast picks the iSyncObject overload at compile time, so the call chains one
            // level up instead of recursing; the unregister overloads chain the same way.
            // Registering an object twice adds it twice, and each unregister removes one
            // occurrence.
            register(o as iSyncObject);
        }
        public void register(iVerySyncNetObject o)
        {
            vsn_list.Add(o);
            register(o as iSyncNetObject);
        }

        public void unregister(iSyncObject o)
        {
            s_list.Remove(o);
        }
        public void unregister(iSyncNetObject o)
        {
            sn_list.Remove(o);
            unregister(o as iSyncObject);
        }
        public void unregister(iVerySyncNetObject o)
        {
            vsn_list.Remove(o);
            unregister(o as iSyncNetObject);
        }

        public void tick(int dt)
        {
            for (int i = 0; i < vsn_list.Count; ++i)
                vsn_list[i].pre_tick();
            for (int i = 0; i < sn_list.Count; ++i)
                sn_list[i].tick_rx();
            for (int i = 0; i < s_list.Count; ++i)
                s_list[i].tick(dt);
            for (int i = 0; i < sn_list.Count; ++i)
                sn_list[i].tick_tx();
            for (int i = 0; i < vsn_list.Count; ++i)
                vsn_list[i].post_tick();
        }
    }
}
