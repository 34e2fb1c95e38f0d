/*
 * Hosts an output group and an input group for self-control. At construction it pushes an
 * STestResults built from svc into every updatable child, then sets every ICanUnknown child to
 * unknown. A StartSelfControlEvent starts a background run of _mds.SelfControl, and the run's
 * results go to the children. A failed run shows an error dialog. Either way,
 * SelfControlCompleteEvent is then tunneled down.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class SelfControlViewModel : WidgetViewModel, IEventHanlde<StartSelfControlEvent>
    {
        private readonly IMds _mds;

        public SelfControlViewModel(IMds mds, IUddbNetService svc)
        {
            DisplayName = "Самоконтроль";
            Width = 6;
            _mds = mds;
            ActivateItem(new SelfControlOutputViewModel());
            ActivateItem(new SelfControlInputViewModel());
            var result = new STestResults(svc);
            // Update runs first so that titles are set. The SetToUnknown loop then replaces the
            // displayed values until a real run completes.
            foreach (var item in Items.Select(a => a as IUpdatable<STestResults>).IgnoreNulls())
            {
                item.Update(result);
            }
            foreach (var item in Items.Select(a => a as ICanUnknown).IgnoreNulls())
            {
                item.SetToUnknown();
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            UpdatePanelTemaplte(WidgetPanelType.StackPanelHorizontal);
        }

        private void Update(STestResults value)
        {
            foreach (var item in Items.Select(a => a as IUpdatable<STestResults>).IgnoreNulls())
            {
                item.Update(value);
            }
        }

        /// <summary>
        /// StartNew with an async lambda returns before the awaited call finishes, so the handler
        /// never blocks. All exceptions are caught inside the lambda.
        /// </summary>
        public void Hanlde(StartSelfControlEvent message) => Task.Factory
            .StartNew(async () =>
                {
                    try
                    {
                        var value = await  _mds.SelfControl(null, 10000);
                        Update(value);
                    }
                    catch (Exception e)
                    {
                        var windowsManager = IoC.Get<IWindowManager>();
                        windowsManager.ShowError("Ошибка", "Ошибка, при выполнении самоконтроля", e);
                    }
                    finally
                    {
                        // Runs on success and on failure, so the input group's start button is
                        // always re-enabled.
                        this.Tunnel(new SelfControlCompleteEvent());
                    }
                },
                TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Empty marker event that the input group bubbles up to request a run.
    /// </summary>
    public class StartSelfControlEvent
    {
    }

    /// <summary>
    /// Empty marker event tunneled down after every run.
    /// </summary>
    public class SelfControlCompleteEvent
    {
    }
}
