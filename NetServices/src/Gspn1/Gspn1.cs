/*
 * Drives the GSPN-1 generator through a DeviceRemote opened at a path with the fixed Vid.
 * Properties are read with Get, written with Set by name, and actions run with Call. Gspn1Driver
 * keeps BeaconType locally: Init reads it once, SetBeaconType updates it after the remote write,
 * and GetModulation picks the mode record from that cached value. Gspn1Helper creates the driver
 * through NetThread.RunAsync and awaits Init before returning it. It also looks the device up in
 * the description library and converts microvolts to dBm.
 */
using System;
using System.Threading.Tasks;
using Tormeno.Net.Desc;

namespace Net.Services.Gspn1.Cuba
{
  /// <summary>
  /// What a signal source tells of its modulation: the beacon it imitates, that beacon's mode,
  /// and the marker's keying frequency.
  /// </summary>
  public interface IModulation
  {
    /// <summary>
    /// Implementations return a held value, so reading it costs no device round-trip.
    /// </summary>
    CurrDevTypeEnum BeaconType { get; }
    Task<UrbType> GetModulation();
    Task SetFmod(int fmod);
  }

  /// <summary>
  /// The GSPN-1 navigation signal generator.
  /// </summary>
  public interface IGspn1 : IModulation
  {
    string VirtualPath { get; }
    Task SetBeaconType(CurrDevTypeEnum type);
    Task PowerOn();
    Task PowerOff();
    Task<SGspn1Config> GetConfig();
    Task SetFreq(long hz);
    Task SetPower(double dBm);
    Task<double> GetPower();
    Task SetCam(double cam);
    Task SetDdm(double ddm);
    Task SetAzimuth(double azimuth);
    Task SetModeMarker(EModeMarkerEnum mode);
    Task SetDefaultSettings();
    Task<LocMode> GetLocMode();
    Task SetLocMode(Action<LocMode> fill);
    Task<GlideMode> GetGlideMode();
    Task SetGlideMode(Action<GlideMode> fill);
    Task<VorMode> GetVorMode();
    Task SetVorMode(Action<VorMode> fill);
    Task<MarkerMode> GetMarkerMode();
    Task SetMarkerMode(Action<MarkerMode> fill);
    Task<ConfID_Loc_Vor_Sp50Loc> GetId();
    Task SetId(ConfID_Loc_Vor_Sp50Loc id);
  }

  /// <summary>
  /// IGspn1 over the generator's own interface (uddb/GSPN1.dev).
  /// </summary>
  public class Gspn1Driver : IGspn1, IDisposable
  {
    /// <summary>
    /// Owned by the driver and released in Dispose.
    /// </summary>
    private readonly DeviceRemote _remote;

    public Gspn1Driver(IUddbNetService net, string path)
    {
      _remote = new DeviceRemote(net, path, Gspn1Helper.Vid);
    }

    public string VirtualPath => _remote.Path;

    public CurrDevTypeEnum BeaconType { get; private set; }

    /// <summary>Reads the beacon type the generator is set to.</summary>
    public async Task Init()
    {
      // The number is cast straight to the enum. An unlisted number stays an unnamed value, and
      // GetModulation then returns null.
      long v;
      (await _remote.Get("BeaconType")).tryCastToLong(out v);
      BeaconType = (CurrDevTypeEnum)v;
    }

    public async Task SetBeaconType(CurrDevTypeEnum type)
    {
      // The cached type changes only after Set completes. If the write throws, BeaconType keeps
      // its old value.
      await _remote.Set("BeaconType", a => a.Value = (long)type);
      BeaconType = type;
    }

    public Task PowerOn() => _remote.Call("PowerOn");

    public Task PowerOff() => _remote.Call("PowerOff");

    public async Task<SGspn1Config> GetConfig() => new SGspn1Config(await _remote.Get("Config"));

    /// <summary>The mode of the beacon the generator imitates (null for none).</summary>
    public async Task<UrbType> GetModulation()
    {
      // Uses the cached type, so Init or SetBeaconType must have run. None, Rdm, Count, ILS and
      // any unlisted number fall to null.
      switch (BeaconType)
      {
        case CurrDevTypeEnum.Loc: return await GetLocMode();
        case CurrDevTypeEnum.Glide: return await GetGlideMode();
        case CurrDevTypeEnum.Vor: return await GetVorMode();
        case CurrDevTypeEnum.Marker: return await GetMarkerMode();
        default: return null;
      }
    }

    public Task SetFreq(long hz) => _remote.Set("Freq", a => a.Value = hz);

    public Task SetPower(double dBm) => SetReal("Power", dBm);

    public async Task<double> GetPower()
    {
      double v;
      (await _remote.Get("Power")).tryCastToDouble(out v);
      return v;
    }

    public Task SetCam(double cam) => SetReal("Cam", cam);

    public Task SetDdm(double ddm) => SetReal("Ddm", ddm);

