/*
 * Represents one indication panel. Each assignment to Info, which the list makes on every poll,
 * recomputes the display name, error flag, direction texts, test availability and selected port
 * from the reported state. User actions go straight to the service, keyed by the panel's id:
 * choosing a port, picking a device for either direction, or running a test.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;

namespace ElbeBex.IndicationPanel
{
    public class IndicationPanelViewModel:Screen
    {
        private readonly IIndicationPanelService _service;

        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private bool _hasErrors;

        private string _direction1;

        private string _direction2;

        private IndicationPanelStateInfo _info;

        private string _selectedPort;

        private bool _canTest;

        public IndicationPanelViewModel(IIndicationPanelService service)
        {
            // In design mode the service and AvalablePorts stay null. Otherwise the port list is
            // read only here and is not refreshed afterwards.
            if (Execute.InDesignMode)
                return;

            _service = service;

            AvalablePorts = new BindableCollection<string>(_service.GetAvalablePorts());  
        }

        public bool HasErrors
        {
            get { return _hasErrors; }
            set
            {
                if (value.Equals(_hasErrors)) return;
                _hasErrors = value;
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public string Direction1
        {
            get { return _direction1; }
            set
            {
                if (value == _direction1) return;
                _direction1 = value;
                NotifyOfPropertyChange(() => Direction1);
            }
        }

        public string Direction2
        {
            get { return _direction2; }
            set
            {
                if (value == _direction2) return;
                _direction2 = value;
                NotifyOfPropertyChange(() => Direction2);
            }
        }

        public IndicationPanelStateInfo Info
        {
            get { return _info; }
            set
            {
                _info = value;
                UpdateValues();
            }
        }

        public BindableCollection<string> AvalablePorts { get; private set; }

        public string SelectedPort
        {
            get { return _selectedPort; }
            set
            {
                if (value == _selectedPort) return;
                _selectedPort = value;
                NotifyOfPropertyChange(() => SelectedPort);
                // This runs only for changes made through the setter. UpdateValues writes the
                // field directly, so a poll does not trigger it.
                SetNewPort();
            }
        }

        /// <summary>
        /// This is fire-and-forget from the property setter, so a failure is only logged and not
        /// reported back to the binding.
        /// </summary>
        private async void SetNewPort()
        {
            try
            {
                await _service.SetSerialPort(_info.Id, SelectedPort);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error to set serial port");
            }
        }

        public bool CanTest
        {
            get { return _canTest; }
            set
            {
                if (value.Equals(_canTest)) return;
                _canTest = value;
                NotifyOfPropertyChange(() => CanTest);
            }
        }



        /// <summary>
        /// CanTest is cleared while the test runs and set back even when RunTest throws, and the
        /// exception still reaches the caller. The next Info update recomputes CanTest from the
        /// reported state and can override this value.
        /// </summary>
        public async Task Test()
        {
            CanTest = false;
            try
            {
                await _service.RunTest(_info.Id);
            }
            finally
            {
                CanTest = true;
            }
        }

        public void SelectDevice1()
        {
            var dev = WindowManagerHelper.ShowOpenDeviceDialog(Caliburn.Micro.IoC.Get<IWindowManager>(), Properties.Resources.IndicationPanelViewModel_SelectDevice);
            // The device goes to the service only when the dialog returns one. The Direction1 text
            // changes only once a later Info update reports it.
            if(dev !=null)
                _service.SetDirection1Device(Info.Id, dev.VirtualPath);
        }

        public void SelectDevice2()
        {
            var dev = WindowManagerHelper.ShowOpenDeviceDialog(Caliburn.Micro.IoC.Get<IWindowManager>(), Properties.Resources.IndicationPanelViewModel_SelectDevice);
            if (dev != null)
                _service.SetDirection2Device(Info.Id, dev.VirtualPath);
        }

        private void UpdateValues()
        {
            DisplayName = Properties.Resources.IndicationPanelViewModel_UpdateValues_IP_ + Info.SerialPortName;
            // A panel reporting IsTestEnabled true, or a serial port error, gets CanTest false, so
            // Test is disabled.
            CanTest = !Info.IsTestEnabled && !Info.IsSerialPortError;
            
            HasErrors = Info.IsDirection1Error || Info.IsDirection2Error || Info.IsSendPacketError || Info.IsSerialPortError || Info.IsTestError;
            // With no device path the text is the select-device prompt. Otherwise it is the title
            // followed by the state in brackets, so title "Panel" with state "Ok" gives "Panel
            // [Ok]".
            Direction1 = Info.Direction1Path == null? Properties.Resources.IndicationPanelViewModel_SelectDevice: $"{Info.Direction1DeviceTitle} [{Info.Direction1State}]";
            Direction2 = Info.Direction2Path == null ? Properties.Resources.IndicationPanelViewModel_SelectDevice : $"{Info.Direction2DeviceTitle} [{Info.Direction2State}]";
            // Writing the field instead of the property keeps each poll from calling SetNewPort
            // and sending the port back to the service. The notification is raised by hand so the
            // binding still updates.
            _selectedPort = Info.SerialPortName;
            NotifyOfPropertyChange(()=>SelectedPort);
        }
    }
}
