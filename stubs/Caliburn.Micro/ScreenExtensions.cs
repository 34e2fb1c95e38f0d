// Stand-in for Caliburn.Micro 3 (core): lifecycle helpers the conductors and the ElbeBex parts use.
using System;

namespace Caliburn.Micro
{
    public static class ScreenExtensions
    {
        internal static void TryActivate(object item)
        {
            (item as IActivate)?.Activate();
        }

        internal static void TryDeactivate(object item, bool close)
        {
            (item as IDeactivate)?.Deactivate(close);
        }

        /// <summary>Asks the item whether it may close; an item that is no IGuardClose may.</summary>
        internal static void TryCanClose(object item, Action<bool> callback)
        {
            if (item is IGuardClose guard)
                guard.CanClose(callback);
            else
                callback(true);
        }

        /// <summary>Deactivates (or closes) the child whenever the parent does, until the parent closes.</summary>
        public static void DeactivateWith(this IDeactivate child, IDeactivate parent)
        {
            EventHandler<DeactivationEventArgs> handler = null;
            handler = (sender, e) =>
            {
                if (e.WasClosed)
                    parent.Deactivated -= handler;
                child.Deactivate(e.WasClosed);
            };
            parent.Deactivated += handler;
        }
    }
}
