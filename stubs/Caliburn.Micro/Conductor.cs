// Stand-in for Caliburn.Micro 3 (core): conductors. A conductor is a screen that owns items: it activates
// and deactivates them with itself, and closes an item only after the item's CanClose agrees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Caliburn.Micro
{
    public abstract class ConductorBase<T> : Screen, IConductor where T : class
    {
        public event EventHandler<ActivationProcessedEventArgs> ActivationProcessed;

        public abstract void ActivateItem(T item);

        public abstract void DeactivateItem(T item, bool close);

        public abstract IEnumerable<T> GetChildren();

        void IConductor.ActivateItem(object item) => ActivateItem(item as T);

        void IConductor.DeactivateItem(object item, bool close) => DeactivateItem(item as T, close);

        IEnumerable IParent.GetChildren() => GetChildren();

        protected virtual void OnActivationProcessed(T item, bool success)
        {
            if (item != null)
                ActivationProcessed?.Invoke(this, new ActivationProcessedEventArgs { Item = item, Success = success });
        }

        /// <summary>Makes this conductor the parent of the item.</summary>
        protected virtual T EnsureItem(T item)
        {
            if (item is IChild child && child.Parent != this)
                child.Parent = this;
            return item;
        }

        /// <summary>Asks each item in turn whether it may close; the answer is yes only if all agree.</summary>
        protected static void CanCloseAll(IList<T> items, int index, Action<bool> callback)
        {
            if (index >= items.Count)
            {
                callback(true);
                return;
            }
            ScreenExtensions.TryCanClose(items[index], can =>
            {
                // Stops asking at the first item that refuses; Caliburn.Micro's default close
                // strategy still asks every remaining item.
                if (can)
                    CanCloseAll(items, index + 1, callback);
                else
                    callback(false);
            });
        }
    }

    public abstract class ConductorBaseWithActiveItem<T> : ConductorBase<T> where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get => _activeItem;
            set => ActivateItem(value);
        }

        /// <summary>Deactivates (or closes) the active item and activates the new one while this conductor is active.</summary>
        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            ScreenExtensions.TryDeactivate(_activeItem, closePrevious);
            newItem = EnsureItem(newItem);
            if (IsActive)
                ScreenExtensions.TryActivate(newItem);
            _activeItem = newItem;
            NotifyOfPropertyChange(nameof(ActiveItem));
            OnActivationProcessed(_activeItem, true);
        }
    }

    /// <summary>Conducts one item at a time: a new item closes the previous one.</summary>
    public partial class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            if (item != null && item.Equals(ActiveItem))
            {
                if (IsActive)
                    ScreenExtensions.TryActivate(item);
                OnActivationProcessed(item, true);
                return;
            }
            ScreenExtensions.TryCanClose(ActiveItem, can =>
            {
                if (can)
                    ChangeActiveItem(item, true);
                else
                    OnActivationProcessed(item, false);
            });
        }

        public override void DeactivateItem(T item, bool close)
        {
            if (item == null || !item.Equals(ActiveItem))
                return;
            // With close false the item is only deactivated and stays ActiveItem here;
            // Caliburn.Micro asks CanClose in that case too and then clears ActiveItem.
            if (!close)
            {
                ScreenExtensions.TryDeactivate(item, false);
                return;
            }
            ScreenExtensions.TryCanClose(item, can =>
            {
                if (can)
                    ChangeActiveItem(null, true);
            });
        }

        public override void CanClose(Action<bool> callback)
        {
            ScreenExtensions.TryCanClose(ActiveItem, callback);
        }

        protected override void OnActivate()
        {
            ScreenExtensions.TryActivate(ActiveItem);
        }

        protected override void OnDeactivate(bool close)
        {
            ScreenExtensions.TryDeactivate(ActiveItem, close);
        }

        public override IEnumerable<T> GetChildren()
        {
            return ActiveItem == null ? new T[0] : new[] { ActiveItem };
        }
    }

    public partial class Conductor<T>
    {
        public partial class Collection
        {
            /// <summary>Holds many items and keeps one of them active: activating an item deactivates the previous one.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                private readonly BindableCollection<T> _items = new BindableCollection<T>();

                public OneActive()
                {
                    _items.CollectionChanged += OnItemsChanged;
                }

                public IObservableCollection<T> Items => _items;

                private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
                {
                    // Only added items are parented here: a removed item keeps this as Parent and
                    // a Reset re-parents nothing, whereas Caliburn.Micro clears Parent on removal
                    // and re-parents all items on Reset.
                    if (e.NewItems != null)
                        foreach (var child in e.NewItems.OfType<IChild>())
                            child.Parent = this;
                }

                public override IEnumerable<T> GetChildren() => _items;

                public override void ActivateItem(T item)
                {
                    if (item == null)
                        return;
                    if (item.Equals(ActiveItem))
                    {
                        if (IsActive)
                            ScreenExtensions.TryActivate(item);
                        OnActivationProcessed(item, true);
                        return;
                    }
                    ChangeActiveItem(item, false);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null)
                        return;
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(item, false);
                        return;
                    }
                    ScreenExtensions.TryCanClose(item, can =>
                    {
                        if (can)
                            CloseItem(item);
                    });
                }

                private void CloseItem(T item)
                {
                    if (item.Equals(ActiveItem))
                    {
                        var index = _items.IndexOf(item);
                        ChangeActiveItem(DetermineNextItemToActivate(_items, index), true);
                    }
                    else
                    {
                        ScreenExtensions.TryDeactivate(item, true);
                    }
                    _items.Remove(item);
                }

                /// <summary>The item to activate after the one at lastIndex closes: the one before it, else the one after it.</summary>
                protected virtual T DetermineNextItemToActivate(IList<T> list, int lastIndex)
                {
                    if (lastIndex > 0)
                        return list[lastIndex - 1];
                    if (lastIndex == 0 && list.Count > 1)
                        return list[1];
                    return null;
                }

                protected override T EnsureItem(T item)
                {
                    if (item == null)
                        return null;
                    if (!_items.Contains(item))
                        _items.Add(item);
                    return base.EnsureItem(item);
                }

                public override void CanClose(Action<bool> callback)
                {
                    CanCloseAll(_items.ToList(), 0, callback);
                }

                protected override void OnActivate()
                {
                    ScreenExtensions.TryActivate(ActiveItem);
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(ActiveItem, false);
                        return;
                    }
                    foreach (var item in _items.ToList())
                        ScreenExtensions.TryDeactivate(item, true);
                    _items.Clear();
                }
            }

            /// <summary>Holds many items, all active while the conductor is active.</summary>
            public class AllActive : ConductorBase<T>
            {
                private readonly BindableCollection<T> _items = new BindableCollection<T>();

                public AllActive()
                {
                    _items.CollectionChanged += OnItemsChanged;
                }

                public IObservableCollection<T> Items => _items;

                private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
                {
                    // As in OneActive, a removed item keeps this as Parent here, unlike
                    // Caliburn.Micro, which clears it.
                    if (e.NewItems != null)
                        foreach (var child in e.NewItems.OfType<IChild>())
                            child.Parent = this;
                }

                public override IEnumerable<T> GetChildren() => _items;

                public override void ActivateItem(T item)
                {
                    if (item == null)
                        return;
                    item = EnsureItem(item);
                    if (IsActive)
                        ScreenExtensions.TryActivate(item);
                    OnActivationProcessed(item, true);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null)
                        return;
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(item, false);
                        return;
                    }
                    ScreenExtensions.TryCanClose(item, can =>
                    {
                        if (!can)
                            return;
                        ScreenExtensions.TryDeactivate(item, true);
                        _items.Remove(item);
                    });
                }

                protected override T EnsureItem(T item)
                {
                    if (!_items.Contains(item))
                        _items.Add(item);
                    return base.EnsureItem(item);
                }

                public override void CanClose(Action<bool> callback)
                {
                    CanCloseAll(_items.ToList(), 0, callback);
                }

                protected override void OnActivate()
                {
                    foreach (var item in _items.ToList())
                        ScreenExtensions.TryActivate(item);
                }

                protected override void OnDeactivate(bool close)
                {
                    foreach (var item in _items.ToList())
                        ScreenExtensions.TryDeactivate(item, close);
                    if (close)
                        _items.Clear();
                }
            }
        }
    }
}
