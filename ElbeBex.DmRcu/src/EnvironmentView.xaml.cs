/*
 * Reuses the group-value-with-state view as it is, adding no code of its own.
 */
namespace ElbeBex.DmRcu
{
    public class EnvironmentView : GroupValueWithStateView
    {
    }
}
