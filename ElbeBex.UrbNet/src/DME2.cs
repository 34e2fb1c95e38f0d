/*
 * Reports and configures a two-kit DME complex over UrbNet. DME2ProxyDriver looks up the device at
 * the given path and, depending on its Cid, hands every call to a DME2Driver or a Dme21Driver.
 * Either driver opens one UrbNet driver per kit in Init and answers each telemetry getter by
 * reading a named property from the chosen kit. Kit parameters come from the ICfgComplex
 * configuration records named KIT1 or KIT2 instead of the devices. Init has to finish before any
 * getter or setter is used.
 */
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using System;
using System.Linq;

namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Состояние КОМПЛЕКСА ДМЕ\2
    /// </summary>
    public class DME2Status : IUrbDeserializable
    {
        /// <summary>
        /// Parameter health, taken from bits 0 to 3 of the raw value.
        /// </summary>
        public DMEStatus Params { get; set; }

        /// <summary>
        /// Hardware health, taken from bits 4 to 7 of the raw value.
        /// </summary>
        public DMEStatus Hardware { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Starts as None, so a value with none of bits 0 to 3 set stays None.
            Params = DMEStatus.None;

            // The checks run from the lowest bit up and each one overwrites the last, so the
            // highest set bit wins: with bits 1 and 3 set, Params ends as Alarm.
            if ((int) inst.Value.bit0 != 0)
                Params = DMEStatus.Ok;
            if ((int) inst.Value.bit1 != 0)
                Params = DMEStatus.Warning;
            if ((int) inst.Value.bit2 != 0)
                Params = DMEStatus.NotWork;
            if ((int) inst.Value.bit3 != 0)
                Params = DMEStatus.Alarm;

            // Same scheme for the upper nibble: bits 4 and 6 set give NotWork.
            Hardware = DMEStatus.None;

            if ((int) inst.Value.bit4 != 0)
                Hardware = DMEStatus.Ok;
            if ((int) inst.Value.bit5 != 0)
                Hardware = DMEStatus.Warning;
            if ((int) inst.Value.bit6 != 0)
                Hardware = DMEStatus.NotWork;
            if ((int) inst.Value.bit7 != 0)
                Hardware = DMEStatus.Alarm;

        }
    }


    /// <summary>
    /// Драйвер ДМЕ\2
    /// </summary>
    public class DME2ProxyDriver : IDME2Driver
    {
        /// <summary>
        /// Set only by Init. It is typed as DME2Driver so it can hold either model.
        /// </summary>
        private DME2Driver _driver;

        public bool IsDisposed
        {
            // Forwards to the inner driver, so the value comes from the last DisposeAsync on that
            // driver.
            get { return _driver.IsDisposed; }
        }

        /// <summary>
        /// Every other member forwards to the driver chosen in Init, so calling any of them before
        /// Init completes throws NullReferenceException; this one then has nothing to dispose.
        /// </summary>
        public Task DisposeAsync()
        {
            return _driver?.DisposeAsync() ?? Task.FromResult(0);
        }

        public async Task Init(string virtualPath, ICfgComplex cfg)
        {
            // The device map is asked for the device at virtualPath, and its Cid chooses the
            // concrete driver.
            DeviceInfo device = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(virtualPath);

            // Only Cid 352 and 360 assign a driver.
            switch (device.Cid)
            {
                case 352:
                    _driver = new DME2Driver();
                    break;

                case 360:
                    _driver = new Dme21Driver();
                    break;
            }

            // The chosen driver opens its own kit connections with the same path and
            // configuration.
            await _driver.Init(virtualPath, cfg);
        }

        public Task<DME2PowerTelemetry> GetPowerRtt(DME2Kit kit)
        {
            return _driver.GetPowerRtt(kit);
        }

        public Task<DME2ImpulseParams> GetImpulseRtt(DME2Kit kit)
        {
            return _driver.GetImpulseRtt(kit);
        }

        public Task<int> GetTrancieverRating(DME2Kit kit)
        {
            return _driver.GetTrancieverRating(kit);
        }

        public Task<DME2KitParam> GetKitParam(DME2Kit kit)
        {
            return _driver.GetKitParam(kit);
        }

        public Task<DME2ReplyDelay> GetReplyDelayRtt(DME2Kit kit)
        {
            return _driver.GetReplyDelayRtt(kit);
        }

        public Task<DME2Efficiency> GetEfficiencyRtt(DME2Kit kit)
        {
            return _driver.GetEfficiencyRtt(kit);
        }

        public Task<DME2Status> GetState(DME2Kit kit)
        {
            return _driver.GetState(kit);
        }

        public Task<DME2PowerSupply> GetPowerSupply(DME2Kit kit)
        {
            return _driver.GetPowerSupply(kit);
        }

        public Task SetKitParam(DME2Kit kit, DME2KitParam value)
        {
            return _driver.SetKitParam(kit, value);
        }
    }


    /// <summary>
    /// Драйвер ДМЕ\2
    /// </summary>
    public class DME2Driver : IDME2Driver
    {
        /// <summary>
        /// The UrbNet driver for Kit1. It is assigned in Init and stays null until then.
        /// </summary>
        protected IUrbDriver _kit1;

        protected IUrbDriver _kit2;

        protected ICfgComplex _cfg;

        /// <summary>
        /// The suffix is added to the complex path to get the kit's device path, so Kit1 uses the
        /// path ending in "2" and Kit2 the one ending in "1".
        /// </summary>
        protected const string ContrKit1 = "2";

        protected const string ContrKit2 = "1";

        public virtual async Task Init(string virtualPath, ICfgComplex cfg)
        {
            // Both arguments are checked before any field is set, so a null argument leaves the
            // driver untouched.
            if (virtualPath == null) throw new ArgumentNullException("virtualPath");
            if (cfg == null) throw new ArgumentNullException("cfg");

            _cfg = cfg;

            // Each kit gets its own IUrbDriver, set up at its suffixed path with type "CDME" and
            // 354. The two are initialised one after the other.
            _kit1 = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _kit1.InitNotExist(virtualPath + ContrKit1, "CDME", 354);
            _kit2 = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _kit2.InitNotExist(virtualPath + ContrKit2, "CDME", 354);
        }

        public Task<DME2PowerTelemetry> GetPowerRtt(DME2Kit kit)
        {
            // Picks the kit in the same way as GetDriver. A kit value other than Kit1 or Kit2
            // throws ArgumentOutOfRangeException.
            switch (kit)
            {
                case DME2Kit.Kit1:
                    return _kit1.Property("powerTelemetry").Read<DME2PowerTelemetry>();
                case DME2Kit.Kit2:
                    return _kit2.Property("powerTelemetry").Read<DME2PowerTelemetry>();
            }

            throw new ArgumentOutOfRangeException("kit");
        }

        /// <summary>
        /// Maps the kit enum to its UrbNet driver. Every per-kit getter below relies on this.
        /// </summary>
        private IUrbDriver GetDriver(DME2Kit kit)
        {
            switch (kit)
            {
                case DME2Kit.Kit1:
                    return _kit1;

                case DME2Kit.Kit2:
                    return _kit2;
            }

            throw new ArgumentOutOfRangeException("kit");
        }

        /// <summary>
        /// Gives the Id of the configuration record that holds the kit's parameters.
        /// </summary>
        private string GetKitParamName(DME2Kit kit)
        {
            switch (kit)
            {
                case DME2Kit.Kit1:
                    return "KIT1";
                case DME2Kit.Kit2:
                    return "KIT2";
            }

            throw new ArgumentOutOfRangeException("kit");
        }

        public Task<DME2ImpulseParams> GetImpulseRtt(DME2Kit kit)
        {
            return GetDriver(kit).Property("impulseParams").Read<DME2ImpulseParams>();
        }

        public async Task<int> GetTrancieverRating(DME2Kit kit)
        {
            // Reads the raw instance instead of a typed object and returns only its
            // trancieverRating member.
            Instance instance = await GetDriver(kit).Property("trancieverTelemetry").Read();

            return instance.Value.trancieverRating;
        }

        public Task<DME2ReplyDelay> GetReplyDelayRtt(DME2Kit kit)
        {
            return GetDriver(kit).Property("replyDelay").Read<DME2ReplyDelay>();
        }

        public Task<DME2Efficiency> GetEfficiencyRtt(DME2Kit kit)
        {
            return GetDriver(kit).Property("efficiency").Read<DME2Efficiency>();
        }

        public Task<DME2Status> GetState(DME2Kit kit)
        {
            // The sSKit property is decoded by DME2Status.DeserializeFrom into Params and
            // Hardware.
            return GetDriver(kit).Property("sSKit").Read<DME2Status>();
        }

        public Task<DME2PowerSupply> GetPowerSupply(DME2Kit kit)
        {
            return GetDriver(kit).Property("powerSupply").Read<DME2PowerSupply>();
        }

        public async Task<DME2KitParam> GetKitParam(DME2Kit kit)
        {
            // Считываем конфигурацию устройства
            Instance extractCfgInstance = await _cfg.Read(GetKitParamName(kit));
            // The record read from the configuration is decoded into a new DME2KitParam, not into
            // a cached object.
            var res = new DME2KitParam();
            res.DeserializeFrom(extractCfgInstance);
            return res;
        }

        public Task SetKitParam(DME2Kit kit, DME2KitParam value)
        {
            // First throws InvalidOperationException when the configuration has no record with the
            // kit's Id. A fresh instance of that record's value type gives SerializeTo a correctly
            // shaped target.
            Instance extractCfgInstance = _cfg.Records.First(a => a.Id.Equals(GetKitParamName(kit)))
                                              .ValueType.instantiate();
            value.SerializeTo(extractCfgInstance);
            // The whole record is written back under the same Id it was looked up by.
            return _cfg.Write(GetKitParamName(kit), extractCfgInstance);
        }

        /// <summary>
        /// СССП уже удалено?
        /// </summary>
        public bool IsDisposed { get; set; }

        /// <summary>
        /// Both _kit1 and _kit2 are disposed. IsDisposed becomes true even when
        /// Init never ran and _kit1 is null.
        /// </summary>
        public async Task DisposeAsync()
        {
            if (_kit1 != null)
            {
                // The kits are disposed in turn, Kit1 first, and IsDisposed is set only after both
                // awaits succeed.
                await _kit1.DisposeAsync();
            }

            if (_kit2 != null)
            {
                await _kit2.DisposeAsync();
            }

            IsDisposed = true;
        }
    }

    /// <summary>
    /// The DME 2.1 model. It shares all getters, setters and disposal with DME2Driver and differs
    /// only in how Init sets up the kit drivers.
    /// </summary>
    public class Dme21Driver : DME2Driver
    {
        public override async Task Init(string virtualPath, ICfgComplex cfg)
        {
            if (virtualPath == null) throw new ArgumentNullException("virtualPath");
            if (cfg == null) throw new ArgumentNullException("cfg");

            _cfg = cfg;

            _kit1 = UrbNetHelper.GetUrb(UrbNetService.Instance);
            // Same setup as the base Init but with device type "CDMEv21" and 361.
            await _kit1.InitNotExist(virtualPath + ContrKit1, "CDMEv21", 361);
            _kit2 = UrbNetHelper.GetUrb(UrbNetService.Instance);
            await _kit2.InitNotExist(virtualPath + ContrKit2, "CDMEv21", 361);
        }
    }
}
