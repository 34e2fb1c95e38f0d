/*
 * Shows and edits the ILS output selector settings read from the MDS service, polling them through
 * a sampler built with a one-second period. Each valid sample is pushed into four child controls:
 * two combo boxes and two sliders. Any change in a control raises a write request. The write
 * re-reads the current settings, lets each control write its own field into them, and sends the
 * result back. Two flags tie polling and writing together: _isInProgress suppresses sampled
 * updates during a write, and _requestNotComplete lets only one write run at a time. The widget is
 * visible only when the connected block is ILS, and while it is hidden the poll yields null, which
 * is ignored.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

// ReSharper disable once CheckNamespace
namespace ElbeBex.Mds
{
    public sealed class IlsOutputSelectorViewModel : WidgetWithBlockTypeUpdateViewModel
    {
        private readonly IMds _mds;
        private readonly TimeSpan _period = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Every control's change event is funnelled into this subject, and each emission starts a
        /// background write.
        /// </summary>
        private readonly Subject<Unit> _writeRequested = new Subject<Unit>();
        /// <summary>
        /// Starts as a fresh instance built from svc, used to seed the controls, and is replaced by
        /// each valid sample; the write path re-reads from the device instead of using it.
        /// </summary>
        private BIlsOutputSelector _writeValue;
        /// <summary>
        /// 0 means idle and 1 means a write is in flight; it is only changed through Interlocked so
        /// that concurrent requests cannot both claim it.
        /// </summary>
        private int _requestNotComplete;

        /// <summary>
        /// While true, sampled values are dropped so polling cannot overwrite the controls during a
        /// write.
        /// </summary>
        private bool _isInProgress;

        public IlsOutputSelectorViewModel(IMds mds, IUddbNetService svc)
        {
            _mds = mds;
            Width = 4;

            var sampler = new CallbackSampler<BIlsOutputSelector>(_period, _period, Update);
            // The sampler is disposed when the view model's Cancel token is cancelled.
            Cancel.Register(() => { sampler?.Dispose(); });

            sampler.Where(_ => !_isInProgress).Subscribe(OnUpdate, Cancel);

            DisplayName = "Входные дискретные сигналы ILS";

            _writeValue = new BIlsOutputSelector(svc);
            // Each bitfield key/value pair becomes one item, with Key stored in Tag as the value
            // to write and Value as the shown text.
            var inputSelection = InstanceAdapter.GetBitfieldKeyValue(_writeValue.InputSelectionGetInstance())
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = a.Value,
                    Tag = a.Key
                });
            // The getter casts the enum to int to pick the selected item, and the setter casts the
            // chosen int back to EInputSelectionEnum.
            var input = new ComboBoxViewModel<BIlsOutputSelector>(_ => "Выбор входа",
                a => (int) a.InputSelection,
                (inp, a) => a.InputSelection = (EInputSelectionEnum) inp);
            input.Items.AddRange(inputSelection);
            input.OnSelected.Select(_ => Unit.Default).Subscribe(_writeRequested, Cancel);
            ActivateItem(input);

            var kitOutput = InstanceAdapter.GetBitfieldKeyValue(_writeValue.KitGetInstance())
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = a.Value,
                    Tag = a.Key
                });

            var kit = new ComboBoxViewModel<BIlsOutputSelector>(a => a.KitItemProxyType().Title,
                a => (int) a.Kit,
                (val, src) => src.Kit = (EKitOutputEnum) val);
            kit.Items.AddRange(kitOutput);
            kit.OnSelected.Select(_ => Unit.Default).Subscribe(_writeRequested, Cancel);
            ActivateItem(kit);


            // Switch on maps to ForStation and off maps to ForIls.
            var control = new SliderViewModel<BIlsOutputSelector>(a => a.ControlItemProxyType().Title,
                a => a.Control == EControlEnum.ForStation,
                (val, src) =>
                    src.Control = val ? EControlEnum.ForStation : EControlEnum.ForIls);
            control.OnSwitchChanged.Select(_ => Unit.Default).Subscribe(_writeRequested, Cancel);
            ActivateItem(control);

            // Switch on maps to Ban and off maps to Skip.
            var pcBan = new SliderViewModel<BIlsOutputSelector>(a => a.PcBanItemProxyType().Title,
                a => a.PcBan == EPkBanEnum.Ban,
                (val, a) => a.PcBan = val ? EPkBanEnum.Ban : EPkBanEnum.Skip);
            pcBan.OnSwitchChanged.Select(_ => Unit.Default).Subscribe(_writeRequested, Cancel);
            ActivateItem(pcBan);

            // Seeds every control from the initial instance so that they show values before the
            // first sample arrives.
            foreach (var ddm in base.Items.Cast<IUpdatable<BIlsOutputSelector>>())
            {
                ddm.Update(_writeValue);
            }

            // Because WriteChangesAsync is async void, the started task ends at its first await.
            // Requests that arrive while a write is running are dropped by the guard in that
            // method, not queued.
            _writeRequested.Subscribe(_ => { Task.Factory.StartNew(WriteChangesAsync, TaskCreationOptions.LongRunning); }
                , () => { });
        }

        private async void WriteChangesAsync()
        {
            // The flag is set to 1 only if it was 0; a non-zero old value means another write owns
            // it, so this request returns without doing anything.
            if (Interlocked.CompareExchange(ref _requestNotComplete, 1, 0) != 0)
                return;
            SetInProgress(true);
            try
            {
                // Fetching fresh values keeps fields that no control covers at their device state,
                // and each control then overwrites only its own field.
                var values = await _mds.GetIlsOutputSelector().ConfigureAwait(false);
                foreach (var updatable in Items.Select(a => a as IUpdatable<BIlsOutputSelector>).IgnoreNulls())
                {
                    updatable.WriteChanges(values);
                }

                // The setter copies the fetched-and-edited instance into the object that
                // SetIlsOutputSelector supplies.
                await _mds.SetIlsOutputSelector(a => a.GetInstance().copyFrom(values.GetInstance()))
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Any failure in the read or the write is shown in a dialog; without this catch
                // the exception would escape the async void method.
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при управлении", e);
            }
            finally
            {
                // Releasing the flag in finally means a failed write does not block later
                // requests.
                Interlocked.Exchange(ref _requestNotComplete, 0);
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool value)
        {
            _isInProgress = value;
            // All controls are disabled for the duration of a write and re-enabled afterwards.
            foreach (var ddm in base.Items.Cast<ICanDisable>())
            {
                ddm.IsEnabled = !value;
            }
        }

        private void OnUpdate(Sample<BIlsOutputSelector> sample)
        {
            // Error samples and null values, which are returned while the widget is hidden, leave
            // the controls showing their last values.
            if (sample.IsError || sample.Value == null)
                return;
            _writeValue = sample.Value;
            foreach (var ddm in base.Items.Cast<IUpdatable<BIlsOutputSelector>>().IgnoreNulls())
            {
                ddm.Update(sample.Value);
            }
        }

        private Task<BIlsOutputSelector> Update()
        {
            // When hidden, it returns null without calling the device, and OnUpdate discards that
            // null.
            if (!IsVisible)
                return Task.FromResult<BIlsOutputSelector>(null);
            return _mds.GetIlsOutputSelector();
        }

        protected override void IsForThisBlock(EConnectedBlocksEnum value)
        {
            IsVisible = value == EConnectedBlocksEnum.ILS;
        }
    }
}
