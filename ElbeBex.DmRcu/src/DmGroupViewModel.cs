/*
 * Presents one group of beacons. Init copies the group's names, builds the integral rating label,
 * subscribes to the group's state and status streams and applies their current values, then
 * creates and initializes one child view model per item, and creates the control buttons last.
 * State changes set the control message and whether it is shown; a startup timeout also starts a
 * one-second sampler that rewrites the message with the seconds left. The subscriptions and the
 * sampler share one cancellation source, which Dispose cancels once, and closing the screen calls
 * Dispose.
 */
namespace ElbeBex.DmRcu
{
  using System;
  using System.Linq;
  using System.Reactive.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  using Caliburn.Micro;

  using CommonKit;

  using Net.Services.DmV4;

  using ElbeBex.Core;
  using ElbeBex.View;

  /// <summary>
  /// Модель группы маячков
  /// </summary>
  public class DmGroupViewModel : ConductorAllActiveWithEvents<DmBeaconViewModel>, IDisposable, ITransferable
  {
    /// <summary>
    /// Дисподрсить?
    /// </summary>
    private int _isDisposed = 0;

    /// <summary>
    /// Кнопки управления
    /// </summary>
    private GroupControlButtonsViewModel _control;

    /// <summary>
    /// Отображать ли сообщения управления?
    /// </summary>
    private bool _isControlTextMessageVisible;

    /// <summary>
    /// Сообщение управления
    /// </summary>
    private string _controlTextMessage;

    /// <summary>
    /// Группа
    /// </summary>
    private IDm734Group _gr;

    /// <summary>
    /// Инициализация
    /// </summary>
    /// <param name="gr">Группа</param>
    /// <param name="dmService">Сервис прибора</param>
    /// <param name="auth">Сервис аутентификации</param>
    /// <param name="cancel">Токен отмены</param>
    /// <returns>Таск</returns>
    public async Task Init(IDm734Group gr, IDmV4 dmService, IAuthService auth, CancellationToken cancel)
    {
      // The group is kept because the status text looks up sibling groups through its parent.
      this._gr = gr;
      this.DisplayName = gr.DisplayName;
      this.Name = gr.Name;

      // Created before the subscriptions below, because UpdateStatus writes into this label and
      // can run as soon as they exist.
      this.IntegralRating = new StatusLabelViewModel()
      {
        DisplayName = "Интегральная оценка"
      };

      // Подписка на статус группы
      gr.State.Subscribe(this.Update, this._cancel.Token);
      // Both subscriptions end when _cancel is cancelled in Dispose.
      gr.Status.Subscribe(this.UpdateStatus, this._cancel.Token);

      // Текущее состояние и задание
      this.Update(gr.State.Value);
      // Applying the current values fills the message and the rating at once instead of waiting
      // for the next change.
      this.UpdateStatus(gr.Status.Value);

      // Создаем объекты
      foreach (var dm734Object in gr.Items)
      {
        var dmBeaconViewModel = new DmBeaconViewModel();
        this.ActivateItem(dmBeaconViewModel);
        // Each child is activated before its Init is awaited, and children are initialized one
        // after another, so this Init completes only after every item is ready.
        await dmBeaconViewModel.Init(dm734Object, dmService, cancel, auth);
      }

      // Управление
      this.Control = new GroupControlButtonsViewModel(dmService, gr, auth)
      {
        Parent = this
      };
    }

    /// <summary>
    /// Метод для абстрактного представителя
    /// </summary>
    /// <param name="context">Контекст</param>
    /// <returns>Возвращаемое значение</returns>
    public override object GetView(object context = null)
    {
      // Returns null for any context, so no view instance is supplied from here.
      return null;
    }

    /// <summary>
    /// Флаг, можно ли к этому объекту перейти?
    /// </summary>
    public bool CanGoToMe { get; } = true;

    /// <summary>
    /// Элементы управления
    /// </summary>
    public GroupControlButtonsViewModel Control
    {
      get
      {
        return this._control;
      }

      set
      {
        if (object.Equals(value, this._control))
        {
          return;
        }

        this._control = value;
        this.NotifyOfPropertyChange(() => this.Control);
      }
    }

    /// <summary>
    /// Null until Init creates it; Init also creates it before UpdateStatus can first run.
    /// </summary>
    public StatusLabelViewModel IntegralRating { get; private set; }

    private void UpdateStatus(Dm734Status obj)
    {
      // Relies on Init having already created IntegralRating.
      this.IntegralRating.Status = obj;
    }

    private void Update(GroupArgs args)
    {
      // Есть ли вообще события?
      if (args is null)
      {
        // A null state hides the message and clears its text.
        this.IsControlTextMessageVisible = false;
        this.ControlTextMessage = null;
        return;
      }
      else
      {
        // The message is shown for every status except object_control, e.g. startupTimeout shows
        // it and object_control hides it.
        this.IsControlTextMessageVisible = args.Control_status != EGroupControlStatusEnum.object_control;
        this.ControlTextMessage = this.GetGroupControlStatusText(args);
        // Blank text, such as the empty string returned for object_control, is stored as null.
        this.ControlTextMessage = !string.IsNullOrWhiteSpace(this.ControlTextMessage) ? this.ControlTextMessage : null;
      }
    }

