/*
 * Serves per-channel measurement arrays and stored limits for GLIDE channels. Measurements come
 * from whichever monitoring device _monDevSwitcher reports as active. Init sets up the switcher
 * with two kit directions and subscribes it to the RCU status stream, so status updates reach it.
 * Limits live in the complex device configuration _cfg under record ids "GlAnt" plus the channel
 * number. Reads deserialize such a record into ChannelLimitsData, and writes serialize into a new
 * instance of the record's type, write it and save. Init must finish before other calls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using NLog;

namespace ElbeBex.UrbNet
{
    public class GLIDEDriver2 : IGLIDEDriver2
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These are the two kit directions the switcher is set up with in Init.
        /// </summary>
        private const string MonDevKit1Direction = "3";
        private const string MonDevKit2Direction = "4";
        private const int MonDevVid = 295;
        private const string MonDevName = "MonDevILS2";

        private const int GLIDEChannelCount = 8;
        private const string GLIDEChannelPrefix = "GlAnt";

        private ICfgComplexDevice _cfg;
        private readonly ActiveDeviceSwitcher _monDevSwitcher = new ActiveDeviceSwitcher();
        /// <summary>
        /// Subscription to rcu.Status; disposing it stops status from reaching the switcher.
        /// </summary>
        private IDisposable _handle;

        public async Task Init(string virtualPath, ICfgComplexDevice cfg, IRcuDriver rcu)
        {
            _cfg = cfg;
            _logger.Trace("Инициализация тригера активного комплекта для Устройсва контроля");
            await _monDevSwitcher.Init(virtualPath, MonDevKit1Direction, MonDevKit2Direction, MonDevName,
                MonDevVid);
            // The switcher is initialised before it is subscribed, so status updates only reach a
            // set-up switcher.
            _handle = rcu.Status.Subscribe(_monDevSwitcher);
        }

        public int GetChannelsCount()
        {
            return GLIDEChannelCount;
        }

        public string GetChannelDisplayName(int antId)
        {
            // First throws if no record matches; for example, antId 3 looks for id "GlAnt3".
            return _cfg.Records.First(a => a.Id.Equals(GLIDEChannelPrefix + antId)).Title;
        }

        public async Task<MonDevChannelRtt[]> GetSDMRtt()
        {
            // Returns null, not an empty array, while no monitoring device is active, so callers
            // must check.
            if(_monDevSwitcher.Active==null) return null;
            var inst = await _monDevSwitcher.Active.Method("ChannelsSDM").Call(null);
            // Array length follows the item count the device returns, not GLIDEChannelCount; each
            // item is deserialized on its own.
            var res = new MonDevChannelRtt[inst.ItemsCount];
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                var ant = new MonDevChannelRtt();
                ant.DeserializeFrom(inst.getItem(i));
                res[i] = ant;
            }
            return res;
        }

        public async Task<MonDevChannelRtt[]> GetDDMRtt()
        {
            if (_monDevSwitcher.Active == null) return null;
            var inst = await _monDevSwitcher.Active.Method("ChannelsDDM").Call(null);
            var res = new MonDevChannelRtt[inst.ItemsCount];
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                var ant = new MonDevChannelRtt();
                ant.DeserializeFrom(inst.getItem(i));
                res[i] = ant;
            }
            return res;
        }

        public async Task<MonDevChannelRtt[]> GetMAGRtt()
        {
            if (_monDevSwitcher.Active == null) return null;
            var inst = await _monDevSwitcher.Active.Method("ChannelsMag").Call(null);
            var res = new MonDevChannelRtt[inst.ItemsCount];
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                var ant = new MonDevChannelRtt();
                ant.DeserializeFrom(inst.getItem(i));
                res[i] = ant;
            }
            return res;
        }



        public async Task<ChannelLimitsData> ReadLimits(int antId)
        {
            var instGlant = await _cfg.Read(GLIDEChannelPrefix + antId);
            var data = new ChannelLimitsData();
            data.DeserializeFrom(instGlant);
            return data;
        }

        public async Task<ChannelLimitsData[]> ReadAllLimits()
        {
            // Reads ids "GlAnt0" to "GlAnt7" one after another, awaiting each before the next.
            var data = new ChannelLimitsData[GetChannelsCount()];
            for (int i = 0; i < GetChannelsCount(); i++)
            {
                data[i] = await ReadLimits(i);
            }

            return data;
        }

        public async Task WriteLimits(int antId, ChannelLimitsData data)
        {
            var info = _cfg.Records.First(a => a.Id.Equals(GLIDEChannelPrefix + antId));
            // The instance is built from the record's own value type, so its layout matches what
            // _cfg stores under that id.
            var instData = info.ValueType.instantiate();
            data.SerializeTo(instData);
            await _cfg.Write(info.Id, instData);
            // Save follows every Write, so each WriteLimits call persists the configuration at
            // once.
            await _cfg.Save();
        }



        public bool IsDisposed { get; set; }

        public async Task DisposeAsync()
        {
            _logger.Trace("Начало процедуры освобождения ресурсов драйвера LOC");
            await _monDevSwitcher.DisposeAsync();
            // _handle stays null if Init never reached the subscription.
            if (_handle != null) _handle.Dispose();
            _logger.Trace("Окончание процедуры освобождения ресурсов драйвера LOC");
            IsDisposed = true;
        }
    }
}
