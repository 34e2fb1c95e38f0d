// Stand-in for System.Windows.Interactivity.Interaction and BehaviorCollection: the
// Interaction.Behaviors attached collection; a behavior added to an element's collection is
// attached to that element, and detached when removed.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// Keeps one behavior collection per element, made on first read and stored in an attached
    /// property; this stub's collection derives from Collection&lt;Behavior&gt;, not
    /// Freezable-based like the library's.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }
}
