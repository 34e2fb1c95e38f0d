using System;
using System.Linq;
using Caliburn.Micro;
using LiveCharts;
using LiveCharts.Defaults;
using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Представление виртуального порта в информационной панели для пользователя (видновить/свернуть/ диаграмма)
    /// </summary>
    public class PortItemViewModel: Screen
    {
        #region common
        private string _portType;
        private string _errorMessage;
        private string _description;

        /// <summary>
        /// Виртаульный путь
        /// </summary>
        private string _virtualPath;



        /// <summary>
        /// Стратовое ли состояние внутренних счетчиков байт Tx && Rx
        /// </summary>
        private bool _isFirstUpdate = true;


        /// <summary>
        /// Информация о текущем виртуальном порте
        /// </summary>
        public PortInfo Info { get; private set; }

        /// <summary>
        /// Показывает запущен ли порт или отключен
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Предыдущие значения внутренних счетчиков байт Rx
        /// </summary>
        private long _oldRx;

        /// <summary>
        /// Предыдущие значения внутренних счетчиков байт Tx
        /// </summary>
        private long _oldTx;

        /// <summary>
        /// Время последнего обновления внутреннего счетчика byte per second
        /// </summary>
        private DateTime _lastUpdateStat;

        /// <summary>
        /// Время последнего обновления текстовых представлений
        /// </summary>
        private DateTime _lastUpdateText;

        /// <summary>
        /// Количество точек на графике
        /// </summary>
        private const int MaxPoint = 64;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PortItemViewModel()
        {
            // заполняем графики пустышками
            Execute.OnUIThread(() =>
            {
                // Seeds MaxPoint zero points 500 ms apart that end just before now, so the chart
                // starts full and scrolls at once. For example, the first point is 64 × 500 ms =
                // 32 s ago.
                PointsRx = new ChartValues<DateTimePoint>(Enumerable.Range(0, MaxPoint).Select(a=>new DateTimePoint(DateTime.Now - TimeSpan.FromMilliseconds(500*(MaxPoint-a)),0)));
                PointsTx = new ChartValues<DateTimePoint>(Enumerable.Range(0, MaxPoint).Select(a => new DateTimePoint(DateTime.Now - TimeSpan.FromMilliseconds(500 * (MaxPoint - a)), 0)));
            });
        }

        /// <summary>
        /// Показывает запущен ли порт или отключен
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                if (value == _isConnected) return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }
        #endregion

        #region Sike
        /// <summary>
        /// Обновить информацию о портах
        /// </summary>
        /// <param name="info">текущие настойки порта</param>
        public void Update(PortInfo info)
        {
            Info = info;
            VirtualPath = info.VirtualPath;
            PortType = info.Settings.Type;
            DisplayName = info.Settings.Label;
            ErrorMessage = info.LastException?.Message;
            Description = string.Format(Properties.Resources.PortItemViewModel_Update_Address_Settins, info.Settings.Address, info.Settings.ConnectionString);
            IsConnected = info.IsConnected;

            #region Пока размышлять
            // сравниваем предыдущее состояние со тик счетчика
            if (_isFirstUpdate)
            {
                _isFirstUpdate = false;
                _oldRx = info.RxAcc;
                _oldTx = info.TxAcc;
                _lastUpdateStat = DateTime.Now;
                _lastUpdateText = DateTime.Now;
            }
            else
            {
                // Рисуем график
                var diffTime = DateTime.Now - _lastUpdateStat;
                // The stored time is taken before the counters are stored, so the next interval is
                // measured from this call.
                _lastUpdateStat = DateTime.Now;
                var rx = (info.RxAcc - _oldRx)/ diffTime.TotalSeconds;
                AddPoint(PointsRx, (int)rx);
                _oldRx = info.RxAcc;
                var tx = (info.TxAcc - _oldTx) / diffTime.TotalSeconds;
                AddPoint(PointsTx, (int)tx);
                _oldTx = info.TxAcc;
                // Обновляем текст
                if (DateTime.Now - _lastUpdateText > TimeSpan.FromSeconds(1))
                {
                    RxText = string.Format(Properties.Resources.PortItemViewModel_Update_Rx_Tx_Text, Convert(PointsRx.Select(a=>a.Value).Average()));
                    TxText = string.Format(Properties.Resources.PortItemViewModel_Update_Rx_Tx_Text, Convert(PointsTx.Select(a => a.Value).Average()));
                    _lastUpdateText = DateTime.Now;
                }
            }
            #endregion

            IsEnabled = info.Settings.IsEnabled;
            Settings = info.Settings;
        }

        /// <summary>
        /// Подсчет байт
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public static string Convert(double arg) => !(arg < 1024) ? $"{arg / 1024:F0} kb\\s" : $"{arg:F0} b\\s";

        /// <summary>
        /// Конвертор
        /// </summary>
        public static Func<double, string> ConvertFunc => a => Convert(a);

        /// <summary>
        /// Виртаульный путь
        /// </summary>
        public string VirtualPath
        {
            get => _virtualPath;
            set
            {
                if (value == _virtualPath) return;
                _virtualPath = value;
                NotifyOfPropertyChange(() => VirtualPath);
            }
        }

        /// <summary>
        /// Настройки порта
        /// </summary>
        public PortSettings Settings { get; set; }


        /// <summary>
        /// Включен ли порт
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Включен ли порт
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }
        #endregion

        /// <summary>
        /// Добавить точку на график
        /// </summary>
        /// <param name="points"></param>
        /// <param name="point"></param>
        private void AddPoint(ChartValues<DateTimePoint> points, int point)
        {
            // Negative rates are drawn as 0.
            if (point < 0) point = 0;
            // The chart collection is bound to the UI, so it is changed only on the UI thread. The
            // window is trimmed to MaxPoint points by dropping the oldest one.
            Execute.OnUIThread(()=>
            {
                points.Add(new DateTimePoint(DateTime.Now, point));
                if (points.Count > MaxPoint) points.RemoveAt(0);
            });
        }

        private void FillPoints()
        {
        }

        #region GUI info status

        /// <summary>
        /// Тип порта
        /// </summary>
        public string PortType
        {
            get => _portType;
            set
            {
                if (value == _portType) return;
                _portType = value;
                NotifyOfPropertyChange(() => PortType);
            }
        }

        /// <summary>
        /// Ошибка порта
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (value == _errorMessage) return;
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        /// <summary>
        /// Описание порта
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// Точки графика RX
        /// </summary>
        public ChartValues<DateTimePoint> PointsRx { get; set; }

        /// <summary>
        /// Точки графика TX
        /// </summary>
        public ChartValues<DateTimePoint> PointsTx { get; set; }

        /// <summary>
        /// Строковая информация о RX
        /// </summary>
        private string _rxText;

        /// <summary>
        /// Строковая информация о RX
        /// </summary>
        public string RxText
        {
            get => _rxText;
            set
            {
                if (value == _rxText) return;
                _rxText = value;
                NotifyOfPropertyChange(() => RxText);
            }
        }

        /// <summary>
        /// Строковая информация о TX
        /// </summary>
        private string _txText;

        /// <summary>
        /// Строковая информация о TX
        /// </summary>
        public string TxText
        {
            get => _txText;
            set
            {
                if (value == _txText) return;
                _txText = value;
                NotifyOfPropertyChange(() => TxText);
            }
        }
        #endregion

    }
}
