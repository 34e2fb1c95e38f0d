/*
 * Profile entry saved under the name "FfmSidCodeConfigViewModelProfile"; it holds only a
 * visibility flag and validates nothing.
 */
using CommonKit.Configuration;

namespace ElbeBex.RcuV2
{
	public class FfmSidCodeConfigViewModelProfile : ExtendedConfig
	{
		public FfmSidCodeConfigViewModelProfile()
			: base("FfmSidCodeConfigViewModelProfile")
		{

		}

		public bool IsVisible { get; set; }

		public override void InternalValidate()
		{

		}
	}
}
