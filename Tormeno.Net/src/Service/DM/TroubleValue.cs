using System;

namespace Tormeno.Net.Service.DM {
    /// <summary>
    /// Авария/предупреждение (аварийный уровень) runtime-контролируется
    /// Если условия не нарушены то значение не выставляется.
    /// 
    /// </summary>
    public class BoolValue : iControlledValue<bool>{
        /// <summary>
        /// A bool fault with a configured level: Disabled always deactivates the source, Alarm maps
        /// to an Alarm rating, and any other setting maps to Warn.
        /// </summary>
        private readonly DMConf.FailAction conf;
        private readonly TroubleSource src;
        //для расширяющих значений если есть
        private readonly eTroubleValueDict[] ext_value;
        private bool val;

        /// <summary>
        /// Создает параметр аварии
        /// </summary>
        /// <param name="parent">Нода описывающий устройство</param>
        /// <param name="tid">ID неисправности</param>
        /// <param name="rating">Класс аварийности неисправности</param>
        /// <param name="cfg">Уровень выставаемый этим параметром</param>
        /// <param name="actve_when">Флаг инверсии: the value is a good-state flag (active when true), so the trouble is raised when it is false</param>
        /// <param name="value_tags">Набор значений для селекторного параметра неисправности. Может быть 0,1,2. 0-если val==false, 1-если val, 2-false|true</param>
        public BoolValue(iNode parent, eTroubleID tid, DMRating rating, DMConf.FailAction cfg, bool actve_when=false, eTroubleValueDict[] value_tags = null) {
            this.conf = cfg;
            this.src = new TroubleSource(parent, tid, rating);
            this.Inverse = actve_when;
            this.ext_value = value_tags;
            // The constructor rejects a value map with more than two entries; a null map means no
            // option is attached.
            if (ext_value!=null && ext_value.Length > 2) throw new ArgumentException("Список доп. аргументов для trouble должен состоять не более чем из двух значений");
        }

        /// <summary>
        /// Инверсия
        /// </summary>
        public bool Inverse { get; set; }

        public bool Value {
            set {
                this.val = value;
                if(this.conf == DMConf.FailAction.Disabled) {
                    this.src.Active = false;
                    return;
                }
                eTroubleValueDict opt = eTroubleValueDict.None;
                if(this.ext_value != null) {
                    // With one map entry it is used for both raw values; with two, index 0 is used
                    // for false and index 1 for true, based on the raw value before inversion.
                    if (this.ext_value.Length == 1) opt = this.ext_value[0];
                    else opt = this.val ? this.ext_value[1] : this.ext_value[0];
                }
                // Inversion applies only to the active flag. Example: with Inverse set, a raw
                // value of false makes the trouble active.
                this.src.set(this.Inverse ? !this.val : this.val, conf == DMConf.FailAction.Alarm?DMRating.Alarm: DMRating.Warn, opt);
            }
            get {
                return this.val;
            }
        }
    }

    /// <summary>
    /// Параметр неисправностей, который задается целочисленным типом в диапазоне 0..2
    /// </summary>
    public class RatingValue : iControlledValue<Rating> {
        private readonly TroubleSource src;
        private Rating val;
        private readonly Func<bool> controller;

        /// <summary>
        /// Создать параметр
        /// </summary>
        /// <param name="parent">Нода описывающий устройство</param>
        /// <param name="tid">ID неисправности</param>
        public RatingValue(iNode parent, eTroubleID tid, Func<bool> controller=null) {
            this.src = new TroubleSource(parent, tid);
            this.val = new Rating(Rating.Unknown);
            this.controller = controller;
        }

        public Rating Value {
            set {
                this.val = value;
                // When a controller is given and returns false, the trouble is suppressed whatever
                // the rating is.
                if((this.controller!=null && !controller())) {
                    this.src.Active = false;
                    return;
                }
                if (this.val.Equals(Rating.Ok)) {
                    this.src.Active = false; return;
                }
                // Warn maps to a Warn rating; every value that is neither Ok nor Warn, including
                // Unknown, becomes an Alarm.
                this.src.set(true, this.val.Equals(Rating.Warn) ? DMRating.Warn : DMRating.Alarm, TroubleLocalizationStuff.asLocalizableValue(this.val));
            }
            get {
                return this.val;
            }
        }
    }

    /// <summary>
    /// Рабочий режим аппаратуры
    /// </summary>
    public class ModeValue : iControlledValue<Mode> {
        private readonly TroubleSource src;
        private Mode val;

        public ModeValue(iNode parent, eTroubleID tid, DMRating rating) {
            this.src = new TroubleSource(parent, tid,rating);
        }

        public Mode Value {
            set {
                this.val = value;
                // Any mode other than RemoteControl raises the trouble, keeping the rating given
                // at construction.
                this.src.set(!val.Equals(Mode.RemoteControl) , src.DMRating, TroubleLocalizationStuff.asLocalizableValue(val));
            }
            get {
                return this.val;
            }
        }
    }

    /// <summary>
    /// Параметр связи
    /// </summary>
    public class LinkValue : iControlledValue<LinkState> {
        private readonly TroubleSource src;
        private LinkState val;

        public LinkValue(iNode parent, eTroubleID tid, DMRating rating) {
            this.src = new TroubleSource(parent, tid, rating);
            this.val = new LinkState(LinkState.Offline);
        }

        public LinkState Value {
            set {
                this.val = value;
                // Online clears the trouble. Degradation raises a Warn, and every other state,
                // including the initial Offline, raises an Alarm.
                this.src.set(!val.Equals(LinkState.Online), val.Equals(LinkState.Degradation)?DMRating.Warn:DMRating.Alarm, TroubleLocalizationStuff.asLocalizableValue(val));
            }
            get {
                return this.val;
            }
        }
    }

    /// <summary>
    /// Контролируемый параметр в диапазоне (опорный ноль зависит от параметра min)
    /// </summary>
    public class RangeValue : iControlledValue<double> {
        private readonly TroubleSource src;
        private double val;
        private readonly double min;
        private readonly double max;
        private readonly DMConf.FailAction conf;

        public RangeValue(iNode parent, eTroubleID tid, DMRating rating, double min, double max, DMConf.FailAction cfg) {
            this.src = new TroubleSource(parent, tid, rating);
            this.conf = cfg;
            this.min = min;this.max = max;
        }

        /// <summary>
        /// The bounds are inclusive: a value equal to min or max clears the trouble. NaN fails both
        /// comparisons and so also clears it.
        /// </summary>
        public double Value {
            set {
                this.val = value;
                if(this.conf == DMConf.FailAction.Disabled) {
                    this.src.Active = false;return;
                }
                if (this.val < min) {
                    this.src.set(true, conf == DMConf.FailAction.Alarm ? DMRating.Alarm : DMRating.Warn, eTroubleValueDict.Less);
                } else if (this.val > max) {
                    this.src.set(true, conf == DMConf.FailAction.Alarm ? DMRating.Alarm : DMRating.Warn, eTroubleValueDict.Greate);
                } else this.src.Active = false;
            }
            get {
                return this.val;
            }
        }
    }

}
