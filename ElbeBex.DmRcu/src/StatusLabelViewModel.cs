/*
 * Holds one status entry for binding: a title, a value text and an icon name derived from a status
 * enum. Setting Status maps the new value to an icon through OnStatusUpdated and then notifies.
 * The generic subclass fills the title, the value and, optionally, the status from an object
 * through caller-supplied selector functions on each Update call.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class StatusLabelViewModel : Screen, IDisposable
    {
        private Dm734Status _status;
        private string _iconName;
        private string _value;
        private int _isDisposed;

        public StatusLabelViewModel()
        {
            // OnStatusUpdated is called directly because the Status setter skips any value equal
            // to the current field, so IconName would otherwise stay null.
            OnStatusUpdated(Dm734Status.Unknown);
        }

        public string IconName
        {
            get => _iconName;
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        public Dm734Status Status
        {
            get => _status;
            set
            {
                if (value == _status) return;
                _status = value;
                // The icon is updated before the Status notification is raised, so a listener that
                // reacts to Status already sees the matching IconName.
                OnStatusUpdated(value);
                NotifyOfPropertyChange(() => Status);
            }
        }

        /// <summary>
        /// Warning and Failure both map to the same alert icon; only Unknown and Success have their
        /// own icons.
        /// </summary>
        protected virtual void OnStatusUpdated(Dm734Status value)
        {
            switch (value)
            {
                case Dm734Status.Unknown:
                    IconName = "help_circle";
                    break;
                case Dm734Status.Success:
                    IconName = "check";
                    break;
                case Dm734Status.Warning:
                    IconName = "alert";
                    break;
                case Dm734Status.Failure:
                    IconName = "alert";
                    break;
                default:
                    // Values outside the four handled members, such as an integer cast to the
                    // enum, throw instead of leaving the icon stale.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public void Dispose()
        {
            // Same once-only guard as in the button models: only the first caller reaches
            // InternalDisposeOnce.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }
            InternalDisposeOnce();
        }

        protected virtual void InternalDisposeOnce()
        {
        }
    }

    public class StatusLabelViewModel<T> : StatusLabelViewModel, IUpdatable<T>
    {
        private readonly Func<T, string> _title;
        private readonly Func<T, string> _value;
        private readonly Func<T, Dm734Status> _status;

        /// <summary>
        /// Null title or value selectors are replaced with ones that return an empty string. A null
        /// status selector means Update never touches Status.
        /// </summary>
        public StatusLabelViewModel(Func<T,string> title, Func<T,string> value, Func<T,Dm734Status> status = null) {
            _title = title ?? ((_) => "");
            _value = value ?? ((_) => "");
            _status = status;
        }

        public void Update(T obj) {
            // DisplayName, inherited from Screen, carries the title.
            DisplayName = _title(obj);
            Value = _value(obj);
            if (_status != null) Status = _status(obj);
        }
    }
}
