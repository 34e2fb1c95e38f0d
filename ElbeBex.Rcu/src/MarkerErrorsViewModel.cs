/*
 * Polls the marker driver for its error state and mirrors it into two per-kit error flags and two
 * per-kit lists of error strings for binding. A Reactive timer fires one second after construction
 * with a driver, then every five seconds. Ticks that arrive while a read is still pending are
 * dropped through the _busy flag. Each read sets the kit flags, whose setters recompute HasError,
 * then reconciles each list against that kit's LastErrors. Dispose ends the polling by disposing
 * the timer subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using NLog;
using ElbeBex.UrbNet;

namespace ElbeBex.Rcu
{
    public class MarkerErrorsViewModel : Screen, IDisposable
    {
        private readonly IMarkerDriver _marker;
        private readonly IDisposable _timer;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private bool _busy;
        private bool _isKit1Error;
        private bool _isKit2Error;
        private bool _hasError;

        /// <summary>
        /// Starts no polling. In the designer it puts one sample entry in each list so the view has
        /// something to render.
        /// </summary>
        public MarkerErrorsViewModel()
        {
            Kit1Errors = new BindableCollection<string>();
            Kit2Errors = new BindableCollection<string>();

            if (Execute.InDesignMode)
            {
                Kit1Errors.AddRange(new[] { "sdjsijdbfsbf", });
                Kit2Errors.AddRange(new[] { "sdjsijdbfsbf", });
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor so both lists exist before the first tick can
        /// touch them.
        /// </summary>
        public MarkerErrorsViewModel(IMarkerDriver marker)
            : this()
        {
            _marker = marker;
            // Checks run at 1 s, 6 s, 11 s and so on. The tick at 6 s is skipped if the read
            // started at 1 s has not finished yet.
            _timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5))
                .Where(_ => !_busy)
                .Subscribe(
                    _ =>
                    {
                        Update();
                    });
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value.Equals(_hasError)) return;
                _hasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }

        public bool IsKit1Error
        {
            get { return _isKit1Error; }
            set
            {
                if (value.Equals(_isKit1Error)) 
                    return;
                _isKit1Error = value;
                // Recomputed from both fields, so clearing kit 1 leaves HasError true while kit 2
                // is still in error.
                HasError = _isKit1Error || _isKit2Error;
                NotifyOfPropertyChange(() => IsKit1Error);
                
            }
        }

        public bool IsKit2Error
        {
            get { return _isKit2Error; }
            set
            {
                if (value.Equals(_isKit2Error)) 
                    return;
                _isKit2Error = value;
                HasError = _isKit1Error || _isKit2Error;
                NotifyOfPropertyChange(() => IsKit2Error);
            }
        }




        public BindableCollection<string> Kit1Errors { get; private set; }
        public BindableCollection<string> Kit2Errors { get; private set; }


        /// <summary>
        /// Runs as async void, so the catch is what keeps driver or list exceptions from escaping.
        /// Values applied before a failure are kept, and the failure is only logged.
        /// </summary>
        private async void Update()
        {
            _busy = true;
            try
            {
                var s = await _marker.GetErrorState();
                IsKit1Error = s.Kit1.IsError;
                IsKit2Error = s.Kit2.IsError;

                CheckExist(Kit1Errors, s.Kit1);
                CheckExist(Kit2Errors, s.Kit2);
                
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при чтении причины аварии маркера");
            }
            finally
            {
                // Reset in finally so a failed read does not block every later tick at the filter.
                _busy = false;
            }
        }

        /// <summary>
        /// Diffs the list instead of rebuilding it, so bound views only see the items that changed.
        /// Example: list [A, B] with LastErrors [B, C] removes A and then appends C, giving [B, C].
        /// A kit that is not in error empties the list whatever LastErrors holds.
        /// </summary>
        private static void CheckExist(BindableCollection<string> coll, MarkerKitErrorInfo kit1)
        {
            if (!kit1.IsError)
            {
                coll.Clear();
                return;
            }

            var toRemove = coll
                .Where(old => !kit1.LastErrors.Contains(old))
                .ToArray();
            if (toRemove.Length > 0)
            {
                coll.RemoveRange(toRemove);
            }

            var toAdd = kit1.LastErrors
                .Where(s => !coll.Contains(s))
                .ToArray();
            if (toAdd.Length > 0)
            {
                coll.AddRange(toAdd);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
