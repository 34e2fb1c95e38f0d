/*
 * Runs a navigation complex built from two direction finders, main kit A and reserve kit B, with
 * at most one active at a time. load resolves both finders and hooks their events so that only the
 * kit matching ComplexStatus forwards bearings, state and link to Output. Each second, tick1s asks
 * kitKeeperThinking for advice, executeAdvice applies it through switchKit, and then the complex
 * rating and per-kit states are refreshed. kitKeeperThinking is virtual so that a subclass can
 * choose the kit from other inputs.
 */
using System;
using C = Tormeno.Net;
using Tormeno.Net.Gears;
using Tormeno.Net.Service.DM;

namespace TELSAVEL.DM.DMS.Nav
{
    public class NavComplexDuo : NavComplex
    {
        /// <summary>
        /// Protected so derived complexes can read kit state. Null until load runs and again after
        /// Dispose.
        /// </summary>
        protected Rdf rdf_a;
        protected Rdf rdf_b;

        public NavComplexDuo(NavService svc)
            : base(svc)
        {
        }

        public iRdf RdfA {get { return rdf_a; }}
        public iRdf RdfB {get { return rdf_b; }}

        public Device DeviceA { get; protected set; }

        public Device DeviceB { get; protected set; }

        #region enums

        /// <summary>
        /// Result of one kit-keeper decision. Continue leaves the current kit in place.
        /// </summary>
        protected enum eKitKeeperAdvice
        {
            Continue,
            SwitchToA,
            SwitchToB,
            SwitchOff
        }
        #endregion

        public override eNavComplexType Type
        {
            get { return eNavComplexType.Duo; }
        }

        /// <summary>
        /// Only drops the references. The handlers attached in load are not detached.
        /// </summary>
        public override void Dispose()
        {
            rdf_a = null;
            rdf_b = null;

            DeviceA = null;
            DeviceB = null;
        }

        public override iRdf getActiveRdf()
        {
            switch (ComplexStatus)
            {
                case eNavComplexKitStatus.Off: return null;
                case eNavComplexKitStatus.A: return rdf_a;
                case eNavComplexKitStatus.B: return rdf_b;
            }
            return null;
        }

        public override void tick(int dt)
        {
            // Both finders are ticked whichever kit is active, before the base tick.
            if (rdf_a != null) rdf_a.tick(dt);
            if (rdf_b != null) rdf_b.tick(dt);

            base.tick(dt);
        }
       
        #region private

        /// <summary>
        /// Advice is applied before the rating is read, so the rating comes from the kit just
        /// switched to. While the complex is off, ComplexRating keeps the value stored by
        /// kitKeeperThinking.
        /// </summary>
        protected override void tick1s()
        {
            executeAdvice(kitKeeperThinking());

            iRdf r = getActiveRdf();
            if (r !=null ) ComplexRating = r.ComplexRating.asDMRank();
            KitStateA = calcKitState(rdf_a);
            KitStateB = calcKitState(rdf_b);
        }

        protected override void activate(bool v)
        {
            if (rdf_a != null) rdf_a.Active = v;
            if (rdf_b != null) rdf_b.Active = v;
        }
        #endregion


        #region Загрузка, создание

        public override void load(NavComplexConf conf)
        {
            base.load(conf);

            Tormeno.Net.Gears.CallAction act;
            Tormeno.Net.Service.DM.Device dev;
            NavComplexFatory.resolveDMSocket(Service, conf.BaseRdf, out act, out dev);
            DeviceA = dev;
            rdf_a = new Rdf(act, Service.NavTraceLog, Service.NavLog);
            // The handler checks ComplexStatus when each event arrives, so after a switch the
            // former kit's events are dropped without unsubscribing.
            rdf_a.Model.OnEvent += (events, freq, angle, channel) =>
            {
                if (ComplexStatus == eNavComplexKitStatus.A)
                    Output.updateBearing(events, freq, angle, channel);
            };
            rdf_a.onChanged += (iRdf rdf) =>
            {
                if (ComplexStatus == eNavComplexKitStatus.A)
                {
                    Output.updateState(rdf.ComplexRating, rdf.ComplexState);
                    Output.updateLink(rdf.Link.State.toDmLinkState());
                }
            };

            // The reserve entry is resolved the same way. resolveDMSocket throws when no device is
            // found, which ends load.
            NavComplexFatory.resolveDMSocket(Service, conf.ReserveRdf, out act, out dev);
            DeviceB = dev;
            rdf_b = new Rdf(act, Service.NavTraceLog, Service.NavLog);
            rdf_b.Model.OnEvent += (events, freq, angle, channel) =>
            {
                if (ComplexStatus == eNavComplexKitStatus.B)
                    Output.updateBearing(events, freq, angle, channel);
            };
            rdf_b.onChanged += (iRdf rdf) =>
            {
                if (ComplexStatus == eNavComplexKitStatus.B)
                {
                    Output.updateState(rdf.ComplexRating, rdf.ComplexState);
                    Output.updateLink(rdf.Link.State.toDmLinkState());
                }
            };
        }
        #endregion

