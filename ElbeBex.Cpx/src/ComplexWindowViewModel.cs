/*
 * Drives the CPX editor window for one device. Init binds a driver to the device's virtual path,
 * loads the complex types and device types, reads the current record and passes it to the config
 * and kit view models through UpdateParams. When the user picks a complex type, that type's
 * Default record is loaded; UpdateParams sets the selection while _internalChangeType is raised,
 * so a record read from the device is not replaced by defaults. SaveToDevice reads the record,
 * overlays the edits, writes it, reads it back, offers a reboot, and then refreshes the device
 * map.
 */
namespace ElbeBex.Cpx
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Xml.Serialization;

    using ElbeBex.Core;
    using ElbeBex.Core.Extentions;
    using ElbeBex.UrbNet;
    using ElbeBex.View;

    using Caliburn.Micro;

    using NLog;

    using WindowsManagerExtentions = ElbeBex.View.WindowsManagerExtentions;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ComplexWindowViewModel : Screen
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private ICpxDriver _driver;
        /// <summary>
        /// Starts true so the window shows as busy until Init finishes; _isNotBusy starts false to
        /// match.
        /// </summary>
        private bool _isBusy = true;
        private ComplexType _selectedComplexType;
        /// <summary>
        /// True only during the selection step in UpdateParams, so that the SelectedComplexType
        /// setter does not load the type's defaults on top of a record just read.
        /// </summary>
        private bool _internalChangeType;
        private ComplexViewModel _complex;
        private ComplexConfigViewModel _complexConfig;
        private string _virtualPath;
        private bool _isNotBusy;

        [ImportingConstructor]
        public ComplexWindowViewModel(ComplexConfigViewModel complexConfig)
        {
            ComplexConfig = complexConfig;
            DisplayName = RS.CpxDeviceLink_CpxDeviceLink_Title;
            ComplexTypeItems = new BindableCollection<ComplexType>();
        }

        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            TryClose();
        }

        /// <summary>
        /// Closing is always allowed with no prompt, so unsaved edits are dropped.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        public ComplexConfigViewModel ComplexConfig
        {
            get
            {
                return _complexConfig;
            }
            private set
            {
                if (Equals(value, _complexConfig))
                {
                    return;
                }

                _complexConfig = value;
                NotifyOfPropertyChange(() => ComplexConfig);
            }
        }

        public ComplexViewModel Complex
        {
            get { return _complex; }
            private set
            {
                if (Equals(value, _complex))
                {
                    return;
                }

                _complex = value;
                NotifyOfPropertyChange(() => Complex);
            }
        }

        public BindableCollection<ComplexType> ComplexTypeItems { get; private set; }

        public ComplexType SelectedComplexType
        {
            get { return _selectedComplexType; }
            set
            {
                if (Equals(value, _selectedComplexType))
                {
                    return;
                }


                _selectedComplexType = value;

                // A selection made by the user replaces all config and kit values with the type's
                // defaults before the change notification is raised.
                if (!_internalChangeType)
                {
                    this.UpdateParams(this.SelectedComplexType.Default);
                }

                NotifyOfPropertyChange(() => SelectedComplexType);
            }
        }

        /// <summary>
        /// Because the method is async void, a caller cannot await its completion; the try block
        /// handles every failure, including those after an await.
        /// </summary>
        public async void Init(DeviceInfo info)
        {
            try
            {
                IsBusy = true;

                // The name lookup runs before the driver is set up, so if it fails, the error is
                // shown and nothing is loaded.
                DisplayName = $"{RS.CpxDeviceLink_CpxDeviceLink_Title}: {await UrbNetServiceHelper.GetDeviceFullName(UrbNetService.Instance, info.VirtualPath)}";
                
                _virtualPath = info.VirtualPath;

                this._logger.Trace("INIT:Init cpx driver fo device {0}", info);
                this._driver = UrbNetHelper.GetCpx(UrbNetService.Instance);
                await this._driver.Init(info.VirtualPath);

                // Types and Complex must exist before UpdateParams runs, because it looks up the
                // type by Cid and calls Complex.UpdateValues.
                this.ComplexTypeItems.AddRange(this._driver.GetComplexTypes());
                this.Complex = new ComplexViewModel(this._driver.GetDeviceTypes());
                this._logger.Trace("INIT:Begin read cpx params");
                var par = await this._driver.Read();
                this._logger.Trace("INIT: readed cpx params:", par);
                this.UpdateParams(par);
            }
            catch (Exception ex)
            {
                WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(), RS.ComplexWindowViewModel_Init_ErrorCaption, RS.ComplexWindowViewModel_Init_ErrorMsg, ex);
            }
            finally
            {
                // Clearing busy in finally re-enables the window even when Init fails.
                IsBusy = false;
            }
        }

        private void UpdateParams(ComplexInfo par)
        {
            this._internalChangeType = true;
            // FirstOrDefault gives null when no type has par.Cid, which leaves no type selected.
            this.SelectedComplexType = this.ComplexTypeItems.FirstOrDefault(b => b.Cid.Equals(par.Cid));
            this._internalChangeType = false;
            this.ComplexConfig.UpdateValues(par);
            this.Complex.UpdateValues(par);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                {
                    return;
                }
                _isBusy = value;
                // Keeps IsNotBusy the inverse of IsBusy; setting IsNotBusy directly does not
                // update IsBusy.
                IsNotBusy = !value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                if (value == _isNotBusy)
                {
                    return;
                }
                _isNotBusy = value;
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }

        public async void SaveToDevice()
        {
            try
            {
                this._logger.Trace("SAVE:Read cpx params");
                // Reading first means any field the editors don't cover keeps its current device
                // value when the record is written back.
                var info = await this._driver.Read();
                // With no type selected, Cid is written as 0.
                info.Cid = this.SelectedComplexType?.Cid ?? 0;
                _logger.Trace("SAVE:Fill cpx params");
                this.ComplexConfig.SerializeTo(info);
                this.Complex.SerializeTo(info);
                this._logger.Trace("SAVE:Write params {0}", info);
                await this._driver.Write(info);

                this._logger.Trace("SAVE:Read cpx params");
                // The second read shows what the device actually stored, not the local edits.
                info = await this._driver.Read();
                _logger.Trace("SAVE:Udpate cpx params");
                this.UpdateParams(info);

                _logger.Trace("SAVE:Ask to reboot");
                // The reboot runs only on Yes; the device map refresh below runs either way.
                if (
                    WindowsManagerExtentions.AskUserYesNo(
                        IoC.Get<IWindowManager>(), 
                        RS.ComplexWindowViewModel_SaveToDevice_ReloadCap,
                        RS.ComplexWindowViewModel_SaveToDevice_ReloadMsg,
                        MessageBoxIconType.Question))
                {
                    await this._driver.Reboot();
                }

                _logger.Trace("SAVE:ping updated device");
                await UrbNetHelper.GetMap(UrbNetService.Instance).RefeshDevices();
            }
            catch (Exception ex)
            {
                // A failure at any step skips all the steps after it, so a failed write also skips
                // the re-read, the reboot prompt and the refresh.
                WindowsManagerExtentions.ShowError(IoC.Get<IWindowManager>(), RS.ComplexWindowViewModel_SaveToDevice_ErrorCap, RS.ComplexWindowViewModel_SaveToDevice_ErrMsg, ex);
            }
        }
    }
}
