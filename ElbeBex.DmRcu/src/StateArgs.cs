/*
 * Pairs a StateEnum with display text; ValueWithStateViewModel.OnNext applies both at once through
 * Set.
 */
namespace ElbeBex.DmRcu
{
    public class StateArgs
    {
        public StateEnum State { get; set; }
        public string Value { get; set; }
    }
}
