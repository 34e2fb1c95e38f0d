/*
 * Gives a flat view of every trouble in the service's device tree and rebroadcasts trouble
 * messages as events. Troubles walks each group of the host service depth-first through
 * nodeTroubles. incoming maps a message's action type to one OnEvent call with the matching event
 * kind.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM {
    public class TroubleList : iTroubleContainer, Log.iLogger {

        private DMService host;
        /// <summary>
        /// The service is kept so that its groups are read again on each enumeration of Troubles;
        /// no snapshot of troubles is stored.
        /// </summary>
        public TroubleList(DMService service,Log.iLogNode log) {
            this.host = service;
            this.Logger = log.createLogger("TroubleList");
        }

        public event Action<eTroubleListEvent, Trouble> OnEvent;

        /// <summary>
        /// Весь список всех неисправностей.
        /// В зависимости от события просто опрашивается само это свойство
        /// по нему организуется бродилка.
        /// </summary>
        public IEnumerable<Trouble> Troubles {
            // This is an iterator, so nothing is collected until enumeration, and each pass starts
            // again from host.Groups as they are at that moment.
            get {
                foreach(var g in host.Groups) {
                    foreach(var t in nodeTroubles(g)) {
                        yield return t;
                    }
                }
            }
        }

        /// <summary>
        /// Рекурсивный сбор всех локальных troubles
        /// </summary>
        /// <param name="n">Узел с которого начать поиск</param>
        static private IEnumerable<Trouble> nodeTroubles(iNode n) {
            // A node with no trouble list ends the walk for its whole subtree, because its
            // children are never reached.
            if (n.Troubles == null) yield break;
            foreach (var t in n.Troubles.Troubles) {
                yield return t;
            }
            // A node's own troubles come before its children's, which gives a pre-order,
            // depth-first sequence.
            foreach(var node in n.Items) {
                foreach(var t in nodeTroubles(node)) {
                    yield return t;
                }
            }
        }

        public Log.iLogNode Logger { get; private set; }

        public void incoming(TroubleMessage msg) {
            // Any action type other than these three is ignored without a message.
            if (msg.ActionType == TroubleMessage.eActionType.Added) add(msg.Trouble);
            else if (msg.ActionType == TroubleMessage.eActionType.Removed) remove(msg.Trouble);
            else if (msg.ActionType == TroubleMessage.eActionType.Changed) change(msg.Trouble);
        }

        private void add(Trouble t) {
            // A message carrying a null trouble throws here and never reaches subscribers.
            if (t == null) throw new ArgumentNullException("t");
            // Handlers run synchronously on the caller's thread; with no subscribers the message
            // is dropped.
            if(OnEvent!=null) OnEvent(eTroubleListEvent.TroubleAdded, t);
        }
        private void remove(Trouble t) {
            if (t == null) throw new ArgumentNullException("t");
            if(OnEvent != null) OnEvent(eTroubleListEvent.TroubleRemoved, t);
        }
        private void change(Trouble t) {
            if (t == null) throw new ArgumentNullException("t");
            if(OnEvent != null) OnEvent(eTroubleListEvent.TroubleChanged, t);
        }
    }
}