    public Task SetAzimuth(double azimuth) => SetReal("Azimuth", azimuth);

    public Task SetFmod(int fmod) => _remote.Set("Fmod", a => a.Value = (long)fmod);

    public Task SetModeMarker(EModeMarkerEnum mode) => _remote.Set("ModeMarker", a => a.Value = (long)mode);

    public Task SetDefaultSettings() => _remote.Call("SetDefaultSettings");

    /// <summary>
    /// The item must be a RealInstance; any other kind makes the cast throw InvalidCastException.
    /// </summary>
    private Task SetReal(string name, double value) => _remote.Set(name, a => ((RealInstance)a).RealValue = value);

    public async Task<LocMode> GetLocMode() => new LocMode(await _remote.Get("LocMode"));

    /// <summary>
    /// fill edits a LocMode over the instance that Set hands to the lambda, so whatever fill
    /// changes is what gets written.
    /// </summary>
    public Task SetLocMode(Action<LocMode> fill) => _remote.Set("LocMode", a => fill(new LocMode(a)));

    public async Task<GlideMode> GetGlideMode() => new GlideMode(await _remote.Get("GlideMode"));

    public Task SetGlideMode(Action<GlideMode> fill) => _remote.Set("GlideMode", a => fill(new GlideMode(a)));

    public async Task<VorMode> GetVorMode() => new VorMode(await _remote.Get("VorMode"));

    public Task SetVorMode(Action<VorMode> fill) => _remote.Set("VorMode", a => fill(new VorMode(a)));

    public async Task<MarkerMode> GetMarkerMode() => new MarkerMode(await _remote.Get("MarkerMode"));

    public Task SetMarkerMode(Action<MarkerMode> fill) => _remote.Set("MarkerMode", a => fill(new MarkerMode(a)));

    public async Task<ConfID_Loc_Vor_Sp50Loc> GetId() => new ConfID_Loc_Vor_Sp50Loc(await _remote.Get("Id"));

    /// <summary>
    /// Copies the given instance's contents into the remote item rather than replacing it.
    /// </summary>
    public Task SetId(ConfID_Loc_Vor_Sp50Loc id) => _remote.Set("Id", a => a.copyFrom(id.GetInstance()));

    public void Dispose()
    {
      _remote.Dispose();
    }
  }

  public static class Gspn1Helper
  {
    /// <summary>
    /// Passed to every DeviceRemote this driver opens.
    /// </summary>
    public const int Vid = 0x1020;
    public const string DeviceName = "GSPN1";

    /// <summary>
    /// The GSPN-1 driver of the generator at <paramref name="virtualPath"/>, with its beacon type read.
    /// </summary>
    public static async Task<IGspn1> GetGspn1(IUrbHost host, string virtualPath)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      // The constructor runs through NetThread.RunAsync; Init runs after it so BeaconType is
      // filled before the caller sees the driver.
      var driver = await NetThread.RunAsync(net, () => new Gspn1Driver(net, virtualPath));
      await driver.Init();
      return driver;
    }

    public static int GetGspn1DeviceVid(IUddbNetService net)
    {
      return Describe(net).VID;
    }

    public static int GetGspn1DeviceCid(IUddbNetService net)
    {
      return Describe(net).CID;
    }

    /// <summary>
    /// Throws InvalidOperationException when the library has no entry named "GSPN1". Both Vid and
    /// Cid lookups go through here.
    /// </summary>
    private static iDevice Describe(IUddbNetService net)
    {
      var dev = net.DeviceLibrary.getDevice(DeviceName);
      if (dev == null)
        throw new InvalidOperationException("The device library describes no " + DeviceName);
      return dev;
    }

    /// <summary>
    /// Sets the output level given in microvolts into 50 Ohm: 10·lg(20·U²) dBm (U in volts), as
    /// the tool's own uV-to-dB conversion; 1 uV is -106.99 dBm.
    /// </summary>
    public static Task SetPowerInuV(this IGspn1 gen, double uV)
    {
      // For 1000 uV: U is 1e-3, 20·U² is 2e-5, and the result is -46.99 dBm. For 0 uV, Log10(0) is
      // negative infinity, which is passed to SetPower as is.
      var dBm = 10 * Math.Log10(20.0 * Math.Pow(uV / 1e6, 2));
      return gen.SetPower(dBm);
    }
  }

  public static class BeaconTypeHalper
  {
    public static string GetDisplayName(this CurrDevTypeEnum type)
    {
      // The default branch covers None, Rdm, Count, ILS and any unlisted number.
      switch (type)
      {
        case CurrDevTypeEnum.Loc: return "Курсовой радиомаяк";
        case CurrDevTypeEnum.Glide: return "Глиссадный радиомаяк";
        case CurrDevTypeEnum.Vor: return "VOR";
        case CurrDevTypeEnum.Marker: return "Маркерный радиомаяк";
        default: return "Не выбран";
      }
    }
  }
}
