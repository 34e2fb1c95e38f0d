/*
 * Tracks which of two URB drivers, one per kit, is currently active by observing complex status
 * updates. Init creates both drivers on paths built from one device path plus a per-kit suffix.
 * OnNext then sets a validity flag and which kit is active, under a lock. Active and Passive read
 * those two flags under the same lock. Both drivers are disposed together, either explicitly or
 * when the status stream completes.
 */
using System;
using System.Threading.Tasks;
using NLog;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class ActiveDeviceSwitcher : IObserver<ComplexStatus>, IAsyncDisposable
    {
        /// <summary>
        /// Guards _isValid and _isFirstActive so Active and Passive always see a matching pair
        /// written by a single OnNext call.
        /// </summary>
        private readonly object _sync = new object();
        private IUrbDriver _firstKit;
        private IUrbDriver _secondKit;
        private bool _isValid;
        private bool _isFirstActive;

        /// <summary>
        /// Must run before Active, Passive, First or Second return drivers. The device path is
        /// joined to each direction suffix by plain concatenation, with no separator added.
        /// </summary>
        public async Task Init(string pcDevicePath, string firstKitDirection, string secondKitDirection, string ifcName, int switchedDeviceVid)
        {
            _firstKit = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _firstKit.InitNotExist(pcDevicePath + firstKitDirection, ifcName, switchedDeviceVid);
            _secondKit = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _secondKit.InitNotExist(pcDevicePath + secondKitDirection, ifcName, switchedDeviceVid);
        }

        public IUrbDriver Active
        {
            get
            {
                lock (_sync)
                {
                    // Null whenever the last status was invalid, Off, or in any of the transition
                    // states, so callers must check for null before using the driver.
                    if (!_isValid) return null;
                    return _isFirstActive ? _firstKit : _secondKit;
                }
            }
        }

        public IUrbDriver Passive
        {
            get
            {
                lock (_sync)
                {
                    if (!_isValid) return null;
                    return _isFirstActive ? _secondKit : _firstKit;
                }
            }
        }

        public void OnNext(ComplexStatus value)
        {
            lock (_sync)
            {
                // An invalid status clears validity without reading State or the kit states.
                if (!value.IsValid)
                {
                    _isValid = false;
                    return;
                }
                switch (value.State.Value)
                {
                    case ComplexStateEnum.Off:
                        _isValid = false;
                        break;
                    // Only the On state makes the pair usable. If kit 1 is Active the first driver
                    // is active; any other kit 1 state makes the second driver active.
                    case ComplexStateEnum.On:
                        _isValid = true;
                        _isFirstActive = value.Kit1.State.Value == KitStateEnum.Active;
                        break;
                    case ComplexStateEnum.On1Action:
                        _isValid = false;
                        break;
                    case ComplexStateEnum.On2Action:
                        _isValid = false;
                        break;
                    case ComplexStateEnum.OffAction:
                        _isValid = false;
                        break;
                    default:
                        // An unknown state value throws out of OnNext, and the lock statement
                        // still releases _sync.
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
            // Blocks the calling thread until both drivers have finished disposing.
            DisposeAsync().Wait();
        }

        public bool IsDisposed { get; set; }
        public IUrbDriver First { get { return _firstKit; } }
        public IUrbDriver Second { get { return _secondKit; } }

        /// <summary>
        /// Either driver may be null if Init never ran or failed part-way, and a null driver is
        /// skipped.
        /// </summary>
        public async Task DisposeAsync()
        {
            if (_firstKit != null)
                await _firstKit.DisposeAsync();
            if (_secondKit != null)
                await _secondKit.DisposeAsync();
            IsDisposed = true;
        }
    }
}