        /// <summary>
        /// Sets both Active flags so that exactly one kit, or none, is active. Marks the link
        /// online, pushes the chosen kit's rating and state to Output, and only then records
        /// ComplexStatus. Requires both finders to be loaded.
        /// </summary>
        protected void switchKit(eNavComplexKitStatus s)
        {
            var nl =  Output;

            nl.updateLink(LinkState.Online);

            switch (s)
            {
                case eNavComplexKitStatus.Off:
                    {
                        rdf_a.Active = false;
                        rdf_b.Active = false;
                        // When switching off, the last complex rating is reported together with an
                        // Off state.
                        nl.updateState(ComplexRating.asRating(), ComplexState.Off);
                    }
                    break;
                case eNavComplexKitStatus.A:
                    {
                        rdf_a.Active = true;
                        rdf_b.Active = false;
                        nl.updateState(rdf_a.ComplexRating, rdf_a.ComplexState);
                    }
                    break;
                case eNavComplexKitStatus.B:
                    {
                        rdf_a.Active = false;
                        rdf_b.Active = true;
                        nl.updateState(rdf_b.ComplexRating, rdf_b.ComplexState);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("s", s, null);
            }
            ComplexStatus = s;
        }

        /// <summary>
        /// Switches only when the advice differs from the current status, so Output is not notified
        /// again every second.
        /// </summary>
        protected void executeAdvice(eKitKeeperAdvice adv)
        {
            switch (adv)
            {
                case eKitKeeperAdvice.SwitchToA:
                    if (ComplexStatus == eNavComplexKitStatus.A) break;
                    switchKit(eNavComplexKitStatus.A);
                    break;
                case eKitKeeperAdvice.SwitchToB:
                    if (ComplexStatus == eNavComplexKitStatus.B) break;
                    switchKit(eNavComplexKitStatus.B);
                    break;
                case eKitKeeperAdvice.SwitchOff:
                    if (ComplexStatus == eNavComplexKitStatus.Off) break;
                    switchKit(eNavComplexKitStatus.Off);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
                case eKitKeeperAdvice.Continue:
                    break;
            }
        }

        /// <summary>
        /// Example: with status Off, ra=1 and rb=2 gives SwitchToB; equal positive ratings favour
        /// A. While on a kit, the complex stays there as long as that kit's work rating is above
        /// zero. Otherwise it moves to the other kit if that kit rates above zero. If neither does,
        /// it stores the current kit's rating and switches off.
        /// </summary>
        protected virtual eKitKeeperAdvice kitKeeperThinking()
        {
            if ( rdf_a == null && rdf_b == null )
                return eKitKeeperAdvice.SwitchOff;
            

            int rdf;
            int reserve;
            var cr = DMRating.Unknown;

            switch (ComplexStatus)
            {
                case eNavComplexKitStatus.Off:
                    {
                        int ra = getWorkRating(rdf_a);
                        int rb = getWorkRating(rdf_b);

                        // A maximum of zero means neither kit works, so the complex stays off.
                        if (Math.Max(ra, rb) == 0)//Оба неработспособны
                            return eKitKeeperAdvice.Continue;

                        return  ra < rb
                           ? eKitKeeperAdvice.SwitchToB
                           : eKitKeeperAdvice.SwitchToA;
                    }
                case eNavComplexKitStatus.A:
                    {
                        rdf = getWorkRating(rdf_a);
                        reserve = getWorkRating(rdf_b);
                        cr = rdf_a.ComplexRating.asDMRank();
                    }
                    break;
                case eNavComplexKitStatus.B:
                    {
                        rdf = getWorkRating(rdf_b);
                        reserve = getWorkRating(rdf_a);
                        cr = rdf_b.ComplexRating.asDMRank();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (rdf > 0) return eKitKeeperAdvice.Continue;

            if (reserve > 0)
                return ComplexStatus != eNavComplexKitStatus.A ? eKitKeeperAdvice.SwitchToA : eKitKeeperAdvice.SwitchToB;
           
            // Stored here because tick1s reads no rating once the complex is off.
            ComplexRating = cr;
            return eKitKeeperAdvice.SwitchOff;
        }
        
        /// <summary>
        /// Returns 0 for a kit that is missing, offline, not On, not Ok, or rated unknown, alarm or
        /// fail. Otherwise it returns 2 minus the rating's numeric value: value 0 scores 2 and
        /// value 1 scores 1, so lower values rank higher. Callers only compare this score with zero
        /// and with the other kit's score.
        /// </summary>
        protected int getWorkRating(iRdf rdf)
        {
            if (rdf == null) return 0;

            if (rdf.Link.State == eLinkState.Offline) return 0;
            if (rdf.ComplexState.Value != ComplexState.eComplexState.On) return 0;
            if (rdf.State != eRdfState.Ok) return 0;
            var cr = rdf.ComplexRating;

            if (cr.isUnknown || cr.isAlarm || cr.isFail) return 0;

            return 2 - (int)cr.Value;
        }
    }
}
