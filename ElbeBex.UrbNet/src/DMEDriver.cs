/*
 * Polls a DME controller for real-time telemetry and exposes the readings as eleven streams
 * grouped into transmitter, pulse and reply-delay sets. Init connects the device switcher to the
 * RCU status feed, starts a periodic timer, then builds the streams. Each timer tick reads the
 * "realTimeTelemetry" property from whichever device the switcher reports as active and publishes
 * the snapshot on one shared subject. Every stream subscribes to that subject and pulls its own
 * field out of each snapshot. A null snapshot, caused by no active device or a failed read, puts
 * every stream into the unknown state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ElbeBex.Core.Common;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Description = Tormeno.Net.Desc.Instance;

namespace ElbeBex.UrbNet
{
    public class DMEDriver : IDMEDriver
    {
        /// <summary>
        /// Receives the RCU status notifications and supplies the device that each tick reads from.
        /// </summary>
        private readonly ActiveDeviceSwitcher _switcher = new ActiveDeviceSwitcher();
        private IRcuDriver _rcu;
        private IDisposable _timerSubscribe;
        /// <summary>
        /// Carries one telemetry snapshot per tick to all streams; null stands for "no reading this
        /// tick".
        /// </summary>
        private readonly Subject<Description> _rtt = new Subject<Description>();
        private readonly List<RttStream> _transmitter = new List<RttStream>();
        private readonly List<RttStream> _impuls = new List<RttStream>();
        private readonly List<RttStream> _delay = new List<RttStream>();
        /// <summary>
        /// Passed to the switcher as its two direction arguments, in this order.
        /// </summary>
        private const string FirstKitDirection = "2";
        private const string SecondKitDirection = "1";
        private const int ControllerDMEVid = 0x112;
        private const string ControllerDMEIfc = "ContrDME";

        public async Task Init(string devicePath, IRcuDriver rcuDriver, TimeSpan pollDeley, DMEDriverLimits limits)
        {
            // This is set before the argument check, so it stays true even when Init throws.
            IsPollActive = true;
            if (devicePath == null)
                throw new ArgumentNullException(nameof(devicePath));
            _rcu = rcuDriver;
            await _switcher.Init(devicePath, FirstKitDirection, SecondKitDirection, ControllerDMEIfc, ControllerDMEVid);
            // From here on, the switcher is notified of every RCU status change.
            _rcu.Status.Subscribe(_switcher);
            // The first tick comes one pollDeley after Init and then one every pollDeley; ticks
            // that arrive while IsPollActive is false are dropped, not queued.
            _timerSubscribe = Observable
                .Timer(pollDeley, pollDeley)
                .Where(a => IsPollActive)
                .Subscribe(UpdateTelemetryTick);
            // The "{0} Вт" format strings and the min/max limits are handed to the stream
            // unchanged, and the getter picks this field out of each snapshot.
            AddNewStream(_transmitter, 0, 500, "Мощность ПУМ", "powerPUM", "{0} Вт", "{0} Вт", limits.TransmitterPowerPum.Min, limits.TransmitterPowerPum.Max, a => (int)a.getItem("powerPUM").Value);
            AddNewStream(_transmitter, 0, 500, "Мощность падающая", "power_direct", "{0}  Вт", "{0}  Вт", limits.TransmitterPowerDirect.Min, limits.TransmitterPowerDirect.Max, a => (int)a.getItem("power_direct").Value);
            AddNewStream(_transmitter, -100, 100, "Разность мощности импульсов", "deltaPower", "{0:F2} %", "{0:F2} %", limits.TransmitterDeltaPower.Min, limits.TransmitterDeltaPower.Max, a => (double)a.getItem("deltaPower").Value);
            AddNewStream(_transmitter, 1, 5, "КСВН", "vswr", "{0:F2}", "{0:F2}", limits.TransmitterVswr.Min, limits.TransmitterVswr.Max, a => (double)a.getItem("vswr").Value);
            AddNewStream(_impuls, 0, 10, "Длительность", "pulseWidth", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsWidth.Min, limits.ImpulsWidth.Max, a => (double)a.getItem("pulseWidth").Value);
            AddNewStream(_impuls, 0, 10, "Фронт", "pulseRising", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsRising.Min, limits.ImpulsRising.Max, a => (double)a.getItem("pulseRising").Value);
            AddNewStream(_impuls, 0, 10, "Срез", "pulseFalling", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsFalling.Min, limits.ImpulsFalling.Max, a => (double)a.getItem("pulseFalling").Value);
            AddNewStream(_impuls, 0, 30, "Кодовый интервал ответа", "spanReply", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsReply.Min, limits.ImpulsReply.Max, a => (double)a.getItem("spanReply").Value);
            // The three delay readings sit one level deeper, under the "tDelay" item of the
            // snapshot.
            AddNewStream(_delay, 0, 100, "Задержка ответа при уровне -55 dBW", "tDelay_6", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsDelay6.Min, limits.ImpulsDelay6.Max, a => (double)a.getItem("tDelay").getItem("tDelay_6").Value);
            AddNewStream(_delay, 0, 100, "Задержка ответа при уровне -79 dBW", "tDelay_4", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsDelay4.Min, limits.ImpulsDelay4.Max, a => (double)a.getItem("tDelay").getItem("tDelay_4").Value);
            AddNewStream(_delay, 0, 100, "Задержка ответа при уровне -102 dBW", "tDelay_2", "{0:F2} мкс", "{0:F2} мкс", limits.ImpulsDelay2.Min, limits.ImpulsDelay2.Max, a => (double)a.getItem("tDelay").getItem("tDelay_2").Value);
        }

        private void AddNewStream(List<RttStream> streams, double absoluteMin, double absoluteMax, string title, string id, string limitFormatString, string valueFormatString, double min, double max, Func<Description, double> getter)
        {
            // The middle limit is the midpoint: for min 2 and max 10 it is 6.
            var powerPum = new RttStream(absoluteMin, absoluteMax, null, title, id, limitFormatString, valueFormatString, new RttLimits(min, (min + max)/2, max));
            // A getter that throws here marks this reading unknown for that snapshot; the
            // subscription stays active.
            _rtt.Where(a => a != null).Subscribe(a => { double v; try { v = getter(a); } catch (Exception) { powerPum.SetUnknownState(); return; } powerPum.UpdateValue(v); });
            // A null snapshot skips the getter entirely and puts this stream into the unknown
            // state.
            _rtt.Where(a => a == null).Subscribe(_ => powerPum.SetUnknownState());
            streams.Add(powerPum);
        }

        public bool IsPollActive { get; set; }

        public IEnumerable<IRttStream> TransmitterTelemetry()
        {
            return _transmitter;
        }

        public IEnumerable<IRttStream> ImpulsTelemetry()
        {
            return _impuls;
        }

        public IEnumerable<IRttStream> DelayAnswerTelemetry()
        {
            return _delay;
        }

        /// <summary>
        /// 1 while a tick is in progress and 0 otherwise; it is changed only through Interlocked.
        /// </summary>
        private int _updateTelemetryBusy;

        private async void UpdateTelemetryTick(long l)
        {
            // If a tick is still awaiting its read, the new tick is skipped. For example, a 3 s
            // read on a 1 s period drops the two ticks that come in during it.
            if (Interlocked.CompareExchange(ref _updateTelemetryBusy, 1, 0) != 0) return;
            try
            {
                if (_switcher.Active == null)
                {
                    _rtt.OnNext(null);
                    return;
                }
                var des = await _switcher.Active.Property("realTimeTelemetry").Read();
                _rtt.OnNext(des);
            }
            catch (Exception)
            {
                // Any failure here is reported as a null snapshot, so every stream turns unknown
                // rather than keeping a stale value.
                _rtt.OnNext(null);
            }
            finally
            {
                // The flag is released in finally, so a failed read cannot stop later ticks from
                // running.
                Interlocked.Exchange(ref _updateTelemetryBusy, 0);
            }
        }

        public bool IsDisposed { get; set; }

        public async Task DisposeAsync()
        {
            // The timer is stopped first, so no new tick starts while the switcher and subject are
            // torn down.
            if (_timerSubscribe != null) _timerSubscribe.Dispose();
            if (_switcher != null) await _switcher.DisposeAsync();
            _rtt.Dispose();
            IsDisposed = true;
        }
    }
}
