/*
 * Button view model that raises change notifications for its icon name, visibility, enabled state
 * and click guard, and forwards each Click to the callback given at construction. Under
 * Caliburn.Micro's naming convention, CanClick guards the Click action, so a bound Click stays
 * disabled until CanClick is set true.
 */
using System;
using Caliburn.Micro;

namespace ElbeBex.Gspn1Rcu
{
    public class ChromelessButtonViewModel : Screen
    {
        /// <summary>
        /// Supplied once by the constructor and invoked on every Click.
        /// </summary>
        private readonly Action _callback;
        private String _iconName;
        private bool _visible = true;
        private bool _isEnabled = true;
        /// <summary>
        /// Starts false, unlike the two flags above, so the guarded action starts disabled.
        /// </summary>
        private bool _canClick;

        public ChromelessButtonViewModel(Action callback)
        {
            this._callback = callback;
        }

        public String IconName
        {
            get { return this._iconName; }
            set
            {
                if (value == this._iconName)
                    return;
                this._iconName = value;
                this.NotifyOfPropertyChange(() => this.IconName);
            }
        }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set
            {
                if (value == this._isEnabled)
                    return;
                this._isEnabled = value;
                this.NotifyOfPropertyChange(() => this.IsEnabled);
            }
        }

        public bool IsVisible
        {
            get { return this._visible; }
            set
            {
                if (value == this._visible)
                    return;
                this._visible = value;
                this.NotifyOfPropertyChange(() => this.IsVisible);
            }
        }

        public bool CanClick
        {
            get
            {
                return this._canClick;
            }
            set
            {
                if (value == _canClick)
                    return;
                this._canClick = value;
                this.NotifyOfPropertyChange(() => this.CanClick);
            }
        }

        /// <summary>
        /// Virtual so a subclass can replace or extend the callback invocation.
        /// </summary>
        public virtual void Click()
        {
            _callback.Invoke();
        }
    }
}
