/*
 * Hosts the probe window: a device list and an event journal, both activated at construction and
 * sharing one cancellation token. Incoming NewProbeEvent messages are passed to TunnelOnlyChilds.
 * Closing the window cancels the token, and AddDevice forwards device paths to the device list.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Caliburn.Micro;
using Net.Services;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Probe
{


    /// <summary>
    /// NonShared export, so each IoC.Get returns a separate window with its own token and children.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ProbeWindowViewModel : ConductorActiveWithEvents<Screen>, IEventHanlde<NewProbeEvent>
    {
        private bool _isBusy;
        private Screen _selectedScreen;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        [ImportingConstructor]
        public ProbeWindowViewModel(IUrbHost host)
        {
            if (host == null) throw new ArgumentNullException(nameof(host));

            // Both children receive the same token, so a single Cancel reaches both.
            ActivateItem(Devices = new ProbeDeviceListViewModel(_cancel.Token, host));
            ActivateItem(List= new ProbeListViewModel(_cancel.Token, host));
            DisplayName = ProbeRS.ProbeWindowViewModel_ProbeWindowViewModel_Телеметрия;
        }

        public TimeLineViewModel TimeLine { get; }
        public ProbeDeviceListViewModel Devices { get; }
        public ProbeListViewModel List { get; }


        public Screen  SelectedScreen
        {
            get => _selectedScreen;
            set
            {
                if (Equals(value, _selectedScreen)) return;
                _selectedScreen = value;
                NotifyOfPropertyChange(() => SelectedScreen);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public void Hanlde(NewProbeEvent message)
        {
            TunnelOnlyChilds(message);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // The token is cancelled only on a real close, not on a plain deactivation.
            if(close) Dispose();
        }

        private void Dispose()
        {
            // Cancel(false) signals the token without stopping to collect exceptions thrown by
            // registered callbacks.
            _cancel.Cancel(false);
        }

        public void AddDevice(string path)
        {
            Devices.AddDevice(path);
        }
    }

}
