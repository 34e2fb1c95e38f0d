/*
 * Empty subclass that reuses GroupBoxView unchanged under its own type name.
 */
using Caliburn.Micro;

namespace ElbeBex.DmRcu
{
    public class GroupValueWithStateView : GroupBoxView
    {
    }
}
