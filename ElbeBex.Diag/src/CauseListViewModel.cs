/*
 * Keeps the list of diagnostic causes shown in one tile. Rows live in an
 * AsyncVirtualizingCollection, and the grid sees them through WPF's default collection view. That
 * view's Filter is rebuilt whenever the Filter text or ShowDisabledCause changes. Filter text is
 * normalized first, and each new non-empty normalized text is remembered in FilterHistory.
 * AllItemsCount follows the collection, while ViewItemsCount follows the filtered view once the
 * view has loaded. Messages bubble up to the parent hub or tunnel down to every loaded cause row,
 * and Export writes the rows the grid currently shows to a CSV file.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using CommonKit.DataVirtualization;
using ElbeBex.View;

namespace ElbeBex.Diag
{
	public class CauseListViewModel : Conductor<CauseViewModel>.Collection.OneActive, IEventHub, ITileContent, 
        IEventHanlde<OnPoolTimerChangedEvent>, IEventHanlde<GoToCause>
	{
        /// <summary>
        /// Upper bound on FilterHistory entries; ApplyFilter drops the oldest entry as soon as a
        /// new one pushes the count past this value.
        /// </summary>
        public const int MaxHistorySize = 100;
        private string _iconName;
        private string _filter;
        private int _viewItemsCount;
        private int _allItemsCount;
        private CauseViewModel _selectedCause;
        private bool _showDisabledCause = true;

        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();

        public bool IsEnabled { get; set; } = true;

        public CauseListViewModel()
        {
            IconName = "format_list_bulleted_type";
            DisplayName = DiagRS.CauseListViewModel_CauseListViewModel_List;

            // Keeps AllItemsCount equal to the size of the collection created by the field
            // initializer, on every change that collection reports.
            CauseItems.CollectionChanged += (sender, args) =>
                                            {
                                                AllItemsCount = CauseItems.Count;
                                            };
		    
            ShowDisabledCause = true;
        }

        /// <summary>
        /// Start from the first well-known speed and its name until an OnPoolTimerChangedEvent
        /// reports the actual pool time.
        /// </summary>
        private float _currentSpeed = WellKnownPoolSpeed.AvalableItems[0];
        private string _currentSpeedDisplayName = WellKnownPoolSpeed.AvalableItemsNames[0];

        #region CauseItems
        private AsyncVirtualizingCollection<CauseViewModel> _causeItems = 
            new AsyncVirtualizingCollection<CauseViewModel>(new ListProvider<CauseViewModel>());
        public AsyncVirtualizingCollection<CauseViewModel> CauseItems
        {
            get { return _causeItems; }
            set
            {
                if (Equals(value, _causeItems)) return;
                _causeItems = value;
                NotifyOfPropertyChange(() => CauseItems);
            }
        }
        #endregion

        //Обработка запроса на выгрузку данных
        public void Export()
        {
            var defaultFileName = String.Format(DiagRS.CauseListViewModel_Export_State_List, DateTime.Now);

            var path = IoC.Get<IWindowManager>().ShowSaveFileDialog(
                DiagRS.DataGridTextColumn_Header_Diagnostics,
                "*.csv", DiagRS.CauseListViewModel_Export_File___csv____csv,
                defaultFileName: defaultFileName);

            // With no path returned by the dialog, nothing is written.
            if (path == null) return;
            try
            {
                // Reads the grid's Items rather than CauseItems, so the file holds only the rows
                // the grid shows after filtering, in the grid's order. This cast requires the
                // attached view to be a CauseListView.
                var list = ((CauseListView) GetView()).DataGrid.Items.Cast<CauseViewModel>();

                // Fields are separated by ';', and the column list fixes both the header text and
                // the order of the columns in the file.
                ExportHelper.SaveToCsv(list, path, separator: ";", shieldSymbol: ",", columns: new[]
                {
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_State, a => a.StateString),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Address, a => a.Address),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Device, a => a.DeviceType),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Channel, a => a.Channel),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Diagnostics, a => a.DisplayName),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Reason, a => a.Reason),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Availability, a => a.DisabledText),
                    new CsvColumn<CauseViewModel>(DiagRS.DataGridTextColumn_Header_Description,
                        a => a.Description),
                });
            }
            catch (Exception ex)
            {
                // Any failure while reading the grid or writing the file is shown to the user
                // instead of escaping the action.
                IoC.Get<IWindowManager>()
                    .ShowError(DiagRS.Diag_Error, DiagRS.Diag_Export_To_File_Error, ex);                
            }            
        }

        //Выбрать плитку с заданной причиной
        public void SelectTile(TileViewModel tile)
        {
            // Goes through Buble, so this instance handles it first if it can, and then the parent
            // hub receives it.
            Buble(new SelectMeTileEvent(tile));
        }

        public void ClearHistory()
        {
            FilterHistory.Clear();
        }

        #region Filter
        public string Filter
        {
            get { return _filter; }
            set
            {
                // Equal text returns early, so a repeated assignment does not rebuild the view's
                // filter.
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                // The raw text is what is stored and shown; only ApplyFilter works with the
                // normalized form.
                ApplyFilter(value);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // The default view is read after the view loads. ViewItemsCount falls back to 0 when
            // that view is not a ListCollectionView.
            Execute.OnUIThread(() =>
            {
                var collVeiw = System.Windows.Data.CollectionViewSource.GetDefaultView(CauseItems);
                ViewItemsCount = (collVeiw as System.Windows.Data.ListCollectionView)?.Count ?? 0;

                // Refreshes ViewItemsCount whenever the view changes, which includes each time it
                // is refiltered.
                collVeiw.CollectionChanged += (sender, args) =>
                {
                    ViewItemsCount = (collVeiw as System.Windows.Data.ListCollectionView)?.Count ?? 0;
                };
            });
        }

        // Общее кол-во элементов в списке
        public int AllItemsCount
        {
            get { return _allItemsCount; }
            set
            {
                if (value == _allItemsCount) return;
                _allItemsCount = value;
                NotifyOfPropertyChange(() => AllItemsCount);
            }
        }

        // Кол-во элементов в отображаемом списке
        public int ViewItemsCount
        {
            get { return _viewItemsCount; }
            set
            {
                if (value == _viewItemsCount) return;
                _viewItemsCount = value;
                NotifyOfPropertyChange(() => ViewItemsCount);
            }
        }

        /// <summary>
        /// Применение фильтра
        /// </summary>
        private void ApplyFilter(string value)
        {
            // Runs on the UI thread because it changes the default collection view of the bound
            // collection.
            Execute.OnUIThread(() =>
            {
                // The lambda captures this normalized value, so the row filter and the history
                // both see the same text.
                value = Normalize(value);

                var col = System.Windows.Data.CollectionViewSource.GetDefaultView(CauseItems);
                
                if (value.IsNullOrWhiteSpace())
                {
                    // With no filter text, only the disabled-cause rule decides which rows stay.
                    col.Filter = o => ShowDisbledFilter((CauseViewModel)o);
                }
                else
                {
                    // Assigning Filter makes the view re-evaluate every row. A row stays only if
                    // it matches all tokens and also passes the disabled-cause rule.
                    col.Filter = o => ((CauseViewModel) o).Filter(value) && ShowDisbledFilter((CauseViewModel) o);

                    // History keeps each normalized text once, oldest first. When a new entry
                    // makes 101 entries, index 0 is removed, so at most MaxHistorySize entries
                    // remain.
                    if (FilterHistory.IndexOf(value) < 0)
                    {
                        FilterHistory.Add(value);

                        if (FilterHistory.Count > MaxHistorySize)
                        {
                            FilterHistory.RemoveAt(0);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Disabled causes pass only while ShowDisabledCause is true; enabled causes always pass.
        /// </summary>
        private bool ShowDisbledFilter(CauseViewModel causeViewModel)
        {
            return ShowDisabledCause || !causeViewModel.IsDisabled;
        }
        #endregion

        public void SwitchedShowDisabledCause()
        {
            ShowDisabledCause = !ShowDisabledCause;
        }

        #region ShowDisabledCause

        public bool ShowDisabledCause
        {
            get { return _showDisabledCause; }
            set
            {
                if (value == _showDisabledCause) return;
                _showDisabledCause = value;
                NotifyOfPropertyChange(() => ShowDisabledCause);
                // Rebuilds the view filter with the current text so that the new setting takes
                // effect at once.
                ApplyFilter(Filter);
            }
        }
        #endregion


        /// <summary>
        /// Trims spaces, splits on space, ';' and ',', and strips spaces and double quotes from
        /// each piece. It then drops empty pieces and joins the rest with single spaces. Example: '
        /// pump;3, "A1" ' becomes 'pump 3 A1'. Null or whitespace input gives the empty string.
        /// </summary>
        private static string Normalize(string a)
        {
            if (a.IsNullOrWhiteSpace()) return string.Empty;

            var trim = a.Trim(' ').Split(' ', ';', ',')
                .Select(o => o.Trim(' ', '"'))
                .Where(s => !s.IsNullOrWhiteSpace());
            return string.Join(" ", trim);
        }

        #region IconName
        public string IconName
        {
            get { return _iconName; }
            set
            {
                if (Equals(value, _iconName)) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }
        #endregion


        #region Events
        /// <summary>
        /// Lets this instance handle the message first if it implements IEventHanlde for that type.
        /// It then forwards the message to the parent when the parent is an IEventHub.
        /// </summary>
        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }
        
        /// <summary>
        /// Handles the message locally, then passes it to each cause row in the collection; null
        /// entries are skipped.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);            
            foreach (var child in CauseItems.Where(a=>a!=null).Cast<IEventHub>())
            {
                child.Tunnel(msg);
            }
        }
        #endregion

        public void ManualRefresh()
        {
            // Sent through Buble, so it reaches the parent hub after any local handler.
            Buble(new ManualRefreshEvent());
        }

        public float CurrentSpeed
        {
            get { return _currentSpeed; }
            set
            {
                if (value.Equals(_currentSpeed)) return;
                _currentSpeed = value;
                NotifyOfPropertyChange(() => CurrentSpeed);
            }
        }
        public string CurrentSpeedDisplayName
        {
            get { return _currentSpeedDisplayName; }
            set
            {
                if (value == _currentSpeedDisplayName) return;
                _currentSpeedDisplayName = value;
                NotifyOfPropertyChange(() => CurrentSpeedDisplayName);
            }
        }
        public void SpeedUp()
        {
            Buble(new SpeedUpPoolTimeEvent());
        }

        /// <summary>
        /// Updates the speed shown in the tile from the pool timer's new time and display name.
        /// </summary>
        public void Hanlde(OnPoolTimerChangedEvent message)
        {
            CurrentSpeed = message.NewPoolTime;
            CurrentSpeedDisplayName = message.NewPoolSpeedDisplayName;
        }

        public void Hanlde(GoToCause message)
        {
            // Matches on Id among non-null rows. With no match, SelectedCause becomes null, which
            // clears the selection without scrolling.
            SelectedCause = CauseItems.FirstOrDefault(a => a != null && a.Id == message.Cause.Id);
        }
        #region SelectedCause

        public CauseViewModel SelectedCause
        {
            get { return _selectedCause; }
            set
            {
                if (Equals(value, _selectedCause)) return;
                _selectedCause = value;
                NotifyOfPropertyChange(() => SelectedCause);
                // Scrolls the grid so the selected row is visible; this is skipped for null or
                // when the attached view is not a CauseListView.
                if (value != null)
                {
                    (GetView() as CauseListView)?.DataGrid.ScrollIntoView(_selectedCause);
                }
            }
        }
        #endregion
    }    
}
