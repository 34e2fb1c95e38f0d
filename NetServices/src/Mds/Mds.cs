/*
 * Drives the ASCD test chassis over the net. MdsDriver turns each IMds call into one DeviceRemote
 * property read, property write or method call on the device's own interface, then casts or wraps
 * the returned Instance. Ascd finds and opens the device, then polls ConnectedBlocks once a second
 * and publishes the connection state and the reported receiver units as observable values. Driver
 * stays null until Init has built it. Poll never lets an exception escape: a failed call sets
 * Connection to Connecting and BlocksConnected to None.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using Tormeno.Net.Desc;

namespace Net.Services.ASCD
{
  /// <summary>
  /// The ASCD device's description (uddb/ASCD.dev).
  /// </summary>
  public static class AscdDescription
  {
    /// <summary>
    /// MdsDriver opens the remote interface with this VID, and Ascd.Init matches it against each
    /// net device's VID when no path is given.
    /// </summary>
    public const int Vid = 0x1050;
  }

  /// <summary>
  /// An indicator's value as the marker scripts cast it to EModulationTypeEnum: unused is 0, an
  /// indicator with no modulation on it.
  /// </summary>
  public enum ALS { unused = 0 }
}

namespace Net.Services.Mds
{
  /// <summary>
  /// The ASCD test chassis: its driver, whether it answers, and which receiver units it holds,
  /// both kept up to date while it is open.
  /// </summary>
  public interface IAscd : IDisposable
  {
    IMds Driver { get; }
    IObservableValue<ConnectionState> Connection { get; }
    IObservableValue<EConnectedBlocksEnum> BlocksConnected { get; }
  }

  /// <summary>
  /// The calls of the ASCD device: commutation, the receiver units' output selectors and inputs,
  /// the ARINC-429 words they send and their statistics, power, custom words and self control.
  /// </summary>
  public interface IMds
  {
    string VirtualPath { get; }
    Task<EConnectedBlocksEnum> ConnectedBlocks();
    Task<EPowerDirectionEnum> GetPowerDirection();
    Task<EPowerDirectionEnum> Power(ESwitchEnum on);
    Task<EGeneratorCommutationEnum> GetGeneratorCommutation();
    Task SetGeneratorCommutation(EGeneratorCommutationEnum value);
    Task<EVorCommutationEnum> GetVorCommutation();
    Task SetVorCommutation(EVorCommutationEnum value);
    Task<EIlsCommutationEnum> GetIlsCommutation();
    Task SetIlsCommutation(EIlsCommutationEnum value);
    Task<BVorOutputSelector> GetVorOutputSelector();
    Task SetVorOutputSelector(Action<BVorOutputSelector> fill);
    Task<BIlsOutputSelector> GetIlsOutputSelector();
    Task SetIlsOutputSelector(Action<BIlsOutputSelector> fill);
    Task<SVorInputIndicator> VorInputIndicator();
    Task<SIlsInputIndicator> IlsInputIndicator();
    Task<SArincChannelsVOR> ArincWordsVor();
    Task<SArincChannelsILS> ArincWordsIls();
    Task<SArincChannelsWordIntervalStatisticsVOR> ArincWordIntervalStatisticsVor();
    Task<SArincChannelsWordIntervalStatisticsILS> ArincWordIntervalStatisticsIls();
    Task<SArincChannelsWordValueStatistics> ArincWordValueStatistics();
    Task<SArincTransferStatistic> ArincTransferStatistic();
    Task<SArincTechStatsChannels> ArincTechStatsChannels();
    Task ResetStatistics();
    Task<SArincWordCustomPacket> ReceiveCustomArincWord(int address);
    Task SendCustomArincWords(Action<SSendCustomArincWords> fill);
    Task BlockCommandSend(Action<SBlockCommandSend> fill);
    Task<ArincCustomPacket[]> GetPackets();
    Task<STestResults> SelfControl(ProgressCallback progress, int timeout);
  }

  /// <summary>
  /// One ARINC-429 word the ASCD logged (GetPackets): its label, channel, data and when it came.
  /// </summary>
  public class ArincCustomPacket
  {
    public int Address { get; set; }
    public int Channel { get; set; }
    public long Data { get; set; }
    /// <summary>
    /// A BArincWordCustom built by GetPackets from this packet's Address and Data over the device
    /// library.
    /// </summary>
    public Instance DataInstance { get; set; }
    /// <summary>
    /// A TimeSpan that GetPackets fills from the packet's Time read as milliseconds, so a Time of
    /// 1500 gives 1.5 seconds.
    /// </summary>
    public TimeSpan DateTime { get; set; }
  }

  /// <summary>
  /// IMds over the ASCD device's own interface (uddb/ASCD.dev).
  /// </summary>
  public class MdsDriver : IMds, IDisposable
  {
    private readonly DeviceRemote _remote;
    /// <summary>
    /// Used only by GetPackets to build typed word instances.
    /// </summary>
    private readonly iDeviceLibrary _lib;

    public MdsDriver(IUddbNetService net, string path)
    {
      // The DeviceRemote constructor makes the remote interface at once and throws
      // InvalidOperationException when the device has none; Ascd builds this driver on the net
      // thread.
      _remote = new DeviceRemote(net, path, AscdDescription.Vid);
      _lib = net.DeviceLibrary;
    }

    public string VirtualPath => _remote.Path;

    /// <summary>
    /// Reads the property and converts its long value to T by number; Enum.ToObject does not check
    /// membership, so a number with no named member still comes back as T.
    /// </summary>
    private async Task<T> GetEnum<T>(string property) where T : struct, Enum
    {
      long v;
      (await _remote.Get(property)).tryCastToLong(out v);
      return (T)Enum.ToObject(typeof(T), v);
    }

    private Task SetEnum<T>(string property, T value) where T : struct, Enum
    {
      // Convert.ToInt64 takes the enum's underlying number whatever its integral base type, and
      // that number becomes the property's value.
      return _remote.Set(property, a => a.Value = Convert.ToInt64(value));
    }

    /// <summary>
    /// Like GetEnum, but for a method's return value; fill, when given, sets the method's arguments
    /// on the net thread before the request is sent.
    /// </summary>
    private async Task<T> CallEnum<T>(string method, Action<Tormeno.Net.Desc.Tuple> fill = null) where T : struct, Enum
    {
      long v;
      (await _remote.Call(method, fill)).tryCastToLong(out v);
      return (T)Enum.ToObject(typeof(T), v);
    }

    public Task<EConnectedBlocksEnum> ConnectedBlocks() => CallEnum<EConnectedBlocksEnum>("ConnectedBlocks");

    public Task<EPowerDirectionEnum> GetPowerDirection() => CallEnum<EPowerDirectionEnum>("GetPowerDirection");

    /// <summary>
    /// The switch goes in as the method's "on" argument, and the device answers with the resulting
    /// power direction.
    /// </summary>
    public Task<EPowerDirectionEnum> Power(ESwitchEnum on) =>
      CallEnum<EPowerDirectionEnum>("Power", a => a["on"].Value = (long)on);

    public Task<EGeneratorCommutationEnum> GetGeneratorCommutation() => GetEnum<EGeneratorCommutationEnum>("GeneratorCommutation");

    public Task SetGeneratorCommutation(EGeneratorCommutationEnum value) => SetEnum("GeneratorCommutation", value);

    public Task<EVorCommutationEnum> GetVorCommutation() => GetEnum<EVorCommutationEnum>("VorCommutation");

    public Task SetVorCommutation(EVorCommutationEnum value) => SetEnum("VorCommutation", value);

    public Task<EIlsCommutationEnum> GetIlsCommutation() => GetEnum<EIlsCommutationEnum>("IlsCommutation");

    public Task SetIlsCommutation(EIlsCommutationEnum value) => SetEnum("IlsCommutation", value);

    public async Task<BVorOutputSelector> GetVorOutputSelector() => new BVorOutputSelector(await _remote.Get("VorOutputSelector"));

    /// <summary>
    /// <paramref name="fill"/> edits the selector as the device holds it now; the result is written.
    /// </summary>
    public async Task SetVorOutputSelector(Action<BVorOutputSelector> fill)
    {
      // Read, edit, write: fields that fill leaves alone keep the values the device holds now.
      var current = await GetVorOutputSelector();
      fill(current);
      // Set starts from the type's defaults, so the whole edited instance is copied over that
      // value.
      await _remote.Set("VorOutputSelector", a => a.copyFrom(current.GetInstance()));
    }

    public async Task<BIlsOutputSelector> GetIlsOutputSelector() => new BIlsOutputSelector(await _remote.Get("IlsOutputSelector"));

    public async Task SetIlsOutputSelector(Action<BIlsOutputSelector> fill)
    {
      // Same read, edit and write as SetVorOutputSelector.
      var current = await GetIlsOutputSelector();
      fill(current);
      await _remote.Set("IlsOutputSelector", a => a.copyFrom(current.GetInstance()));
    }

    public async Task<SVorInputIndicator> VorInputIndicator() => new SVorInputIndicator(await _remote.Call("VorInputIndicator"));

    public async Task<SIlsInputIndicator> IlsInputIndicator() => new SIlsInputIndicator(await _remote.Call("IlsInputIndicator"));

    public async Task<SArincChannelsVOR> ArincWordsVor() => new SArincChannelsVOR(await _remote.Call("ArincWordsVor"));

    public async Task<SArincChannelsILS> ArincWordsIls() => new SArincChannelsILS(await _remote.Call("ArincWordsIls"));

    public async Task<SArincChannelsWordIntervalStatisticsVOR> ArincWordIntervalStatisticsVor() =>
      new SArincChannelsWordIntervalStatisticsVOR(await _remote.Call("ArincWordIntervalStatisticsVor"));

    public async Task<SArincChannelsWordIntervalStatisticsILS> ArincWordIntervalStatisticsIls() =>
      new SArincChannelsWordIntervalStatisticsILS(await _remote.Call("ArincWordIntervalStatisticsIls"));

    public async Task<SArincChannelsWordValueStatistics> ArincWordValueStatistics() =>
      new SArincChannelsWordValueStatistics(await _remote.Call("ArincWordValueStatistics"));

    public async Task<SArincTransferStatistic> ArincTransferStatistic() =>
      new SArincTransferStatistic(await _remote.Call("ArincTransferStatistic"));

    public async Task<SArincTechStatsChannels> ArincTechStatsChannels() =>
      new SArincTechStatsChannels(await _remote.Call("ArincTechStatsChannels"));

    /// <summary>
    /// The method's returned Instance is dropped; the task only signals completion or
    /// DeviceCallException.
    /// </summary>
    public Task ResetStatistics() => _remote.Call("ResetStatistics");

    public async Task<SArincWordCustomPacket> ReceiveCustomArincWord(int address) =>
      new SArincWordCustomPacket(await _remote.Call("ReceiveCustomArincWord", a => a["address"].Value = (long)address));

    /// <summary>
    /// fill runs on the net thread inside the request, before it is sent; an exception it throws
    /// faults the returned task.
    /// </summary>
    public Task SendCustomArincWords(Action<SSendCustomArincWords> fill) =>
      _remote.Call("SendCustomArincWords", a => fill(new SSendCustomArincWords(a)));

    public Task BlockCommandSend(Action<SBlockCommandSend> fill) =>
      _remote.Call("BlockCommandSend", a => fill(new SBlockCommandSend(a)));

    public async Task<ArincCustomPacket[]> GetPackets()
    {
      var list = await _remote.Call("GetPackets");
      // Each list item is read as an SArincPacket and also rebuilt as a BArincWordCustom, so
      // callers get both the raw numbers and a typed instance; an empty list gives an empty array.
      var ret = new ArincCustomPacket[list.ItemsCount];
      for (int i = 0; i < ret.Length; i++)
      {
        var item = new SArincPacket(list.getItem(i));
        var word = new BArincWordCustom(_lib) { Address = item.Address, Data = item.Data };
        ret[i] = new ArincCustomPacket
        {
          Address = (int)item.Address,
          Channel = (int)item.Channel,
          Data = item.Data,
          DataInstance = word.GetInstance(),
          DateTime = TimeSpan.FromMilliseconds(item.Time)
        };
      }
      return ret;
    }

    /// <summary>
    /// Runs the device's self control and waits up to <paramref name="timeout"/> ms for its result.
    /// </summary>
    public async Task<STestResults> SelfControl(ProgressCallback progress, int timeout)
    {
      progress?.Invoke("Самоконтроль АСКД");
      // The timeout goes both to the device as its "timeout" argument and to the request's own
      // wait, replacing DeviceRemote's default of 3000 ms; for example, 60000 lets both run up to
      // a minute.
      return new STestResults(await _remote.Call("SelfControl", a => a["timeout"].Value = (long)timeout, timeout));
    }

    public void Dispose()
    {
      // DeviceRemote releases its interface later, on the net thread.
      _remote.Dispose();
    }
  }

  /// <summary>
  /// Opens the ASCD at a path (or the first ASCD of the net when none is given) and polls it once
  /// a second: <see cref="Connection"/> is None while no ASCD is open, Connected while it answers
  /// and Connecting while it does not (the state the tool's screens tell apart), and
  /// <see cref="BlocksConnected"/> follows the receiver units it reports.
  /// </summary>
  public class Ascd : IAscd
  {
    public static readonly TimeSpan PollPeriod = TimeSpan.FromSeconds(1);

    private readonly IUrbHost _host;
    private readonly ObservableValue<ConnectionState> _connection = new ObservableValue<ConnectionState>(ConnectionState.None);
    private readonly ObservableValue<EConnectedBlocksEnum> _blocks = new ObservableValue<EConnectedBlocksEnum>(EConnectedBlocksEnum.None);
    private readonly CancellationTokenSource _stop = new CancellationTokenSource();
    /// <summary>
    /// Null until Init has built it, so Driver and Poll depend on Init having run.
    /// </summary>
    private MdsDriver _driver;

    public Ascd(IUrbHost host)
    {
      _host = host ?? throw new ArgumentNullException(nameof(host));
    }

    public IMds Driver => _driver;

    public IObservableValue<ConnectionState> Connection => _connection;

    public IObservableValue<EConnectedBlocksEnum> BlocksConnected => _blocks;

    public async Task Init(string devicePath, CancellationToken token)
    {
      var net = _host.IoC.Resolve<IUddbNetService>();
      // Shown as Connecting while the device is searched for and opened.
      _connection.OnNext(ConnectionState.Connecting);
      if (devicePath == null)
        devicePath = await NetThread.RunAsync(net, () => net.Net.Map.AllDevice
          .Select(a => new DeviceInfo(a)).FirstOrDefault(a => a.Vid == AscdDescription.Vid)?.VirtualPath);
      if (devicePath == null)
      {
        _connection.OnNext(ConnectionState.None);
        throw new DeviceCallException("АСКД не найден в сети");
      }
      // Built on the net thread because the DeviceRemote constructor asks the net for the
      // interface.
      _driver = await NetThread.RunAsync(net, () => new MdsDriver(net, devicePath));
      // The first poll is awaited, so Connection is already Connected or Connecting when Init
      // returns.
      await Poll();
      // The loop stops when either the caller's token or Dispose cancels.
      var stop = CancellationTokenSource.CreateLinkedTokenSource(token, _stop.Token).Token;
      // The loop task is not awaited; Poll catches its own exceptions, so a failing device only
      // changes the state and the loop keeps going.
      _ = Task.Run(async () =>
      {
        while (!stop.IsCancellationRequested)
        {
          // Cancellation ends the delay with OperationCanceledException. The wait comes after each
          // poll ends, so polls are one second plus the call's time apart.
          try { await Task.Delay(PollPeriod, stop); } catch (OperationCanceledException) { break; }
          await Poll();
        }
      });
    }

    private async Task Poll()
    {
      try
      {
        var blocks = await _driver.ConnectedBlocks();
        // Values are pushed only when they change, so subscribers see transitions rather than
        // every poll.
        if (_connection.Value != ConnectionState.Connected)
          _connection.OnNext(ConnectionState.Connected);
        if (_blocks.Value != blocks)
          _blocks.OnNext(blocks);
      }
      catch (Exception)
      {
        // Any failure (timeout, refusal, disposed interface) counts as not answering, and the
        // units are reported as None.
        if (_connection.Value != ConnectionState.Connecting)
          _connection.OnNext(ConnectionState.Connecting);
        if (_blocks.Value != EConnectedBlocksEnum.None)
          _blocks.OnNext(EConnectedBlocksEnum.None);
      }
    }

    public void Dispose()
    {
      _stop.Cancel();
      // Null-safe for an Ascd whose Init never built a driver.
      _driver?.Dispose();
      _connection.Dispose();
      _blocks.Dispose();
    }
  }
}
