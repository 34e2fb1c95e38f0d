/*
 * Runs a navigation complex with a single direction finder, taken from BaseRdf or, if that is
 * blank, from ReserveRdf. load activates the finder and marks the complex as running on kit A.
 * Bearings go straight to Output, while state and link changes are filtered so Output hears only
 * real changes. Each second, tick1s copies the finder's rating into ComplexRating.
 */
using System;
using Tormeno.Net.Gears;
using Tormeno.Net.Service.DM;

namespace TELSAVEL.DM.DMS.Nav
{
    public class NavComplexSingle : NavComplex
    {
        private Rdf rdf;
        /// <summary>
        /// These three fields hold the last values sent to Output. updateStatus and updateLink
        /// compare against them to suppress repeats.
        /// </summary>
        private Rating complex_rating;
        private ComplexState complex_state;
        private eLinkState link_state;

        public NavComplexSingle(NavService svc)
            : base(svc)
        {
        }

        public override void Dispose()
        {
            rdf = null;
            Device = null;
        }

        public override eNavComplexType Type
        {
            get { return eNavComplexType.Uno; }
        }

        public iRdf Rdf {get { return rdf; }}

        public Device Device { get; private set; }

        public override iRdf getActiveRdf()
        {
            // load sets the status to A, so this returns the finder unless the status is later set
            // to Off.
            return ComplexStatus == eNavComplexKitStatus.Off ? null : rdf;
        }

        public override void tick(int dt)
        {
            if (rdf != null) rdf.tick(dt);
            
            base.tick(dt);
        }

        #region private

        protected override void tick1s()
        {
            if (rdf != null)
            {
                ComplexRating = rdf.ComplexRating.asDMRank();
                KitStateA = calcKitState(Rdf);
                // This complex has only one kit, so kit B is reported as not specified.
                KitStateB = eNavKitState.NotSpecified;
            }
        }

        protected override void activate(bool v)
        {
            if (rdf != null) rdf.Active = v;
        }
        #endregion


        public override void load(NavComplexConf conf)
        {
            base.load(conf);

            CallAction act;
            Device dev;
            NavComplexFatory.resolveDMSocket
            (
                Service, string.IsNullOrWhiteSpace(conf.BaseRdf) ? conf.ReserveRdf : conf.BaseRdf, out act, out dev
            );
            Device = dev;

            rdf = new Rdf(act, Service.NavTraceLog, Service.NavLog);
            rdf.Model.OnEvent += (events, freq, angle, channel) =>
            {
                Output.updateBearing(events, freq, angle, channel);
            };
            rdf.onChanged += (iRdf self) =>
            {
                updateStatus(self.ComplexRating, self.ComplexState);
                updateLink(self.Link.State);
            };
            rdf.Active = true;

            ComplexStatus = eNavComplexKitStatus.A;
            KitStateB = eNavKitState.NotSpecified;
        }

        private void updateStatus(Rating rating, ComplexState state)
        {
            // Only the Value parts of rating and state are compared. A change in their other
            // members alone triggers no update.
            if (complex_rating.Value == rating.Value && complex_state.Value == state.Value) return;

            complex_rating = rating;
            complex_state = state;

            Output.updateState(rating, state);
            ComplexRating = rating.asDMRank();
        }

        private void updateLink(eLinkState s)
        {
            if (link_state == s) return;
            link_state = s;
            Output.updateLink(s.toDmLinkState());
        }

    }
}
