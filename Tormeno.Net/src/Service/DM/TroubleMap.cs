/*
 * Holds at most one Trouble per trouble source for a node and reports each insertion, update or
 * removal upward through the node's bubbling. add works as an upsert and emits a message only when
 * the rating or value actually changes. remove emits only for a source it holds. resetAllTroubles
 * empties the map without any message and then deactivates the sources.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Service.DM {
    public class TroubleMap : iTroubleList {
        //source to single trouble
        Dictionary<iTroubleSource, Trouble> map = new Dictionary<iTroubleSource, Trouble>();

        public TroubleMap(iNode node) {
            this.Node = node;
        }

        public iNode Node { get; private set; }

        public IEnumerable<Trouble> Troubles {
            get {
                return this.map.Values;
            }
        }
        public int TroublesCount { get { return this.map.Count; } }

        public void add(iTroubleSource src, DMRating rank, eTroubleValueDict opt = eTroubleValueDict.None) {
            Trouble trb;
            // A repeated add with the same rating and value produces no message, so callers may
            // re-add on every poll.
            if (this.map.TryGetValue(src, out trb)) {
                if (!trb.DMRating.Equals(rank) || trb.Value != opt) {
                    trb.DMRating = rank;
                    trb.Value = opt;
                    this.Node.bubbling(new TroubleMessage(trb, TroubleMessage.eActionType.Changed));
                }
            } else {
                // The new trouble takes its node and id from the source, and the source object
                // itself is the map key.
                trb = new Trouble(src.Node, src.Trouble, rank, opt);
                this.map.Add(src, trb);
                this.Node.bubbling(new TroubleMessage(trb, TroubleMessage.eActionType.Added));
            }
        }

        public void remove(iTroubleSource src) {
            Trouble trb;
            // Removing a source that is not in the map does nothing and sends no message.
            if (this.map.TryGetValue(src, out trb)) {
                this.map.Remove(src);
                Node.bubbling(new TroubleMessage(trb, TroubleMessage.eActionType.Removed));
            }
        }
        /// <summary>
        /// Используется при разрыве связи. Сбрасывает все существующие неисправности.
        /// Основное назначение - предотвратить даление ложных аварий по разным параметрам
        /// устройства, при разрыве связи.
        /// </summary>
        public void resetAllTroubles() {
            // Keys are copied out before Clear so that the loop below does not read the emptied
            // dictionary.
            iTroubleSource[] keys = new iTroubleSource[this.map.Count];
            this.map.Keys.CopyTo(keys,0);
            // Clearing first means that when a source's node list is this map, the remove calls
            // triggered by Active = false find nothing, so no Removed messages bubble up.
            this.map.Clear();
            foreach (var k in keys) k.Active = false;
        }
    }
}
