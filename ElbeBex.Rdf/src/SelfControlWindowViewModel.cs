/*
 * Drives an antenna self-test through the driver and shows the outcome. Start launches Run on a
 * long-running task; Run asks the driver for the antenna type, builds the matching antenna view
 * model, resets it, starts the self-control, polls once a second until a result is ready or the
 * window closes, and applies the result. Failures become error dialogs, and the finally block
 * restores the busy, start and close flags whatever happened.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rdf
{
    public class SelfControlWindowViewModel: Screen
    {
        private readonly IRdfDriver _driver;
        private bool _isBusy;
        /// <summary>
        /// Set by OnDeactivate when the window closes; read by the polling loop in Run and reset in
        /// its finally block.
        /// </summary>
        private bool _cancel;
        private bool _canClose;
        private bool _showSuccess;
        private bool _showError;
        private bool _canStart;
        private string _resultTitle;
        private string _resultText;
        private RdfAntennViewModelBase _antenna;
        private AntennTypeEnum _antennType;
        private bool _isVisible;
        /// <summary>
        /// 0 when idle and 1 while Run executes; swapped atomically, so a second Start during a run
        /// returns at once.
        /// </summary>
        private int _running;

        public SelfControlWindowViewModel(IRdfDriver driver)
        {
            _driver = driver;
            IsBusy = false;
            CanStart = true;
            _cancel = false;
            IsVisible = true;
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(()=>IsVisible);
            }
        }
        /// <summary>
        /// Replaces Antenna with a fresh view model for Ecp5ant or Ecp9ant; any other type throws,
        /// which Run's general catch turns into an error dialog.
        /// </summary>
        private void UpdateAntennView()
        {
            switch (_antennType)
            {
                case AntennTypeEnum.Ecp5ant:
                    Antenna = new RdfAntenn5ViewModel();
                    break;
                case AntennTypeEnum.Ecp9ant:
                    Antenna = new RdfAntenn9ViewModel();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public AntennTypeEnum AntennType
        {
            get { return _antennType; }
            set
            {
                if (value == _antennType) return;
                _antennType = value;
                NotifyOfPropertyChange(()=>AntennType);
            }
        }

        public RdfAntennViewModelBase Antenna
        {
            get { return _antenna; }
            private set
            {
                if (Equals(value, _antenna)) return;
                _antenna = value;
                NotifyOfPropertyChange(()=>Antenna);
            }
        }

        public bool CanStart
        {
            get { return _canStart; }
            set
            {
                if (value.Equals(_canStart)) return;
                _canStart = value;
                NotifyOfPropertyChange(()=>CanStart);
            }
        }

        public void Start()
        {
            Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        public async Task Run()
        {
            // Claims the run flag atomically; if it was already 1, another run is active and this
            // one leaves before the try, touching no flags.
            if(Interlocked.CompareExchange(ref _running, 1, 0) != 0) return;

            try
            {
                // Antenna is built before IsBusy is set, since the IsBusy setter writes through to
                // Antenna.
                AntennType = await _driver.GetAntennType();
                UpdateAntennView();

                IRdfSelfControlData state = null;

                IsBusy = true;
                CanClose = false;
                CanStart = false;

                Antenna.SetAllToUnknown();
                ShowError = ShowSuccess= false;

                await _driver.RunSelfControl();

                // Polls once a second; Thread.Sleep blocks the executing thread rather than
                // yielding, and closing the window sets _cancel and ends the loop.
                while (!_cancel)
                {
                    state = await _driver.GetSelfControlState();
                    if(state.IsSelfControlResultReady)
                        break;
                    Thread.Sleep(TimeSpan.FromMilliseconds(1000));
                }
                UpdateState(state);
            }
            catch (FailException e)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка запуска", "Режим работы устройства не позволяет запустить самодиагостику", e);
                return;
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка запуска", "Ошибка запуска режима самоконтроля", e);
                return;
            }
            finally
            {
                // Runs on success and after the returns in both catch blocks, so the window
                // becomes usable again and Start can be pressed.
                _cancel = false;

                CanClose = true;
                IsBusy = false;
                CanStart = true;
                Interlocked.Exchange(ref _running, 0);
            }
        }
        /// <summary>
        /// AntennType is updated from the result, but Antenna is not rebuilt here and stays the
        /// view model Run created. Exactly one of ShowError and ShowSuccess ends true.
        /// </summary>
        private void UpdateState(IRdfSelfControlData state)
        {
            AntennType = state.AntennType;
            Antenna?.Update(state);
            ShowError = state.HasErrors;
            ShowSuccess = !state.HasErrors;
            // The title carries today's date in the current culture's short date format.
            ResultTitle = string.Format("Результат ({0}):", DateTime.Now.ToShortDateString());
            ResultText = state.SolutionString;
        }

        public string ResultTitle
        {
            get { return _resultTitle; }
            set
            {
                if (value == _resultTitle) return;
                _resultTitle = value;
                NotifyOfPropertyChange(()=>ResultTitle);
            }
        }

        public string ResultText
        {
            get { return _resultText; }
            set
            {
                if (value == _resultText) return;
                _resultText = value;
                NotifyOfPropertyChange(()=>ResultText);
            }
        }

        public bool ShowSuccess
        {
            get { return _showSuccess; }
            set
            {
                if (value.Equals(_showSuccess)) return;
                _showSuccess = value;
                NotifyOfPropertyChange(()=>ShowSuccess);
            }
        }

        public bool ShowError
        {
            get { return _showError; }
            set
            {
                if (value.Equals(_showError)) return;
                _showError = value;
                NotifyOfPropertyChange(()=>ShowError);
            }
        }

        /// <summary>
        /// Antenna is null until the first Run; because _isBusy starts false, the constructor's
        /// IsBusy = false returns early and never reaches Antenna.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value.Equals(_isBusy)) return;
                _isBusy = value;
                Antenna.IsBusy = value;
                NotifyOfPropertyChange(()=>IsBusy);
            }
        }

        public bool CanClose
        {
            get { return _canClose; }
            set
            {
                if (value.Equals(_canClose)) return;
                _canClose = value;
                NotifyOfPropertyChange(()=>CanClose);
            }
        }

        /// <summary>
        /// Only a real close sets _cancel; deactivation without closing lets a running self-test
        /// keep polling.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
                _cancel = true;
            base.OnDeactivate(close);
        }
    }
}
