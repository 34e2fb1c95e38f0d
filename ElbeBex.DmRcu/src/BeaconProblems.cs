/*
 * Turns a beacon's status updates into problem view models for display. The constructor builds
 * every problem once from the object's name, title and navigation-complex config. Each problem
 * holds a fixed title and selectors that map an incoming value to a Dm734Status rating and a
 * display text. Three observer entry points feed values in: device snapshots drive the general and
 * environment problems, navigation-complex reasons drive the complex problems, and a bare status
 * drives the integral rating. Messages can bubble up to the parent hub or tunnel down into the
 * problems held in the three lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.DmV4;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    /// <summary>
    /// Acts as an event hub node whose parent is set from outside and whose children are the
    /// problem view models it owns.
    /// </summary>
    public class BeaconProblems : IEventHub,
        IObserver<Dm734Status>,
        IObserver<ObjectArgs>,
        IObserver<NavComplexReason>
    {
        /// <summary>
        /// General device problems; the link problem is also kept in its own field so it can be
        /// updated alone when the connection is lost.
        /// </summary>
        private readonly List<ProblemViewModel<ObjectArgs>> _generalProblemList = new List<ProblemViewModel<ObjectArgs>>();
        private readonly List<ProblemViewModel<ObjectArgs>> _envProblemList = new List<ProblemViewModel<ObjectArgs>>();
        /// <summary>
        /// Stays empty when the object has no complex config or its type is not handled in
        /// CreateNavCpxProblems.
        /// </summary>
        private readonly List<ProblemViewModel<NavComplexReason>> _navCpxList = new List<ProblemViewModel<NavComplexReason>>();

        private ProblemViewModel<Dm734Status> _integralRatingProblem;
        /// <summary>
        /// Gate problem checked before every device update; it is not in any list, so the
        /// not-relevant helpers and tunneling never reach it.
        /// </summary>
        private ProblemViewModel<ObjectArgs> _noDeviceProblem;
        private ProblemViewModel<ObjectArgs> _deviceLinkProblem;

        public BeaconProblems(IDm734Object obj)
        {
            var ownerName = obj.Name;
            // Prefixes the parent's display name when it has visible text, e.g. parent "A" and
            // object "B" give "A / B"; a null or blank parent gives just "B".
            var ownerTitle = (string.IsNullOrWhiteSpace(obj.Parent?.DisplayName) ? "" : obj.Parent?.DisplayName + " / ") + obj.DisplayName;
            CreateGeneralProblems(ownerName, ownerTitle);
            CreateEnvProblems(ownerName, ownerTitle);
            CreateNavCpxProblems(ownerName, obj.ComplexConfig);
        }

        private void CreateGeneralProblems(string ownerName, string ownerTitle)
        {
            // The rating selector is the identity because the incoming value is already a
            // Dm734Status; no text selector is given.
            _integralRatingProblem = new ProblemViewModel<Dm734Status>(ownerName, ownerTitle,
                _ => "Интегральная оценка", a => a, null)
            { Parent = this };

            // Missing device rates Unknown, a type mismatch rates Deny, and anything else rates
            // Ready with empty text; the missing check wins when both flags are set.
            _noDeviceProblem = new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Неисправность",
                a => a.Device_missed ? Dm734Status.Unknown : a.Device_type_missmath ? Dm734Status.Deny : Dm734Status.Ready,
                a => a.Device_missed ? "Объект отсутствует" : a.Device_type_missmath ? "Не соответствие типа объекта" : "")
            { Parent = this };

            //┌────────────────────┐
            //│     General        │
            //└────────────────────┘
            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Оценка маяка",
                a => a.Device_rank.ToDmRating(), a => a.Device_rank.GetDisplayName()) {Parent = this});

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Режим",
                a => a.Mode.ToDmRating(), a => a.Mode.GetDisplayName()) { Parent = this });

            _deviceLinkProblem = new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Связь",
                a => a.Link.ToDmRating(), a => a.Link.GetDisplayName())
            { Parent = this };
            // Added to the list as well as stored, so it is updated and tunneled like the other
            // general problems.
            _generalProblemList.Add(_deviceLinkProblem);

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.1 Оценка",
                a => a.Kit1_rank.ToDmRating(), a => a.Kit1_rank.GetDisplayName()){Parent = this});

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.2 Оценка",
                a => a.Kit2_rank.ToDmRating(), a => a.Kit2_rank.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.1 Входная сеть",
                a => a.Sup1_ac_fail.ToDmRating(), a => a.Sup1_ac_fail.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.2 Входная сеть",
                a => a.Sup2_ac_fail.ToDmRating(), a => a.Sup2_ac_fail.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.1 Вых. ИБП",
                a => a.Sup1_24v_fail.ToDmRating(), a => a.Sup1_24v_fail.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.2 Вых. ИБП",
                a => a.Sup2_24v_fail.ToDmRating(), a => a.Sup2_24v_fail.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.1 АБ",
                a => a.Sup1_battery_low.ToDmRating(), a => a.Sup1_battery_low.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Компл.2 АБ",
                a => a.Sup2_battery_low.ToDmRating(), a => a.Sup2_battery_low.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Питание компл.1",
                a => a.Sup1_dc_low.ToDmRating(), a => a.Sup1_dc_low.GetDisplayName()) { Parent = this });

            _generalProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Питание компл.2",
                a => a.Sup2_dc_low.ToDmRating(), a => a.Sup2_dc_low.GetDisplayName()) { Parent = this });
        }

        private void CreateEnvProblems(string ownerName, string ownerTitle)
        {
            //┌────────────────────┐
            //│   Environment      │
            //└────────────────────┘
            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Датчик пожарный",
                a => a.Env_smoke_sensor.ToDmRating(), a => a.Env_smoke_sensor.GetDisplayName()) {Parent = this});

            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Датчик движения",
                a => a.Env_movement_sensor.ToDmRating(), a => a.Env_movement_sensor.GetDisplayName()) { Parent = this });

            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Основная сеть",
                a => a.Env_AC1.ToDmRating(), a => a.Env_AC1.GetDisplayName()) { Parent = this });

            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Доп. сеть",
                a => a.Env_AC2.ToDmRating(), a => a.Env_AC2.GetDisplayName()) { Parent = this });
            
            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Светоограждение",
                a =>
                {
                    // Off and AllRed both count as normal and rate Ready; Error and NoLight are
                    // the faulty states.
                    switch (a.Env_light)
                    {
                        case ELightRatingEnum.Off:
                        case ELightRatingEnum.AllRed:
                            return Dm734Status.Ready;
                        case ELightRatingEnum.Error:
                            return Dm734Status.Error;
                        case ELightRatingEnum.NoLight:
                            return Dm734Status.Deny;
                        default:
                            // Any enum value not listed here makes the rating selector throw.
                            throw new ArgumentOutOfRangeException("Env_light", a.Env_light, null);
                    }
                },
                a => a.Env_light.GetDisplayName()) { Parent = this });

            _envProblemList.Add(new ProblemViewModel<ObjectArgs>(ownerName, ownerTitle, _ => "Температура",
                a => a.Env_temp_sensor.ToDmRating(), a => a.Env_temp_value + " °C") { Parent = this });
        }

        private void CreateNavCpxProblems(string ownerName, NavigationComplexConfig conf)
        {
            var complexType = conf?.Type;
            // Returning here leaves the complex list empty, so OnNext for complex reasons has
            // nothing to update.
            if (conf == null) return;
            switch (complexType)
            {
                // The two-kit type gets one problem per kit, each titled from that kit's item type
                // and rated from its own status field.
                case eNavComplexType.Kit2cp:
                    _navCpxList.Add(new ProblemViewModel<NavComplexReason>(ownerName, conf.Title, a => a.Kit_a_statusItemProxyType().Title,
                        a => a.Kit_a_status.ToDmRating(), a => a.Kit_a_statusGetInstance().GetBitfieldStringValue()) { Parent = this });
                    _navCpxList.Add(new ProblemViewModel<NavComplexReason>(ownerName, conf.Title, a => a.Kit_b_statusItemProxyType().Title,
                        a => a.Kit_b_status.ToDmRating(), a => a.Kit_b_statusGetInstance().GetBitfieldStringValue()) { Parent = this });
                    break;
                case eNavComplexType.Compass:
                case eNavComplexType.Nearfield:
                    // Compass and near-field types share a single problem; KitStateValue is called
                    // once for the rating (its Key) and once for the text (its Value). Other types
                    // add nothing.
                    _navCpxList.Add(new ProblemViewModel<NavComplexReason>(ownerName, conf.Title, conf.KitStateTitle,
                        a => conf.KitStateValue(a).Key.ToDmRating(), a => conf.KitStateValue(a).Value) { Parent = this });
                    break;
            }
        }

        private void SetAllProblemsNotRelevant()
        {
            // The complex problems are left untouched because they are fed by a separate stream.
            _integralRatingProblem.SetNotRelevant();
            SetGeneralProblemsNotRelevant();
            SetEnvProblemsNotRelevant();
        }

        private void SetGeneralProblemsNotRelevant()
        {
            foreach (var problem in _generalProblemList)
            {
                problem.SetNotRelevant();
            }
        }
        private void SetEnvProblemsNotRelevant()
        {
            foreach (var problem in _envProblemList)
            {
                problem.SetNotRelevant();
            }
        }

        private void UpdateAllProblems(ObjectArgs value)
        {
            UpdateGeneralProblems(value);
            // General problems always update; environment problems update only when the snapshot
            // marks environment data valid, and otherwise go not relevant.
            if (value.Env_valid)
            {
                UpdateEnvProblems(value);
            }
            else
            {
                SetEnvProblemsNotRelevant();
            }
        }

        private void UpdateGeneralProblems(ObjectArgs value)
        {
            foreach (var problem in _generalProblemList.Select(a => a).IgnoreNulls())
            {
                problem.Update(value);
            }
        }
        private void UpdateEnvProblems(ObjectArgs value)
        {
            foreach (var problem in _envProblemList.Select(a => a).IgnoreNulls())
            {
                problem.Update(value);
            }
        }

        #region IObserver

        /// <summary>
        /// Null snapshots are ignored. When the device is missing or mismatched, every other device
        /// problem and the integral rating are marked not relevant. With no connection, everything
        /// is marked not relevant and then only the link problem is refreshed, so the link state
        /// stays visible. Only a present, connected device updates all problems.
        /// </summary>
        public void OnNext(ObjectArgs value)
        {
            if (value == null) return;
            _noDeviceProblem.Update(value);
            if (_noDeviceProblem.Status != Dm734Status.Ready)
            {
                SetAllProblemsNotRelevant();
                return;
            }

            if (value.Link == ELinkStateEnum.NoConnect)
            {
                SetAllProblemsNotRelevant();
                // Must come after SetAllProblemsNotRelevant, which would otherwise overwrite the
                // link problem's fresh state.
                _deviceLinkProblem.Update(value);
                return;
            }

            UpdateAllProblems(value);
        }

        public void OnNext(NavComplexReason value)
        {
            foreach (var problem in _navCpxList.Select(a => a).IgnoreNulls())
            {
                problem.Update(value);
            }
        }

        /// <summary>
        /// The integral rating comes from its own status stream and is independent of the device
        /// gate above.
        /// </summary>
        public void OnNext(Dm734Status value)
        {
            _integralRatingProblem.Update(value);
        }

        /// <summary>
        /// Errors and completion from the sources are ignored, so each problem keeps its last
        /// state.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        #endregion

        //┌────────────────────┐
        //│     EventHub       │
        //└────────────────────┘
        #region EventHub

        public object Parent { get; set; }

        /// <summary>
        /// Yields the general, environment and complex problems in that order; the integral rating
        /// and device gate problems are not included.
        /// </summary>
        protected virtual IEnumerable<object> GetChilds()
        {
            return _generalProblemList.Select(a => (object)a)
                .Concat(_envProblemList.Select(a => (object)a))
                .Concat(_navCpxList.Select(a => (object)a));
        }

        #region Bubling and Tunneling

        protected virtual void BubleOnlyParent<TMessage>(TMessage msg)
        {
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// Handles the message here if this hub implements a handler for its type, then passes it
        /// to the parent when the parent is also a hub.
        /// </summary>
        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            BubleOnlyParent(msg);
        }

        /// <summary>
        /// Handles locally first, then pushes the message down to every child hub.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            TunnelOnlyChilds(msg);
        }

        protected void TunnelOnlyChilds<TMessage>(TMessage msg)
        {
            // Children are copied to an array before iterating, and those that are not hubs are
            // skipped.
            foreach (var child in GetChilds().ToArray().Where(a => a is IEventHub).Cast<IEventHub>())
            {
                child.Tunnel(msg);
            }
        }

        #endregion
        #endregion
    }
}
