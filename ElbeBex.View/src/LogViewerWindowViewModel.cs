/*
 * Keeps a capped, newest-first list of log messages for a viewer window and filters it through the
 * WPF default collection view. AddMessage and ClearMessages change the list under one lock.
 * AllItemsCount counts the messages added since the last clear, which can exceed the number kept.
 * Setting Filter normalizes the text, installs a predicate that calls each message's Filter, and
 * records non-empty filters in a bounded history. After the view loads, ViewItemsCount follows the
 * rows the view shows, and Export writes those rows to CSV.
 */
namespace ElbeBex.View
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Threading;

    using Caliburn.Micro;

    using ElbeBex.Core.Extentions;

    /// <summary>
    /// ViewModel просмотра событий.
    /// </summary>
    public class LogViewerWindowViewModel : Screen
    {
        #region Fields

        private readonly IObservableCollection<LogMessageViewModel> _items = new BindableCollection<LogMessageViewModel>();

        /// <summary>
        /// Includes messages that were later dropped by the MaxSize cap.
        /// </summary>
        private int _allItemsCount;

        private int _viewItemsCount;

        private string _filter;

        /// <summary>
        /// Guards _items and AllItemsCount together so that the list and the counter change as one
        /// step.
        /// </summary>
        private readonly object _sync = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Максимальное количество сообщений.
        /// </summary>
        public int MaxSize { get; set; } = 1000;

        /// <summary>
        /// Максимальный размер истории.
        /// </summary>
        public int MaxHistorySize { get; set; } = 100;

        /// <summary>
        /// История фильтра.
        /// </summary>
        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Список сообщений.
        /// </summary>
        public IObservableCollection<LogMessageViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Количество отображаемых (после фильтра) элементов.
        /// </summary>
        public int ViewItemsCount
        {
            get { return _viewItemsCount; }

            private set
            {
                if (value == _viewItemsCount)
                {
                    return;
                }

                _viewItemsCount = value;
                NotifyOfPropertyChange(() => ViewItemsCount);
            }
        }

        /// <summary>
        /// Количество элементов.
        /// </summary>
        public int AllItemsCount
        {
            get { return _allItemsCount; }
            private set
            {
                if (value == _allItemsCount)
                {
                    return;
                }

                _allItemsCount = value;
                NotifyOfPropertyChange(() => AllItemsCount);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Выполняет очистку списка.
        /// </summary>
        public void ClearMessages()
        {
            lock (_sync)
            {
                _items.Clear();
                AllItemsCount = 0;
            }
        }

        /// <summary>
        /// Очищает историю фильтра.
        /// </summary>
        public void ClearHistory()
        {
            FilterHistory.Clear();
        }

        /// <summary>
        /// Фильтр.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
            set
            {
                if (value == _filter)
                {
                    return;
                }

                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                ApplyFilter(value);
            }
        }

        /// <summary>
        /// Нормализует входную строку.
        /// </summary>
        /// <param name="a">Входная строка.</param>
        /// <returns>Нормализованная строка.</returns>
        private static string Normalize(string a)
        {
            if (a.IsNullOrWhiteSpace())
            {
                return string.Empty;
            }

            // Example: the input ' a, b;"c" ' is trimmed, split on space, semicolon and comma into
            // a, empty, b and "c". The pieces are then stripped of quotes, the empty one is
            // dropped, and the rest are joined to 'a b c'.
            var items = a.Trim(' ').Split(' ', ';', ',').Select(e => e.Trim(' ', '"')).Where(o => !o.IsNullOrWhiteSpace());
            return string.Join(" ", items);
        }

        /// <summary>
        /// Применяет фильтр.
        /// </summary>
        /// <param name="value">Значение фильтра.</param>
        private void ApplyFilter(string value)
        {
            // Collection views belong to the dispatcher thread, so normalizing, setting the
            // predicate and updating the history all run on the UI thread.
            Execute.OnUIThread(() =>
            {
                value = Normalize(value);

                var collVeiw = CollectionViewSource.GetDefaultView(Items);
                // A blank filter clears the predicate and returns early, so empty text never
                // reaches the history.
                if (value.IsNullOrWhiteSpace())
                {
                    collVeiw.Filter = null;
                    return;
                }

                // A message is kept only if every space-separated term appears in its type name,
                // source, message or invariant-culture time. For example, 'error db' needs both
                // terms to match.
                collVeiw.Filter = o => ((LogMessageViewModel)o).Filter(value);
                
                // The history keeps distinct entries in insertion order. When it passes
                // MaxHistorySize, index 0, the oldest entry, is removed: with the default of 100,
                // the 101st distinct filter evicts the first.
                var index = FilterHistory.IndexOf(value);
                if (index < 0)
                {
                    FilterHistory.Add(value);
                    if (FilterHistory.Count > MaxHistorySize)
                    {
                        FilterHistory.RemoveAt(0);
                    }
                }
            });
        }

        /// <summary>
        /// Вызывается при загрузке представления.
        /// </summary>
        /// <param name="view">Представление.</param>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            Execute.OnUIThread(() =>
            {
                var collVeiw = CollectionViewSource.GetDefaultView(Items);
                // Count is the number of rows that pass the current filter. A view that is not a
                // ListCollectionView reports 0.
                ViewItemsCount = collVeiw is ListCollectionView ? ((ListCollectionView)collVeiw).Count : 0;
                // The view raises CollectionChanged both for item changes and when a new Filter
                // refreshes it, so the count tracks both.
                collVeiw.CollectionChanged += (sender, args) =>
                {
                    ViewItemsCount = collVeiw is ListCollectionView ? ((ListCollectionView)collVeiw).Count : 0;
                };
            });
        }

        /// <summary>
        /// Экспортирует список.
        /// </summary>
        public void Export()
        {
            // The suggested name is the display name plus the current time formatted without
            // colons, so it can be used as a file name.
            var now = $"{DisplayName} {DateTime.Now:yy-MM-dd HH-mm-ss}";
            var fileName = IoC.Get<IWindowManager>().ShowSaveFileDialog(DisplayName, "*.csv", RS.LogViewerWindowViewModel_Export_Filter, null, now);

            // A null result means the dialog was dismissed, so nothing is written.
            if (fileName == null)
            {
                return;
            }

            try
            {
                // Reads the grid's Items rather than _items, so the file holds the rows as
                // currently filtered and ordered on screen.
                var items = ((LogViewerWindowView) this.GetView()).DataGrid.Items.Cast<LogMessageViewModel>();
                items.SaveToCsv(fileName, ";", ",",
                   new CsvColumn<LogMessageViewModel>(RS.LogViewerWindowViewModel_Export_DateTime, a => a.DateTime.ToString("G")),
                   new CsvColumn<LogMessageViewModel>(RS.LogViewerWindowViewModel_Export_TypeDisplayName, a => a.TypeDisplayName),
                   new CsvColumn<LogMessageViewModel>(RS.LogViewerWindowViewModel_Export_Source, a => a.Source),
                   new CsvColumn<LogMessageViewModel>(RS.LogViewerWindowViewModel_Export_MessageColumn, a => a.Message));
            }
            catch (Exception ex)
            {
                // Any failure here, including the cast or the file write, is shown to the user
                // instead of propagating.
                IoC.Get<IWindowManager>().ShowError(RS.LogViewerWindowViewModel_Export_Caption, RS.LogViewerWindowViewModel_Export_Message, ex);
            }
        }

        /// <summary>
        /// Добавляет сообщение.
        /// </summary>
        /// <param name="msg">Сообщение.</param>
        public void AddMessage(LogMessageViewModel msg)
        {
            // The newest message goes first, and the last (oldest) one is removed once the count
            // passes MaxSize. For example, with MaxSize 1000 the 1001st message leaves 1000 kept
            // while AllItemsCount reads 1001.
            lock (_sync)
            {
                AllItemsCount++;
                _items.Insert(0, msg);
                if (_items.Count > MaxSize)
                {
                    _items.RemoveAt(_items.Count - 1);
                }
            }
        }

        #endregion
    }
}
