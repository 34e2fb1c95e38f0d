/*
 * Immutable value holding the complex state together with both kits' states, set once by the
 * constructor and read through get-only properties.
 */
namespace ElbeBex.DmRcu
{
    public class ComplexStateArgs
    {
        public ComplexStateArgs(Net.Services.DmV4.EKitStateEnum kit1State, Net.Services.DmV4.EKitStateEnum kit2State,
            Net.Services.DmV4.EComplexStateEnum state)
        {
            Kit1State = kit1State;
            Kit2State = kit2State;
            State = state;
        }

        public Net.Services.DmV4.EComplexStateEnum State { get; }
        public Net.Services.DmV4.EKitStateEnum Kit1State { get; }
        public Net.Services.DmV4.EKitStateEnum Kit2State { get; }
    }
}
