/*
 * Models a menu as a tree of MenuItem objects, each a Caliburn conductor over its child items with
 * one active at a time. Its visibility, stay-open, checkable and checked flags raise change
 * notifications only when a value actually changes. Subclasses differ in where the checked state
 * lives and what Execute does. CallbackMenuItem runs a supplied action. ColumnVisibleMenuItem
 * mirrors a grid column's name, availability and visibility, CheckableMenuItem delegates to getter
 * and setter functions, and BoolPropertyMenuItem tracks one bool property on an
 * INotifyPropertyChanged object and writes changes back through a delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using Caliburn.Micro;

namespace ElbeBex.RcuV2
{
    public class MenuItem : Conductor<MenuItem>.Collection.OneActive
    {

        /// <summary>
        /// The chained constructor runs first and adds the sub-items, and only then is the display
        /// name set.
        /// </summary>
        public MenuItem(string displayName, IEnumerable<MenuItem> subItems)
            : this(subItems)
        {

            DisplayName = displayName;
        }

        private bool _isVisible = true;
        private bool _staysOpenOnClick = true;
        private bool _isCheckable = false;
        private bool _isChecked = false;

        /// <summary>
        /// The cast selects the IEnumerable overload instead of this params overload.
        /// </summary>
        public MenuItem(string displayName, params MenuItem[] subItems) : this(displayName, (IEnumerable<MenuItem>)subItems)
        {
        }

        public MenuItem(IEnumerable<MenuItem> subItems)
        {
            Items.AddRange(subItems);
        }

        public MenuItem()
        {
        }

        public bool StaysOpenOnClick
        {
            get { return _staysOpenOnClick; }
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // changed; the other setters follow the same pattern.
                if (value == _staysOpenOnClick)
                    return;
                _staysOpenOnClick = value;
                NotifyOfPropertyChange(() => StaysOpenOnClick);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }
        public bool IsCheckable
        {
            get { return _isCheckable; }
            set
            {
                if (value == _isCheckable)
                    return;
                _isCheckable = value;
                NotifyOfPropertyChange(() => IsCheckable);
            }
        }
        /// <summary>
        /// Virtual so that subclasses can keep the checked state elsewhere; overrides that skip the
        /// base ignore _isChecked.
        /// </summary>
        public virtual bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses supply the action.
        /// </summary>
        public virtual void Execute()
        {
        }
    }

    public class CallbackMenuItem : MenuItem
    {
        private readonly Action _execute;

        /// <summary>
        /// The constructor chain validates execute first, then sets the name, then sets the
        /// visibility.
        /// </summary>
        public CallbackMenuItem(string displayName, Action execute, bool isVisible)
            : this(displayName, execute)
        {

            IsVisible = isVisible;
        }

        public CallbackMenuItem(string displayName, Action execute)
            : this(execute)
        {

            DisplayName = displayName;
        }

        public CallbackMenuItem(Action execute)
        {
            // Rejecting null here means Execute never invokes a missing delegate.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
        }


        public override void Execute()
        {

            _execute();
        }
    }

    public class ColumnVisibleMenuItem : MenuItem
    {
        private readonly ExtendedGridColumn _extendedGridColumn;

        public ColumnVisibleMenuItem(ExtendedGridColumn extendedGridColumn)
        {
            _extendedGridColumn = extendedGridColumn;
            DisplayName = _extendedGridColumn.DisplayName;
            IsCheckable = true;
            IsVisible = _extendedGridColumn.IsAvailable;

            // Keeps DisplayName and IsVisible in step with later changes to the column.
            extendedGridColumn.PropertyChanged += ExtendedGridColumn_PropertyChanged;
        }

        void ExtendedGridColumn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("DisplayName"))
            {
                DisplayName = _extendedGridColumn.DisplayName;
            }
            if (e.PropertyName.Equals("IsAvailable"))
            {
                IsVisible = _extendedGridColumn.IsAvailable;
            }
        }
        /// <summary>
        /// The checked state is the column's own IsVisible, so toggling the item shows or hides the
        /// column directly.
        /// </summary>
        public override bool IsChecked
        {
            get { return _extendedGridColumn.IsVisible; }
            set { _extendedGridColumn.IsVisible = value; }
        }
    }

    public class CheckableMenuItem : MenuItem
    {
        private readonly Func<bool> _getter;
        private readonly Action<bool> _setter;

        public CheckableMenuItem(string displayName, Func<bool> getter, Action<bool> setter)
        {
            _getter = getter;
            _setter = setter;

            DisplayName = displayName;
            IsCheckable = true;

            // This assignment goes through the overridden setter, so the setter delegate is called
            // once during construction with the getter's current value; for example, if getter
            // returns true, setter(true) runs.
            IsChecked = getter();
        }

        public override bool IsChecked
        {
            get { return _getter(); }
            set { _setter(value); }
        }
    }

    public class BoolPropertyMenuItem<T> : MenuItem where T : INotifyPropertyChanged
    {
        private readonly T _context;
        private readonly Action<T, bool> _set;
        private readonly string _name;
        private readonly Func<T, bool> _property;

        public BoolPropertyMenuItem(T context, string displayName, Expression<Func<T, bool>> get, Action<T, bool> set)
        {
            _context = context;
            _set = set;
            DisplayName = displayName;
            _property = get.Compile();
            context.PropertyChanged += Context_PropertyChanged;
            // Caliburn's GetMemberInfo yields the property named in the expression, and its name
            // filters the context's PropertyChanged events.
            _name = get.GetMemberInfo().Name;
            IsCheckable = true;
            // This goes through the override, so it stores the value in the base and also calls
            // _set on the context with the value just read.
            IsChecked = _property(context);
        }

        private void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events for other properties are ignored, and a matching event re-reads the property.
            // For example, if the property turns false, the base stores false and notifies, then
            // _set(context, false) runs.
            if (e.PropertyName.Equals(_name))
            {
                IsChecked = _property(_context);
            }
        }

        public override bool IsChecked
        {
            get { return base.IsChecked; }
            // The base setter notifies only on a real change, but _set is called on every
            // assignment, including unchanged ones.
            set { base.IsChecked = value; _set(_context, value); }
        }
    }
}
