namespace ElbeBex.DmRcu
{
  using System.Threading;
  using System.Threading.Tasks;

  using Caliburn.Micro;

  using Net.Services.DmV4;

  using ElbeBex.Core;
  using ElbeBex.View;

  /// <summary>
  /// Конкретный полигон
  /// </summary>
  public class DmClusterViewModel : ConductorAllActiveWithEvents<DmGroupViewModel>
  {
    private bool _isTitleVisible;

    public bool IsTitleVisible
    {
      get
      {
        return this._isTitleVisible;
      }

      set
      {
        if (value == this._isTitleVisible)
        {
          return;
        }

        this._isTitleVisible = value;
        this.NotifyOfPropertyChange(() => this.IsTitleVisible);
      }
    }

    /// <summary>
    /// Метод для абстрактного представителя
    /// </summary>
    /// <param name="context">Контекст</param>
    /// <returns>Возвращаемое значение</returns>
    public override object GetView(object context = null)
    {
      // Returning null leaves view lookup to the framework's default view-model-to-view
      // resolution.
      return null;
    }

    /// <summary>
    /// Инициализация привязки к кластеру
    /// </summary>
    /// <param name="cluster">Кластер</param>
    /// <param name="cancel">Токен отмены</param>
    /// <param name="dmService">Сервис прибора</param>
    /// <param name="auth">Сервис аутентификации</param>
    /// <param name="isDefaultCluster">Кластер по умолчанию?</param>
    /// <returns>Задача</returns>
    public async Task Init(IDm734Cluster cluster, CancellationToken cancel, IDmV4 dmService, IAuthService auth, bool isDefaultCluster)
    {
      this.DisplayName = cluster.DisplayName;

      // The default cluster hides its title, so a device with one default cluster shows its groups
      // without an extra heading.
      this.IsTitleVisible = !isDefaultCluster;

      // Создаем группы
      foreach (var group in cluster.Groups)
      {
        // Groups are activated and initialised one at a time in cluster order; a failing or
        // cancelled group Init stops the loop and later groups are never created.
        var g = new DmGroupViewModel();
        this.ActivateItem(g);
        await g.Init(group, dmService, auth, cancel);
      }
    }
  }
}
