/*
 * Base for screens that compose ARINC word sends. It builds the shared controls (cyclic-send
 * switch, recipient, output channel, kit number, input selection, statistics reset) and then the
 * subclass's word screens, all as child items. Choices of send type, channel and recipient are
 * pushed to every child that implements the matching IUpdatable, and the defaults are pushed once
 * after all children are activated. Kit and input-selection choices feed _writeVorRequested, which
 * starts WriteSelectorValueAsync. That method reads the selector from the driver, lets each
 * IUpdatable<T> child write into it, and sends it back. At construction the selector is read once
 * in the background to fill the kit and input controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public abstract class BaseWordSetToSendViewModel<T> : ControlsGroupViewModel
    {
        private readonly IMds _driver;
        /// <summary>
        /// Holds 1 while a selector write runs and 0 otherwise. It is switched with Interlocked, so
        /// overlapping requests are dropped, not queued.
        /// </summary>
        private int _vorRequestNotComplete;
        /// <summary>
        /// Each emission, whether from a kit or an input-selection choice, starts one background
        /// write attempt.
        /// </summary>
        private readonly Subject<Unit> _writeVorRequested = new Subject<Unit>();

        private readonly ComboBoxViewModel<T> _kit;
        private readonly ComboBoxViewModel<T> _inputSel;
        private readonly SwitchButtonViewModel _resetStat;

        private bool _internalChange;

        /// <summary>
        /// Subclasses map the kit number and the input selection to and from the matching fields of
        /// their selector type T.
        /// </summary>
        protected abstract Func<T, int> KitGetter { get; }
        protected abstract Action<int, T> KitSetter { get; }
        protected abstract Func<T, int> InputSelectionGetter { get; }
        protected abstract Action<int, T> InputSelectionSetter { get; }

        /// <summary>
        /// The returned screens are activated after the shared controls. Those that implement the
        /// IUpdatable interfaces receive send type, channel, recipient and selector writes.
        /// </summary>
        protected abstract IEnumerable<IScreen> GetWords(IMds driver, iDeviceLibrary lib);
        protected abstract Task<T> GetOutputSelector(IMds driver);
        protected abstract Task SetOutputSelector(IMds driver, T selector);

        protected BaseWordSetToSendViewModel(IMds driver, iDeviceLibrary lib)
        {
            _driver = driver;

            // Switch on maps to Period and off maps to Once.
            var oneTwo = new SliderViewModel<EArincTypeSendEnum>(
                _ => "Циклическая отправка",
                a => a == EArincTypeSendEnum.Period);

            oneTwo.OnSwitchChanged.Subscribe(
                a => Update(a ? EArincTypeSendEnum.Period : EArincTypeSendEnum.Once));

            // Recipient items come from the source-ID bitfield of word 024.
            var lineSourceItems = InstanceAdapter.GetBitfieldKeyValue(new BArincWord024(lib).SourceIDGetInstance())
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            var sourceList = new ComboBoxViewModel<ESourceIDEnum>(
                _ => "Получатель:",
                a => (int) a);

            sourceList.Items.AddRange(lineSourceItems);
            // If Pu is not in the list, FirstOrDefault leaves the box with no selection.
            sourceList.SelectedItem = sourceList.Items.FirstOrDefault(a => (ESourceIDEnum) a.Tag == ESourceIDEnum.Pu);
            sourceList.OnSelected.Subscribe(a => Update((ESourceIDEnum) a.Tag));

            var channelItems = InstanceAdapter.GetEnumKeyValue(new SArincWordSendParam(lib).ChannelGetInstance())
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            var devChannel = new ComboBoxViewModel<EArincChannelEnum>(
                _ => "Выход:",
                a => (int) a);

            devChannel.Items.AddRange(channelItems);
            devChannel.SelectedItem = devChannel.Items.FirstOrDefault(a => (EArincChannelEnum) a.Tag == EArincChannelEnum.ARINC_Out1);
            devChannel.OnSelected.Subscribe(a => Update((EArincChannelEnum) a.Tag));

            var vor = new BVorOutputSelector(lib); 


            var lineKitItems = InstanceAdapter.GetBitfieldKeyValue(vor.KitGetInstance())
                .Select(a => new ComboBoxItemViewModel {DisplayName = a.Value, Tag = a.Key});

            _kit = new ComboBoxViewModel<T>(
                _ => "№ комплекта:",
                a => KitGetter(a),
                (k, a) => KitSetter(k, a));

            // Kit items are sorted by their numeric tag; input-selection items keep the order the
            // adapter returns.
            _kit.Items.AddRange(lineKitItems.OrderBy(a => (int) a.Tag));

            // Kit and input selection both feed the same subject, so either choice triggers the
            // same full write.
            _kit.OnSelected.Select(_ => Unit.Default).Subscribe(_writeVorRequested);

            var lineInputSelItems = InstanceAdapter.GetBitfieldKeyValue(vor.InputSelectionGetInstance())
                .Select(a => new ComboBoxItemViewModel {DisplayName = a.Value, Tag = a.Key});

            _inputSel = new ComboBoxViewModel<T>(
                _ => "Выбор входа",
                a => InputSelectionGetter(a),
                (inp, a) => InputSelectionSetter(inp, a));

            _inputSel.Items.AddRange(lineInputSelItems);

            _inputSel.OnSelected.Select(_ => Unit.Default).Subscribe(_writeVorRequested);

            _resetStat = new SwitchButtonViewModel {DisplayName = "Статистика слов"};
            _resetStat.Button.DisplayName = "Сброс";
            _resetStat.Button.OnClick.Select(_ => Unit.Default).Subscribe(_ =>
            {
                // ResetStatAsync is async void, so the started task ends at its first await.
                // Errors are handled inside the method, not through this task.
                Task.Factory.StartNew(ResetStatAsync, TaskCreationOptions.LongRunning);
            });

            ActivateItem(oneTwo);
            ActivateItem(sourceList);
            ActivateItem(devChannel);
            ActivateItem(_kit);
            ActivateItem(_inputSel);
            ActivateItem(_resetStat);

            // Word screens follow the six shared controls in Items, so the update loops below
            // reach all of them.
            foreach (var screen in GetWords(_driver, lib))
                ActivateItem(screen);

            // Defaults are pushed only after every child is activated, so each child receives
            // them. They match the items preselected above.
            Update(EArincTypeSendEnum.Once);
            Update(EArincChannelEnum.ARINC_Out1);
            Update(ESourceIDEnum.Pu);

            // The initial selector read runs in the background and nothing awaits it. A failure is
            // shown in an error dialog and leaves the kit and input boxes unfilled.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var result = await GetOutputSelector(_driver).ConfigureAwait(false);
                    _kit.Update(result);
                    _inputSel.Update(result);
                }
                catch (Exception e)
                {
                    IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка чтения значений VOR", e);
                }
            });

            // Subject keeps no buffer, so any request emitted before this subscription starts no
            // write.
            _writeVorRequested.Subscribe(_ => Task.Factory.StartNew(WriteSelectorValueAsync, TaskCreationOptions.LongRunning));
        }

        private async void ResetStatAsync()
        {
            // The reset button stays disabled while the reset runs and is re-enabled in finally,
            // even after an error.
            _resetStat.IsEnabled = false;
            try
            {
                await _driver.ResetStatistics();
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка, при сбросе статистики", e);
            }
            finally
            {
                _resetStat.IsEnabled = true;
            }
        }

        private async void WriteSelectorValueAsync()
        {
            // Allows only one write at a time. A request that arrives during a write is dropped,
            // so that choice is sent only with a later request.
            if (Interlocked.CompareExchange(ref _vorRequestNotComplete, 1, 0) != 0)
            {
                return;
            }
            // Both selector boxes are locked during the write so the user cannot change the values
            // being sent.
            _kit.IsEnabled = false;
            _inputSel.IsEnabled = false;
            try
            {
                if (_internalChange)
                {
                    return;
                }  
                // Read-modify-write: fetching the current selector keeps the device's values for
                // fields no child writes. Then every child implementing IUpdatable<T> writes its
                // value into it.
                var vor = await GetOutputSelector(_driver).ConfigureAwait(false);
                foreach (var updatable in Items.Select(a => a as IUpdatable<T>).IgnoreNulls())
                {
                    updatable.WriteChanges(vor);
                }
                await SetOutputSelector(_driver, vor).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при управлении", e);
            }
            finally
            {
                // The flag is cleared in finally, so a failed write does not block later writes.
                Interlocked.Exchange(ref _vorRequestNotComplete, 0);
                _kit.IsEnabled = true;
                _inputSel.IsEnabled = true;
            }
        }

        public void Update(EArincTypeSendEnum value)
        {
            // The as-cast yields null for children of other types, and IgnoreNulls skips them.
            foreach (var updatable in Items.Select(a => a as IUpdatable<EArincTypeSendEnum>).IgnoreNulls())
            {
                updatable.Update(value);
            }
        }

        public void Update(EArincChannelEnum value)
        {
            foreach (var updatable in Items.Select(a => a as IUpdatable<EArincChannelEnum>).IgnoreNulls())
            {
                updatable.Update(value);
            }
        }

        public void Update(ESourceIDEnum value)
        {
            foreach (var updatable in Items.Select(a => a as IUpdatable<ESourceIDEnum>).IgnoreNulls())
            {
                updatable.Update(value);
            }
        }
    }
}
