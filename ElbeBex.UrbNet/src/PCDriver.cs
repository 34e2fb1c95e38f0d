/*
 * Wraps a PC-side URB driver that exposes only the KitStatSec property and reads it as kit work
 * times. The factory hands out an unconnected PCDriver, and Init must run before ReadKitStat.
 * KitStat turns the raw second counts into TimeSpans.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet {
    internal class PCDriver : IPCDriver {
        private IUrbDriver _pcUrbDriver;
        private IUrbProperty _kitStatSecProp;


        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Calling this a second time returns at once. It is also safe before Init, because the
        /// driver is still null then.
        /// </summary>
        public async Task DisposeAsync() {
            if (IsDisposed) {
                return;
            }

            if (_pcUrbDriver != null) {
                await _pcUrbDriver.DisposeAsync();
            }
            IsDisposed = true;
        }

        /// <summary>
        /// Opens the device under the name "PC" before the property lookup, so the lookup runs
        /// against an initialized driver.
        /// </summary>
        public async Task Init(string devicePath) {
            _pcUrbDriver = UrbNetService.Instance.CreateService<IUrbDriver>();
            await _pcUrbDriver.Init(devicePath, "PC");
            _kitStatSecProp = _pcUrbDriver.Property("KitStatSec");
        }

        /// <summary>
        /// This depends on Init, since _kitStatSecProp stays null until then.
        /// </summary>
        public Task<KitStat> ReadKitStat() {
            return _kitStatSecProp.Read<KitStat>();
        }
    }

    public class PCDriverFactory : INetServiceFactory {
        public bool IsDisposed { get; private set; }

        public Task DisposeAsync() {
            // Disposing only sets the flag, on a task from the default factory.
            return Task.Factory.StartNew(() => IsDisposed = true);
        }

        public Type ServiceType {
            get { return typeof(IPCDriver); }
        }

        /// <summary>
        /// All arguments are ignored. The caller receives a fresh driver and must call Init on it.
        /// </summary>
        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice) {
            return new PCDriver();
        }
    }

    public class KitStat : IUrbDeserializable {
        public TimeSpan Kit1WorkTime { get; set; }
        public TimeSpan Kit2WorkTime { get; set; }

        public void DeserializeFrom(Instance inst) {
            // The raw value counts seconds, so 3700 becomes 01:01:40.
            Kit1WorkTime = TimeSpan.FromSeconds((uint) inst.Value.kit1_work_time);
            Kit2WorkTime = TimeSpan.FromSeconds((uint) inst.Value.kit2_work_time);
        }
    }
}
