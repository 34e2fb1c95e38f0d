/*
 * Provides LOC channel data by routing reads to devices chosen by three ActiveDeviceSwitcher
 * instances, and stores per-channel limits in the complex-device configuration. Init stores the
 * configuration, initializes each switcher with its direction pair, device name and VID, then
 * subscribes it to the RCU status stream. Monitoring reads go to the active device of the
 * monitoring switcher, and modulator reads go to the active or passive device of the wide or
 * narrow switcher. Limit reads and writes use configuration ids built as the channel prefix plus
 * the channel number. Init must complete before other members are used, because it sets _cfg and
 * configures the switchers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using NLog;


namespace ElbeBex.UrbNet
{
    public class LOCDriver2 : ILOCDriver2
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serves the SDM, DDM and MAG reads; the other two switchers serve the modulator reads.
        /// </summary>
        private readonly ActiveDeviceSwitcher _monDevSwitcher = new ActiveDeviceSwitcher();
        private readonly ActiveDeviceSwitcher _locModWideSwitcher = new ActiveDeviceSwitcher();
        private readonly ActiveDeviceSwitcher _locModNarrowSwitcher = new ActiveDeviceSwitcher();

        private const string MonDevKit1Direction = "3";
        private const string MonDevKit2Direction = "4";

        /// <summary>
        /// Each switcher receives its own pair of direction strings as kit 1 and kit 2.
        /// </summary>
        private const string LocModWideKit1Direction = "5";
        private const string LocModWideKit2Direction = "6";


        private const string LocModNarrowKit1Direction = "1";
        private const string LocModNarrowKit2Direction = "2";


        /// <summary>
        /// The wide and narrow switchers get the same device name and VID, so only their direction
        /// pairs tell them apart.
        /// </summary>
        private const int LocModDevVid = 292;
        private const string LocModDevName = "LocModV13";

        private const int MonDevVid = 295;
        private const string MonDevName = "MonDevILS2";
        /// <summary>
        /// ReadAllLimits uses this count to read channels 0 through 20.
        /// </summary>
        private const int LOCChannelCount = 21;
        private const string LOCChannelPrefix = "ANT_ARRAY_LDA";

        /// <summary>
        /// Assigned only in Init; the limit and display-name methods dereference it without a null
        /// check.
        /// </summary>
        private ICfgComplexDevice _cfg;

        /// <summary>
        /// Kept so that DisposeAsync can end the three status subscriptions.
        /// </summary>
        private IDisposable _subscribe1;
        private IDisposable _subscribe2;
        private IDisposable _subscribe3;

        public async Task Init(string virtualPath, ICfgComplexDevice cfg, IRcuDriver rcu)
        {
            _cfg = cfg;

            _logger.Trace("Инициализация тригера активного комплекта для Устройсва контроля");
            // Each switcher's Init is awaited before it is subscribed, so it is configured before
            // it receives status updates.
            await _monDevSwitcher.Init(virtualPath, MonDevKit1Direction, MonDevKit2Direction, MonDevName, MonDevVid);
            _subscribe1 = rcu.Status.Subscribe(_monDevSwitcher);

            _logger.Trace("Инициализация тригера активного комплекта для Модулятора ШК");
            await _locModWideSwitcher.Init(virtualPath, LocModWideKit1Direction, LocModWideKit2Direction,
                LocModDevName,
                LocModDevVid);
            _subscribe2 = rcu.Status.Subscribe(_locModWideSwitcher);

            _logger.Trace("Инициализация тригера активного комплекта для Модулятора УК");
            await _locModNarrowSwitcher.Init(virtualPath, LocModNarrowKit1Direction, LocModNarrowKit2Direction,
                LocModDevName,
                LocModDevVid);
            _subscribe3 = rcu.Status.Subscribe(_locModNarrowSwitcher);
        }

        public int GetChannelsCount()
        {
            return LOCChannelCount;
        }

        public string GetChannelDisplayName(int antId)
        {
            // For antId 5 this looks for the record "ANT_ARRAY_LDA5"; First throws
            // InvalidOperationException if no record has that id.
            var dir = _cfg.Records.First((a) => { return a.Id.Equals($"{LOCChannelPrefix}{antId}"); });
            return dir.Title;
        }

        public async Task<MonDevChannelRtt[]> GetSDMRtt()
        {
            // With no active monitoring device the result is null, not an empty array, so callers
            // must check for null.
            if (_monDevSwitcher.Active == null)
            {
                return null;
            }
            // The array length comes from ItemsCount, and item i is deserialized into element i,
            // so the order of the returned items is kept.
            var rawData = await _monDevSwitcher.Active.Method("ChannelsSDM").Call();
            var data = new MonDevChannelRtt[rawData.ItemsCount];

            for (var i = 0; i < rawData.ItemsCount; i++)
            {
                var m = new MonDevChannelRtt();
                m.DeserializeFrom(rawData.getItem(i));
                data[i] = m;
            }

            return data;
        }

        public async Task<MonDevChannelRtt[]> GetDDMRtt()
        {
            if (_monDevSwitcher.Active == null)
            {
                return null;
            }

            // Same pattern as GetSDMRtt, calling "ChannelsDDM" instead.
            var rawData = await _monDevSwitcher.Active.Method("ChannelsDDM").Call();

            var data = new MonDevChannelRtt[rawData.ItemsCount];

            for (var i = 0; i < rawData.ItemsCount; i++)
            {
                var m = new MonDevChannelRtt();
                m.DeserializeFrom(rawData.getItem(i));
                data[i] = m;
            }

            return data;
        }

        public async Task<MonDevChannelRtt[]> GetMAGRtt()
        {
            if (_monDevSwitcher.Active == null)
            {
                return null;
            }

            // Same pattern as GetSDMRtt, calling "ChannelsMag" instead.
            var rawData = await _monDevSwitcher.Active.Method("ChannelsMag").Call();

            var data = new MonDevChannelRtt[rawData.ItemsCount];

            for (var i = 0; i < rawData.ItemsCount; i++)
            {
                var m = new MonDevChannelRtt();
                m.DeserializeFrom(rawData.getItem(i));
                data[i] = m;
            }

            return data;
        }

        public async Task<LocModRttData> GetLocModWideActiveRtt()
        {
            if (_locModWideSwitcher.Active == null)
            {
                return null;
            }
            // Reads the "rtt" property of whichever device the wide switcher currently reports as
            // active.
            return await _locModWideSwitcher.Active.Property("rtt").Read<LocModRttData>();
        }

        public async Task<LocModRttData> GetLocModNarrowActiveRtt()
        {
            if (_locModNarrowSwitcher.Active == null)
            {
                return null;
            }
            return await _locModNarrowSwitcher.Active.Property("rtt").Read<LocModRttData>();
        }

        public async Task<LocModRttData> GetLocModWidePassiveRtt()
        {
            if (_locModWideSwitcher.Passive == null)
            {
                return null;
            }
            // Reads from the passive device, so the caller can compare it with the active one.
            return await _locModWideSwitcher.Passive.Property("rtt").Read<LocModRttData>();

        }

        public async Task<LocModRttData> GetLocModNarrowPassiveRtt()
        {
            if (_locModNarrowSwitcher.Passive == null)
            {
                return null;
            }

            return await _locModNarrowSwitcher.Passive.Property("rtt").Read<LocModRttData>();
             
        }

        public async Task<ChannelLimitsData> ReadLimits(int antId)
        {
            // Builds the id the same way as GetChannelDisplayName and WriteLimits.
            var dependencyId = $"{LOCChannelPrefix}{antId}";

            var data = await _cfg.Read(dependencyId);
            var res = new ChannelLimitsData();
            res.DeserializeFrom(data);

            return res;
        }

        public async Task<ChannelLimitsData[]> ReadAllLimits()
        {
            // Element i holds the limits for "ANT_ARRAY_LDA{i}". Reads are awaited one at a time,
            // and any failing read makes the whole call fail.
            var data = new ChannelLimitsData[GetChannelsCount()];
            for (var i = 0; i < GetChannelsCount(); i++)
            {
                data[i] = await ReadLimits(i);
            }

            return data;
        }

        public async Task WriteLimits(int antId, ChannelLimitsData data)
        {
            var dependencyId = $"{LOCChannelPrefix}{antId}";


            // The record is looked up to get its value type; First throws if the id is not
            // present.
            var dir = _cfg.Records.First((a) => { return a.Id.Equals(dependencyId); });

            // A fresh value of the record's type is filled from data, written, and then saved, so
            // each call persists the configuration.
            var value = dir.ValueType.instantiate();
            data.SerializeTo(value);

            await _cfg.Write(dir.Id, value);
            await _cfg.Save();
        }

        public bool IsDisposed { get; set; }

        /// <summary>
        /// Disposes the switchers first and then the subscriptions; IsDisposed becomes true only if
        /// every step finishes without throwing.
        /// </summary>
        public async Task DisposeAsync()
        {
            _logger.Trace("Начало процедуры освобождения ресурсов драйвера LOC");

            await _monDevSwitcher.DisposeAsync();
            await _locModNarrowSwitcher.DisposeAsync();
            await _locModWideSwitcher.DisposeAsync();

            _subscribe1?.Dispose();
            _subscribe2?.Dispose();
            _subscribe3?.Dispose();

            _logger.Trace("Окончание процедуры освобождения ресурсов драйвера LOC");
            IsDisposed = true;
        }
    }
}
