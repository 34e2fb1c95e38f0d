/*
 * Stores the impulse scheme widget's visibility in a profile under a fixed config name; it has no
 * validation rules.
 */
namespace ElbeBex.RcuV2
{
    using CommonKit.Configuration;

    public class DmeV21ImpulseSchemeViewModelConfig : ExtendedConfig
    {
        public DmeV21ImpulseSchemeViewModelConfig() : base("DmeV21ImpulseSchemeViewModelConfig")
        {
        }

        public bool IsVisible { get; set; }

        public override void InternalValidate()
        {
        }
    }
}
