/*
 * Runs the chosen scripts one after another on the connected device and shows their progress.
 * Update keeps only scripts that are both selected and available. RunScripts points the
 * oscilloscope widget at the save folder and starts PlayAllScripts with a token linked to the
 * page's own Cancel. PlayAllScripts powers the device on when a host block is connected, resets
 * the scripts and runs them in list order, and writes messages into the info log. It calls
 * PowerOff on every exit. While a script runs, IsInProgress makes the page push any other
 * selection back to the running script.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds.Wizard
{
    public class ProgressPageViewModel : PageBaseViewModel
    {
        private readonly IAscd _driver;
        private readonly ScriptListViewModel _list;
        private readonly ScriptInfoViewModel _info;
        private IScriptViewModel _lastScript;
        private bool _isInProgress;
        /// <summary>
        /// Kept as a field so RunScripts can hand it the save folder; it is also one of the two
        /// widgets of the info view.
        /// </summary>
        private readonly OscilloscopeDetailViewModel _oscilDetailViewModel;

        // -------------------------- PROPERTIES --------------------------

        #region IsInProgress
        public bool IsInProgress
        {
            get => _isInProgress;
            set
            {
                if (value == _isInProgress) return;
                _isInProgress = value;
                NotifyOfPropertyChange(() => IsInProgress);
            }
        }
        #endregion

        // -------------------------- CONSTRUCTORS --------------------------

        public ProgressPageViewModel(IAscd driver)
        {
            _list = new ScriptListViewModel { ViewContext = "Progress" };
            _oscilDetailViewModel = new OscilloscopeDetailViewModel();
            _info = new ScriptInfoViewModel(new IScriptDetailViewModel[] { _oscilDetailViewModel, new GeneratorDetailViewModel() });
            ActivateItem(_list);
            ActivateItem(_info);
            _driver = driver;
            DisplayName = "Список тестов";
            _list.OnSelectionChanged
                .Do(a => { IsViewInfo = a != null; })
                .Where(a => a != null)
                .Subscribe(a =>
                {
                    // Selecting the current script again does nothing. During a run any other
                    // selection is pushed back to the running script; otherwise it becomes the
                    // shown script.
                    if (Equals(a, _lastScript)) return;
                    if (IsInProgress)
                    {
                        _list.SelectedScript = _lastScript;
                    }
                    else
                    {
                        _lastScript = a;
                        _info.Update(a);
                    }
                }, Cancel);
            IsViewInfo = false;
        }

        // -------------------------- METHODS --------------------------

        public override Task RunScripts(CancellationToken cancel)
        {
            _oscilDetailViewModel.InitDirectory(SaveDirectory);
            // The linked token is cancelled by either the page's Cancel or the caller's token.
            return PlayAllScripts(CancellationTokenSource.CreateLinkedTokenSource(Cancel, cancel).Token);
        }

        public override async Task<bool> Init(CancellationToken cancelToken)
        {
            // When the init token is cancelled, the device power is switched off, and any failure
            // doing so is ignored.
            cancelToken.Register(async () =>
            {
                try
                {
                    await _driver.Driver.Power(ESwitchEnum.Off);
                }
                catch (Exception)
                {
                }
            });
            return await base.Init(cancelToken);
        }

        private async Task PlayAllScripts(CancellationToken cancel)
        {
            try
            {
                // When the driver is not connected nothing runs, yet the finally block below still
                // calls PowerOff.
                if (_driver.Connection.Value == ConnectionState.Connected)
                {
                    switch (_driver.BlocksConnected.Value)
                    {
                        // Without a host block nothing runs either.
                        case EConnectedBlocksEnum.None:
                        case EConnectedBlocksEnum.Measurable:
                        case EConnectedBlocksEnum.Failed:
                            return;
                        case EConnectedBlocksEnum.Host:
                        case EConnectedBlocksEnum.HostAndMeasurable:
                            await MdsHelper.PowerOn(_driver.Driver, (message, progress) => _info.LogViewer.AddMessage(message, StateEnum.None));
                            break;
                        default:
                            // Any other value of the enum raises ArgumentOutOfRangeException,
                            // which propagates after PowerOff.
                            throw new ArgumentOutOfRangeException();
                    }
                    // ReSharper disable once EmptyGeneralCatchClause
                    try { _list.Items.ForEach(a => { a.Reset(); }); } catch (Exception) { }
                    // Resets happen before this loop and stop at the first Reset that throws.
                    // Cancellation is checked only between scripts; a running script receives the
                    // token itself.
                    foreach (var script in _list.Items)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            IsInProgress = false;
                            return;
                        }
                        try
                        {
                            // Selecting before IsInProgress becomes true matters, because the
                            // selection handler in the constructor reverts any selection made
                            // while IsInProgress is true.
                            _list.SelectedScript = script;
                            IsInProgress = true;
                            await script.RunScript(cancel, (message, progress) => { _info.LogViewer.AddMessage(message, StateEnum.None); });
                            // The info view is refreshed after the run, so the widgets reflect the
                            // finished script.
                            _info.Update(script);
                        }
                        catch (Exception ex)
                        {
                            // A failing script shows an error dialog, and the loop moves on to the
                            // next script.
                            IoC.Get<IWindowManager>().ShowError("Ошибка", $"Ошибка при выполнении скрипта {script}", ex);
                        }
                        finally
                        {
                            IsInProgress = false;
                        }
                    }
                }
            }
            finally
            {
                IsInProgress = false;
                // PowerOff runs on every exit path, including early returns, cancellation and
                // exceptions, and writes its messages to the same log.
                await MdsHelper.PowerOff(_driver.Driver, (message, progress) => _info.LogViewer.AddMessage(message, StateEnum.None));
            }


        }

        // -------------------------- PROPERTIES --------------------------

        #region List
        /// <summary>
        /// Получает модель представления списка сценариев тестирования
        /// </summary>
        /// <returns>модель представления списка сценариев тестирования</returns>
        public override ScriptListViewModel List => _list;
        #endregion

        #region Info
        /// <summary>
        /// Получает модель представления, показывающего дополнительные описания теста
        /// </summary>
        /// <returns>модель представления, показывающего дополнительные описания теста</returns>
        public override ScriptInfoViewModel Info => _info;
        #endregion

        // -------------------------- METHODS --------------------------

        public override void Update(System.Collections.Generic.IEnumerable<IScriptViewModel> scripts)
        {

            // An empty result hides the info area; a non-empty one leaves IsViewInfo as it was.
            _list.Update(scripts.Where(a => a.IsSelected && a.IsAvailable));
            if (_list.Items.Any() == false)
            {
                IsViewInfo = false;
            }
        }
    }
}
