// Stand-in for Caliburn.Micro 3 (core): Screen, the lifecycle of a view model: initialised once, then
// activated, deactivated and closed (after CanClose agrees) by its conductor or its window.
using System;

namespace Caliburn.Micro
{
    public class Screen : ViewAware, IScreen, IChild
    {
        /// <summary>How a screen without a conducting parent closes its views; Caliburn.Micro.Platform closes their windows.</summary>
        internal static Action<Screen, bool?> CloseViews = (screen, dialogResult) => { };

        private object _parent;
        private string _displayName;
        private bool _isActive;
        private bool _isInitialized;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public virtual object Parent
        {
            get => _parent;
            set { _parent = value; NotifyOfPropertyChange(nameof(Parent)); }
        }

        public virtual string DisplayName
        {
            get => _displayName;
            set { _displayName = value; NotifyOfPropertyChange(nameof(DisplayName)); }
        }

        public bool IsActive
        {
            get => _isActive;
            private set { _isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            private set { _isInitialized = value; NotifyOfPropertyChange(nameof(IsInitialized)); }
        }

        public event EventHandler<ActivationEventArgs> Activated;

        public event EventHandler<DeactivationEventArgs> Deactivated;

        void IActivate.Activate()
        {
            if (IsActive)
                return;
            var initialized = false;
            if (!IsInitialized)
            {
                IsInitialized = initialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
            Activated?.Invoke(this, new ActivationEventArgs { WasInitialized = initialized });
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(IsInitialized && close))
                return;
            IsActive = false;
            OnDeactivate(close);
            Deactivated?.Invoke(this, new DeactivationEventArgs { WasClosed = close });
            if (close)
                Views.Clear();
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>Asks the conducting parent to close this screen, or else closes the windows of its views.</summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
                conductor.DeactivateItem(this, true);
            else
                CloseViews(this, dialogResult);
        }
    }
}
