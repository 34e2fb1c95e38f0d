/*
 * Tracks echo subscriptions as 16-bit masks, where bit n stands for echo id n. Each subscriber
 * owns its own mask, and any change in it makes the manager OR all subscriber masks into direction
 * 0 of a 16-entry per-direction table. Writing a different value to any entry raises OnChanged
 * with that direction id. The query methods combine the table across directions or find which
 * directions hold a given echo id.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Proto
{
    public class EchoSubscriber : iEchoSubscriber {
        public EchoSubscriber(EchoManager _parent) {
            Parent=_parent;
            map=0;
        }
        public EchoManager Parent { get; set; }
        private ushort map;
        public ushort EchoMap {
            get {
                return map;
            }
            set  {
                // Unchanged values return early, so the manager recomputes only on a real change.
                if(map==value) return;
                map=value;
                if(Parent!=null) Parent.subscribersChanged();
            }
        }
        public void subscribe(int echo_id) {
            // For example, subscribe(3) sets 0x0008. Ids 16 to 31 set a bit beyond 16 bits, which
            // the cast drops.
            EchoMap|=(ushort)(1<<echo_id);
        }

        public void unsubscribe(int echo_id) {
            EchoMap&=(ushort)~(1<<echo_id);
        }
        public bool isSubscribed(int echo_id) {
            return (EchoMap&(1<<echo_id))!=0;
        }

        public void Dispose() {
            // Leaving the manager triggers a recompute; a second Dispose does nothing because
            // Parent is already null.
            if(Parent!=null) {
                Parent.removeSubscriber(this);
                Parent=null;
            }
        }
        public override string ToString() {
            return "#"+map.ToString("X");
        }
    }
    public class EchoManager : iEchoManager {
        public EchoManager() {
        }
        private readonly ushort[] maps=new ushort[16];
        public event Action<iEchoManager, int> OnChanged;

        private readonly List<iEchoSubscriber> slist=new List<iEchoSubscriber>();
        public iEchoSubscriber createSubscriber() {
            EchoSubscriber es=new EchoSubscriber(this);
            slist.Add(es);
            return es;
        }
        public bool removeSubscriber(iEchoSubscriber s) {
            bool result=slist.Remove(s);
            // The recompute runs even when the subscriber was not in the list.
            subscribersChanged();
            return result;
        }
        /// <summary>
        /// Subscription information has been changed.
        /// Аккумулируем подписки всех подписчиков в нулем направлении
        /// </summary>
        public void subscribersChanged() {
            ushort  result=0;
            // Subscribers with masks 0x0001 and 0x0004 give 0x0005 in direction 0.
            foreach(var subscriber in slist) {
                result|=subscriber.EchoMap;
            }
            this[0]=result;
        }
        /// <summary>
        /// Echo map of the direction
        /// </summary>
        /// <param name="i">Direction ID</param>
        public ushort this[int i] {
            get {
                // i must be 0..15, or the array access throws IndexOutOfRangeException.
                return maps[i];
            }
            set {
                if(maps[i]==value) return;
                maps[i]=value;
                // Эхо карта изменилась, значит мы должны сообщить соседним устройствам
                // о том, как изменились наши подписки
                if(OnChanged!=null) OnChanged(this, i);
            }
        }
        /// <summary>
        /// Return accumulated map for all echo direction.
        /// </summary>
        /// <returns></returns>
        public ushort getAllEchoMap() {
            ushort result=0;
            for(int i=0; i<maps.Length; ++i)
                result|=maps[i];

            return result;
        }
        public ushort getAllEchoMapExcept(int dir_id) {
            ushort result=0;
            for(int i=0; i<maps.Length; ++i) {
                // Gives what the other directions need, for example to report to direction dir_id.
                if(i==dir_id) continue;
                result|=maps[i];
            }
            return result;
        }
        /// <summary>
        /// Return map of directions that subscribe to this id
        /// </summary>
        /// <param name="echo_id">Object ID</param>
        /// <returns></returns>
        public ushort getDirectionMapForEchoId(int echo_id) {
            ushort result=0;
            int echo_bit=1<<echo_id;
            // With maps[0]=0x0005, maps[2]=0x0004 and echo_id 2, directions 0 and 2 match, giving
            // 0x0005.
            for(int i=0; i<maps.Length; ++i)
                if((maps[i]&echo_bit)!=0)
                    result|=(ushort)(1<<i);

            return result;
        }
    }
}
