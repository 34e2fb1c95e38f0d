/*
 * Wraps one script object for binding. The constructor copies the script's name, order,
 * availability, selection, result, time estimate and reasons, then subscribes to its reset, status
 * and result streams so that later changes reach the bindable properties. Selection flows both
 * ways, and the _internalChange flag keeps a deselection caused by availability from being written
 * back to the script. RunScript runs the script, logs each progress message and records the start,
 * stop and elapsed times. Dispose drops the stream subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    public class ScriptViewModel : ScreenWithEvents, IScriptViewModel, IEventHanlde<TotalTimeChanged>, IDisposable
    {
        private readonly IScript _script;
        private bool _isAvailable;
        private bool _isSelected;
        private ScriptResult _result;
        private List<string> _dependencies = new List<string>();

        public ScriptViewModel(IScript script)
        {
            // The script is also cast to Screen and given this view model as its Parent, so a
            // script that does not derive from Screen makes the constructor throw
            // InvalidCastException.
            _script = script;
            ((Screen)_script).Parent = this;
            DisplayName = _script.Name;
            SortValue = _script.SequenceNumber;
            IsAvailable = _script.IsAvailable;
            // A script that is not available starts unselected even if it is flagged as selected.
            IsSelected = _script.IsSelected && _script.IsAvailable;
            IsInProgress = false;
            Description = _script.Description;
            Result = _script.Result;
            EstimatedTime = _script.EstimatedTime;
            IsDefaults = _script.IsDefaults;
            UnAvailabilityReasons.AddRange(_script.UnAvailabilityReasons);
            // Dependencies are numbered from one for display, so dependencies named A and B become
            // "1. A" and "2. B".
            _dependencies.AddRange(_script.Dependencies.Select((a, i) => $"{i + 1}. {a.Name}"));

            // On reset the result is read again from the script, and the timing strings and
            // progress log are emptied.
            _subscriptions.Add(
                _script.OnScriptReset.Subscribe(_ =>
                {
                    Result = _script.Result;
                    StartTime = "";
                    StopTime = "";
                    ElapsedTime = "";
                    ProgressMessages.Clear();
                }));

            _subscriptions.Add(
                _script.OnScriptStatusChanged.Where(a => a.Type == StatusType.Availability)
                    .Select(a=>a.Value)
                    .Subscribe(a =>
                    {
                        IsAvailable = a;
                        // The flag stops the IsSelected setter from writing this forced value back
                        // to _script.IsSelected. Losing availability therefore deselects only the
                        // view, and the script keeps its own selection.
                        _internalChange = true;
                        IsSelected = _script.IsSelected & a;
                        _internalChange = false;
                        UnAvailabilityReasons.Clear();
                        UnAvailabilityReasons.AddRange(_script.UnAvailabilityReasons);
                    }));
            _subscriptions.Add(
                _script.OnScriptResultChanged.Subscribe(a =>
                {
                    Result = a;
                }));
            _subscriptions.Add(
                _script.OnScriptStatusChanged.Where(a => a.Type == StatusType.Selected).Select(a=>a.Value)
                    .Subscribe(a =>
                    {
                        // Because the value is ANDed with availability, a selection event while
                        // the script is unavailable leaves the view unselected.
                        IsSelected = a && _script.IsAvailable;
                    }));
        }

        public string Description { get; }

        private TimeSpan _estimatedTime;

        public TimeSpan EstimatedTime
        {
            get { return _estimatedTime; }
            set
            {
                if (value.Equals(_estimatedTime)) return;
                _estimatedTime = value;
                NotifyOfPropertyChange(() => EstimatedTime);
            }
        }



        private string _elapsedTime;
        public string ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                if (value == _elapsedTime) return;
                _elapsedTime = value;
                NotifyOfPropertyChange(() => ElapsedTime);
            }
        }

        private string _startTime;
        public string StartTime
        {
            get { return _startTime; }
            set
            {
                if (value == _startTime) return;
                _startTime = value;
                NotifyOfPropertyChange(() => StartTime);
            }
        }

        private string _stopTime;
        public string StopTime
        {
            get { return _stopTime; }
            set
            {
                if (value == _stopTime) return;
                _stopTime = value;
                NotifyOfPropertyChange(() => StopTime);
            }
        }

        public IEnumerable<string> Dependencies => _dependencies;

        public int SortValue { get; }

        private BindableCollection<LogEntryViewModel> _progressMessages = new BindableCollection<LogEntryViewModel>();

        public BindableCollection<LogEntryViewModel> ProgressMessages
        {
            get { return _progressMessages; }
            set
            {
                if (Equals(value, _progressMessages)) return;
                _progressMessages = value;
                NotifyOfPropertyChange(() => ProgressMessages);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                // The new value is written to the script unless the change came from the
                // availability handler. In both cases a SelectedScriptEvent goes to Buble before
                // the change notification.
                if(!_internalChange)
                    _script.IsSelected = value;
                this.Buble(new SelectedScriptEvent(this));
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public bool IsAvailable
        {
            get { return _isAvailable; }
            set
            {
                if (value == _isAvailable) return;
                _isAvailable = value;
                NotifyOfPropertyChange(() => IsAvailable);
            }
        }

        private bool _isInProgress;
        private List<IDisposable> _subscriptions = new List<IDisposable>();

        public bool IsInProgress
        {
            get { return _isInProgress; }
            private set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        /// <summary>
        /// This only delegates to the script. The timing strings and progress log are cleared by
        /// the OnScriptReset subscription set up in the constructor, if the script raises it.
        /// </summary>
        public void Reset()
        {
            _script.Reset();
        }

        public bool IsDefaults { get;}

        public async Task RunScript(CancellationToken cancel,ProgressCallback progress=null)
        {
            // Putting a no-op in place of a null callback lets the inner callback call progress
            // without a null check.
            progress = progress ?? ((m,d)=>{});
            IsInProgress = true;
            var start = DateTime.Now;
            StartTime = start.ToString("G");
            try
            {
                // Each progress message goes to the caller's callback and is also appended to
                // ProgressMessages with the current time.
                await _script.RunScript(cancel, (m, d) =>
                {
                    progress(m,d);
                    ProgressMessages.Add(new LogEntryViewModel
                    {
                        DateTime = DateTime.Now,
                        Message = m
                    });
                });
                // Result is copied only after a run that completes, and after an exception it
                // keeps its previous value.
                Result = _script.Result;
            }
            catch (Exception e)
            {
               // Any exception, including a cancellation exception, is shown in an error window
               // and not rethrown, so callers awaiting this task see it complete normally.
               IoC.Get<IWindowManager>().ShowError("Ошибка",$"Ошибка, при выполнении скрипта '{DisplayName}'",e);
            }
            finally
            {
                // This runs on success and failure alike, so the times are always stamped and
                // IsInProgress is always cleared.
                var stop = DateTime.Now;
                StopTime = stop.ToString("G");
                // Elapsed time is rounded to whole seconds, so a run of 83.6 s becomes 84 s and is
                // shown as "0:01:24".
                ElapsedTime = TimeSpan.FromSeconds(Math.Round((stop - start).TotalSeconds)).ToString("g");
                IsInProgress = false;
            }
        }

        
        public IScript Script => _script;

        bool _internalChange = false;

        /// <summary>
        /// Disposes each subscription made in the constructor. The list is not cleared, so a second
        /// call calls Dispose on them again.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _subscriptions)
            {
                disposable?.Dispose();
            }
        }

        public ScriptResult Result
        {
            get { return _result; }
            set
            {
                if (value == _result) return;
                _result = value;

                NotifyOfPropertyChange(() => Result);
            }
        }

        private BindableCollection<string> _unAvailabilityReasons = new BindableCollection<string>();

        public BindableCollection<string> UnAvailabilityReasons
        {
            get { return _unAvailabilityReasons; }
            set
            {
                if (Equals(value, _unAvailabilityReasons)) return;
                _unAvailabilityReasons = value;
                NotifyOfPropertyChange(() => UnAvailabilityReasons);
            }
        }

        /// <summary>
        /// The estimate is read again from the script and not taken from the message.
        /// </summary>
        public void Hanlde(TotalTimeChanged message)
        {
            EstimatedTime = _script.EstimatedTime;
        }
    }
}
