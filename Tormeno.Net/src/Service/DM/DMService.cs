using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Driver;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.DM {
  /// <summary>
  /// Owns the groups and group controllers built from configuration, forwards every group message
  /// through OnEvent and keeps the active alarm list in step with trouble messages.
  /// </summary>
  public class DMService : IDisposable
  {
    private List<Group> groups = new List<Group>();
    private List<GroupController> group_controllers = new List<GroupController>();
    private TroubleList troubles;
    private bool active;

    #region Свойства.
    /// <summary> Логгер системы.</summary>
    public LogSystem Log { get; private set; }
    /// <summary> Виртуальная сеть.</summary>
    public iVirtualNet Net { get; private set; }
    /// <summary> Конфигурация.</summary>
    public DMConf Conf { get; private set; }
    /// <summary> Наименование системы ДМ (из конфигурации).</summary>
    public string Title { get { return Conf.Title; } }
    /// <summary> Текстовое (полное) описание системы ДМ (из конфигурации).</summary>
    public string Text { get { return Conf.Text; } }
    /// <summary> Событие генерируется при получении события от группы устройств.</summary>
    public event Action<Message> OnEvent;
    /// <summary> Драйвер событий телеметрии.</summary>
    public TelemetryDriver TelemetryDriver { get; private set; }
    /// <summary> Список групп.</summary>
    public IEnumerable<Group> Groups { get { return groups; } }
    /// <summary> Список контроллеров групп.</summary>
    public IReadOnlyList<GroupController> GroupControllers { get { return group_controllers; } }
    /// <summary> Список устройств.</summary>
    public IEnumerable<Device> Devices {
      // Walks groups in configuration order, so a device is found by its group first and then by
      // its own name.
      get {
        foreach (var group in groups)
          foreach (var device in group.Devices)
            yield return device;
      }
    }
    /// <summary> Список активных аварий.</summary>
    public iTroubleContainer TroubleList { get { return troubles; } }
    /// <summary> Установить режим активности всем устройствам.</summary>
    public bool Active {
      get { return active; }
      set {
        // Setting the same value again does nothing, so devices are not told twice.
        if(active == value) return;

        active = value;

        foreach (var dev in Devices)
          dev.Active = active;
      }
    }
    #endregion

    public DMService(iVirtualNet net, DMConf conf)
    {
      Net = net;
      Conf = conf;
      // The second argument caps the log queue length at 100 entries.
      Log = new LogSystem(nameof(DMService), 100/*log.queue.max.size*/);
      troubles = new TroubleList(this, Log);
      TelemetryDriver = new TelemetryDriver(this);
      // Controllers must exist before groups are built, since setup binds each group to its
      // controller by name.
      setup();

      // Subscribes to the shared ticker for the life of the object; Dispose removes the handler
      // again.
      NetManager.Instance.Ticker.TickEvent += new TickDelegate(tick);
    }
    

    /// <summary>
    /// Установить режим managing устройству.
    /// </summary>
    /// <param name="device_full_name">Полный результирующий идентификатор устройства.</param>
    /// <param name="mode">Новый режим.</param>
    /// <param name="completer">callback.</param>
    /// <returns>Если found return true.</returns>
    public bool setDeviceMode(string device_full_name, ComplexStatus.eMode mode, AsyncResult completer = null)
    {
      var device = getDevice(device_full_name);

      if (device == null)
        return false;

      device.setMode(mode, completer, null);
      return true;
    }

    /// <summary>
    /// Управление устройством.
    /// </summary>
    /// <param name="device_full_name">Полный результирующий идентификатор устройства.</param>
    /// <param name="cmd">Команда.</param>
    /// <param name="completer">callback.</param>
    /// <returns>Если found return true.</returns>
    public bool controlDevice(string device_full_name, eCommand cmd, AsyncResult completer = null)
    {
      var device = getDevice(device_full_name);

      if (device == null)
        return false;

      device.control(cmd, completer, null);
      return true;
    }

    /// <summary>
    /// Получить устройство по полному имени.
    /// </summary>
    /// <param name="device_full_name">Полное имя устройства.</param>
    /// <returns>Если не найдено то null.</returns>
    public Device getDevice(string device_full_name)
    {
      // Only the "Group.Device" form is accepted: "G1.D2" finds device D2 in group G1, while "G1"
      // or "G1.D2.X" returns null.
      var item_names = device_full_name.Split('.');
      if (item_names.Length != 2)
        return null;

      var group = getGroup(item_names[0]);
      if (group == null)
        return null;

      return group.getDevice(item_names[1]);
    }

    /// <summary>
    /// Получить группу устройств по полному имени.
    /// </summary>
    /// <param name="group_full_name">Полное имя группы.</param>
    /// <returns>Если не найдено то null.</returns>
    public Group getGroup(string group_full_name)
    {
      foreach (var group in groups)
        if(group.Name == group_full_name)
          return group;

      return null;
    }

    /// <summary>
    /// Получить узел по полному идентификатору.
    /// </summary>
    /// <param name="full_name">Полный идентификатор с разделителем '.'. Пример: Group1.Device2.OwenCtrl1.Request</param>
    /// <returns>Если ничего не найдено возвращается null.</returns>
    public iNode getNode(string full_name)
    {
      // Split always yields at least one element, so the empty check never fires; an empty name
      // just finds no group.
      var names = full_name.Split('.');

      if (names.Length == 0)
        return null;

      iNode node = getGroup(names[0]);

      if (node == null)
        return null;

      // Each later segment must match a direct child of the node found so far, otherwise the whole
      // lookup returns null.
      for (int i=1; i<names.Length; i++) {
        foreach (var child in node.Items) {
          if (child.Name == names[i]) {
            node = child;
            goto next;
          }
        } // foreach
        return null;

        next: ;
      }

      return node;
    }

    /// <summary>
    /// Освобождает ресурсы.
    /// </summary>
    public void Dispose()
    {
      // Null groups marks an already disposed service, so a second Dispose does nothing.
      if (groups == null)
        return;

      // Removing a new delegate instance still unsubscribes, because delegates with the same
      // target and method compare equal.
      NetManager.Instance.Ticker.TickEvent -= new TickDelegate(tick);

      foreach (var group in groups)
        group.Dispose();

      groups.Clear();
      groups = null;
      TelemetryDriver.Dispose();
    }

    /// <summary>
    /// Периодический опрос объектов.
    /// </summary>
    /// <param name="delta_time_ms">Прошедшее время в мс.</param>
    private void tick(int delta_time_ms)
    {
      // A zero interval is skipped, so timers and ratings are not recomputed without elapsed time.
      if (delta_time_ms == 0)
        return;

      // Controllers tick before groups, so they judge activity from HasActiveDevice as left by the
      // previous group tick.
      foreach(var gctrl in group_controllers)
        gctrl.tick(delta_time_ms);

      foreach (var group in groups)
        group.tick(delta_time_ms);

      TelemetryDriver.tick(delta_time_ms);
    }

    /// <summary>
    /// Инициализация экземпляра класса по конфигурационным данным.
    /// </summary>
    private void setup()
    {
      // A missing policy list means no group has a controller, and every group is then free to be
      // controlled.
      if (Conf.GroupPolicyList != null)
      {
        foreach (var gpolicy in Conf.GroupPolicyList)
        {
          var gctrl = new GroupController(gpolicy);
          group_controllers.Add(gctrl);
        }
      }

      foreach (var group in Conf.GroupList)
      {
        GroupController gctrl = null;
        if (group.GroupPolicy != null)
          gctrl = group_controllers.FirstOrDefault((GroupController c) => { return c.Name == group.GroupPolicy; });
          
        var g = new Group(this, group, gctrl);
        groups.Add(g);
        g.OnMessage += Group_OnMessage;
      }

      if (Conf.NetTimeServer != null)
      {
        Net.MasterHub.NodeServer.NetTimeServer = Conf.NetTimeServer.Enable;
        Net.MasterHub.NodeServer.UpdateNetTimeTimeout = (int)Conf.NetTimeServer.UpdateTimeoutMs;
      }
      else
        Net.MasterHub.NodeServer.NetTimeServer = false;
        

      if (Conf.MetricsServer != null)
      {
        Net.MasterHub.NodeServer.MetricsServer = Conf.MetricsServer.Enable;
        Net.MasterHub.NodeServer.UpdateMetricsTimeout = (int)Conf.MetricsServer.UpdateTimeoutMs;
      }
      else
        Net.MasterHub.NodeServer.MetricsServer = false;
    }

    /// <summary>
    /// Обработчик событий группы устройств.
    /// </summary>
    private void Group_OnMessage(Group group, Message msg)
    {
      // Trouble messages update the alarm list before any listener hears about them.
      if (msg.Type == Message.eType.Trouble)
      {
        var tmsg = msg as TroubleMessage;
        troubles.incoming(tmsg);

        if (OnEvent != null)
        {
          if (tmsg.ActionType == TroubleMessage.eActionType.Added)
            OnEvent.Invoke(TraceMessage.makeTroubleRise(tmsg.Trouble));

          if (tmsg.ActionType == TroubleMessage.eActionType.Removed)
            OnEvent.Invoke(TraceMessage.makeTroubleLeave(tmsg.Trouble));
        }
      }

      // Every message, trouble or not, is passed on unchanged after the extra events.
      if (OnEvent != null)
        OnEvent.Invoke(msg);
    }
  }
}
