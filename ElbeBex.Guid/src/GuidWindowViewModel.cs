/*
 * Backs the GUID editor window: it loads a device's identification record and serial number
 * through an IGuidDriver, exposes each record field as a bindable property and writes the record
 * back. Init must run first, because it obtains the driver that Update, Save and GenerateSn all
 * use. Init then calls Update, which replaces _guid and raises change notices for every field.
 * Field setters edit _guid in place and re-sign it, so Summ follows each edit. IsBusy drives
 * CanSave and CanUpdate, so those actions are disabled while a device call runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Guid
{
    /// <summary>
    /// NonShared means each IoC.Get call returns a new instance, so every opened editor keeps its
    /// own driver and record.
    /// </summary>
    [Export(typeof(GuidWindowViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GuidWindowViewModel : Screen
    {
        private IGuidDriver _drv;

        /// <summary>
        /// While false, every field setter re-signs the record after a change. Update sets it back
        /// to false when it finishes.
        /// </summary>
        private bool _internalChange;

        private bool _isBusy;
        private bool _canUpdate;
        private bool _canSave;
        /// <summary>
        /// Starts as an empty record so the getters have something to read before the first Update
        /// replaces it.
        /// </summary>
        private UrbGuid _guid = new UrbGuid();
        private uint _serialNumber;

        public GuidWindowViewModel()
        {
            DisplayName = RS.GuidEditorDeviceLink_GuidEditorDeviceLink_Title;
        }

        private bool _isNotLoaded = true;

        public bool IsNotLoaded
        {
            get => _isNotLoaded;
            set
            {
                if (value == _isNotLoaded) return;
                _isNotLoaded = value;
                NotifyOfPropertyChange(() => IsNotLoaded);
            }
        }

        private bool _isLoaded;

        /// <summary>
        /// Setting this also sets IsNotLoaded to the opposite value, so the two bindings never
        /// disagree.
        /// </summary>
        public bool IsLoaded
        {
            get => _isLoaded;
            set
            {
                if (value == _isLoaded) return;
                _isLoaded = value;
                NotifyOfPropertyChange(() => IsLoaded);
                IsNotLoaded = !value;
            }
        }

        /// <summary>
        /// IsLoaded is set to true in finally even when the driver lookup fails, so the window
        /// always leaves its loading state. Errors are shown, not thrown.
        /// </summary>
        public async Task Init(DeviceInfo info)
        {
            try
            {
                IsBusy = true;
                IsLoaded = false;
                _drv = await GuidDriverFactoryHelper.GetGuid(UrbNetService.Instance, info.VirtualPath);
                await Update();
                string title = RS.GuidEditorDeviceLink_GuidEditorDeviceLink_Title;
                // Update catches its own errors, so this line still runs after a failed read, and
                // the title gains the device name anyway.
                DisplayName = title + ": " + await UrbNetServiceHelper.GetDeviceFullName(UrbNetService.Instance, info.VirtualPath);
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError(RS.GuidWindowViewModel_Init_ErrorCap, RS.GuidWindowViewModel_Init_ErrorMsg, exception);
            }
            finally
            {
                IsBusy = false;
                IsLoaded = true;
            }
        }

        public bool CanUpdate
        {
            get => _canUpdate;
            set
            {
                if (value.Equals(_canUpdate)) return;
                _canUpdate = value;
                NotifyOfPropertyChange(() => CanUpdate);
            }
        }

        /// <summary>
        /// Replacing _guid bypasses the field setters, so each field's notice is raised here by
        /// hand. The serial number is read afterwards, and its setter raises a notice only when the
        /// value changed.
        /// </summary>
        public async Task Update()
        {
            try
            {
                IsBusy = true;
                _guid = await _drv.ReadGuid();
               
                NotifyOfPropertyChange(() => DecimalPref);
                NotifyOfPropertyChange(() => DecimalSuff);
                NotifyOfPropertyChange(() => Number);
                NotifyOfPropertyChange(() => Month);
                NotifyOfPropertyChange(() => Year);
                NotifyOfPropertyChange(() => RevPref);
                NotifyOfPropertyChange(() => RevSuff);
                NotifyOfPropertyChange(() => SoftPref);
                NotifyOfPropertyChange(() => SoftSuff);
                NotifyOfPropertyChange(() => Summ);

                SerialNumber = await _drv.ReadSerialNumber();
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError(RS.GuidWindowViewModel_Init_ErrorCap, RS.GuidWindowViewModel_Update_ErrorMsg, exception);
            }
            finally
            {
                IsBusy = false;
                _internalChange = false;
            }
        }

        public uint SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (value == _serialNumber) return;
                _serialNumber = value;
                NotifyOfPropertyChange(() => SerialNumber);
            }
        }

        public bool CanSave
        {
            get => _canSave;
            set
            {
                if (value.Equals(_canSave)) return;
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public void GenerateSn()
        {
            // Fire-and-forget: this returns at once, and the outcome is reported only through the
            // info or error dialogs.
            Task.Factory.StartNew(GenerateSnAsync);
        }

        private async void GenerateSnAsync()
        {
            uint sn;
            try
            {
                sn = _drv.GenerateSerialNumber();
                await _drv.WriteSerialNumber(sn);
                IoC.Get<IWindowManager>().ShowInfo("Запись серийного номера", "Серийный номер обновлен");
            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError(RS.GuidWindowViewModel_Init_ErrorCap, RS.GuidWindowViewModel_Update_ErrorMsg, e);
            }
            finally
            {
                IsBusy = false;
            }
            // Runs after the finally block whether or not the write succeeded, so the window shows
            // what the device now holds.
            await Update();
        }

        public async Task Save()
        {
            try
            {
                IsBusy = true;
                // Signing before the write makes the stored checksum match the current field
                // values, even if Summ was edited directly.
                _guid.Sign();
                await _drv.WriteGuid(_guid);
                var curSn = await _drv.ReadSerialNumber();
                // A serial number of zero is treated as unset. Only then is a new one generated,
                // so Save never replaces an existing nonzero serial number.
                if (curSn == 0)
                {
                    curSn = _drv.GenerateSerialNumber();
                    await _drv.WriteSerialNumber(curSn);
                }
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError(RS.GuidWindowViewModel_Init_ErrorCap, RS.GuidWindowViewModel_Update_ErrorMsg, exception);
            }
            finally
            {
                IsBusy = false;
            }
            await Update();
        }

        /// <summary>
        /// Setting IsBusy to true sets CanSave and CanUpdate to false, and setting it to false
        /// enables both again. Assigning the current value does nothing.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value.Equals(_isBusy)) return;
                _isBusy = value;
                CanSave = !value;
                CanUpdate = !value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public uint DecimalPref
        {
            get => _guid.DecPrefix;
            set
            {
                if (value == _guid.DecPrefix) return;
                _guid.DecPrefix = value;
                NotifyOfPropertyChange(() => DecimalPref);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        /// <summary>
        /// Calls Sign on the record and then raises Summ's notice, so whatever checksum Sign leaves
        /// shows in the view.
        /// </summary>
        private void CalcAndUpdateSumm()
        {
            _guid.Sign();
            NotifyOfPropertyChange(() => Summ);
        }

        public ushort DecimalSuff
        {
            get => _guid.DecSufix;
            set
            {
                if (value == _guid.DecSufix) return;
                _guid.DecSufix = value;
                NotifyOfPropertyChange(() => DecimalSuff);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        public ushort Number
        {
            get => _guid.Number;
            set
            {
                if (value == _guid.Number) return;
                _guid.Number = value;
                NotifyOfPropertyChange(() => Number);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        /// <summary>
        /// Values are clamped to the range 1 to 12: 0 becomes 1 and 13 becomes 12. The equality
        /// test runs before the clamp, so with 12 stored, an input of 15 still clamps to 12, raises
        /// the notice and re-signs.
        /// </summary>
        public byte Month
        {
            get => _guid.Months;
            set
            {
                if (value == _guid.Months) return;
                if (value > 12) value = 12;
                if (value < 1) value = 1;
                _guid.Months = value;
                NotifyOfPropertyChange(() => Month);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        /// <summary>
        /// Values above 99 become 99 (for example, 150 becomes 99), which keeps a two-digit year.
        /// Zero is accepted as is.
        /// </summary>
        public byte Year
        {
            get => _guid.Year;
            set
            {
                if (value == _guid.Year) return;
                if (value > 99) value = 99;
                _guid.Year = value;
                NotifyOfPropertyChange(() => Year);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        public byte RevPref
        {
            get => _guid.RevPref;
            set
            {
                if (value == _guid.RevPref) return;
                _guid.RevPref = value;
                NotifyOfPropertyChange(() => RevPref);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        public byte RevSuff
        {
            get => _guid.RevSuff;
            set
            {
                if (value == _guid.RevSuff) return;
                _guid.RevSuff = value;
                NotifyOfPropertyChange(() => RevSuff);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        public byte SoftPref
        {
            get => _guid.SoftPref;
            set
            {
                if (value == _guid.SoftPref) return;
                _guid.SoftPref = value;
                NotifyOfPropertyChange(() => SoftPref);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        public byte SoftSuff
        {
            get => _guid.SoftSuff;
            set
            {
                if (value == _guid.SoftSuff) return;
                _guid.SoftSuff = value;
                NotifyOfPropertyChange(() => SoftSuff);
                if (!_internalChange) CalcAndUpdateSumm();
            }
        }

        /// <summary>
        /// Unlike the other fields, setting this does not re-sign, so a typed checksum stands only
        /// until the next field edit or Save calls Sign.
        /// </summary>
        public byte Summ
        {
            get => _guid.Checksum;
            set
            {
                if (value == _guid.Checksum) return;
                _guid.Checksum = value;
                NotifyOfPropertyChange(() => Summ);
            }
        }
    }
}
