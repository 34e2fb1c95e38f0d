/*
 * Edits the send parameters of a custom ARINC packet: send mode, period and output channel. Each
 * control is bound through getter and setter lambdas to SArincWordSendParam. Any change in the
 * three controls bubbles a SendParamChangedEvent up to the parent. Handling SendTypeChangedEvent
 * enables send mode and period only for periodic sending; the channel stays editable in both
 * modes.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class SendParamViewModel : ControlsGroupViewModel<SArincWordCustomPacket, SArincWordSendParam>, IEventHanlde<SendTypeChangedEvent>
    {
        private readonly ComboBoxViewModel<SArincWordSendParam> _paramSend;
        private readonly TextBoxViewModel<SArincWordSendParam> _paramPeriod;
        public SendParamViewModel(
            Func<SArincWordCustomPacket, string> title,
            Func<SArincWordCustomPacket, SArincWordSendParam> getter, 
            Action<SArincWordSendParam, SArincWordCustomPacket> setter,
            SArincWordSendParam currentParam) :
            base(title, getter, setter)
        {
            // CurrentValue must be set before the controls are built, because their item lists and
            // initial selections are read from it.
            CurrentValue = currentParam;

            _paramSend = new ComboBoxViewModel<SArincWordSendParam>(
                p => p.SendItemProxyType().Title,
                p => (int) p.Send,
                (sendTag, p) => p.Send = (ESendEnum) sendTag);

            var sendComboItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.SendGetInstance())
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            _paramSend.Items.AddRange(sendComboItems);
            // The boxed tag and the enum are both compared as int, so the matching item is found
            // whatever the tag's boxed type.
            _paramSend.SelectedItem = _paramSend.Items.FirstOrDefault(a => (int) a.Tag == (int) CurrentValue.Send);
            _paramSend.OnSelected.Subscribe(_ => Buble(new SendParamChangedEvent()));

            ActivateItem(_paramSend);

            // The period is shown with ToString and parsed back through GetLongValue when written.
            _paramPeriod = new TextBoxViewModel<SArincWordSendParam>(
                p => p.PeriodItemProxyType().Title,
                p => p.Period.ToString(),
                (period, p) => p.Period = GetLongValue(period, item => item.Period));
            _paramPeriod.OnChanged.Subscribe(_ => Buble(new SendParamChangedEvent()));

            ActivateItem(_paramPeriod);

            var paramChannel = new ComboBoxViewModel<SArincWordSendParam>(
                p => p.ChannelItemProxyType().Title,
                p => (int) p.Channel,
                (channel, p) => p.Channel = (EArincChannelEnum) channel);

            var channelComboItems = InstanceAdapter.GetEnumKeyValue(CurrentValue.ChannelGetInstance())
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key });

            paramChannel.Items.AddRange(channelComboItems);
            // Preselects the channel already stored in the parameters; if it is not among the
            // items, there is no selection.
            paramChannel.SelectedItem = paramChannel.Items.FirstOrDefault(a => (int) a.Tag == (int) CurrentValue.Channel);
            paramChannel.OnSelected.Subscribe(_ => Buble(new SendParamChangedEvent()));

            ActivateItem(paramChannel);
        }

        public void Hanlde(SendTypeChangedEvent message)
        {
            // Once disables send mode and period, and Period enables both; the channel is
            // untouched. Any other value throws ArgumentOutOfRangeException.
            switch (message.SendType)
            {
                case EArincTypeSendEnum.Once:
                    _paramSend.IsEnabled = false;
                    _paramPeriod.IsEnabled = false;
                    break;
                case EArincTypeSendEnum.Period:
                    _paramSend.IsEnabled = true;
                    _paramPeriod.IsEnabled = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
