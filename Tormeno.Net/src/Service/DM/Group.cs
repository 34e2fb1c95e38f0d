using System;
using System.Collections.Generic;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Gears.Script;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.DM
{
  /// <summary>
  /// Представляет группу устройств. 
  /// </summary>
  public class Group : Node, IDisposable, iSyncObject, iLogger
  {
    Script<Rating> interpreter;
    Rating integral_rating;
    private List<Device> devices = new List<Device>();
    private TroubleMap trouble_map;
    /// <summary>
    /// Bit flags for the devices handling a command.
    /// </summary>
    private int device_process_map; // Какие устройства в данный момент обрабатывают запрос.

    #region Properties
    /// <summary>
    /// Событие генерируемое при получении события от устройства.
    /// </summary>
    public event Action<Group, Message> OnMessage;

    /// <summary>
    /// В листе устройств обнаружено два и более устройств не размечеенных в контроллере групп, как единственные переключатели (Controller == null).
    /// </summary>
    public BoolValue UnexpectedActivity { get; private set; }

    /// <summary>
    /// Охранных автомат ДМ-сервиса.
    /// </summary>
    public DMService Service { get; private set; }
    /// <summary>
    /// Контроллер статуса активности группы (Может быть null).
    /// </summary>
    public GroupController GroupController { get; private set; }
    /// <summary>
    /// Тип узла.
    /// </summary>
    public override eNodeType Type { get { return eNodeType.Group; } }
    /// <summary>
    /// Устройства группы.
    /// </summary>
    public IEnumerable<Device> Devices { get { return devices; } }
    /// <summary>
    /// Логгер группы.
    /// </summary>
    public iLogNode Logger { get; private set; }
    /// <summary>
    /// Источник конфигурационных данных.
    /// </summary>
    public DMConf.Group Conf { get; private set; }
    /// <summary>
    /// Итоговый рейтинг DM.
    /// </summary>
    public Rating IntegralRating
    {
      get { return integral_rating; }
      private set {
        if (integral_rating.Equals(value)) return;
        var last = integral_rating.clone();
        integral_rating = value;

        bubbling(new ValueMessage(this, integral_rating.ToString()));
        // Both the old and the new rating are passed, so the handler sees the transition and not
        // just the new value.
        DMRating = NodeStuff.ComplexRatingHandler(last, value);

        bubbling(new TraceMessage(eTraceID.GroupRatingChanged, this, integral_rating));
      }
    }
    /// <summary>
    /// True если есть хоть одно включенное устройство.
    /// </summary>
    public bool HasActiveDevice { get; private set; }
    #endregion
    
    /// <summary>
    /// Инициализирует новый экземпляр класса Group.
    /// </summary>
    /// <param name="srv">ДМ-сервис.</param>
    /// <param name="conf">Конфигурация.</param>
    /// <param name="controller">Контроллер состояния (Может быть null).</param>
    public Group(DMService srv, DMConf.Group conf, GroupController controller = null) : base(null, null)
    {
      // The logger, troubles and UnexpectedActivity must exist before setup, since setup and the
      // devices it builds can use them.
      Logger = new LogNode(srv.Log, nameof(Group));
      trouble_map = new TroubleMap(this);
      Troubles = trouble_map;
      UnexpectedActivity = new BoolValue(this, eTroubleID.UnexpectedActivityInGroup, DMRating.Alarm, DMConf.FailAction.Warn, false, null);
      Service = srv;
      setup(conf);
      GroupController = controller;

      if (GroupController != null)
        GroupController.addGroup(this);

      try
      {
        interpreter = null;

        // The formula is compiled against the device list filled in by setup, so setup must run
        // first.
        if (!String.IsNullOrEmpty(conf.StateEquation))
          interpreter = new Script<Rating>(conf.StateEquation, ScriptApi.makeApi(devices));
      }
      catch(Exception ex)
      {
        interpreter = null;

        // A formula that fails to parse stops construction of the group, with the group name in
        // the message.
        throw new Exception(@"Ошибка при разборе формулы вычисления состояния для группы " + conf.Name, ex);
      }
    }

    /// <summary>
    /// Получить устройство группы по имени.
    /// </summary>
    /// <param name="name">Идентификатор устройства.</param>
    /// <returns>Если не найдено то null.</returns>
    public Device getDevice(string name)
    {
      foreach (var device in devices)
        if (device.Name == name)
          return device;

      return null;
    }

    /// <summary>
    /// Передача информации по DM сервисам.
    /// </summary>
    /// <param name="msg">Сообщение.</param>
    public override void bubbling(Message msg)
    {
      if (OnMessage != null)
        OnMessage.Invoke(this, msg);
    }

    /// <summary>
    /// Обработать процедуру.
    /// </summary>
    /// <param name="dt">Время в mc.</param>
    public override void tick(int dt)
    {
      // Recomputed from scratch each tick: any device whose state is not Off counts as running.
      HasActiveDevice = false;

      foreach (var device in devices)
      {
        device.tick(dt);

        ComplexState st = device.ComplexState.Value;
        if (!st.Equals(ComplexState.Off))
          HasActiveDevice = true;
      }

      if (interpreter != null)
        IntegralRating = interpreter.run();
      else
      {
        // Without a formula the result is the worst device rating; a group with no devices rates
        // Ok.
        Rating retv = Rating.Ok;

        foreach (var device in devices)
          retv = Rating.Worse(retv, device.IntegralRating);

        IntegralRating = retv;
      }
    }

    /// <summary>
    /// Освобождает ресурсы.
    /// </summary>
    public void Dispose()
    {
      foreach (var device in devices)
        device.Dispose();

      devices.Clear();
    }

    /// <summary>
    /// Передать управление в группу устройств.
    /// </summary>
    /// <param name="cmd">Команда.</param>
    /// <returns>Истина если управление доступно и команда отправлена. Ложь если управление не доступно и команда отправлена не была.</returns>
    public bool control(eCommand cmd, object user_tag = null) {
      bool on_enable;
      bool off_enable;

      this.getControlStatus(out on_enable, out off_enable);

      // Off is checked against off_enable; every other command is checked against on_enable.
      if (cmd == eCommand.Off) {
        if (!off_enable)
          return false;
      } else if (!on_enable)
        return false;

      LogStuff.msg(Logger, eLogType.Info, "Отправка команды в группу ", cmd.ToString(), null, null);
      // The trace is sent before any device gets the command.
      bubbling(new TraceMessage(cmd, this, DMRating.Norm) {Tag = user_tag});


      var rank = 0;
      // Commands go to every device; the result reports only that control was allowed, not that a
      // device accepted it.
      foreach (var device in devices){
        device_process_map |= 1 << rank;
        device.control(cmd, null, user_tag);
      }

      return true;
    }

    /// <summary>
    /// Построить конфигурацию. По конфигурационной информации.
    /// </summary>
    /// <param name="cfg">Конфигурация.</param>
    private void setup(DMConf.Group cfg) {
      Conf = cfg;
      Name = cfg.Name;
      Title = cfg.Title;
      Text = cfg.Text;
      Logger.Name = Name;
      FullName = NodeStuff.buildFullName(this);

      foreach (var device in cfg.DeviceList)
        devices.Add(new Device(this, device));

      // Starts as Unknown so that the first computed rating, unless it is Unknown, counts as a
      // change and raises events.
      integral_rating = Rating.Unknown;
    }

    /// <summary> Дополнительная строковая информация о состоянии узла.</summary>
    public override string getValue()
    {
      return IntegralRating.ToString();
    }
    public override string ToString() { return "Group '" + Title + "'"; }
  }
}
