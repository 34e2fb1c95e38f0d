/*
 * Profile section holding a single visibility flag under the fixed name passed to ExtendedConfig;
 * validation accepts any value.
 */
using CommonKit.Configuration;

namespace ElbeBex.RcuV2
{
    public class FfmSidCodeViewModelProfile : ExtendedConfig
    {
        public FfmSidCodeViewModelProfile() : base("FfmSidCodeViewModelProfile")
        {
        }

        public bool IsVisible { get; set; }
        public override void InternalValidate()
        {
            
        }
    }
}
