namespace ElbeBex.Mds.Wizard
{
    using Net.Services;
    using Net.Services.Gspn1.Cuba;

    /// <summary>
    /// Immutable snapshot of generator state passed to the viewer on each update.
    /// </summary>
    public class GeneratorPack
    {
        /// <summary>
        /// Mode may be null, as the default settings pass it for an unknown beacon type.
        /// </summary>
        public GeneratorPack(CurrDevTypeEnum type, UrbType mode, bool power)
        {
            this.Mode = mode;
            this.Type = type;
            this.Power = power;
        }

        /// <summary>
        ///   Режим работы устройства для текущего типа.
        /// </summary>
        public UrbType Mode { get; }

        /// <summary>
        ///   Тип передаваемого устройства.
        /// </summary>
        public CurrDevTypeEnum Type { get; }

        /// <summary>
        ///   Включено ли излучение.
        /// </summary>
        public bool Power { get; }
    }
}
