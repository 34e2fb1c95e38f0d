/*
 * Runs a two-kit navigation complex whose active kit is chosen by a separate control device, CP,
 * instead of by comparing finder ratings. It reuses the duo's finders and event routing, and each
 * second it follows CP's active-kit report and takes the complex rating from CP.
 */
using System;
using TELSAVEL.DM.DMS;
using TELSAVEL.DM.DMS.Nav;
using Tormeno.Net.Service.DM;

namespace TELSAVEL.DM.DMS.Nav
{
    public class NavComplexUsual : NavComplexDuo
    {
        public NavComplexUsual(NavService svc)
            : base(svc)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            CP = null;
        }

        public Device CP { get; private set; }
        
        public override eNavComplexType Type
        {
            get { return eNavComplexType.Usual; }
        }

        #region private

        protected override void tick1s()
        {
            executeAdvice(kitKeeperThinking());
            
            if (CP != null)
                ComplexRating = CP.DMRating;
            KitStateA = calcKitState(rdf_a);
            KitStateB = calcKitState(rdf_b);
        }
        #endregion

        public override void load(NavComplexConf conf)
        {
            // base.load treats both entries, such as "R1.a" and "R1.b", as finder sockets with
            // suffixes. CP is then the device at their shared socket.
            base.load(conf);

            // The per-kit devices set by the base load are cleared, leaving CP as the only device
            // of this complex.
            DeviceA = null;
            DeviceB = null;

            Tormeno.Net.Service.DM.Device dev;
            NavComplexFatory.resolveDevice
            (
                Service, string.IsNullOrWhiteSpace(conf.BaseRdf) ? conf.ReserveRdf : conf.BaseRdf, out dev
            );
            CP = dev;
        }

        /// <summary>
        /// Switches off when CP is missing, offline or its complex is not On. Otherwise Kit1 maps
        /// to A, Kit2 maps to B, and any other value switches off.
        /// </summary>
        protected override eKitKeeperAdvice kitKeeperThinking()
        {
            if (CP == null)
            {
                return eKitKeeperAdvice.SwitchOff;
            }

            if (CP.Link.Value.Value == LinkState.eLinkState.Offline)
            {
                return eKitKeeperAdvice.SwitchOff;
            }

            if (CP.ComplexState.Value.Value != ComplexState.eComplexState.On)
            {
                return eKitKeeperAdvice.SwitchOff;
            }

            if (CP.ActiveKit == Device.eActiveKit.Kit1)
                return eKitKeeperAdvice.SwitchToA;
            if (CP.ActiveKit == Device.eActiveKit.Kit2)
                return eKitKeeperAdvice.SwitchToB; 
            return eKitKeeperAdvice.SwitchOff;
        }
    }
}
