/*
 * Tracks one monitored problem for display: callers push values of T into Update, and three getter
 * delegates turn each value into a name, a status and a status text. Update and SetNotRelevant
 * share the first-update flag and the not-relevant state. Both pass a ProblemChangedEvent to Buble
 * when the problem should be shown again. Two small message classes follow.
 */
using System;
using Caliburn.Micro;
using ElbeBex.View;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class ProblemViewModel<T> : ScreenWithEvents, IProblem, IUpdatable<T>
    {
        private readonly Func<T, string> _nameGetter;
        private readonly Func<T, Dm734Status> _statusGetter;
        private readonly Func<T, string> _statusValueGetter;

        private Dm734Status _status;
        private string _ownerName;
        private string _statusValue;
        private string _ownerTitle;
        private bool _isNotRelevant;
        private DateTime _date;
        /// <summary>
        /// True until the first Update after construction or after SetNotRelevant; while it is set,
        /// the next Update stamps Date and raises the event even if the status is unchanged.
        /// </summary>
        private bool _isFirstUpdate = true;
        /// <summary>
        /// Held by Update so that reading the previous values, writing the new ones and the change
        /// check happen as one step.
        /// </summary>
        private readonly object _problemSync = new object();

        public ProblemViewModel(
            string ownerName,
            string ownerTitle,
            Func<T, string> nameGetter,
            Func<T, Dm734Status> statusGetter,
            Func<T, string> statusValueGetter = null)
        {
            OwnerName = ownerName;
            OwnerTitle = ownerTitle;
            IsNotRelevant = false;
            
            // Missing getters fall back to an empty name, an Ok status, and a status text equal to
            // the display name of whichever status getter is in effect.
            _nameGetter = nameGetter ?? ((T _) => "");
            _statusGetter = statusGetter ?? ((T _) => Dm734Status.Ok);
            _statusValueGetter = statusValueGetter ??
                                 ((T a) => _statusGetter(a).GetDisplayName());
        }

        public void Update(T value)
        {
            // A null value is ignored, so the last shown state and Date stay as they were.
            if (value == null)
                return;
            
            // A getter's exception is caught inside the lock and rethrown only after the lock is
            // released.
            Exception exception = null;
            lock (_problemSync)
            {
                try
                {
                    DisplayName = _nameGetter(value);
                    var previousStatus = Status;
                    var previousStatusValue = StatusValue;
                    Status = _statusGetter(value);
                    StatusValue = _statusValueGetter(value);
                    // A first or revived problem is always reported: after SetNotRelevant, an Ok
                    // update matching the old one still sets Date and raises the event.
                    if (_isFirstUpdate || IsNotRelevant)
                    {
                        _isFirstUpdate = false;
                        IsNotRelevant = false;
                        Date = DateTime.Now;
                        this.Buble(new ProblemChangedEvent(this));
                        return;
                    }
                    // Otherwise only a real change is reported; an Ok to Ok update with the same
                    // text leaves Date untouched.
                    if (Status == previousStatus && StatusValue == previousStatusValue)
                        return;
                    Date = DateTime.Now;
                    this.Buble(new ProblemChangedEvent(this));
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            if (exception != null)
                throw exception;
        }

        public string OwnerName
        {
            get => _ownerName; 
            set
            {
                // These setters skip equal values, so repeated updates raise no property change.
                if (value == _ownerName) return;
                _ownerName = value;
                NotifyOfPropertyChange(() => OwnerName);
            }
        }

        public string OwnerTitle
        {
            get => _ownerTitle; 
            set
            {
                if (value == _ownerTitle) return;
                _ownerTitle = value;
                NotifyOfPropertyChange(() => OwnerTitle);
            }
        }

        public Dm734Status Status
        {
            get => _status; 
            set
            {
                if (value == _status) return;
                _status = value;
                NotifyOfPropertyChange(() => Status);
            }
        }

        public string StatusValue
        {
            get => _statusValue;
            set
            {
                if (value == _statusValue) return;
                _statusValue = value;
                NotifyOfPropertyChange(() => StatusValue);
            }
        }

        public void SetNotRelevant()
        {
            // A second call raises nothing; setting _isFirstUpdate makes the next Update report
            // afresh and clear IsNotRelevant.
            if (IsNotRelevant) return;
            _isFirstUpdate = true;
            IsNotRelevant = true;
            this.Buble(new ProblemChangedEvent(this));
        }

        public bool IsNotRelevant
        {
            get => _isNotRelevant;
            set
            {
                if (value == _isNotRelevant) return;
                _isNotRelevant = value;
                NotifyOfPropertyChange(() => IsNotRelevant);
            }
        }

        public DateTime Date
        {
            get => _date;
            set 
            {
                if (value.Equals(_date)) return;
                _date = value;
                NotifyOfPropertyChange(() => Date);
            }
        }
    }

    public class GoToGroupByName
    {
        public GoToGroupByName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Carries the changed problem from Update and SetNotRelevant to Buble.
    /// </summary>
    public class ProblemChangedEvent
    {
        public ProblemChangedEvent(IProblem problem)
        {
            Problem = problem;
        }

        public IProblem Problem { get; }
    }
}
