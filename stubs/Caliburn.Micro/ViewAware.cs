// Stand-in for Caliburn.Micro 3 (core): ViewAware, a view model that keeps the views attached to it.
// Caliburn.Micro.Platform attaches the views and reports when they are loaded.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        /// <summary>The key of a view attached without a context.</summary>
        protected static readonly object DefaultViewContext = new object();

        protected readonly Dictionary<object, object> Views = new Dictionary<object, object>();

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        void IViewAware.AttachView(object view, object context)
        {
            Views[context ?? DefaultViewContext] = view;
            OnViewAttached(view, context);
            ViewAttached?.Invoke(this, new ViewAttachedEventArgs { View = view, Context = context });
        }

        public virtual object GetView(object context = null)
        {
            Views.TryGetValue(context ?? DefaultViewContext, out var view);
            return view;
        }

        /// <summary>All views attached now (the platform closes their windows on TryClose).</summary>
        internal IEnumerable<object> AttachedViews => Views.Values;

        internal void RaiseViewLoaded(object view) => OnViewLoaded(view);

        internal void RaiseViewReady(object view) => OnViewReady(view);

        protected virtual void OnViewAttached(object view, object context)
        {
        }

        protected virtual void OnViewLoaded(object view)
        {
        }

        protected virtual void OnViewReady(object view)
        {
        }
    }
}
