/*
 * Drives the device control window. The constructor restores the per-user grid proportions and
 * links the airport and bottom panel to this screen; Init then opens the device connection,
 * follows its connection state and initializes the airport and bottom panel while busy flags and
 * progress are shown. Navigation events replace Content with the chosen view model and rebuild the
 * breadcrumb trail from its parent chain. All subscriptions share the close cancellation source,
 * and Dispose, which runs once on close, saves the grid proportions, cancels that source and
 * releases the device.
 */
namespace ElbeBex.DmRcu
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;

  using ElbeBex.DeviceBrowser;

  using Caliburn.Micro;

  using CommonKit;

  using Net;
  using Net.Services;
  using Net.Services.DmV4;

  using NLog;

  using ElbeBex.Core;
  using ElbeBex.View;

  /// <summary>
  /// Окно устройства Dm734
  /// </summary>
  public class DmWindowViewModel : ScreenWithEvents, IDisposable,

                                   IEventHanlde<SelectMeEvent>, IEventHanlde<GoToObjectByName>,
                                   IEventHanlde<ProblemChangedEvent>, IEventHanlde<GoToGroupByName>
  {
    /// <summary>
    /// Сервис аутентификации
    /// </summary>
    private readonly IAuthService _auth;

    /// <summary>
    /// Токен отмены работы
    /// </summary>
    private readonly CancellationTokenSource _closeCancel = new CancellationTokenSource();

    /// <summary>
    /// Подключено ли к серверу
    /// </summary>
    private bool _isConnected = true;

    /// <summary>
    /// Хост сервера
    /// </summary>
    private readonly IUrbHost _host;

    /// <summary>
    /// Интерфейс к прибору
    /// </summary>
    private IDmV4 _dm;

    /// <summary>
    /// Логгер
    /// </summary>
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="auth">Сервис проверки аутентификации</param>
    /// <param name="host">Конечная точка</param>
    public DmWindowViewModel(IAuthService auth, IUrbHost host)
    {
      this._auth = auth;
      this._host = host;

      this.DisplayName = DmsRS.DmRcuDeviceLink_DmRcuDeviceLink_ControlCenter;

      // Начальное представление
      this.Content = this.Airport;
      // Setting the airport's parent lets GetParents climb from it to this window when breadcrumbs
      // are built.
      this.Airport.Parent = this;
      this.CurrentProblems.Parent = this;

      // Нижняя панель
      this.BottomTabPanel = IoC.Get<BottomTabPanelViewModel>();
      this.BottomTabPanel.Parent = this;

      // When no setting is stored the result is null, and the defaults of DmWindowGridProportions
      // are used instead.
      var sizes = IoC.Get<IUserSettingsProvider>().GetCurentUserSetting<DmWindowGridProportions>();

      if (sizes is null)
      {
        sizes = new DmWindowGridProportions();
      }

      this.StatusBar = new StatusBarViewModel();
      // Star units make the four numbers relative weights: the defaults 275 and 99 give the left
      // column 275 / 374, about 73.5 % of the width.
      this.LeftColumnGridWidth = new GridLength(sizes.LeftColumnGridWidth, GridUnitType.Star);
      this.RightColumnGridWidth = new GridLength(sizes.RightColumnGridWidth, GridUnitType.Star);

      this.UpperRowGridHeight = new GridLength(sizes.UpperRowGridHeight, GridUnitType.Star);
      this.BottomRowGridHeight = new GridLength(sizes.BottomRowGridHeight, GridUnitType.Star);
    }

    /// <summary>
    /// Настройка
    /// </summary>
    /// <param name="path">Путь к прибору</param>
    /// <returns>Задача</returns>
    public async Task Init(string path)
    {
      try
      {
        // Setting IsBusy also flips IsNotBusy, so the view gets both notifications.
        this.IsBusy = true;

        this._logger.Info($"Begin init DM RCU window with device path = '{path}'");

        this.BusyMessage = "Загрузка параметров";

        this._logger.Trace($"Create DMV4 driver");

        // The close token lets loading stop when the window is closed; the callback logs every
        // message and moves Progress only when a value is reported, and P0 prints 0.42 as 42
        // percent.
        this._dm = await DmV4Helper.GetDmV4(this._host, path, this._closeCancel.Token,
                                            (message, progress) =>
                                            {
                                              this._logger.Trace($"{message} [{progress:P0}]");
                                              if (progress.HasValue)
                                              {
                                                this.Progress = progress.Value;
                                              }
                                            });

        // Смена состояния соединения
        this._dm.IsConnected.Subscribe(this.ConnectionUpdate, this._closeCancel.Token);

        this._logger.Trace($"Init airport view model");

        // Создаём графический интерфейс
        await this.Airport.Init(this._dm, this._auth, this._closeCancel.Token);

        // Обновление стека
        this.UpdateBreadCrumbs(this.Content);

        if (this.BottomTabPanel != null)
        {
          // Runs after the airport and breadcrumbs, handing the panel the device interface created
          // above.
          await this.BottomTabPanel?.Init(this._dm);
        }

        this.IsBusy = false;
      }
      catch (Exception ex)
      {
        // Any failure while connecting or initializing is logged and shown in an error window
        // instead of being thrown, so the window stays open; _dm can then still be null, which the
        // null checks in Dispose allow for.
        this._logger.Error(ex, $"Error to init DM RCU window with device path = '{path}':{ex.Message}");
        IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка запуска ЦУ DM734", ex);
      }
      finally
      {
        // Runs on success and on failure, clearing the busy overlay in both cases.
        this.BusyMessage = null;
        this.IsBusy = false;
      }
    }

    /// <summary>
    /// Состояние соединения
    /// </summary>
    private void ConnectionUpdate(bool val)
    {
      // Receives the device's connection state each time it is published.
      this.IsConnected = val;

      if (val)
      {
        // A restored connection clears the warning and posts an Ok status.
        this.DisconnectedMessage = null;

        this.StatusBar.UpdateMessage(Dm734Status.Ok, "Подключение к серверу БДУ установлено");
        return;
      }

      var time = DateTime.Now;
      // One captured local time, in the full date and time pattern, goes into both the warning and
      // the status bar.
      this.DisconnectedMessage = $"{time:F} произошло отключение от сервера БДУ";

      this.StatusBar.UpdateMessage(Dm734Status.Error, $"{time:F} произошло отключение от сервера БДУ");
    }

    /// <summary>
    /// Обновление табуляции
    /// </summary>
    /// <param name="obj">Объект</param>
    private void UpdateBreadCrumbs(object obj)
    {
      // Parents come nearest first, and Reverse puts them outermost first, so the selected item is
      // the last crumb; only ITransferable items are kept, and each crumb calls that item's
      // GoToMe.
      var parents = GetParents(obj);

      this.BreadCrumb.Clear();

      // Карта навигации
      this.BreadCrumb.AddRange(
        parents.Where(a => a is ITransferable)
               .Select(@_ => new BreadCrumbViewModel(() => (@_ as ITransferable)?.GoToMe()) {DisplayName = @_.DisplayName })
               .Reverse());
    }

    /// <summary>
    /// Получить всех родителей
    /// </summary>
    private static IEnumerable<Screen> GetParents(object obj)
    {
      // Includes obj itself when it is a Screen and stops at the first parent that is not a
      // Screen, including null.
      while (obj is Screen scr)
      {
        yield return scr;
        obj = scr.Parent;
      }
    }

    /// <summary>
    /// Cleared and refilled on every navigation.
    /// </summary>
    public IObservableCollection<BreadCrumbViewModel> BreadCrumb { get; } = new BindableCollection<BreadCrumbViewModel>();

    /// <summary>
    /// Панель текущих проблем
    /// </summary>
    public CurrentProblemsViewModel CurrentProblems { get; set; } = new CurrentProblemsViewModel();

    /// <summary>
    /// Root of the navigation tree and the initial Content; its items are searched by the
    /// name-lookup handlers.
    /// </summary>
    public DmAirportViewModel Airport { get; } = new DmAirportViewModel();

    private double _progress;

    public double Progress
    {
      get
      {
        return this._progress;
      }

      set
      {
        if (value.Equals(this._progress))
        {
          return;
        }

        this._progress = value;
        this.NotifyOfPropertyChange(() => this.Progress);
      }
    }

    /// <summary>
    /// Подключено ли к серверу
    /// </summary>
    public bool IsConnected
    {
      get
      {
        return this._isConnected;
      }

      // The field starts as true, so a first reported true raises no change notification, while
      // ConnectionUpdate still clears the message.
      set
      {
        if (value == this._isConnected)
        {
          return;
        }

        this._isConnected = value;
        this.NotifyOfPropertyChange(() => this.IsConnected);
      }
    }

    /// <summary>
    /// Сообщение о том, что не подключено
    /// </summary>
    private string _disconnectedMessage;

    /// <summary>
    /// Сообщение о том, что не подключено к серверу
    /// </summary>
    public string DisconnectedMessage
    {
      get
      {
        return this._disconnectedMessage;
      }

      set
      {
        if (value == this._disconnectedMessage)
        {
          return;
        }

        this._disconnectedMessage = value;
        this.NotifyOfPropertyChange(() => this.DisconnectedMessage);
      }
    }

    private bool _isBusy;

    /// <summary>
    /// В процессе обработки...
    /// </summary>
    public bool IsBusy
    {
      get
      {
        return this._isBusy;
      }

      set
      {
        if (value == this._isBusy)
        {
          return;
        }

        this._isBusy = value;
        this.NotifyOfPropertyChange(() => this.IsBusy);

        // IsNotBusy has no setter; it changes only here, as the inverse of the new IsBusy.
        this._isNotBusy = !value;
        this.NotifyOfPropertyChange(() => this.IsNotBusy);
      }
    }

    private bool _isNotBusy;

    /// <summary>
    /// Не занят
    /// </summary>
    public bool IsNotBusy
    {
      get
      {
        return this._isNotBusy;
      }
    }

    private string _busyMessage;

    /// <summary>
    /// Сообщение о том, что действует
    /// </summary>
    public string BusyMessage
    {
      get
      {
        return this._busyMessage;
      }

      set
      {
        if (value == this._busyMessage)
        {
          return;
        }

        this._busyMessage = value;
        this.NotifyOfPropertyChange(() => this.BusyMessage);
      }
    }

    /// <summary>
    /// Дисподрсить?
    /// </summary>
    private int _isDisposed = 0;

    /// <summary>
    /// Only a close disposes; a plain deactivation keeps the connection.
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
    /// Нижняя панель окна (для просмотра событий и тестирования)
    /// </summary>
    public BottomTabPanelViewModel BottomTabPanel { get; set; }

    private object _content;

    /// <summary>
    /// Текущий контент
    /// </summary>
    public object Content
    {
      get
      {
        return this._content;
      }

      set
      {
        // Selecting the current item again raises no notification, though callers still rebuild
        // the breadcrumbs.
        if (object.Equals(value, this._content))
        {
          return;
        }

        this._content = value;
        this.NotifyOfPropertyChange(() => this.Content);
      }
    }

    public void Dispose()
    {
      // Only the first call gets past this check; later calls return without saving or cancelling
      // again.
      var wasDisposed = Interlocked.CompareExchange(ref this._isDisposed, 1, 0);
      if (wasDisposed == 1)
      {
        return;
      }

      // Сохранение размеров
      var sizes = new DmWindowGridProportions()
      {
        LeftColumnGridWidth = this.LeftColumnGridWidth.Value,
        RightColumnGridWidth = this.RightColumnGridWidth.Value,
        UpperRowGridHeight = this.UpperRowGridHeight.Value,
        BottomRowGridHeight = this.BottomRowGridHeight.Value
      };

      // Saved through the same provider the constructor reads, so the next window built for this
      // user starts with these proportions.
      IoC.Get<IUserSettingsProvider>().SetCurentUserSetting(sizes);

      // The bottom panel is disposed before the close source is cancelled.
      this.BottomTabPanel?.Dispose();

      // Cancelling the close source ends the subscriptions tied to its token.
      this._closeCancel?.Cancel();
      this._closeCancel?.Dispose();

      // _dm stays null if Init never obtained a device, hence the null check.
      this._dm?.Dispose();
    }

    public void Hanlde(SelectMeEvent message)
    {
      // The view model that raised the event becomes the displayed content.
      this.Content = message.Sender;

      // Сброс выбора проблем
      this.CurrentProblems.RemoveSelection();

      // Обновление стека
      this.UpdateBreadCrumbs(this.Content);
    }

    private StatusBarViewModel _statusBar;

    /// <summary>
    /// Строка состояния окна
    /// </summary>
    public StatusBarViewModel StatusBar
    {
      get
      {
        return this._statusBar;
      }

      set
      {
        if (object.Equals(value, this._statusBar))
        {
          return;
        }

        this._statusBar = value;
        this.NotifyOfPropertyChange(() => this.StatusBar);
      }
    }

    private GridLength _leftColumnGridWidth;

    public GridLength LeftColumnGridWidth
    {
      get
      {
        return this._leftColumnGridWidth;
      }

      set
      {
        if (value.Equals(this._leftColumnGridWidth))
        {
          return;
        }

        this._leftColumnGridWidth = value;
        this.NotifyOfPropertyChange(() => this.LeftColumnGridWidth);
      }
    }

    private GridLength _rightColumnGridWidth;

    public GridLength RightColumnGridWidth
    {
      get
      {
        return this._rightColumnGridWidth;
      }

      set
      {
        if (value.Equals(this._rightColumnGridWidth))
        {
          return;
        }

        this._rightColumnGridWidth = value;
        this.NotifyOfPropertyChange(() => this.RightColumnGridWidth);
      }
    }

    private GridLength _upperRowGridHeight;

    public GridLength UpperRowGridHeight
    {
      get
      {
        return this._upperRowGridHeight;
      }

      set
      {
        if (value.Equals(this._upperRowGridHeight))
        {
          return;
        }

        this._upperRowGridHeight = value;
        this.NotifyOfPropertyChange(() => this.UpperRowGridHeight);
      }
    }

    private GridLength _bottomRowGridHeight;

    public GridLength BottomRowGridHeight
    {
      get
      {
        return this._bottomRowGridHeight;
      }

      set
      {
        if (value.Equals(this._bottomRowGridHeight))
        {
          return;
        }

        this._bottomRowGridHeight = value;
        this.NotifyOfPropertyChange(() => this.BottomRowGridHeight);
      }
    }

    /// <summary>
    /// Поиск объекта по имени и переход к нему
    /// </summary>
    public void Hanlde(GoToObjectByName message)
    {
      // Searches three levels below the airport for the first item whose Name equals the requested
      // one (case-sensitive, ordinal); when nothing matches, Content and breadcrumbs stay
      // unchanged.
      var result = this.Airport.Items.SelectMany(a => a.Items)
                       .SelectMany(a => a.Items)
                       .FirstOrDefault(a => string.Equals(a.Name, message.Name));

      if (result != null)
      {
        this.Content = result;
        // Обновление стека
        this.UpdateBreadCrumbs(this.Content);
      }
    }

    public void Hanlde(GoToGroupByName message)
    {
      // The same search one level higher, matching the airport's second-level items by Name.
      var result = this.Airport.Items.SelectMany(a => a.Items)
                       .FirstOrDefault(a => string.Equals(a.Name, message.Name));

      if (result != null)
      {
        this.Content = result;
        // Обновление стека
        this.UpdateBreadCrumbs(this.Content);
      }
    }

    public void Hanlde(ProblemChangedEvent message)
    {
      // Passes the changed problem to the problem panel.
      this.CurrentProblems.OnNext(message.Problem);
    }
  }
}
