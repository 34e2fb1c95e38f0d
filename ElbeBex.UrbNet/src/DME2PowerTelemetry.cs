using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Контейнер измерений мощности DME2.
    /// </summary>
    public class DME2PowerTelemetry : IUrbDeserializable
    {
        /// <summary>
        /// Измеренный сигнал, дБм.
        /// </summary>
        public int PowerPUM { get; set; }

        /// <summary>
        /// Контрольная мощность, дБм.
        /// </summary>
        public int PowerDirect { get; set; }

        /// <summary>
        /// Разница мощностей, %.
        /// </summary>
        public double DeltaPower { get; set; }

        /// <summary>
        /// Коэффициент стоячей волны по напряжению, усл. ед.
        /// </summary>
        public double Vswr { get; set; }

        /// <inheritdoc />
        public void DeserializeFrom(Instance inst)
        {
            // Each value is read through the dynamic binder, so a missing parameter name fails
            // only at run time, and each current value is converted to the property's type at
            // assignment.
            PowerPUM = inst.Value.powerPUM.Value.current;
            // The device parameter here is named power_direct, not powerDirect.
            PowerDirect = inst.Value.power_direct.Value.current;
            DeltaPower = inst.Value.deltaPower.Value.current;
            Vswr = inst.Value.vswr.Value.current;
        }
    }
}
