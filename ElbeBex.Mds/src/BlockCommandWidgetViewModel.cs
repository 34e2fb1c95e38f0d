/*
 * Builds a widget that edits one SArincBlockCommand held in _block and sends it to the device. Its
 * children are a channel combo box, an editor for the first word with address selection, the
 * ArincBlockWordViewModel list of next words, and a send button. On click, every child that
 * implements IUpdatable<SArincBlockCommand> writes its values into _block. The button is then
 * disabled and the block's instance is copied into the request for IMds.BlockCommandSend. Any
 * failure is shown in an error dialog, and the button is re-enabled in all cases.
 */
using CommonKit;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class BlockCommandWidgetViewModel : WidgetViewModel
    {
        private readonly IMds _mds;
        private readonly SArincBlockCommand _block;
        private readonly SwitchButtonViewModel _button;
        private bool _isInProgress;

        public BlockCommandWidgetViewModel(IMds mds, IUddbNetService urb)
        {
            _mds = mds;
            Width = 4;
            _block = new SArincBlockCommand(urb.DeviceLibrary);
            DisplayName = _block.GetInstance().Title;

            //Channel
            var channelCb = new ComboBoxViewModel<SArincBlockCommand>(
                a => a.ChannelItemProxyType().Title,
                a => (int) a.Channel,
                (ch, a) => a.Channel = (EArincChannelEnum) ch);

            var items = InstanceAdapter.GetEnumKeyValue(_block.ChannelGetInstance())
                .Select(a => new ComboBoxItemViewModel { DisplayName = a.Value, Tag = a.Key});
            channelCb.Items.AddRange(items);
            // The first channel entry is selected and written into _block, then read back, so the
            // block holds a channel before the user picks one.
            channelCb.SelectedItem = channelCb.Items.First();
            channelCb.OnSelected.Subscribe(a => _block.Channel = (EArincChannelEnum) a.Tag);
            channelCb.WriteChanges(_block);
            channelCb.Update(_block);

            ActivateItem(channelCb);

            //First word
            ActivateItem(
                new ArincWordWithAddressSelectionViewModel<SArincBlockCommand>(
                    urb.DeviceLibrary,
                    a => a.FirstWord,
                    (word, a) =>
                    {
                        a.FirstWord.Address = word.Address;
                        a.FirstWord.Data = word.Data;
                    }));

            //Next
            ActivateItem(new ArincBlockWordViewModel(urb.DeviceLibrary));

            // The switch button wraps an inner Button; that inner button carries the Отправить
            // caption and the click that starts sending.
            _button = new SwitchButtonViewModel {DisplayName = ""};
            _button.Button.DisplayName = "Отправить";
            _button.Button.OnClick.Subscribe(_ => SendBlockAsync());
            ActivateItem(_button);
        }

        /// <summary>
        /// The click subscription calls this async void method without awaiting it, so failures of
        /// the send itself are caught and reported here.
        /// </summary>
        private async void SendBlockAsync()
        {
            UpdateBlok();
            SetInProgress(true);
            try
            {
                await _mds
                    .BlockCommandSend(a => a.BlockCommand.GetInstance().copyFrom(_block.GetInstance()))
                    .ConfigureAwait(false);
            }
            catch (TimeoutException exception)
            {
                // A TimeoutException gets the "device not responding" message; any other exception
                // gets the generic "error sending packet block" message.
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Устройство не отвечает", exception);
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при отправки блока пакетов", exception);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private void UpdateBlok()
        {
            // Children that don't implement IUpdatable<SArincBlockCommand> become null after the
            // cast and are skipped.
            var children = Items.Select(a => a as IUpdatable<SArincBlockCommand>).IgnoreNulls();
            foreach (var child in children)
                child.WriteChanges(_block);
        }

        private void SetInProgress(bool value)
        {
            _isInProgress = value;
            _button.IsEnabled = !value;
        }
    }
}
