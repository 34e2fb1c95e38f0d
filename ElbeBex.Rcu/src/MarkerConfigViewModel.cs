/*
 * Edits a marker device's configuration. The constructor builds the choice lists and starts
 * UpdateParam, which reads the config from the driver only when none is cached in _configModel,
 * then maps each field to its matching list item. Changing any main field sets CanSave. Save
 * copies the non-null form values onto the cached config, writes it, and refills the form.
 * SaveUserConfig does the same for the separate user config. IsEnable follows the current user's
 * MarkerConfigPermission and is refreshed on each user change until Dispose ends that
 * subscription.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MarkerConfigViewModel : Screen, IDisposable
    {
        private readonly IMarkerDriver _driver;

        /// <summary>
        /// This is the last config read from or written to the device. While it is non-null,
        /// UpdateParam and Save reuse it instead of reading the device again.
        /// </summary>
        private MarkerConfigParam _configModel;

        private double? _avgPower;

        private NamedEnumItem<MarkerWorkModeEnum> _workMode;

        private bool _canSave;

        private NamedEnumItem<MarkerCompatibilityEnum> _compatibility;

        private NamedEnumItem<bool> _modulation;

        private NamedEnumItem<bool> _manipulation;

        private bool _isEnable;
        private IDisposable _permissionSubscribe;
        private bool _isUserConfigEnable;
        private NamedEnumItem<ManipulationEnum> _userConfManipulation;
        private NamedEnumItem<ModulationFrequencyEnum> _userFreqModulationFrequency;

        public MarkerConfigViewModel(IMarkerDriver driver)
        {
            DisplayName = "Параметры";
            _driver = driver;

            // UpdatePermissions ignores its argument and asks the auth service directly. The
            // second call applies the current user at once, without waiting for a change.
            _permissionSubscribe = IoC.Get<IAuthService>().OnUserChanged.Subscribe(UpdatePermissions);
            UpdatePermissions(IoC.Get<IAuthService>().CurrentUser);

            // The available work modes come from the driver, and each Key becomes an item value
            // and each Value its title.
            WorkModeItems =
                new BindableCollection<NamedEnumItem<MarkerWorkModeEnum>>(
                    _driver.GetWorkModeItems().Select(s => new NamedEnumItem<MarkerWorkModeEnum>(s.Key, s.Value)));

            ModulationFrequencyItems = new BindableCollection<NamedEnumItem<ModulationFrequencyEnum>>
            {
                new NamedEnumItem<ModulationFrequencyEnum>(ModulationFrequencyEnum.Freq1300Hz, "1300 Гц"),
                new NamedEnumItem<ModulationFrequencyEnum>(ModulationFrequencyEnum.Freq3000Hz, "3000 Гц"),
                new NamedEnumItem<ModulationFrequencyEnum>(ModulationFrequencyEnum.Freq400Hz, "400 Гц"),
            };

            ManipulationItems = new BindableCollection<NamedEnumItem<ManipulationEnum>>
            {
                new NamedEnumItem<ManipulationEnum>(ManipulationEnum.Dash, "Тире"),
                new NamedEnumItem<ManipulationEnum>(ManipulationEnum.Dot, "Точка"),
                new NamedEnumItem<ManipulationEnum>(ManipulationEnum.DotDash, "Точка-Тире"),
            };


            YesNoItems = new BindableCollection<NamedEnumItem<bool>>
            {
                new NamedEnumItem<bool>(true, "Включена"),
                new NamedEnumItem<bool>(false, "Выключена"),
            };


            CompatibilityItems = new BindableCollection<NamedEnumItem<MarkerCompatibilityEnum>>
            {
                new NamedEnumItem<MarkerCompatibilityEnum>(MarkerCompatibilityEnum.Par, "ПАР-10С"),
                new NamedEnumItem<MarkerCompatibilityEnum>(MarkerCompatibilityEnum.Parsec, "Парсек"),
                new NamedEnumItem<MarkerCompatibilityEnum>(MarkerCompatibilityEnum.Dm, "ILS 734/ШДУ/СП"),
            };

            // At construction every field is already null, so these setters return early and
            // CanSave stays false.
            SetToDefault();

            // The returned task is not awaited, so the constructor returns before the device read
            // finishes and the form stays empty until it does.
            UpdateParam();
        }

        public BindableCollection<NamedEnumItem<ManipulationEnum>> ManipulationItems { get; set; }

        public NamedEnumItem<ManipulationEnum> UserConfManipulation
        {
            get { return _userConfManipulation; }
            set { if (Equals(value, _userConfManipulation)) return; _userConfManipulation = value; NotifyOfPropertyChange(() => UserConfManipulation); }
        }

        public BindableCollection<NamedEnumItem<ModulationFrequencyEnum>> ModulationFrequencyItems
        {
            get;
            set;
        }

        public NamedEnumItem<ModulationFrequencyEnum> UserFreqModulationFrequency
        {
            get { return _userFreqModulationFrequency; }
            set { if (Equals(value, _userFreqModulationFrequency)) return; _userFreqModulationFrequency = value; NotifyOfPropertyChange(()=>UserFreqModulationFrequency); }
        }

        private void UpdatePermissions(UserInfo userInfo)
        {
            // Only IsEnable is affected; IsUserConfigEnable depends on the work mode, not on the
            // user.
            IsEnable = IoC.Get<IAuthService>().Accept(MarkerConfigPermission.ID);
        }

        public bool IsUserConfigEnable
        {
            get { return _isUserConfigEnable; }
            set
            {
                if (value.Equals(_isUserConfigEnable)) return;
                _isUserConfigEnable = value;
                NotifyOfPropertyChange(() => IsUserConfigEnable);
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (value.Equals(_isEnable)) return;
                _isEnable = value;
                NotifyOfPropertyChange(() => IsEnable);
            }
        }

        public double? AvgPower
        {
            get
            {
                return _avgPower;
            }

            set
            {
                // Nullable Equals treats two nulls as equal, so setting null over null changes
                // nothing and leaves CanSave as it is.
                if (value.Equals(_avgPower))
                {
                    return;
                }
                CanSave = true;
                _avgPower = value;
                NotifyOfPropertyChange(() => AvgPower);
            }
        }

        public BindableCollection<NamedEnumItem<MarkerWorkModeEnum>> WorkModeItems { get; set; }

        public NamedEnumItem<MarkerWorkModeEnum> WorkMode
        {
            get
            {
                return _workMode;
            }

            set
            {
                // NamedEnumItem does not override Equals, so this check and the Equals used in
                // other setters both compare references. Items taken from the lists therefore
                // match only themselves.
                if (ReferenceEquals(value, _workMode))
                {
                    return;
                }

                _workMode = value;
                CanSave = true;
                // Selecting UserType turns the user-config section on, but selecting another mode
                // does not turn it off. Only UpdateParam sets it back to false.
                if (WorkMode != null && WorkMode.Value == MarkerWorkModeEnum.UserType)
                {
                    IsUserConfigEnable = true;
                }

                NotifyOfPropertyChange(() => WorkMode);
            }
        }

        public BindableCollection<NamedEnumItem<MarkerCompatibilityEnum>> CompatibilityItems { get; set; }

        public NamedEnumItem<MarkerCompatibilityEnum> Compatibility
        {
            get
            {
                return _compatibility;
            }

            set
            {
                if (Equals(value, _compatibility))
                {
                    return;
                }
                _compatibility = value;
                CanSave = true;
                NotifyOfPropertyChange(() => Compatibility);
            }
        }

        public BindableCollection<NamedEnumItem<bool>> YesNoItems { get; set; }

        public NamedEnumItem<bool> Modulation
        {
            get
            {
                return _modulation;
            }

            set
            {
                if (ReferenceEquals(value, _modulation))
                {
                    return;
                }

                _modulation = value;
                CanSave = true;
                NotifyOfPropertyChange(() => Modulation);
            }
        }

        public NamedEnumItem<bool> Manipulation
        {
            get
            {
                return _manipulation;
            }

            set
            {
                if (ReferenceEquals(value, _manipulation))
                {
                    return;
                }

                _manipulation = value;
                CanSave = true;
                NotifyOfPropertyChange(() => Manipulation);
            }
        }

        public bool CanSave
        {
            get
            {
                return _canSave;
            }

            set
            {
                if (value.Equals(_canSave))
                {
                    return;
                }
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public async Task Save()
        {
            try
            {
                // The device is read only when nothing is cached. Otherwise the cached object is
                // changed in place and written back.
                var param = _configModel ??
                            await _driver.ReadConfig().ConfigureAwait(false);

                _configModel = param;
                // A null form field leaves the cached value untouched. For example, a cleared
                // AvgPower keeps the power last read from the device.
                if (AvgPower.HasValue)
                {
                    _configModel.AvgPower = AvgPower.Value;
                }

                if (WorkMode != null)
                {
                    _configModel.WorkMode = _workMode.Value;
                }

                if (Compatibility != null)
                {
                    _configModel.Compatibility = Compatibility.Value;
                }

                if (Modulation != null)
                {
                    _configModel.Modulation = Modulation.Value;
                }

                if (Manipulation != null)
                {
                    _configModel.Manipulation = Manipulation.Value;
                }

                await _driver.WriteConfig(_configModel).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The config is ShowError'd and then dropped, so UpdateParam below has to read it
                // from the device again.
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Не удалось сохранить параметры в устройство", ex);
                // Clears the form after a failure. UpdateParam below then refills it from the
                // device.
                _configModel = null;
                // The resets change non-null fields to null, and each changing setter sets CanSave
                // to true.
                SetToDefault();
            }

            // This runs after both success and failure. After a success _configModel is still
            // cached, so the form is refilled from the written object without reading the device.
            await UpdateParam();
        }

        private void SetToDefault()
        {
            // Each setter that actually changes its value also sets CanSave to true, so resetting
            // from filled values leaves CanSave true.
            AvgPower = null;
            WorkMode = null;
            Compatibility = null;
            Modulation = null;
            Manipulation = null;
        }

        public async Task UpdateParam()
        {
            try
            {
                var param = _configModel ??
                            await _driver.ReadConfig().ConfigureAwait(false);
                _configModel = param;
                AvgPower = _configModel.AvgPower;
                // FirstOrDefault gives null when the device reports a value that has no list
                // entry. The field then shows empty, and Save skips it.
                WorkMode = WorkModeItems.FirstOrDefault(s => s.Value == _configModel.WorkMode);
                Compatibility = CompatibilityItems.FirstOrDefault(s => s.Value == _configModel.Compatibility);
                // Both flags are mapped through YesNoItems, so true shows as the first item and
                // false as the second.
                Modulation = YesNoItems.FirstOrDefault(s => s.Value == _configModel.Modulation);
                Manipulation = YesNoItems.FirstOrDefault(s => s.Value == _configModel.Manipulation);
                // The assignments above each set CanSave to true, so it is cleared last to mark
                // the form as matching the device.
                CanSave = false;


                // When the driver cannot handle the user config, the two user fields keep whatever
                // values they held before.
                if (_driver.CanReadWriteUserConfig)
                {
                    var userConfig = await _driver.ReadUserConfig();
                    UserConfManipulation =
                        ManipulationItems.FirstOrDefault(s => s.Value == userConfig.Manipulation);

                    UserFreqModulationFrequency =
                        ModulationFrequencyItems.FirstOrDefault(s => s.Value == userConfig.Frequency);
                }

                if (WorkMode != null && WorkMode.Value == MarkerWorkModeEnum.UserType)
                {
                    IsUserConfigEnable = true;
                }
                else
                {
                    IsUserConfigEnable = false;
                }
            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Не удалось прочитать параметры из устройства", ex);
                // _configModel is not cleared here. If ReadConfig succeeded but ReadUserConfig
                // failed, the cached config is reused on the next call.
                SetToDefault();
            }
        }

        public async Task SaveUserConfig()
        {
            try
            {
                // The user config is read fresh on each save and only Frequency and Manipulation
                // are overwritten, so its other fields keep the device's values.
                var userConfig = await _driver.ReadUserConfig();
                userConfig.Frequency = UserFreqModulationFrequency.Value;
                userConfig.Manipulation = UserConfManipulation.Value;
                await _driver.WriteUserConfig(userConfig);

            }
            catch (Exception ex)
            {
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Не удалось сохранить параметры в устройство", ex);
                // The main form is cleared, and UpdateParam below refills it from the still-cached
                // _configModel rather than from the device.
                SetToDefault();
            }
            await UpdateParam();
        }

        /// <summary>
        /// The permission subscription is the only resource held here. Disposing it stops
        /// UpdatePermissions from being called on later user changes.
        /// </summary>
        public void Dispose()
        {
            if (_permissionSubscribe != null)
            {
                _permissionSubscribe.Dispose();
            }
        }
    }
}
