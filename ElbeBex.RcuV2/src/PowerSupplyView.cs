/*
 * Declares a view type that adds nothing to GroupValueWithStateView.
 */
namespace ElbeBex.RcuV2
{
    public class PowerSupplyView : GroupValueWithStateView
    {
        public PowerSupplyView()
        {
        }
    }
}
