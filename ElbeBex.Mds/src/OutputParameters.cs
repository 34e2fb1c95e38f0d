/*
 * Plain settings object whose enum properties are nullable, so each may be null. Defaults:
 * Channel1, OutputKitOne, Ils source, NoSend ASCD output, RruIls input, IsRruSsmOk true,
 * IsRruDiscreteOk false.
 */
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    public class OutputParameters
    {
        public bool IsRruDiscreteOk { get; set; }

        public RruOutputChannel? RruOutputChannel { get; set; } =
            Mds.RruOutputChannel.Channel1;

        public EKitOutputEnum? OutputKit { get; set; } =
            EKitOutputEnum.OutputKitOne;

        public ESourceIDEnum? SourceID { get; set; } = ESourceIDEnum.Ils;

        public EArincChannelEnum? AscdOutputSelection { get; set; } =
            EArincChannelEnum.NoSend;

        public EInputSelectionEnum? RruInputSelection { get; set; } =
            EInputSelectionEnum.RruIls;

        public bool IsRruSsmOk { get; set; } = true;
    }

}
