/*
 * Connects to a server device over the net service, builds an observable model of groups, objects,
 * exports and navigation complexes from its diagnostic map, and sends commands and history and
 * trace queries over its private interface. GetDmV4 creates the driver on the net thread, polls
 * TryLoad until the map has an online cause, then awaits ReadConfiguration. ReadConfiguration
 * reads configuration records to attach directions to exports and complex configurations to
 * objects, so it depends on the lookups TryLoad filled. After loading, the map's onUpdate handler
 * routes each changed cause to the updater Bind stored for it and refreshes IsConnected. Every
 * private or configuration request goes through Call, which sends it on the net thread and
 * completes a task from the reply or error callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using TELSAVEL.DM.DMS;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Trace;
using Tormeno.Net.Service.Trace.Entities;
using Tormeno.Net.Libs;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Driver.CFG;
using DiagLibrary = Tormeno.Net.Service.Diag.Library;

namespace Net.Services.DmV4
{
  public static class DmV4Helper
  {
    /// <summary>The DMS device (WellKnownDevice.DMS).</summary>
    public const int DmsVid = 264;

    /// <summary>
    /// Connects to the DMS at <paramref name="path"/>: subscribes to its diagnostics (the state of
    /// its groups, objects, navigation complexes and exports) and waits for the first full image.
    /// </summary>
    public static async Task<IDmV4> GetDmV4(IUrbHost host, string path, CancellationToken ct, Action<string, double?> progress)
    {
      // The net service supplies both the net thread the driver's work runs on and the device
      // library used for the diagnostics and the configuration profile.
      var net = host.IoC.Resolve<IUddbNetService>();
      progress?.Invoke("Подключение к серверу БДУ", null);
      // Construction runs through NetThread.RunAsync, as TryLoad does below, so the subscription
      // and both remote interfaces are created on the net thread.
      var dm = await NetThread.RunAsync(net, () => new DmV4Driver(net, path));
      try
      {
        // Polls every 20 ms with no limit of its own; only the token ends the wait, either through
        // the check or through Task.Delay, which also throws once it is cancelled.
        while (!await NetThread.RunAsync(net, dm.TryLoad))
        {
          ct.ThrowIfCancellationRequested();
          await Task.Delay(20, ct);
        }
        // Must follow a successful TryLoad: it looks up groups in _clusters and states in
        // _navStates and _exportCauses, which are empty until the model is built.
        await dm.ReadConfiguration();
      }
      catch
      {
        // Any failure, cancellation included, disposes the half-built driver before rethrowing, so
        // a caller only ever receives a loaded driver.
        dm.Dispose();
        throw;
      }
      // Only this last report carries a fraction; the first one passes null.
      progress?.Invoke("Конфигурация загружена", 1.0);
      return dm;
    }
  }

  /// <summary>
  /// The DM-734 client: the airport model read from the DMS diagnostics (channels dcGroup&lt;X&gt;
  /// with the group cause gcGroup and the objects gcObject&lt;n&gt;, dcNavigation, dcExport; a
  /// disabled cause is not configured), kept up to date from the diagnostic polls, the DMS
  /// configuration records its navigation complexes and exports are read from (CFG: navcpx_&lt;n&gt;,
  /// IP&lt;n&gt;, export&lt;n&gt;, rdfip&lt;n&gt;), and the DMS private interface (control, queryHistory,
  /// queryTrace, resolveIdentity).
  /// </summary>
  public class DmV4Driver : IDmV4
  {
    /// <summary>
    /// Milliseconds handed to request.send for every private and configuration call.
    /// </summary>
    public const int Timeout = 5000;
    /// <summary>How often the DMS diagnostics are polled (ms): the centre shows changes within a second.</summary>
    public const int RefreshTime = 1000;
    /// <summary>
    /// Mixed into the safe_code that Control sends with each command.
    /// </summary>
    private const long SafeKey = 1213679690L;
    private const string GroupChannelPrefix = "dcGroup";
    /// <summary>
    /// The text after this prefix is parsed as the complex number that keys _navStates and is
    /// compared with the ID of each navcpx_ record.
    /// </summary>
    private const string NavCausePrefix = "ndcNavComplex";

    private readonly IUddbNetService _net;
    private readonly DiagnosticService _diag;
    private readonly iDiagDevice _device;
    private readonly iRemoteClientInterface _private;
    private readonly iRemoteClientInterface _cfg;
    /// <summary>
    /// Filled by Bind during TryLoad; the onUpdate handler ignores any changed cause with no entry
    /// here, and binding a cause again replaces its updater.
    /// </summary>
    private readonly Dictionary<CauseInstance, Action<CauseInstance>> _updaters = new Dictionary<CauseInstance, Action<CauseInstance>>();
    /// <summary>
    /// Cache of resolved identity titles; only successful lookups are stored, so a failed key is
    /// asked for again next time.
    /// </summary>
    private readonly Dictionary<ushort, string> _identities = new Dictionary<ushort, string>();
    private readonly ObservableValue<bool> _isConnected = new ObservableValue<bool>(false);
    /// <summary>
    /// Exports in cause ID order; IP returns this same list, whose Directions ReadConfiguration
    /// fills in later.
    /// </summary>
    private List<Dm734Export> _exports = new List<Dm734Export>();
    /// <summary>
    /// Keyed by the export cause's type name, which ReadConfiguration derives from each
    /// configuration record's name.
    /// </summary>
    private readonly Dictionary<string, Dm734Export> _exportCauses = new Dictionary<string, Dm734Export>();
    private readonly Dictionary<int, ObservableValue<NavComplexReason>> _navStates = new Dictionary<int, ObservableValue<NavComplexReason>>();
    private List<Cluster> _clusters = new List<Cluster>();
    /// <summary>
    /// Makes TryLoad return true at once after the first build, so handlers are attached and groups
    /// are created only once.
    /// </summary>
    private bool _loaded;

    public DmV4Driver(IUddbNetService net, string path)
    {
      _net = net;
      Path = path;
      var addr = new MailAddress(new NetPath(path));
      _diag = new DiagnosticService(net.Net, new DiagLibrary(net.DeviceLibrary)) { RefreshTimeout = RefreshTime };
      _device = _diag.subscribe(addr, DmV4Helper.DmsVid);
      _private = net.Net.makeCustomRemoteInterface(addr, WellKnownStuff.getInterfaceID(WellKnownInterface.Private), DmV4Helper.DmsVid);
      // A device without the private interface is rejected; the configuration interface may still
      // be null, which ReadConfiguration and Dispose both check.
      if (_private == null)
        throw new InvalidOperationException(string.Format("Устройство {0} не является сервером БДУ", path));
      _cfg = net.Net.makeCustomRemoteInterface(addr, WellKnownStuff.getInterfaceID(WellKnownInterface.Cfg), DmV4Helper.DmsVid);
    }

    public string Path { get; }

    public string AirportName { get; private set; }

    public IEnumerable<IDm734Cluster> Clusters => _clusters;

    /// <summary>
    /// Null before TryLoad has built the model, since _clusters starts empty.
    /// </summary>
    public IDm734Cluster DefaultCluster => _clusters.FirstOrDefault();

    public IObservableValue<bool> IsConnected => _isConnected;

    public IReadOnlyList<Dm734Export> IP => _exports;

    /// <summary>
    /// On the net thread: builds the model once the diagnostics have been read (false until then).
    /// </summary>
    internal bool TryLoad()
    {
      if (_loaded)
        return true;
      // The map is null, or has no online cause, until the first diagnostic image arrives;
      // building earlier would read causes that are not yet valid.
      var map = _device.Map;
      if (map == null || !map.Channels.SelectMany(c => c.Causes).Any(c => c.Online))
        return false;

      // Set only here, so it stays null until the model is built.
      AirportName = map.Description.Title;
      // One cluster holds every group.
      var cluster = new Cluster(this, "Аэродром");
      // Ordering by channel name puts the groups in letter order; the text after the prefix is the
      // group's letter.
      foreach (var ch in map.Channels.Where(c => c.Type.Name.StartsWith(GroupChannelPrefix)).OrderBy(c => c.Type.Name))
      {
        var gc = ch.getCause("gcGroup");
        // A group whose gcGroup cause is missing or disabled is left out, together with all its
        // objects.
        if (gc == null || gc.Disabled)
          continue;
        var letter = ch.Type.Name.Substring(GroupChannelPrefix.Length);
        // The Id is the first letter's distance from 'A': "C" gives 2. Control handles, history
        // lookups and Direction all compare against this Id, while Name keeps the full suffix.
        var group = new Group(this, cluster, letter[0] - 'A', letter, gc.Type.Title);
        Bind(gc, group.Update);
        // Disabled object causes are skipped, and the rest are kept in cause ID order.
        foreach (var oc in ch.Causes.Where(c => c.Type.Name.StartsWith("gcObject") && !c.Disabled).OrderBy(c => c.Type.ID))
        {
          // A non-numeric suffix makes int.Parse throw, which fails the whole load. The Id is one
          // less than the number and the Name joins letter and number: gcObject3 in group C gives
          // Id 2 and Name "C3", which ReadConfiguration matches against complex bindings.
          int n = int.Parse(oc.Type.Name.Substring("gcObject".Length));
          var obj = new DmObject(this, group, n - 1, letter + n, oc.Type.Title);
          Bind(oc, obj.Update);
          group.Objects.Add(obj);
        }
        cluster.GroupList.Add(group);
      }
      // The list is replaced, not changed in place, once the cluster is complete.
      _clusters = new List<Cluster> { cluster };

      var exports = map.Channels.FirstOrDefault(c => c.Type.Name == "dcExport");
      if (exports != null)
      {
        foreach (var ec in exports.Causes.Where(c => !c.Disabled).OrderBy(c => c.Type.ID))
        {
          // NotAssigned lasts only until Bind runs the updater on the cause's current value.
          var state = new ObservableValue<KeyValuePair<IPReasonEnum, string>>(Reason(IPReasonEnum.NotAssigned));
          var export = new Dm734Export { Title = ec.Type.Title, Directions = new KeyValuePair<string, string>[0], State = state };
          _exports.Add(export);
          _exportCauses[ec.Type.Name] = export;
          // An export's cause is Unknown, with no reason, until the DMS starts the export and reports its link.
          Bind(ec, c => state.OnNext(Reason(c.Online && c.State != eCauseState.Unknown ? (IPReasonEnum)IntegerOf(c.Value) : IPReasonEnum.NotResponding)));
        }
      }

      var navigation = map.Channels.FirstOrDefault(c => c.Type.Name == "dcNavigation");
      if (navigation != null)
      {
        // Unlike the groups and exports, disabled causes are not filtered out here; every cause
        // with the prefix gets a state.
        foreach (var nc in navigation.Causes.Where(c => c.Type.Name.StartsWith(NavCausePrefix)))
        {
          var state = new ObservableValue<NavComplexReason>();
          _navStates[int.Parse(nc.Type.Name.Substring(NavCausePrefix.Length))] = state;
          // The as cast yields null when the value is not a bitfield, and that null is passed on
          // to NavComplexReason.
          Bind(nc, c => state.OnNext(new NavComplexReason(c.Value.clone() as BitfieldInstance)));
        }
      }

      // Each poll's changed causes go to their updaters before the connection flag is refreshed.
      map.onUpdate += (m, causes) =>
      {
        foreach (var c in causes)
          if (_updaters.TryGetValue(c, out var update))
            update(c);
        UpdateConnection();
      };
      // Device events refresh the connection flag even when no cause has changed.
      _device.onEvent += (d, e) => UpdateConnection();
      UpdateConnection();
      // Set last, so a throw during the build leaves the driver unloaded.
      _loaded = true;
      return true;
    }

    /// <summary>
    /// Reads the DMS configuration records (as the DMS loads them, 001 Configuration): each enabled
    /// navigation complex goes to the objects it names, with the state of its cause
    /// ndcNavComplex&lt;n&gt;; each export listed in dcExport gets the groups (IP&lt;n&gt;,
    /// export&lt;n&gt;) or the complex (rdfip&lt;n&gt;) it sends.
    /// </summary>
    internal async Task ReadConfiguration()
    {
      // Without the profile description or the configuration interface nothing is read: exports
      // keep empty Directions and objects get no complex configuration.
      var define = _net.DeviceLibrary.getInterface(DmV4Helper.DmsVid, WellKnownStuff.getInterfaceID(WellKnownInterface.Private))?.Defines.getItem("Profile");
      if (define == null || _cfg == null)
        return;
      var profile = new ConfigProfile(define, _net.DeviceLibrary);
      // Flattened once, since every record below searches the same groups.
      var groups = _clusters.SelectMany(c => c.GroupList).ToList();
      foreach (var rec in profile.Records)
      {
        var name = rec.param_name;
        // Records are read only when their name matches a known kind; records of other names are
        // skipped without a read.
        if (name.StartsWith("navcpx_"))
        {
          var conf = NavComplexConf.make(int.Parse(name.Substring("navcpx_".Length)), await ReadRecord(profile, rec));
          ObservableValue<NavComplexReason> state;
          // Disabled complexes, and complexes with no ndcNavComplex cause, are skipped.
          if (!conf.Enabled || !_navStates.TryGetValue(conf.ID, out state))
            continue;
          string a, b, cp;
          TELSAVEL.DM.DMS.Nav.eNavComplexType kind;
          try
          {
            // Yields the names of the objects bound to the complex; a binding that cannot be
            // resolved skips only this complex.
            kind = TELSAVEL.DM.DMS.Nav.NavComplexFatory.findBinding(conf, out a, out b, out cp);
          }
          catch (Exception)
          {
            continue;
          }
          // Uno maps to KIT_A and every other kind maps to KIT_A_KIT_B.
          var config = new NavigationComplexConfig
          {
            Title = conf.Title,
            Type = kind == TELSAVEL.DM.DMS.Nav.eNavComplexType.Uno ? eNavComplexType.KIT_A : eNavComplexType.KIT_A_KIT_B
          };
          // Each object whose Name matches one of the bound names gets the config and the same
          // shared state observable.
          foreach (var obj in groups.SelectMany(g => g.Objects).Where(o => o.Name == a || o.Name == b || o.Name == cp))
          {
            obj.ComplexConfig = config;
            obj.NavigationComplexState = state;
          }
          continue;
        }
        Dm734Export export;
        // These record names are matched against cause names unchanged, whereas the export and
        // rdfip records are first renamed to IPEx and RDFIP with the same number.
        if (name.StartsWith("IP") && _exportCauses.TryGetValue(name, out export))
        {
          var conf = IPConf.make(0, await ReadRecord(profile, rec));
          // Only the A and B directions exist for this kind; a direction set to None yields a null
          // value and is dropped.
          export.Directions = new[] { Direction("A", conf.DirectionA, groups), Direction("B", conf.DirectionB, groups) }
            .Where(d => d.Value != null).ToList();
        }
        else if (name.StartsWith("export") && _exportCauses.TryGetValue("IPEx" + name.Substring("export".Length), out export))
        {
          var conf = IP2Conf.make(0, await ReadRecord(profile, rec));
          // Each key becomes a letter, so key 0 gives "A" and key 2 gives "C"; None directions are
          // kept here with a null value.
          export.Directions = conf.Directions.Select(d => Direction(((char)('A' + d.Key)).ToString(), d.Value, groups)).ToList();
        }
        else if (name.StartsWith("rdfip") && _exportCauses.TryGetValue("RDFIP" + name.Substring("rdfip".Length), out export))
        {
          var conf = NavRdfIPConf.make(0, await ReadRecord(profile, rec));
          // A single pair of the source and its TCP port, not a group.
          export.Directions = new[] { new KeyValuePair<string, string>(conf.Source.ToString(), conf.TCPPort) };
        }
      }
    }

    /// <summary>A group an export sends: the export's direction and the group's name (none: null).</summary>
    private static KeyValuePair<string, string> Direction(string name, eGroup group, List<Group> groups)
    {
      // Looks the group up by the Id TryLoad derived from its letter; when no such group exists
      // the enum value becomes a letter, so 3 gives "D".
      var g = group == eGroup.None ? null : groups.FirstOrDefault(x => x.Id == (int)group);
      return new KeyValuePair<string, string>(name, group == eGroup.None ? null : g?.DisplayName ?? ((char)('A' + (int)group)).ToString());
    }

    /// <summary>Reads one configuration record of the DMS (CFG read) as its profile type.</summary>
    private async Task<Instance> ReadRecord(ConfigProfile profile, ConfigProfile.Record rec)
    {
      // The address puts the profile RID above the record's 8-bit address: RID 2 and address 5
      // give 0x205, that is 517.
      var ret = await Call(_cfg, "read", a => new Descriptor { Address = profile.RID << 8 | rec.address, Map = rec.map, Name = rec.param_name }.save(a["desc"]));
      // A nonzero result code throws, which aborts ReadConfiguration and, through GetDmV4,
      // disposes the driver.
      if (Field(ret, "result_code", true) != 0)
        throw new InvalidOperationException(string.Format("Сервер БДУ {0}: запись {1} не прочитана (код {2})", Path, rec.param_name, Field(ret, "result_code", true)));
      // A fresh instance of the record's type is filled from the reply's variant data.
      var value = rec.type.instantiate();
      (ret.getItem("data") as VariantInstance).castTo(value);
      return value;
    }

    private static KeyValuePair<IPReasonEnum, string> Reason(IPReasonEnum r) => new KeyValuePair<IPReasonEnum, string>(r, r.GetDisplayName());

    private void Bind(CauseInstance cause, Action<CauseInstance> update)
    {
      // Applies the cause's current value at once, so the model starts with real state instead of
      // waiting for the next change.
      _updaters[cause] = update;
      update(cause);
    }

    private void UpdateConnection()
    {
      // Publishes only when the value changes, so repeated polls do not flood subscribers.
      if (_isConnected.Value != _device.Online)
        _isConnected.OnNext(_device.Online);
    }

    internal static Dm734Status StatusOf(CauseInstance c)
    {
      // An offline cause is Unknown whatever its state; the default branch turns every state other
      // than Ok and Warning into Error.
      if (!c.Online)
        return Dm734Status.Unknown;
      switch (c.State)
      {
        case eCauseState.Ok: return Dm734Status.Ok;
        case eCauseState.Warning: return Dm734Status.Warning;
        default: return Dm734Status.Error;
      }
    }

    internal static int Field(Instance bits, string name)
    {
      // A missing field, a non-integer field or a value that is not a bitfield all read as 0, so
      // absent fields become the zero member of the enums they are cast to.
      var item = (bits as BitfieldInstance)?.getItem(name) as IntegerInstance;
      return item == null ? 0 : (int)item.IntegerValue;
    }

    private static int IntegerOf(Instance value)
    {
      // Integer and enum items give their number, and any other item gives 0.
      return value is IntegerInstance i ? (int)i.IntegerValue : value is EnumInstance e ? (int)e.EnumValue : 0;
    }

    #region Private interface

    /// <summary>Sends one request of a private method; completes with its reply on the net thread.</summary>
    private Task<Instance> Call(string method, Action<Tormeno.Net.Desc.Tuple> fill) => Call(_private, method, fill);

    private Task<Instance> Call(iRemoteClientInterface ifc, string method, Action<Tormeno.Net.Desc.Tuple> fill)
    {
      // RunContinuationsAsynchronously keeps awaiting code from running inline inside the net
      // callback that completes the task.
      var done = new TaskCompletionSource<Instance>(TaskCreationOptions.RunContinuationsAsynchronously);
      NetThread.RunAsync(_net, () =>
      {
        var request = ifc.call(method,
          (h, ret, tag) =>
          {
            // The reply is cloned before the request handle is disposed; the Try methods let
            // whichever outcome comes first win.
            done.TrySetResult(ret?.clone());
            h.Dispose();
          },
          (h, side, rc, tag) =>
          {
            done.TrySetException(new InvalidOperationException(string.Format("Сервер БДУ {0}: {1} не выполнен ({2})", Path, method, rc)));
            h.Dispose();
          });
        // A missing method, or a throw from fill, faults the net-thread task, and the continuation
        // passes that failure on to the caller's task.
        if (request == null)
          throw new InvalidOperationException(string.Format("У сервера БДУ нет метода {0}", method));
        fill(request.Args);
        request.send(Timeout);
      }).ContinueWith(t => done.TrySetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);
      return done.Task;
    }

    internal async Task Control(Handle h, EObjectCommandEnum cmd)
    {
      // The same number is sent as the command and used in the safe code.
      int c = (int)cmd;
      var ret = await Call("control", a =>
      {
        a["h"].Value = h.Value;
        a["cmd"].Value = c;
        // Multiplication binds tighter than XOR, so the handle value times the command is XORed
        // with SafeKey and the result is cast to int.
        a["safe_code"].Value = (int)(SafeKey ^ h.Value * c);
      });
      // The reply is read as a single integer or enum; any code other than Ok throws with the
      // command's name.
      var rc = (eControlResultCode)IntegerOf(ret);
      if (rc != eControlResultCode.Ok)
        throw new InvalidOperationException(string.Format("Команда {0} не выполнена: {1}", cmd, rc));
    }

    /// <summary>
    /// The skip and take of each request account for the records already received. With skip 0,
    /// take 100 and a first reply of 40 out of 250 filtered, the next request asks for skip 40 and
    /// take 60. The loop ends at take, at the filtered count, or on an empty reply.
    /// </summary>
    public async Task<QueryResult<HistoryRecordEx>> QueryHistory(HistoryQueryVer1 query, int skip, int take)
    {
      var result = new QueryResult<HistoryRecordEx>();
      var records = new List<HistoryRecord>();
      // The server sends as many records as one reply holds: the rest is asked for again.
      do
      {
        var got = new List<HistoryRecord>();
        var ret = await Call("queryHistory", a =>
        {
          // A null query is sent as an empty string, and null properties are left out of the JSON.
          a["query"].Value = query == null ? string.Empty : JsonSerializer.Serialize(query, QueryJson);
          a["skip"].Value = skip + records.Count;
          a["take"].Value = take - records.Count;
        });
        var rc = Field(ret, "rc", true);
        if (rc != 0)
          throw new InvalidOperationException(string.Format("Запрос истории не выполнен (код {0})", rc));
        // The totals come from the last reply received.
        result.All = Field(ret, "all_cnt", true);
        result.Filtered = Field(ret, "filtered_cnt", true);
        HistoryEncoder.decoder((ret.getItem("data") as VariantInstance).VariantValue, got, null);
        records.AddRange(got);
        if (got.Count == 0)
          break;
      } while (records.Count < take && skip + records.Count < result.Filtered);

      foreach (var r in records)
      {
        var h = new Handle(r.ObjectHandle);
        // The handle's group Id finds the group; an unknown group leaves both Group and Object
        // null, and Object is set only for handles that name an object.
        var group = _clusters.SelectMany(c => c.GroupList).FirstOrDefault(g => g.Id == h.GroupID);
        result.Items.Add(new HistoryRecordEx
        {
          DateTime = r.Timestamp,
          Group = group,
          Object = h.IsObject ? group?.Objects.FirstOrDefault(o => o.Id == h.ObjectID) : null,
          Message = HistoryText(r)
        });
      }
      return result;
    }

    private static readonly JsonSerializerOptions QueryJson = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    /// <summary>
    /// Unlike the two-argument Field, reads any item of a reply through IntegerOf, so both integer
    /// and enum items count.
    /// </summary>
    private static int Field(Instance st, string name, bool plain)
    {
      return IntegerOf(st.getItem(name));
    }

    /// <summary>The record's event text (its eTraceID localisation) with its argument.</summary>
    internal static string HistoryText(HistoryRecord r)
    {
      // The text is the LocalizationAttribute on the eTraceID member of the same name, falling
      // back to that name. The tag is Trouble, then Rating, then empty. It replaces {Tag} when
      // present and is otherwise appended after a space, so "Alarm" with tag 2 gives "Alarm 2".
      var text = typeof(eTraceID).GetField(r.TraceID.ToString())?.GetCustomAttribute<LocalizationAttribute>()?.Text ?? r.TraceID.ToString();
      var tag = r.Trouble?.ToString() ?? r.Rating?.ToString() ?? string.Empty;
      return text.Contains("{Tag}") ? text.Replace("{Tag}", tag) : (tag.Length == 0 ? text : text + " " + tag);
    }

    public async Task<ITraceQueryResult> QueryTrace(TraceQuery query, int skip, int take)
    {
      var result = new TraceQueryResult(this, query, skip, take);
      // The decoder gets no global action library when reading that library throws.
      var decoder = new DmsTraceEncoder(new ReceiverContext { GlobalActionLibrary = TryGlobalActions() });
      do
      {
        var ret = await Call("queryTrace", a =>
        {
          query?.save(a["q"]);
          // The server chooses how many records a reply holds; only the skip moves on, by the
          // records already decoded.
          a["skip"].Value = skip + result.Records.Count;
        });
        var rc = Field(ret, "rc", true);
        if (rc != 0)
          throw new InvalidOperationException(string.Format("Запрос журнала не выполнен (код {0})", rc));
        result.All = Field(ret, "all", true);
        result.Filtered = Field(ret, "filtered", true);
        var data = (ret.getItem("data") as VariantInstance).VariantValue;
        int before = result.Records.Count;
        while (data.Length > 0 && result.Records.Count < take)
        {
          // Each record is preceded by a one-byte length, so no record is longer than 255 bytes;
          // decoding stops at take even when data remains.
          int len = data.pop_byte();
          var raw = new byte[len];
          data.read(raw, 0, len);
          var msg = decoder.decode(new SerialStream(raw, 0, len), result.Exception);
          result.Records.Add(new TraceRecord
          {
            Created = msg.Timestamp,
            User = (msg.User as LocalUserField)?.Login ?? msg.User?.ToString(),
            Text = msg.Text,
            Subject = new TraceIdentityTitle { Title = await ResolveIdentity(msg.SubjectIdentityIndex) },
            Object = new TraceIdentityTitle { Title = await ResolveIdentity(msg.ObjectIdentityIndex) }
          });
        }
        // A reply that adds no record ends the loop, even below take.
        if (result.Records.Count == before)
          break;
      } while (result.Records.Count < take && skip + result.Records.Count < result.Filtered);
      return result;
    }

    private GlobalActionLibrary TryGlobalActions()
    {
      try
      {
        return _net.GlobalActionLibrary;
      }
      catch (Exception)
      {
        return null;
      }
    }

    private async Task<string> ResolveIdentity(ushort? key)
    {
      // A missing key has no title; a failed lookup also returns null.
      if (key == null)
        return null;
      if (_identities.TryGetValue(key.Value, out var title))
        return title;
      var ret = await Call("resolveIdentity", a => a["key"].Value = (int)key.Value);
      if (Field(ret, "rc", true) != 0)
        return null;
      var id = ret.getItem("id");
      title = (id.getItem("infra_title") as StringInstance)?.StringValue;
      // Without an infrastructure title, the identity's VID and serial number form the title.
      if (string.IsNullOrEmpty(title))
        title = string.Format("VID {0} SN {1}", IntegerOf(id.getItem("vid")), IntegerOf(id.getItem("sn")));
      _identities[key.Value] = title;
      return title;
    }

    #endregion

    public void Dispose()
    {
      // Runs on the net thread and is not awaited, so the release completes after Dispose returns.
      NetThread.RunAsync(_net, () =>
      {
        _device.Dispose();
        _diag.Dispose();
        _private.Dispose();
        _cfg?.Dispose();
      });
    }

    #region Model

    private class Cluster : IDm734Cluster
    {
      public Cluster(DmV4Driver dm, string name)
      {
        DisplayName = name;
      }

      public string DisplayName { get; }
      public List<Group> GroupList { get; } = new List<Group>();
      public IEnumerable<IDm734Group> Groups => GroupList;
    }

    private class Group : IDm734Group
    {
      private readonly DmV4Driver _dm;
      /// <summary>
      /// A group starts with empty arguments and Unknown status; Bind replaces both at load.
      /// </summary>
      private readonly ObservableValue<GroupArgs> _state = new ObservableValue<GroupArgs>(new GroupArgs());
      private readonly ObservableValue<Dm734Status> _status = new ObservableValue<Dm734Status>(Dm734Status.Unknown);

      public Group(DmV4Driver dm, Cluster parent, int id, string name, string displayName)
      {
        _dm = dm;
        Parent = parent;
        Id = id;
        Name = name;
        DisplayName = displayName;
      }

      public int Id { get; }
      public string Name { get; }
      public string DisplayName { get; }
      public IDm734Cluster Parent { get; }
      public List<DmObject> Objects { get; } = new List<DmObject>();
      public IEnumerable<IDm734Object> Items => Objects;
      public IObservableValue<GroupArgs> State => _state;
      public IObservableValue<Dm734Status> Status => _status;

      /// <summary>
      /// Commands address the group by its Id alone.
      /// </summary>
      public Task Control(EObjectCommandEnum cmd) => _dm.Control(Handle.makeGroup(Id), cmd);

      public void Update(CauseInstance c)
      {
        var v = c.Value;
        _state.OnNext(new GroupArgs
        {
          Timer = (sbyte)(byte)Field(v, "startup_timer"),
          Active = Field(v, "active") != 0,
          Control_status = (EGroupControlStatusEnum)Field(v, "control_status"),
          On_key_enabled = Field(v, "cd") != 0,
          Off_key_enabled = Field(v, "ao") != 0,
          Unexpected_activity_in_group = Field(v, "unexpected_activity") != 0
        });
        _status.OnNext(StatusOf(c));
      }
    }

    private class DmObject : IDm734Object
    {
      private readonly DmV4Driver _dm;
      /// <summary>
      /// An object starts with no complex or kit state and an unconnected rating until Bind applies
      /// its cause.
      /// </summary>
      private readonly ObservableValue<ObjectArgs> _state = new ObservableValue<ObjectArgs>(new ObjectArgs { State = EComplexStateEnum.None, Kit1_state = EKitStateEnum.None, Kit2_state = EKitStateEnum.None, Device_rank = EDMRatingEnum.NotConnected });
      private readonly ObservableValue<Dm734Status> _status = new ObservableValue<Dm734Status>(Dm734Status.Unknown);

      public DmObject(DmV4Driver dm, Group parent, int id, string name, string displayName)
      {
        _dm = dm;
        Parent = parent;
        Id = id;
        Name = name;
        DisplayName = displayName;
      }

      public int Id { get; }
      public string Name { get; }
      public string DisplayName { get; }
      public IDm734Group Parent { get; }
      public IObservableValue<ObjectArgs> State => _state;
      public IObservableValue<Dm734Status> Status => _status;
      public NavigationComplexConfig ComplexConfig { get; set; }
      /// <summary>
      /// Stays an observable that never changes unless ReadConfiguration assigns the complex state
      /// shared by the bound objects.
      /// </summary>
      public IObservableValue<NavComplexReason> NavigationComplexState { get; set; } = new ObservableValue<NavComplexReason>();

      /// <summary>
      /// Commands address the object by its group's Id and its own Id.
      /// </summary>
      public Task Control(EObjectCommandEnum cmd) => _dm.Control(Handle.makeObject(Parent.Id, Id), cmd);

      public void Update(CauseInstance c)
      {
        var v = c.Value;
        _state.OnNext(new ObjectArgs
        {
          Device_rank = (EDMRatingEnum)Field(v, "rating"),
          State = (EComplexStateEnum)Field(v, "state"),
          Mode = (EMode2Enum)Field(v, "mode"),
          Link = (ELinkStateEnum)Field(v, "link"),
          Kit1_rank = (EDMRatingEnum)Field(v, "kit1"),
          Kit1_state = (EKitStateEnum)Field(v, "kit1_state"),
          Kit2_rank = (EDMRatingEnum)Field(v, "kit2"),
          Kit2_state = (EKitStateEnum)Field(v, "kit2_state"),
          Device_missed = Field(v, "missed") != 0,
          Device_type_missmath = Field(v, "type_missmatch") != 0,
          Enviroment_controller_missed = Field(v, "env_missed") != 0,
          Env_valid = Field(v, "env_valid") != 0,
          Env_smoke_sensor = (EDMRatingEnum)Field(v, "smoke"),
          Env_movement_sensor = (EDMRatingEnum)Field(v, "movement"),
          Env_AC1 = (EDMRatingEnum)Field(v, "ac1"),
          Env_AC2 = (EDMRatingEnum)Field(v, "ac2"),
          Env_light = (ELightRatingEnum)Field(v, "light"),
          Env_temp_sensor = (EDMRatingEnum)Field(v, "temp_sensor"),
          Env_temp_value = (sbyte)Field(v, "temperature"),
          Sup1_ac_fail = (EDMRatingEnum)Field(v, "sup1_ac_fail"),
          Sup1_24v_fail = (EDMRatingEnum)Field(v, "sup1_24v_fail"),
          Sup1_battery_low = (EDMRatingEnum)Field(v, "sup1_battery_low"),
          Sup1_dc_low = (EDMRatingEnum)Field(v, "sup1_dc_low"),
          Sup2_ac_fail = (EDMRatingEnum)Field(v, "sup2_ac_fail"),
          Sup2_24v_fail = (EDMRatingEnum)Field(v, "sup2_24v_fail"),
          Sup2_battery_low = (EDMRatingEnum)Field(v, "sup2_battery_low"),
          Sup2_dc_low = (EDMRatingEnum)Field(v, "sup2_dc_low")
        });
        _status.OnNext(StatusOf(c));
      }
    }

    /// <summary>One page of the trace; SubscribeWithAutoReply repeats the query while records are added.</summary>
    private class TraceQueryResult : ITraceQueryResult
    {
      /// <summary>
      /// The query, skip and take are kept so the polling in SubscribeWithAutoReply can repeat the
      /// same page.
      /// </summary>
      private readonly DmV4Driver _dm;
      private readonly TraceQuery _query;
      private readonly int _skip;
      private readonly int _take;

      public TraceQueryResult(DmV4Driver dm, TraceQuery query, int skip, int take)
      {
        _dm = dm;
        _query = query;
        _skip = skip;
        _take = take;
      }

      public List<TraceRecord> Records { get; } = new List<TraceRecord>();
      public int All { get; set; }
      public int Filtered { get; set; }
      /// <summary>
      /// Passed to the trace decoder by QueryTrace, which reports its decoding errors here.
      /// </summary>
      public iExceptionLog<Exception> Exception { get; } = new ExceptionLog();

      public IEnumerator<TraceRecord> GetEnumerator() => Records.GetEnumerator();
      IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

      public IDisposable SubscribeWithAutoReply(IObserver<ITraceQueryResult> observer)
      {
        // The caller applies this result itself; only records stored since are sent.
        var stop = new CancellationTokenSource();
        // Polls every second until the returned disposable cancels it; a change in All triggers a
        // report, and cancellation ends the task as cancelled, so only a fault reaches OnError.
        Task.Run(async () =>
        {
          // Starts from this result's total and records, so the first poll reports only what was
          // added after it.
          int all = All;
          var sent = new List<TraceRecord>(Records);
          while (!stop.IsCancellationRequested)
          {
            await Task.Delay(1000, stop.Token);
            // Repeats the original query and page.
            var next = (TraceQueryResult)await _dm.QueryTrace(_query, _skip, _take);
            if (next.All != all && !stop.IsCancellationRequested)
            {
              all = next.All;
              // Records with the same time and text count as already sent, so only new ones are
              // passed to the observer.
              next.Records.RemoveAll(r => sent.Exists(s => s.Created == r.Created && s.Text == r.Text));
              sent.AddRange(next.Records);
              observer.OnNext(next);
            }
          }
        }, stop.Token).ContinueWith(t =>
        {
          if (t.IsFaulted)
            observer.OnError(t.Exception.GetBaseException());
        });
        return new CancellationDisposableEx(stop);
      }
    }

    /// <summary>
    /// Disposing cancels the polling started by SubscribeWithAutoReply.
    /// </summary>
    private class CancellationDisposableEx : IDisposable
    {
      private readonly CancellationTokenSource _cts;
      public CancellationDisposableEx(CancellationTokenSource cts) { _cts = cts; }
      public void Dispose() => _cts.Cancel();
    }

    #endregion
  }
}
