/*
 * Runs one generator widget: a beacon-type selector, a radiation on/off toggle, a parameter reset
 * button, and a swappable parameter group for the chosen beacon type. Every device call is started
 * on a long-running task and goes into an async void method. That method disables all ICanDisable
 * children, awaits the generator, then re-enables them in finally, and any error is shown through
 * IWindowManager. Choosing a type raises a BeaconTypeSelectedEvent. Hanlde takes that event, skips
 * a type that is already set, and otherwise replaces _beaconParam with the view model for the new
 * type.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class Gspn1WidgetViewModel:WidgetViewModel, IEventHanlde<BeaconTypeSelectedEvent>
    {
        /// <summary>
        /// Last type the device accepted; it is set only after a switch fully succeeds, so a failed
        /// type can be chosen again.
        /// </summary>
        private CurrDevTypeEnum _type;
        private readonly IGspn1 _gen;
        private readonly IUddbNetService _urb;
        /// <summary>
        /// Current per-type parameter group; it stays null until the first type switch succeeds.
        /// </summary>
        private ControlsGroupViewModel _beaconParam;
        private readonly ToggleButtonViewModel _powerButton;
        private readonly ComboBoxViewModel _beaconType;
        public Gspn1WidgetViewModel(IGspn1 gen, IUddbNetService urb, String title)
        {
            _gen = gen;
            _urb = urb;
            DisplayName = title;
            Width = 4;
            // Lists every CurrDevTypeEnum value except EMPTY, RDM and the COUNT marker, so only
            // the four types SetBeaconType builds a group for can be chosen.
            var types = ((CurrDevTypeEnum[]) Enum.GetValues(typeof(CurrDevTypeEnum)))
                .Where(a =>
                       {
                           switch (a)
                           {
                               case CurrDevTypeEnum.CU_BEACON_TYPE_EMPTY:
                               case CurrDevTypeEnum.CU_BEACON_TYPE_RDM:
                               case CurrDevTypeEnum.CU_BEACON_TYPE_COUNT:
                                   return false;
                           }
                           return true;
                       })
                .Select(a => new ComboBoxItemViewModel
                {
                    DisplayName = BeaconTypeHalper.GetDisplayName(a),
                    Tag = a
                });
            _beaconType = new ComboBoxViewModel {DisplayName = "Тип маяка"};
            _beaconType.Items.AddRange(types);
            // The selected item's Tag holds the CurrDevTypeEnum value, which is cast back out and
            // sent on in the event.
            _beaconType.OnSelected.Subscribe(model => Buble(new BeaconTypeSelectedEvent((CurrDevTypeEnum)model.Tag)));

            _powerButton = new ToggleButtonViewModel { DisplayName = "Включить излучение", IsPressed = false };
            _powerButton.OnClick.Subscribe(a => PowerOnOff());

            var button = new ButtonViewModel {DisplayName = "Сброс параметров"};
            button.OnClick.Subscribe(a => SetDefaultSettings());

            ActivateItem(_beaconType);
            ActivateItem(_powerButton);
            ActivateItem(button);
            // Start-up is moved off the constructor's thread because it talks to the device.
            Task.Factory.StartNew(InitGspn, TaskCreationOptions.LongRunning);
        }

        private void InitGspn()
        {
            // The button starts unpressed, so this issues PowerOff. Because the method is async
            // void, the line below runs without waiting for that call to finish.
            PowerOnOffAsync();
            // Picks LOC as the first selection; FirstOrDefault returns null if no item carries
            // that tag.
            _beaconType.SelectedItem = _beaconType.Items.FirstOrDefault(a => (int)a.Tag == (int)CurrDevTypeEnum.CU_BEACON_TYPE_LOC);
        }
        private void SetDefaultSettings()
        {
            Task.Factory.StartNew(SetDefaultSettingsAsync, TaskCreationOptions.LongRunning);
        }
        private async void SetDefaultSettingsAsync()
        {
            SetInProgress(true);
            try
            {
                await _gen.SetDefaultSettings();
                // Refreshes the current parameter group from the reset device; the null check
                // covers a reset before any type has been set.
                _beaconParam?.Update();
            }
            catch (Exception exp)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при сбросе параметров", exp);
            }
            finally
            {
                SetInProgress(false);
            }
        }
        private void PowerOnOff()
        {
            Task.Factory.StartNew(PowerOnOffAsync, TaskCreationOptions.LongRunning);
        }
        private async void PowerOnOffAsync()
        {
            SetInProgress(true);
            try
            {
                // IsPressed is read as the state wanted after the click: unpressed means switch
                // off, pressed means switch on, and the label shows the next action.
                if (!_powerButton.IsPressed)
                {
                    await _gen.PowerOff();
                    _powerButton.IsPressed = false;
                    _powerButton.DisplayName = "Включить излучение";
                    return;
                }
                await _gen.PowerOn();
                _powerButton.IsPressed = true;
                    _powerButton.DisplayName = "Выключить излучение";
            }
            catch (Exception exp)
            {
                // If PowerOn throws, IsPressed is still true, so the message reads "switching on";
                // a failed PowerOff reads "switching off".
                IoC.Get<IWindowManager>().ShowError("Ошибка",$"Ошибка при {(_powerButton.IsPressed ? "включении" : "выключении")} излучения", exp);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        public void Hanlde(BeaconTypeSelectedEvent message)
        {
            // Ignores a repeat of the type already in force, which avoids a device call and
            // rebuilding the group.
            if (_type == message.Type) return;
            Task.Factory.StartNew(() => SetBeaconType(message.Type), TaskCreationOptions.LongRunning);
        }

        private async void SetBeaconType(CurrDevTypeEnum type)
        {
            SetInProgress(true);
            try
            {
                // The device is switched first; if this throws, the old group and _type stay as
                // they were.
                await _gen.SetBeaconType(type);
                switch (type)
                {
                    case CurrDevTypeEnum.CU_BEACON_TYPE_LOC:
                        // The old group is removed before the new one is created and activated, so
                        // only one parameter group is ever shown.
                        Items.Remove(_beaconParam);
                        _beaconParam = new LocBeaconViewModel(_gen, _urb);
                        ActivateItem(_beaconParam);
                        break;
                    case CurrDevTypeEnum.CU_BEACON_TYPE_GLIDE:
                        Items.Remove(_beaconParam);
                        _beaconParam = new GlideBeaconViewModel(_gen, _urb);
                        ActivateItem(_beaconParam);
                        break;
                    case CurrDevTypeEnum.CU_BEACON_TYPE_VOR:
                        Items.Remove(_beaconParam);
                        _beaconParam = new VorBeaconViewModel(_gen, _urb);
                        ActivateItem(_beaconParam);
                        break;
                    case CurrDevTypeEnum.CU_BEACON_TYPE_MARKER:
                        Items.Remove(_beaconParam);
                        _beaconParam = new MarkerBeaconViewModel(_gen, _urb);
                        ActivateItem(_beaconParam);
                        break;
                    case CurrDevTypeEnum.CU_BEACON_TYPE_EMPTY:
                    case CurrDevTypeEnum.CU_BEACON_TYPE_COUNT:
                    case CurrDevTypeEnum.CU_BEACON_TYPE_RDM:
                        break;
                    default:
                        // An unexpected enum value lands in the catch below and is reported like
                        // any device error.
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }

                // Loads the new group's values from the device, and only then records the type as
                // current.
                _beaconParam.Update();
                _type = type;
            }
            catch (Exception exp)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", $"Не удалось установить тип маяка" +
                                                              $" '{BeaconTypeHalper.GetDisplayName(type)}'", exp);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        /// <summary>
        /// Works by iterating Items, so a group activated during the operation is also enabled by
        /// the finally call with false.
        /// </summary>
        private void SetInProgress(bool value)
        {
            foreach (var screen in Items)
            {
                var comp = screen as ICanDisable;
                if (comp != null)
                {
                    comp.IsEnabled = !value;
                }
            }
        }
    }
}
