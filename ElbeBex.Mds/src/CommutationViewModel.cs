/*
 * Polls the device once per period for its power direction and its generator, ILS and VOR
 * commutation, using four samplers. Each sampler's handler pushes good samples into the matching
 * combo box or the power indicator, and marks the widget unavailable on error. A user's combo-box
 * choice goes through a subject into a background write, and the power button toggles power based
 * on the state read fresh from the device. SetInProgress disables every child control while a
 * write or power change runs. Samplers query the device only while the widget is visible, and
 * IsForThisBlock shows it only for VOR or ILS blocks.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public sealed class CommutationViewModel : WidgetWithBlockTypeUpdateViewModel
    {
        #region Fields

        private readonly  IMds                                _mds;
        /// <summary>
        /// One-second period, passed as both time arguments of every sampler.
        /// </summary>
        private readonly  TimeSpan                            _period = TimeSpan.FromSeconds(1);
        private           bool                                _isInProgress;
        private readonly  ToggleSwitchButtonViewModel         _powerButton;
        private readonly  ValueWithStateViewModel             _powerIndicator;
        /// <summary>
        /// These subjects decouple a combo-box selection from the device write: each value pushed
        /// into one starts exactly one write of that commutation.
        /// </summary>
        private readonly  Subject<EGeneratorCommutationEnum>  _writeGenCommRequested = new Subject<EGeneratorCommutationEnum>();
        private readonly  Subject<EIlsCommutationEnum>        _writeIlsCommRequested = new Subject<EIlsCommutationEnum>();
        private readonly  Subject<EVorCommutationEnum>        _writeVorCommRequested = new Subject<EVorCommutationEnum>();

        #endregion

        #region Ctor

        public CommutationViewModel(IMds mds, IUddbNetService svc)
        {
            _mds = mds;
            Width = 5;

            var blockSampler = new CallbackSampler<EPowerDirectionEnum>(_period, _period, UpdatePowerBlock);
            // Cancel disposes the sampler, and the subscription below is also tied to Cancel, so
            // polling stops with the widget.
            Cancel.Register(() => blockSampler?.Dispose());
            blockSampler.Subscribe(OnUpdatePowerBlock, Cancel);

            var genSampler = new CallbackSampler<EGeneratorCommutationEnum>(_period, _period, UpdateGenComm);
            Cancel.Register(() => genSampler?.Dispose());
            genSampler.Subscribe(OnUpdateGenComm, Cancel);

            var ilsCommSampler = new CallbackSampler<EIlsCommutationEnum>(_period, _period, UpdateIlsComm);
            Cancel.Register(() => ilsCommSampler?.Dispose());
            ilsCommSampler.Subscribe(OnUpdateIlsComm, Cancel);

            var vorCommSampler = new CallbackSampler<EVorCommutationEnum>(_period, _period, UpdateVorComm);
            Cancel.Register(() => vorCommSampler?.Dispose());
            vorCommSampler.Subscribe(OnUpdateVorComm, Cancel);

            DisplayName = "Коммутация";

            #region Gen

            // The generator list offers every enum value except raars_answer, so that value can
            // never be selected for writing.
            var allowedGenValues = from a in ((EGeneratorCommutationEnum[])Enum.GetValues(typeof(EGeneratorCommutationEnum))).Cast<EGeneratorCommutationEnum>()
                where a != EGeneratorCommutationEnum.raars_answer
                select new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag         = a
                };

            var genViewModel = new ComboBoxViewModel<EGeneratorCommutationEnum>(_ => "Коммутация генератора", e => (int)e);
            genViewModel.Items.AddRange(allowedGenValues);
            // Null selections and items without a tag are dropped before the tag is unboxed to the
            // enum, so the cast only sees items built above.
            genViewModel.OnSelected.Where(a => a?.Tag != null).Select(a => (EGeneratorCommutationEnum)a.Tag).Subscribe(_writeGenCommRequested);

            #endregion

            #region Ils

            // ILS options exclude ldbz_answer, so it cannot be chosen and written.
            var allowedIlsValues = from a in ((EIlsCommutationEnum[])Enum.GetValues(typeof(EIlsCommutationEnum))).Cast<EIlsCommutationEnum>()
                where a != EIlsCommutationEnum.ldbz_answer
                select new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag         = a
                };

            var ilsViewModel = new ComboBoxViewModel<EIlsCommutationEnum>(_ => "ILS коммутация", e => (int)e);
            ilsViewModel.Items.AddRange(allowedIlsValues);
            ilsViewModel.OnSelected.Where(a => a?.Tag != null).Select(a => (EIlsCommutationEnum)a.Tag).Subscribe(_writeIlsCommRequested);

            #endregion

            #region Vor

            // VOR options likewise exclude ldbz_answer.
            var allowedVorValues = from a in ((EVorCommutationEnum[])Enum.GetValues(typeof(EVorCommutationEnum))).Cast<EVorCommutationEnum>()
                where a != EVorCommutationEnum.ldbz_answer
                select new ComboBoxItemViewModel
                {
                    DisplayName = Net.Services.Mds.MdsHelper.GetDisplayName(a),
                    Tag         = a
                };

            var vorViewModel = new ComboBoxViewModel<EVorCommutationEnum>(_ => "VOR коммутация", e => (int)e);
            vorViewModel.Items.AddRange(allowedVorValues);
            vorViewModel.OnSelected.Where(a => a?.Tag != null).Select(a => (EVorCommutationEnum)a.Tag).Subscribe(_writeVorCommRequested);

            #endregion

            ActivateItem(genViewModel);
            // Shows standby before the first poll arrives; this is also the value UpdateGenComm
            // reports while the widget is hidden.
            genViewModel.Update(EGeneratorCommutationEnum.standby);
            _writeGenCommRequested.Subscribe(_ =>
            {
                // The write runs on a long-running task. WriteGenCommAsync is async void, so that
                // task ends at its first await, and the method reports its own failures through an
                // error dialog.
                Task.Factory.StartNew(() => WriteGenCommAsync(_), TaskCreationOptions.LongRunning);
            });

            ActivateItem(ilsViewModel);
            // Initial ILS value, matching what UpdateIlsComm returns while hidden.
            ilsViewModel.Update(EIlsCommutationEnum.radiosphere_loc);
            _writeIlsCommRequested.Subscribe(_ =>
            {
                Task.Factory.StartNew(() => WriteIlsCommAsync(_), TaskCreationOptions.LongRunning);
            });

            ActivateItem(vorViewModel);
            vorViewModel.Update(EVorCommutationEnum.standby);
            _writeVorCommRequested.Subscribe(_ =>
            {
                Task.Factory.StartNew(() => WriteVorCommAsync(_), TaskCreationOptions.LongRunning);
            });

            // The button's pressed state is only display. A click calls PowerOnOff, which decides
            // what to do from the direction it reads from the device, not from the button.
            ActivateItem(_powerButton = new ToggleSwitchButtonViewModel
            {
                DisplayName = "Питание блока"
            });
            _powerButton.Button.OnClick.Subscribe(a =>
            {
                PowerOnOff();
            });

            ActivateItem(_powerIndicator = new ValueWithStateViewModel
            {
                DisplayName = "Состояние"
            });
        }

        /// <summary>
        /// Reads the current power direction first. Off switches power on, notReady only shows an
        /// error, and any other state, on or backupPower, switches power off. All child controls
        /// stay disabled until this finishes.
        /// </summary>
        private async void PowerOnOff()
        {
            SetInProgress(true);

            try
            {
                var currState = await _mds.GetPowerDirection().ConfigureAwait(false);

                switch (currState)
                {
                    case EPowerDirectionEnum.off:
                        await _mds.Power(ESwitchEnum.on).ConfigureAwait(false);
                        break;
                    case EPowerDirectionEnum.notReady:
                        IoC.Get<IWindowManager>().ShowError("Ошибка", "В данный момент питание подавать нельзя");
                        break;
                    default:
                        await _mds.Power(ESwitchEnum.off).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при установки коммутации", ex);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        /// <summary>
        /// An error sample shows "no link" with a red close icon and disables the power button.
        /// Otherwise the indicator text comes from the state's display name, and the icon, pressed
        /// flag, enabled flag and button caption are set per state.
        /// </summary>
        private void OnUpdatePowerBlock(Sample<EPowerDirectionEnum> sample)
        {
            if (sample.IsError)
            {
                _powerIndicator.Value             = "Нет связи";
                _powerIndicator.Icon.IconName     = "close";
                _powerIndicator.Icon.IconBrush    = System.Windows.Media.Brushes.Red;
                _powerButton.IsEnabled            = false;
                return;
            }

            _powerIndicator.Value = Net.Services.Mds.MdsHelper.GetDisplayName(sample.Value);

            switch (sample.Value)
            {
                case EPowerDirectionEnum.off:
                    _powerIndicator.Icon.IconName      = "numeric_0_box_outline";
                    _powerIndicator.Icon.IconBrush     = System.Windows.Media.Brushes.Gray;
                    _powerButton.Button.IsPressed      = false;
                    _powerButton.IsEnabled             = true;
                    _powerButton.Button.DisplayName    = "Включить";
                    break;
                case EPowerDirectionEnum.on:
                // Backup power is treated as on: the button shows pressed with the switch-off
                // caption, matching PowerOnOff's default branch, which powers off.
                case EPowerDirectionEnum.backupPower:
                    _powerIndicator.Icon.IconName      = "numeric_1_box";
                    _powerIndicator.Icon.IconBrush     = System.Windows.Media.Brushes.Green;
                    _powerButton.Button.IsPressed      = true;
                    _powerButton.IsEnabled             = true;
                    _powerButton.Button.DisplayName    = "Отключить";
                    break;
                case EPowerDirectionEnum.notReady:
                    _powerIndicator.Icon.IconName      = "power_plug_off";
                    _powerIndicator.Icon.IconBrush     = System.Windows.Media.Brushes.Red;
                    // In notReady the button is disabled and its pressed state is left as it was.
                    _powerButton.IsEnabled             = false;
                    _powerButton.Button.DisplayName    = "Недоступно";
                    break;
                default:
                   // Any direction value beyond these four throws here, inside the sampler's
                   // callback.
                   throw new ArgumentOutOfRangeException();
            }
        }

        private Task<EPowerDirectionEnum> UpdatePowerBlock()
        {
            if (IsVisible)
            {
                return _mds.GetPowerDirection();
            }
            // While hidden the device is not queried and off is reported instead, so the indicator
            // shows the off state with the button enabled.
            return Task.FromResult(EPowerDirectionEnum.off);
        }
        
        #endregion



        #region Implementation

        private async void WriteGenCommAsync(EGeneratorCommutationEnum value)
        {
            SetInProgress(true);

            try
            {
                await _mds.SetGeneratorCommutation(value).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при установки коммутации", ex);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private async void WriteIlsCommAsync(EIlsCommutationEnum value)
        {
            SetInProgress(true);

            try
            {
                await _mds.SetIlsCommutation(value).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при установки коммутации", ex);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private async void WriteVorCommAsync(EVorCommutationEnum value)
        {
            SetInProgress(true);

            try
            {
                await _mds.SetVorCommutation(value).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при установки коммутации", ex);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        /// <summary>
        /// Sets IsEnabled on every child implementing ICanDisable, so ending progress re-enables
        /// all of them, the power button included. The power button's state-specific flag comes
        /// back on the next power sample.
        /// </summary>
        private void SetInProgress(bool value)
        {
            _isInProgress = value;

            foreach (var viewModel in Items.Select(a => a as ICanDisable).IgnoreNulls())
            {
                viewModel.IsEnabled = !value;
            }
        }



        /// <summary>
        /// An error sample marks the whole widget unavailable. A good one restores it and passes
        /// the value to each child that implements IUpdatable for this enum type, so only the
        /// matching combo box takes it.
        /// </summary>
        private void OnUpdateGenComm(Sample<EGeneratorCommutationEnum> sample)
        {
            if (sample.IsError)
            {
                SetUnavalable("Не подключено", "lan_disconnect", null, Brushes.Red);
                return;
            }

            SetAvalable();

            foreach (var screen in Items)
            {
                (screen as IUpdatable<EGeneratorCommutationEnum>)?.Update(sample.Value);
            }
        }

        /// <summary>
        /// Unlike the generator and VOR handlers, a good sample here does not call SetAvalable;
        /// only those two handlers clear the unavailable state.
        /// </summary>
        private void OnUpdateIlsComm(Sample<EIlsCommutationEnum> sample)
        {
            if (sample.IsError)
            {
                SetUnavalable("Не подключено", "lan_disconnect", null, Brushes.Red);
                return;
            }

            foreach (var screen in Items)
            {
                (screen as IUpdatable<EIlsCommutationEnum>)?.Update(sample.Value);
            }
        }

        private void OnUpdateVorComm(Sample<EVorCommutationEnum> sample)
        {
            if (sample.IsError)
            {
                SetUnavalable("Не подключено", "lan_disconnect", null, Brushes.Red);
                return;
            }

            SetAvalable();

            foreach (var screen in Items)
            {
                (screen as IUpdatable<EVorCommutationEnum>)?.Update(sample.Value);
            }
        }

        /// <summary>
        /// While hidden the device is not queried and standby is returned, the same value the
        /// generator combo box starts with.
        /// </summary>
        private Task<EGeneratorCommutationEnum> UpdateGenComm()
        {
            if (IsVisible)
            {
                return _mds.GetGeneratorCommutation();
            }
            return Task.FromResult(EGeneratorCommutationEnum.standby);
        }

        private Task<EIlsCommutationEnum> UpdateIlsComm()
        {
            if (IsVisible)
            {
                return _mds.GetIlsCommutation();
            }
            return Task.FromResult(EIlsCommutationEnum.radiosphere_loc);
        }

        private Task<EVorCommutationEnum> UpdateVorComm()
        {
            if (IsVisible)
            {
                return _mds.GetVorCommutation();
            }
            return Task.FromResult(EVorCommutationEnum.standby);
        }


        #endregion

        /// <summary>
        /// Visibility gates polling: for any block other than VOR or ILS, every Update method
        /// returns its fixed default without querying the device.
        /// </summary>
        protected override void IsForThisBlock(EConnectedBlocksEnum value)
        {
            IsVisible = value == EConnectedBlocksEnum.Vor || value == EConnectedBlocksEnum.Ils;
        }
    }
}
