/*
 * Plain data carriers with public fields: one holds a channel's coupling, acquire mode, unit and
 * probe attenuation, the other a captured waveform with its axis origin, step, centre, units,
 * scales and sample array.
 */
using CommonKit;

namespace ElbeBex.Mds.Drivers
{
    public class DeviceGeneralInfoArgs
    {
        public ChannelEnum   Channel;
        public CouplingEnum  Coupling;
        public AcquireModeEnum AcquireMode;
        public ChannelUnitEnum  ChannelUnit;
        /// <summary>
        /// Whole-number factor; the driver helper in this namespace always sets it to 1.
        /// </summary>
        public uint     ProbeAttenFactor;
    }


    public class DeviceWaveFormDataArgs
    {
        public ChannelEnum   Channel;
        public CouplingEnum  Coupling;
        public double   XStart;
        public double   XIncr;
        public double   YCenter;
        public string   XUnit;
        public string   YUnit;
        public double   HorScale;
        public double   VertScale;
        public double[] WaveFormData;
        public string   Tag;
    }
}
