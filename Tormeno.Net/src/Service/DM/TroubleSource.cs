using System;

namespace Tormeno.Net.Service.DM {
    /// <summary>
    /// Источник неисправности. В среднем должен создаваться для одного устройства
    /// в количестве аналогичному количеству идентификаторов неисправностей, но не
    /// менее количества аварийных неисправностей, активация которых может привести к общей
    /// аварии.
    /// TroubleSource работает как линия задержки, что позволяет не приходить в аварию от
    /// кратковременных воздействий.
    /// </summary>
    public class TroubleSource : iTroubleSource {
        private bool active;
        private DMRating dmr;
        private eTroubleValueDict option;

        public TroubleSource(iNode parent, eTroubleID tid):this(parent,tid, DMRating.Unknown) {
        }
        public TroubleSource(iNode parent, eTroubleID tid, DMRating rating) {
            this.Node = parent;
            this.Trouble = tid;
            this.dmr = rating;
            this.active = false;
            this.option = eTroubleValueDict.None;
        }

        public iNode Node { get; private set; }

        public eTroubleID Trouble { get; private set; }

        /// <summary>
        /// Only a real change of state reaches the node's trouble map. An active source is
        /// registered with its current rating and option.
        /// </summary>
        public bool Active {
            set {
                if (value == this.active) return;
                this.active = value;
                if(this.active) this.Node.Troubles.add(this, this.dmr, this.option);
                else this.Node.Troubles.remove(this);
            }
            get {
                return this.active;
            }
        }
        public DMRating DMRating {
            get {
                return this.dmr;
            }
            set {
                if (this.dmr.Equals(value)) return;
                this.dmr = value;
                // An inactive source only stores the new rating; it is applied later when the
                // source becomes active.
                if (this.Active) this.Node.Troubles.add(this, this.dmr, this.option);
            }
        }
        public eTroubleValueDict Option {
            get { return this.option; }
            set {
                if (option == value) return;
                this.option = value;
                if (this.Active) this.Node.Troubles.add(this, this.dmr, this.option);
            }
        }

        /// <summary>
        /// Сравнение на равенство и установка (оптимальная установка, когда запись повторяется часто)
        /// </summary>
        public void set(bool val, DMRating rating, eTroubleValueDict opt = eTroubleValueDict.None) {
            // Every field is updated first and the trouble map is called at most once, either as
            // add/remove on an activity change, or as an add-update when an active source changed
            // rating or option.
            bool changed_rating = false;
            bool changed_option = false;
            if (!this.dmr.Equals(rating)) {
                changed_rating = true;
                this.dmr = rating;
            }
            if(this.option != opt) {
                this.option = opt;
                changed_option = true;
            }
            if(this.active != val) {
                this.active = val;
                if (this.Active) this.Node.Troubles.add(this, this.dmr, opt);
                else this.Node.Troubles.remove(this);
            } else if(this.active && (changed_rating || changed_option)) {
                this.Node.Troubles.add(this, this.dmr, opt);
            }
        }

        /// <summary>
        /// The hash is the trouble id alone. Equality is not overridden, so map lookups still match
        /// only the same instance.
        /// </summary>
        public override int GetHashCode() {
            return (int)this.Trouble;
        }
    }

}
