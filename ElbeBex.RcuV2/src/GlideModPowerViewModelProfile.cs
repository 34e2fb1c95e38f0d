/*
 * Profile settings for the modulation power widget: only its visibility, stored under a fixed
 * name, with no validation rules.
 */
using CommonKit.Configuration;

namespace ElbeBex.RcuV2
{
    public class GlideModPowerViewModelProfile : ExtendedConfig
    {
        public bool IsVisible { get; set; }

        public GlideModPowerViewModelProfile() : base("GlideModPowerViewModelProfile")
        {
        }

        public override void InternalValidate()
        {
        }
    }
}
