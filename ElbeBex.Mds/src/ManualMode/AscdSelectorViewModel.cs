/*
 * Lets the user pick a destination source ID, an ARINC output channel and common or cyclic
 * sending, and reset statistics. The constructor fills both combo boxes from the device library's
 * field descriptions and starts them at NorthRoute and Arinc1. Init then links each control to an
 * event passed upward with Buble, except the reset button, which calls the driver. Init must run
 * once after construction, and its subscriptions end when the cancellation token fires. The three
 * small event classes each carry one chosen value.
 */
#region using

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.View;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class ArincChannelChangeEvent
    {
        public ArincChannelChangeEvent(EArincChannelEnum arincChannel)
        {
            ArincChannel = arincChannel;
        }

        public EArincChannelEnum ArincChannel { get; }
    }

    public class AscdSelectorViewModel :
        ControlsGroupViewModel, IEventHanlde<SendTypeChangedEvent>
    {
        private readonly IWindowManager _windowManager;
        private readonly ComboBoxViewModel<ESourceIDEnum> _destination;
        private readonly ComboBoxViewModel<EArincChannelEnum> _output;

        public AscdSelectorViewModel(IWindowManager windowManager, iDeviceLibrary lib)
        {
            DisplayName = "АСКД";
            _windowManager = windowManager;
            // Each item shows a field value's text and keeps its key in Tag, which the selection
            // handler later casts back to ESourceIDEnum.
            var destItems = new BArincWord024(lib).SourceIDGetInstance()
                .GetBitfieldKeyValue()
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
            _destination = new ComboBoxViewModel<ESourceIDEnum>(
                _ => "Получатель",
                a => (int) a);
            // Items are added before the default is chosen; if no item carries the NorthRoute key,
            // FirstOrDefault leaves the selection null.
            _destination.Items.AddRange(destItems);
            // Изначальное значение
            _destination.SelectedItem = _destination.Items
                .FirstOrDefault(a => (ESourceIDEnum) a.Tag == ESourceIDEnum.NorthRoute);

            var outItems = new SArincWordSendParam(lib).ChannelGetInstance()
                .GetEnumKeyValue()
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });
            _output = new ComboBoxViewModel<EArincChannelEnum>(
                _ => "Выход",
                a => (int) a);
            _output.Items.AddRange(outItems);

            // Изначальное значение
            _output.SelectedItem = _output.Items
                .FirstOrDefault(a => (EArincChannelEnum) a.Tag == EArincChannelEnum.Arinc1);

            ActivateItem(_destination);
            ActivateItem(_output);

            _destination.Update(ESourceIDEnum.NorthRoute);
            _output.Update(EArincChannelEnum.Arinc1);

            ResetStat = new SwitchButtonViewModel
            {
                DisplayName = "Cтатитистика",
                Button = { DisplayName = "Сброс" },
                Parent = this
            };

            // The slider counts as on only for Cyclic and starts at Common, so cyclic sending is
            // off until the user turns it on.
            CyclicSending = new SliderViewModel<EArincTypeSendEnum>(a => "Циклическая", 
                a => a == EArincTypeSendEnum.Cyclic)
            {
                Parent = this
            };
            CyclicSending.Update(EArincTypeSendEnum.Common);
        }

        public SliderViewModel<EArincTypeSendEnum> CyclicSending { get; }
        public SwitchButtonViewModel ResetStat { get; }

        /// <summary>
        /// Selection changes are not sent to the driver here; they are raised as events for a
        /// parent to act on.
        /// </summary>
        public void Init(Net.Services.Mds.IAscd driver, CancellationToken cancel)
        {
            _destination.OnSelected.Subscribe(a => this.Buble(new SourceIdChangeEvent((ESourceIDEnum) a.Tag)), cancel);
            _output.OnSelected.Subscribe(a => this.Buble(new ArincChannelChangeEvent((EArincChannelEnum) a.Tag)), cancel);
            CyclicSending.OnSwitchChanged.Subscribe(a => this.Buble(new CommonSendingTypeChangeEvent(a ? EArincTypeSendEnum.Cyclic : EArincTypeSendEnum.Common)), cancel);
            ResetStat.Button.OnClick.Select(_ => Unit.Default)
                .Subscribe(_ =>
                {
                    // The reset runs on a long-running task whose result is discarded;
                    // ResetStatAsync reports its own errors.
                    Task.Factory.StartNew(() => ResetStatAsync(driver), TaskCreationOptions.LongRunning);
                }, cancel);
        }

        /// <summary>
        /// The button is disabled while the driver call is pending and re-enabled in finally,
        /// whether the reset succeeds or fails; a failure is shown through the window manager
        /// instead of propagating.
        /// </summary>
        private async void ResetStatAsync(Net.Services.Mds.IAscd driver)
        {
            ResetStat.Button.IsEnabled = false;
            try
            {
                await driver.Driver.ResetStatistics();
            }
            catch (Exception ex)
            {
                _windowManager.ShowError("Ошибка", "Ошибка, при сбросе статистики", ex);
            }
            finally
            {
                ResetStat.Button.IsEnabled = true;
            }            
        }

        /// <summary>
        /// Only a switch back to Common is copied to the slider; a Cyclic notification is ignored,
        /// so this handler never turns cyclic sending on.
        /// </summary>
        public void Hanlde(SendTypeChangedEvent message)
        {
            if(message.SendType == EArincTypeSendEnum.Common)
                CyclicSending.Update(message.SendType);
        }
    }

    public class CommonSendingTypeChangeEvent
    {
        public CommonSendingTypeChangeEvent(EArincTypeSendEnum typeSend)
        {
            TypeSend = typeSend;
        }

        public EArincTypeSendEnum TypeSend { get; }
    }

    public class SourceIdChangeEvent
    {
        public SourceIdChangeEvent(ESourceIDEnum sourceId)
        {
            SourceId = sourceId;
        }

        public ESourceIDEnum SourceId { get; }
    }
}
