using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Service.Infra {
    /// <summary>
    /// Чёрный список устройств в инфраструктурном дереве.
    /// </summary>
    public class Blacklist : Group {
        /// <summary>
        /// A device lands in the blacklist either by matching an existing child or by matching any
        /// of the subscribed conditions.
        /// </summary>
        private SubscriptionList<Func<iRemoteDevice, bool>> filters = new SubscriptionList<Func<iRemoteDevice, bool>>();
        public Blacklist(Log.iLogNode log):base(new Log.LogNode(log,"blacklist")) {
            Name = "Blacklist";
            Title = "Чёрный список";

            //чёрный список не должен пердаваться собственноручно, поэтому скрыт
            DropTimeout = -1;
        }

        /// <summary>
        /// The returned handle removes the condition when it is disposed.
        /// </summary>
        public IDisposable addCondition(Func<iRemoteDevice, bool> cond) {
            if (cond == null) throw new ArgumentNullException("cond");
            return filters.subscribe(cond);
        }

        /// <summary>
        /// Чёрный список отличается от стандартной группы тем что после того как все элементы
        /// старой группы пройдены добавляет ещё элемент.
        /// </summary>
        public override InfraNode sieve(iRemoteDevice dev) {
            // Existing children are tried first, so a device that is already listed is reused
            // rather than listed a second time.
            InfraNode n = base.sieve(dev);
            if (n != null) return n;
            foreach(var f in filters) {
                if (f(dev)) {
                    // The first condition that matches wins; the instance is attached to the list
                    // before its device is bound.
                    Instance r = new Instance(Logger);
                    add(r);             //добавляем элемент в блок
                    r.Device = dev;     //связываем
                    return r;
                }
            }
            return null;
        }

        public override void bubbling(InfraNode sender, eInfraNodeEventID eve, iRemoteDevice stuffing) {
            // ReSieve triggers a re-sort of the following siblings against the sender instead of
            // bubbling further up.
            if (eve == eInfraNodeEventID.ReSieve) resieve(sender);
            else base.bubbling(sender, eve, stuffing);
        }

        public override string ToString() {
            return this.Name;
        }
    }
}