    /// <summary>
    /// Статус блокировки объекта управления
    /// </summary>
    public string GetGroupControlStatusText(GroupArgs args)
    {
      // Any sampler left from an earlier startup timeout is stopped on every call, so at most one
      // countdown rewrites the message.
      this._startupTimeoutSampler?.Dispose();

      switch (args.Control_status)
      {
        case EGroupControlStatusEnum.object_control:
          return string.Empty;

        case EGroupControlStatusEnum.otherGroupByTimer:
          {
            // Uses the first group under the same parent whose current state is active, or an
            // empty name if none is; groups with no state or value are skipped by the null checks.
            var activeGroupName = this._gr.Parent.Groups.FirstOrDefault(a => a.State?.Value?.Active == true)?.DisplayName ?? string.Empty;
            return $"Управление заблокировано по причине активности группы '{activeGroupName}'";
          }

        // Example: Timer = 30 sets a deadline 30 s from now; ten seconds later the callback
        // returns 20 and the message shows 20 seconds left.
        case EGroupControlStatusEnum.startupTimeout:
          // Вычисляем конечное время, до которого надо крутить таймер
          var timeStop = DateTime.Now + TimeSpan.FromSeconds(args.Timer);

          var activeGroupName2 = this._gr.Parent.Groups.FirstOrDefault(a => a.State?.Value?.Active == true)?.DisplayName ?? string.Empty;
          // The callback recomputes the rounded seconds to the deadline on each sample, so the
          // countdown follows the clock rather than counting ticks.
          this._startupTimeoutSampler = new CallbackSampler<int>(
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(1),
            () => Task.FromResult((int)Math.Round((timeStop - DateTime.Now).TotalSeconds)),
            this._cancel.Token);

          // Положительное значение
          this._startupTimeoutSampler
            .Where(a => !a.IsError)
            .Where(a => a.Value >= 0)
            .Select(a => a.Value)
            .Subscribe(_ => this.ControlTextMessage = $"Управление заблокировано на время включения {activeGroupName2}; осталось {_:F0} сек...");

          // Закрываем таймер, если отрицательное значение
          this._startupTimeoutSampler
            .Where(a => !a.IsError)
            .Where(a => a.Value < 0)
            .Subscribe(_ =>
            {
              // Once the rounded remainder drops below zero the sampler disposes itself, leaving
              // the last positive message in place.
              this._startupTimeoutSampler?.Dispose();
            });

          // Returned at once with the full Timer value, before the first sample replaces it.
          return $"Управление заблокировано на время включения {activeGroupName2}; осталось {args.Timer:F0} сек...";

        case EGroupControlStatusEnum.severalGroupsIsActive:
          return $"Управление заблокировано по причине активности нескольких групп одновременно";

        default:
          // Any other status throws, and the exception leaves Update as well.
          throw new ArgumentOutOfRangeException(nameof(args), args, null);
      }
    }

    /// <summary>
    /// По нажатию мышкой
    /// </summary>
    public void MouseDown()
    {
      // A mouse click selects this group exactly as GoToMe does.
      this.GoToMe();
    }

    /// <summary>
    /// Перейти к команде
    /// </summary>
    public void GoToMe()
    {
      // The window view model handles SelectMeEvent by making the sender its current content and
      // rebuilding the breadcrumbs.
      this.Buble(new SelectMeEvent(this));
    }

    /// <summary>
    /// Сообщение управления
    /// </summary>
    public string ControlTextMessage
    {
      get
      {
        return this._controlTextMessage;
      }

      set
      {
        if (value == this._controlTextMessage)
        {
          return;
        }

        this._controlTextMessage = value;
        this.NotifyOfPropertyChange(() => this.ControlTextMessage);
      }
    }

    /// <summary>
    /// Отображать ли сообщения управления?
    /// </summary>
    public bool IsControlTextMessageVisible
    {
      get
      {
        return this._isControlTextMessageVisible;
      }

      set
      {
        if (value == this._isControlTextMessageVisible)
        {
          return;
        }

        this._isControlTextMessageVisible = value;
        this.NotifyOfPropertyChange(() => this.IsControlTextMessageVisible);
      }
    }

    /// <summary>
    /// Имя группы Name
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Only a close disposes; a plain deactivation keeps the subscriptions running.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
      base.OnDeactivate(close);

      if (close)
      {
        this.Dispose();
      }
    }

    /// <summary>
    /// Отмена
    /// </summary>
    private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

    public void Dispose()
    {
      // The flag changes only from 0 to 1, so only the first call, even from several threads,
      // cancels; later calls return at once.
      var wasDisposed = Interlocked.CompareExchange(ref this._isDisposed, 1, 0);
      if (wasDisposed == 1)
      {
        return;
      }

      // Cancelling ends the state and status subscriptions and the token the sampler was built
      // with.
      this._cancel.Cancel(false);
      this._cancel.Dispose();
    }

    /// <summary>
    /// Null until the first startup timeout; replaced or stopped by GetGroupControlStatusText.
    /// </summary>
    private CallbackSampler<int> _startupTimeoutSampler;
  }
}
