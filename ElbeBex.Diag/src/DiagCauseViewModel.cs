/*
 * Mirrors one diagnostic cause of a device into bindable properties and refreshes them whenever
 * the cause changes. Handlers for both the cause and the device are queued onto the UI thread. A
 * device poll event pulses a refresh flag, and the done-syncing event arms history reporting. Once
 * history is armed and generation is enabled, every cause update bubbles an event carrying the
 * state and reason captured before the update.
 */
using System;
using Caliburn.Micro;
using Tormeno.Net.Service.Diag;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class DiagCauseViewModel : CauseViewModel
    {
        /// <summary>
        /// Kept so that each update can reread the device address and map description.
        /// </summary>
        private readonly iDiagDevice _device;
        /// <summary>
        /// Nothing in this class sets it back to false, so a later StartSyncing event does not
        /// silence history again.
        /// </summary>
        private bool _isDoneSyncing;

        /// <summary>
        /// Shows one cause of a device; history events are raised only after the device reports
        /// that it is done syncing.
        /// </summary>
        public DiagCauseViewModel(iDiagDevice device, iCauseInstance cause, bool isDublicate = false)
        {
            _device = device;
            IsDublicate = isDublicate;

            // Must run after _device is assigned because the update reads _device.Address.
            // _isDoneSyncing is still false here, so construction itself bubbles no history event.
            Cause_onChanged(cause);
            // BeginOnUIThread queues the update rather than running it inline, so property writes
            // happen on the UI thread in arrival order.
            cause.onChanged += _ => Execute.BeginOnUIThread(() => Cause_onChanged(_));
            device.onEvent += (dev, eve) => Execute.BeginOnUIThread(() => DeviceOnOnEvent(dev, eve));
            // Concatenation calls ToString on the address. For example, address 12 with type A.B
            // gives "12.A.B", and a null address gives ".A.B".
            Id = device.Address + "." + cause.Type.FullName;
        }

        private void DeviceOnOnEvent(iDiagDevice diagDevice, eDiagDeviceEvent diagDeviceEvent)
        {
            switch (diagDeviceEvent)
            {
                case eDiagDeviceEvent.DoneSyncing:
                    _isDoneSyncing = true;
                    break;
                case eDiagDeviceEvent.Poll:
                    // Toggling on and off raises two change notifications so bound views can react
                    // to a fresh poll of the device.
                    IsDataRefreshing = true;
                    IsDataRefreshing = false;
                    break;
                case eDiagDeviceEvent.No:
                case eDiagDeviceEvent.VidChanged:
                case eDiagDeviceEvent.UnsuportedDevice:
                case eDiagDeviceEvent.MissingDevice:
                case eDiagDeviceEvent.MapTypeChanged:
                case eDiagDeviceEvent.ConnectionLost:
                case eDiagDeviceEvent.StartHandshake:
                case eDiagDeviceEvent.StartSyncing:
                    break;
                // Any event value not listed above throws, so a newly added device event value
                // must get its own case here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(diagDeviceEvent), diagDeviceEvent, null);
            }
        }

        private void Cause_onChanged(iCauseInstance cause)
        {
            // These are captured before any property is overwritten, so the bubbled event reports
            // the values that were in effect before this update.
            var prevState = State;
            var prevReason = Reason;

            IsDeviceOnline = cause.Online;
            DisplayName = cause.Type.Title;
            Reason = cause.renderValue();
            State = ConvertState(cause.State);
            Channel = cause.Type.Channel.Type.Title;
            IsDisabled = cause.Disabled;
            Address = _device.Address?.ToString();
            // Falls back to the localized unknown text when the device has no map or the title is
            // null.
            DeviceType = _device.Map?.Description.Description.Title ?? DiagRS.Diag_Unknown;
            Description = cause.Type.Text;

            if (_isDoneSyncing && IsGenerateHistory)
            {
                this.Buble(new CauseMyStateChangedEvent(this, prevState, prevReason));
            }
        }

        private StateEnum ConvertState(eCauseState nodeState)
        {
            switch (nodeState)
            {
                case eCauseState.Ok:
                    return StateEnum.Ok;
                case eCauseState.Warning:
                    return StateEnum.Warning;
                case eCauseState.Alarm:
                    return StateEnum.Alarm;
                case eCauseState.Unknown:
                    return StateEnum.Unknown;
                // Each cause state maps one to one; an unlisted value throws rather than showing a
                // wrong state.
                default:
                    throw new ArgumentOutOfRangeException(nameof(nodeState), nodeState, null);
            }
        }
    }
}
