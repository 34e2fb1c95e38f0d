using System;
using System.Collections.Generic;
using Tormeno.Net.Log;

namespace Tormeno.Net.Service.DM
{
  /// <summary>
  /// Конроллер состояния группы устройств.
  /// </summary>
  public class GroupController : iSyncObject {
    /// <summary>
    /// Set on each tick when more than one controlled group has a running device.
    /// </summary>
    private bool many_active_group;
    private List<Group> groups = new List<Group>();

    #region Properties
    /// <summary> Наименование контроллера. </summary>
    public string Name { get; private set; }
    /// <summary> Наименование контроллера (Короткий человеко понятный идентификатор). </summary>
    public string Title { get; private set; }
    /// <summary> Тайм-аут ожидания запуска. </summary>
    public int StartupTimeout { get; private set; }
    /// <summary> Конфигурация. </summary>
    public DMConf.GroupControlPolicy Conf { get; private set; }
    /// <summary> Список управляемых групп. </summary>
    public IReadOnlyList<Group> Groups { get { return groups; } }
    /// <summary> Текущая активная группа. </summary>
    public Group ActiveGroup { get; private set; }
    /// <summary> Текущее число в активности блокировки.</summary>
    public int StartupTimer { get; private set; }
    /// <summary> Имеется ли в работе более одной группы. </summary>
    public bool ManyActiveTrouble { get { return many_active_group; } set { many_active_group = value; } }
    #endregion
    
    /// <summary>
    /// Конструктор. 
    /// </summary>
    /// <param name="conf">Конфигурация.</param>
    public GroupController(DMConf.GroupControlPolicy conf) {
      setup(conf);
      many_active_group = false;
    }

    /// <summary>
    /// Добавление группы.
    /// </summary>
    /// <param name="g">Добавляемая группа.</param>
    public void addGroup(Group g) {
      if (g == null)
        throw new ArgumentNullException("group");
      groups.Add(g);
    }

    /// <summary>
    /// Обработать процедуру.
    /// </summary>
    /// <param name="dt">ms.</param>
    public void tick(int dt)
    {
      // Counts down by elapsed time and stops at zero: 500 left minus a 700 ms tick gives 0.
      if (StartupTimer > 0) {
        StartupTimer -= dt;

        if (StartupTimer < 0)
          StartupTimer = 0;
      }


      var num = 0;
      foreach (var group in groups)
        num += group.HasActiveDevice ? 1 : 0;

      // An active group that has no running device left loses its role, so another group can be
      // chosen on the same tick.
      if (ActiveGroup != null && !ActiveGroup.HasActiveDevice)
        activateGroup(ActiveGroup, false);

      if (ActiveGroup == null) {
        // The first group in add order with a running device becomes active, which restarts the
        // startup timer.
        foreach (var group in groups) {
          if (group.HasActiveDevice) {
            activateGroup(group, true);
            group.Logger.write(null, eLogType.Info, "Я победила на выборах рабочей группы.");
            break;
          }
        }
      }

      foreach (var group in groups) {
        if (ActiveGroup != null && group == ActiveGroup)
          group.UnexpectedActivity.Value = false;
        else
          group.UnexpectedActivity.Value = group.HasActiveDevice && num > 1;
      }

      ManyActiveTrouble = num > 1;
    }

    /// <summary>
    /// Активировать группу.
    /// </summary>
    /// <param name="group">Группа.</param>
    /// <param name="activate">Если true то активировать, иначе деактивировать.</param>
    /// <returns>Если в деактивизованном состоянии состояние не было изменено.</returns>
    public bool activateGroup(Group group, bool activate) {
      if (group == null)
        return false;

      // Activation always takes over, even if another group was already active.
      if (activate)
      {
        ActiveGroup = group;
        StartupTimer = Conf.StartupTimeout.Value;
      }
      else if (ActiveGroup == null) {
        return false;
      }
      else {
        if (group != ActiveGroup)
          return false;
        ActiveGroup = null;
      }

      return true;
    }

    /// <summary>
    /// Получить состояния возможности управления.
    /// </summary>
    /// <param name="g">Группа в контексте которой запрашивается состояние.</param>
    /// <param name="on_enable">Если true управление включением доступно. </param>
    /// <param name="off_enable">Если true управление выключением доступно. </param>
    /// <returns>Информация о состоянии.</returns>
    public eControlStatus getControlStatus(Group g, out bool on_enable, out bool off_enable) {
      // With no active group, switching on is refused only when another group is running and more
      // than one is running overall.
      if (ActiveGroup == null) {
        on_enable = true;
        off_enable = g.HasActiveDevice;

        if (ManyActiveTrouble) {
          var num = 0;
          foreach (var group in groups)
            if(group != g)
              num += group.HasActiveDevice ? 1 : 0;

          if (num > 0) {
            on_enable = false;
            return eControlStatus.LockedByManyActivities;
          }
        }

        return eControlStatus.Free;
      }

      if (ActiveGroup == g) {
        on_enable = true;
        off_enable = true;
        return eControlStatus.Free;
      } else {
        on_enable = false;
        off_enable = false;

        // While the startup timer runs, other groups may neither switch on nor switch off.
        if (StartupTimer != 0)
          return eControlStatus.LockedByStartupTimeout;

        off_enable = g.HasActiveDevice;
      }

      return eControlStatus.LockedByGroupPolicyStrategy;
    }

    /// <summary>
    /// Инициализировать данные на основании конфигурации.
    /// </summary>
    private void setup(DMConf.GroupControlPolicy conf) {
      Conf = conf;
      Name = conf.Name;
      Title = conf.Title;
      // StartupTimeout.Value is read here, so a policy without it fails at construction.
      StartupTimeout = conf.StartupTimeout.Value;

    }
  }
}
