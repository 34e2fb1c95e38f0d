/*
 * Marker attribute with no members or checks of its own; the window's constructor applies it to
 * the settings parameter.
 */
using System;

namespace ElbeBex.Mds.ManualMode
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
                    AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter |
                    AttributeTargets.Delegate | AttributeTargets.GenericParameter)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
