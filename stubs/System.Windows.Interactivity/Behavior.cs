// Stand-in for System.Windows.Interactivity.Behavior and Behavior<T>: an object attached to one
// element (AssociatedObject) that hooks it in OnAttached and unhooks it in OnDetaching.
using System;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// This stub derives from DependencyObject. The library's Behavior derives from Animatable, so
    /// it is Freezable and can be cloned or frozen; that is not possible here.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectBase { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObjectBase))
                return;
            if (AssociatedObjectBase != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");

            AssociatedObjectBase = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObjectBase == null)
                return;
            OnDetaching();
            AssociatedObjectBase = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected T AssociatedObject => (T)AssociatedObjectBase;
    }
}
