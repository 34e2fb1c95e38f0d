using System;
using System.Reactive;
using System.Reactive.Subjects;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// A push button: its caption (DisplayName), whether it can be pressed, and its presses.
    /// </summary>
    public class ButtonViewModel : ScreenWithEvents, ICanDisable
    {
        private readonly Subject<Unit> _clickSubject = new Subject<Unit>();
        private bool _isEnabled = true;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public IObservable<Unit> OnClick => _clickSubject;

        public virtual void Click()
        {
            _clickSubject.OnNext(Unit.Default);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close) _clickSubject.Dispose();
        }
    }

    /// <summary>
    /// A push button shown with an icon (a key of the part's icon dictionary).
    /// </summary>
    public class ButtonWithIconViewModel : ButtonViewModel
    {
        private string _iconName;

        public string IconName
        {
            get { return _iconName; }
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }
    }
}
