using Tormeno.Net.Driver.RCU;

namespace Tormeno.Net.Service.DM {
  /// <summary>
  /// Синхронизирующие расширения.
  /// </summary>
  public static class GroupControllerExtension
  {
    /// <summary>
    /// Получить состояния возможности управления.
    /// </summary>
    /// <param name="d">Устройство в контексте которой запрашивается состояние.</param>
    /// <param name="on_enable">Если true управление включением доступно. </param>
    /// <param name="off_enable">Если true управление выключением доступно. </param>
    /// <returns>Информация о состоянии.</returns>
    public static eControlStatus getControlStatus(this Device d, out bool on_enable, out bool off_enable) {
      return getControlStatus(d.Group, out on_enable, out off_enable);
    }

    /// <summary>
    /// Получить состояния возможности управления.
    /// </summary>
    /// <param name="g">Группа в контексте которой запрашивается состояние.</param>
    /// <param name="on_enable">Если true управление включением доступно. </param>
    /// <param name="off_enable">Если true управление выключением доступно. </param>
    /// <returns>Информация о состоянии.</returns>
    public static eControlStatus getControlStatus(this Group g, out bool on_enable, out bool off_enable) {
      // A group with no controller is always free to be switched on and off.
      if (g.GroupController == null) {
        on_enable = true;
        off_enable = true;
        return eControlStatus.Free;
      }

      return g.GroupController.getControlStatus(g, out on_enable, out off_enable);
    }
  }
}
