/*
 * Runs automatic configuration over a fixed set of grid cells one at a time and exposes the
 * settings and progress as notifying properties for a bound view. Start moves the run onto a
 * long-running task. InternalStart copies the current settings into one AutoConfigParams that
 * every cell shares, gives each cell up to MaxConfigAttempt tries, advances the progress counters
 * and collects the cells that never succeeded. Cancel signals the token passed to every AutoConfig
 * call, and the loop checks it between cells. The cells that failed are then listed together in
 * one error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class GroupLimitEditorViewModel<TRtt, TCfg> :Screen 
    {
        /// <summary>
        /// Snapshot taken once in the constructor; its Length becomes ProgressCount for each run.
        /// </summary>
        private readonly LimitGridCell<TRtt, TCfg>[] _groupEditCells;
        private bool _isInProgress;
        private CancellationTokenSource _cancel;
        private string _progressMessage;
        private int _progressIndex;
        private int _progressCount;
        /// <summary>
        /// These defaults, like the other settings, are read only when a run begins, so edits made
        /// during a run apply to the next one.
        /// </summary>
        private double _deltaMax = 10d;
        private double _deltaMin = 10d;
        private int _warnPercent =30;
        private bool _isControled = true;
        private uint _accumulateTimeMs =1000;
        /// <summary>
        /// Tries per cell before it is reported as failed.
        /// </summary>
        private const int MaxConfigAttempt = 3;

        public GroupLimitEditorViewModel(IEnumerable<LimitGridCell<TRtt, TCfg>> groupEditCells)
        {
            _groupEditCells = groupEditCells.ToArray();
            DisplayName = RS.GroupLimitEditorViewModel_GroupLimitEditorViewModel_DisplayName;
           
        }

        public void Start()
        {
           // Start returns at once and does not wait for the run to finish.
           Task.Factory.StartNew(InternalStart,TaskCreationOptions.LongRunning);
        }

        private async void InternalStart()
        {
            // One config object is built per run and shared by every cell; a 1000 ms
            // AccumulateTimeMs becomes a one-second TimeSpan, and rounding is fixed at one
            // decimal.
            var config=new AutoConfigParams
            {
                DeltaMin = DeltaMin,
                DeltaMax = DeltaMax,
                WarnPercent = WarnPercent,
                Controled = IsControled,
                AccumulateTime = TimeSpan.FromMilliseconds(AccumulateTimeMs),
                RoundingDecimals =1
            };
            // A new token source is made for every run. Cancel before the first Start finds no
            // source and does nothing.
            _cancel=new CancellationTokenSource();
            IsInProgress = true;
            ProgressCount=_groupEditCells.Length;

            // Holds only cells whose attempts all failed.
            var erorsCells=new List<LimitGridCell<TRtt, TCfg>>();
            foreach (var cell in _groupEditCells)
            {
                ProgressMessage = cell.DisplayName;

                // Trace: fail, fail, succeed ends with attept = 2 after the break, so the cell is
                // not recorded; three failures leave attept = 3 and the cell is recorded.
                var attept = 0;
                while (attept < MaxConfigAttempt)
                {
                    bool result;
                    try
                    {
                        // Any exception, including one raised by cancellation, counts as a failed
                        // attempt and the loop tries again.
                        result = await cell.AutoConfig(config, _cancel.Token);
                    }
                    catch (Exception)
                    {
                        result = false;
                    }
                    if (result)
                        break;
                    attept++;
                }
                if(attept >= MaxConfigAttempt)
                    erorsCells.Add(cell);

                // Cancellation is checked only after a cell's attempts end, so the current cell
                // finishes its tries first.
                if (_cancel.IsCancellationRequested)
                    break;

                // Counts finished cells; the cell during which cancellation was seen is not
                // counted.
                ProgressIndex++;
            }

            IsInProgress = false;
            // Reset so that the next run starts its progress from zero.
            ProgressIndex = 0;


            if (erorsCells.Count > 0)
            {
               var message=new StringBuilder();
                message.AppendLine(RS.GroupLimitEditorViewModel_InternalStart_ErrorMessage);
                foreach (var erorsCell in erorsCells)
                {
                    message.AppendLine($" - {erorsCell.DisplayName}");
                }


                // One dialog names every failed cell, one per line after a dash.
                IoC.Get<IWindowManager>().ShowError(RS.GroupLimitEditorViewModel_InternalStart_ErrorCaption,message.ToString());
            }


        }

        /// <summary>
        /// Each setter below returns early on an unchanged value, so a change notification is
        /// raised only on a real change.
        /// </summary>
        public uint AccumulateTimeMs
        {
            get { return _accumulateTimeMs; }
            set
            {
                if (value == _accumulateTimeMs) return;
                _accumulateTimeMs = value;
                NotifyOfPropertyChange(() => AccumulateTimeMs);
            }
        }

        public double DeltaMax
        {
            get { return _deltaMax; }
            set
            {
                if (value.Equals(_deltaMax)) return;
                _deltaMax = value;
                NotifyOfPropertyChange(() => DeltaMax);
            }
        }

        public int WarnPercent
        {
            get { return _warnPercent; }
            set
            {
                if (value == _warnPercent) return;
                _warnPercent = value;
                NotifyOfPropertyChange(() => WarnPercent);
            }
        }

        public double DeltaMin
        {
            get { return _deltaMin; }
            set
            {
                if (value.Equals(_deltaMin)) return;
                _deltaMin = value;
                NotifyOfPropertyChange(() => DeltaMin);
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                if (value == _progressMessage) return;
                _progressMessage = value;
                NotifyOfPropertyChange(() => ProgressMessage);
            }
        }

        public int ProgressIndex
        {
            get { return _progressIndex; }
            set
            {
                if (value == _progressIndex) return;
                _progressIndex = value;
                NotifyOfPropertyChange(() => ProgressIndex);
            }
        }

        public int ProgressCount
        {
            get { return _progressCount; }
            set
            {
                if (value == _progressCount) return;
                _progressCount = value;
                NotifyOfPropertyChange(() => ProgressCount);
            }
        }


        public bool IsControled
        {
            get { return _isControled; }
            set
            {
                if (value == _isControled) return;
                _isControled = value;
                NotifyOfPropertyChange(()=>IsControled);
            }
        }


        public bool IsInProgress
        {
            get { return _isInProgress; }
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }

        public void Close()
        {
           // Asks the Caliburn conductor to close this screen with a false dialog result.
           TryClose(false);
        }

        public void Cancel()
        {
            // Does nothing before the first run; Cancel(false) runs all registered callbacks even
            // if one throws.
            _cancel?.Cancel(false);
        }
    }
}
