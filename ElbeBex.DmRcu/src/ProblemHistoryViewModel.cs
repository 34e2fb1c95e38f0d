/*
 * Shows a paged journal of history records fetched from the DmV4 service for a date range and a
 * text search. Changing DateFrom, DateTo or Filter marks the filters as changed and calls
 * UpdateHistory. On the UI thread, UpdateHistory refreshes the total and filtered counts when
 * needed, clamps the page index, fetches one page, rebuilds ProblemItems and recomputes the paging
 * label and navigation flags. The click handlers, the export and the update all read the shared
 * page size, page index and counts, and a version counter lets only the latest update apply its
 * results.
 */
namespace ElbeBex.DmRcu
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Data;
    using Caliburn.Micro;
    using CommonKit.DataVirtualization;
    using Net.Services.DmV4;
    using ElbeBex.Core;
    using ElbeBex.View;
    using Screen = Caliburn.Micro.Screen;

    public class ProblemHistoryViewModel : ScreenWithEvents, ITileContent
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;
        private readonly IDmV4 _dm;
        private readonly CancellationToken _cancelToken;


        private int _allItemsCount;
        private AsyncVirtualizingCollection<HistoryItemViewModel> _problemItems = new AsyncVirtualizingCollection<HistoryItemViewModel>(new ListProvider<HistoryItemViewModel>());

        private object _icon;
        private bool _isEnabled;
        private HistoryItemViewModel _selectedProblem;
        private int _viewItemsCount;
        /// <summary>
        /// The initial range runs from three months before construction to the moment of
        /// construction. The DateTo setter is bypassed here, so this end is not pushed to the end
        /// of the day.
        /// </summary>
        private DateTime _dateFrom = DateTime.Now.AddMonths(-3);
        private DateTime _dateTo = DateTime.Now;
        private string _filter;

        private int _pageSize = 100;
        private int _pagesCount;
        /// <summary>
        /// Upper bound on FilterHistory; once it is exceeded, the oldest entry is dropped.
        /// </summary>
        public const int MaxHistorySize = 100;
        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();
        private IEnumerable<TileViewModel> _tilesFlatMap;
        private string _selectedPageSize;
        /// <summary>
        /// One-based number of the page being shown. The click handlers and PageSize change it, and
        /// UpdateHistory clamps it to the filtered total.
        /// </summary>
        private int PageIndex;
        private bool _canLast;
        private bool _canNext;
        private bool _canFirst;
        private bool _canPrev;
        private string _pageInformation;
        private bool _isLoading;
        private int _filteredItemsCount;
        /// <summary>
        /// Set while the constructor selects the initial page size, so that the SelectedPageSize
        /// setter skips UpdateHistory before the chained constructor has assigned the service.
        /// </summary>
        private bool _internalChange;
        /// <summary>
        /// Incremented by each UpdateHistory run. A run whose number is no longer the latest after
        /// an await drops its results.
        /// </summary>
        private int _updateVersion;

        public ProblemHistoryViewModel()
        {
            DisplayName = DmsRS.ProblemHistoryView_Journal;
            Execute.OnUIThread(() =>
            {
                Icon = System.Windows.Application.Current.Resources["calendar-clock"];
            });
            ProblemItems.CollectionChanged += (sender, args) =>
                                              {
                                              };
            // Selecting the page size recomputes PageIndex from its current value of 0. ((0 - 1) *
            // 100 + 1) / 50 + 1 gives 0 with integer division, so PageIndex must be set to 1
            // afterwards, as done below.
            _internalChange = true;
            SelectedPageSize = "50";
            _internalChange = false;
            PageIndex = 1;

            IsEnabled = true;
        }

        public ProblemHistoryViewModel(IWindowManager windowManager, IAuthService authService, IDmV4 dm, CancellationToken cancelToken): this()
        {
            _windowManager = windowManager;
            _authService = authService;
            _dm = dm;
            _cancelToken = cancelToken;
            // Forces the first UpdateHistory to fetch the total and filtered counts before paging.
            IsFiltersChanged = true;
        }

        public async Task Init()
        {
        }

        /// <summary>
        /// Builds the query from the date range and the raw Filter text. Skip and take are passed
        /// separately to QueryHistory.
        /// </summary>
        private HistoryQueryVer1 GetHistoryQuery()
        {
            return new HistoryQueryVer1
                   {
                       Begin = DateFrom,
                       End = DateTo,
                       TextSearch = Filter,

                   };
        }

        public int PagesCount
        {
            get { return _pagesCount; }
            set
            {
                if (value == _pagesCount) return;
                _pagesCount = value;
                NotifyOfPropertyChange(() => PagesCount);
            }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                if (value == _pageSize) return;
                // Keeps the first row of the current page visible after a resize, using the old
                // size before it is replaced. On page 3 with 50 rows per page the first row is
                // 101; with a new size of 100 the index becomes 101 / 100 + 1 = 2, whose rows are
                // 101 to 200.
                PageIndex = ((PageIndex - 1) * _pageSize + 1) / value + 1;
                _pageSize = value;
                NotifyOfPropertyChange(() => PageSize);
            }
        }

        /// <summary>
        /// Writes the rows the view's data grid currently holds (the loaded page, not every record)
        /// to a CSV file the user picks. Cancelling the dialog does nothing. Any failure, including
        /// the cast of the view, is shown in an error window instead of being thrown.
        /// </summary>
        public void Export()
        {
            var caption = string.Format(DmsRS.ProblemHistoryViewModel_Export_Problems, DateTime.Now);
            var results = IoC.Get<IWindowManager>().ShowSaveFileDialog(DmsRS.Export_Caption, "*.csv", DmsRS.Export_File, null, caption);
            if (results == null) return;

            try
            {
                var view = (ProblemHistoryView) GetView();
                var lst = view.DataGrid.Items.Cast<HistoryItemViewModel>();
                // SaveToCsv receives ';' and ',' and six columns taken from each row, in the order
                // listed.
                lst.SaveToCsv(results, ";", ",",
                              new[]
                              {
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.Export_DateTime, a => a.DateTimeString),
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryViewModel_Export_State, a => a.StateString),
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryViewModel_Export_Address, a => a.Address),
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.Export_Caption, a => a.DisplayName),
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryViewModel_Export_Avalable, a => a.DisabledText),
                                  new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryViewModel_Export_Description, a => a.Message),
                              });
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError(DmsRS.Export_Error, DmsRS.Export_Error, exception);
            }
        }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (value.Equals(_dateFrom)) return;
                _dateFrom = value;
                NotifyOfPropertyChange(() => DateFrom);
                // Marking the filters as changed makes the next update re-query the counts,
                // because a new range can change the filtered total.
                IsFiltersChanged = true;
                UpdateHistory();
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                // Stores the last millisecond of the chosen day so the inclusive range covers the
                // whole day: midnight on some day becomes 23:59:59.999 that same day. The equality
                // check compares the extended value, so choosing the same day again does nothing.
                var end = value + TimeSpan.FromDays(1) - TimeSpan.FromMilliseconds(1);
                if (end.Equals(_dateTo)) return;
                _dateTo = end;
                NotifyOfPropertyChange(() => DateTo);
                IsFiltersChanged = true;
                UpdateHistory();
            }
        }


        public void GoToTile(HistoryItemViewModel item)
        {
            // A null item or an empty Id raises nothing. Otherwise every tile compares the Id with
            // its own, and the matching one navigates to itself.
            if (!string.IsNullOrEmpty(item?.Id))
            {
                Buble(new GoToTileByIdEvent(item.Id));
            }
        }

        public AsyncVirtualizingCollection<HistoryItemViewModel> ProblemItems
        {
            get { return _problemItems; }
            set
            {
                if (Equals(value, _problemItems)) return;
                _problemItems = value;
                NotifyOfPropertyChange(() => ProblemItems);
            }
        }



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

        public int FilteredItemsCount
        {
            get { return _filteredItemsCount; }
            set
            {
                if (value == _filteredItemsCount) return;
                _filteredItemsCount = value;
                NotifyOfPropertyChange(() => FilteredItemsCount);
            }
        }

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

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Keeps ViewItemsCount equal to the number of items the default collection view
            // exposes, updating it on every change of that view. A view that is not a
            // ListCollectionView counts as 0.
            Execute.OnUIThread(() =>
                               {
                                   var collVeiw = CollectionViewSource.GetDefaultView(ProblemItems);
                                   ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                                   collVeiw.CollectionChanged += (sender, args) =>
                                                                 {
                                                                     ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                                                                 };
                               });
        }


        public object Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                NotifyOfPropertyChange(() => Icon);
            }
        }


        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }



        public HistoryItemViewModel SelectedProblem
        {
            get { return _selectedProblem; }
            set
            {
                if (Equals(value, _selectedProblem)) return;
                _selectedProblem = value;
                NotifyOfPropertyChange(() => SelectedProblem);
            }
        }
        
        /// <summary>
        /// Sets a client-side filter on the default view of ProblemItems. A blank search keeps only
        /// the inclusive date range test; otherwise each item must also match the normalized text.
        /// Only non-blank searches are added to FilterHistory, each once, and when the list grows
        /// past MaxHistorySize the oldest entry at index 0 is removed.
        /// </summary>
        private void ApplyFilter(string value, DateTime dateFrom, DateTime dateTo)
        {
            Execute.OnUIThread(() =>
                               {
                                   value = Normalize(value);
                                   var coll = CollectionViewSource.GetDefaultView(ProblemItems);
                                   if (string.IsNullOrWhiteSpace(value))
                                   {
                                       coll.Filter = o => ShowDisbledFilter((HistoryItemViewModel) o) &&
                                                          ApplyDateTimeFilter((HistoryItemViewModel)o, dateFrom, dateTo);
                                       return;
                                   }
                                   else
                                   {
                                       coll.Filter =
                                           o =>
                                           ((HistoryItemViewModel) o).Filter(value) &&
                                           ApplyDateTimeFilter((HistoryItemViewModel) o, dateFrom, dateTo);
                                   }

                                   if (FilterHistory.IndexOf(value) < 0)
                                   {
                                       FilterHistory.Add(value);
                                       if (FilterHistory.Count > MaxHistorySize)
                                       {
                                           FilterHistory.RemoveAt(0);
                                       }
                                   }
                               });
        }

        private bool ApplyDateTimeFilter(HistoryItemViewModel item, DateTime dateFrom, DateTime dateTo)
        {
            // Both ends of the range are inclusive.
            return dateFrom <= item.DateTime && item.DateTime <= dateTo;
        }

        private bool ShowDisbledFilter(HistoryItemViewModel item)
        {
            return true;
        }
        

        public string Filter
        {
            get { return _filter; }
            set
            {
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                IsFiltersChanged = true;
                UpdateHistory();
            }
        }
        public List<string> PossiblePageSizes
        {
            // Returns a new list on every read. Every entry must parse as an integer because
            // GetPageSize uses int.Parse.
            get { return new List<string>() { "50", "100", "150", "200" }; }
        }

        public string SelectedPageSize
        {
            get { return _selectedPageSize; }
            set
            {
                if (value == _selectedPageSize) return;
                _selectedPageSize = value;
                // PageSize is updated before UpdateHistory so the request uses the new size and
                // the recomputed page index.
                PageSize = GetPageSize();
                if (!_internalChange)
                {
                    UpdateHistory();
                }
                NotifyOfPropertyChange(() => SelectedPageSize);
            }
        }

        public void FirstClick()
        {
            PageIndex = 1;
            UpdateHistory();
        }
        public void NextClick()
        {
            // There is no upper bound here; UpdateHistory moves an index that lies past the
            // filtered total back to the last page.
            PageIndex++;
            UpdateHistory();
        }
        public void PrevClick()
        {
            // Stays at 1 when already on the first page.
            PageIndex = PageIndex > 1 ? PageIndex - 1 : PageIndex;
            UpdateHistory();
        }
        public void LastClick()
        {
            // Ceiling of FilteredItemsCount / PageSize: 250 records at 100 per page give 3, and
            // exactly 200 give 2.
            PageIndex = FilteredItemsCount % PageSize > 0 ? FilteredItemsCount / PageSize + 1 : FilteredItemsCount / PageSize;
            UpdateHistory();
        }

      
        /// <summary>
        /// Returns one page of records, or null. On success it also stores the filtered and total
        /// counts from the reply, so every query, including the count-only one, refreshes them. An
        /// exception is shown in an error window and reported to the caller as null.
        /// </summary>
        private async Task<QueryResult<HistoryRecordEx>> QueryHistory(HistoryQueryVer1 query, int skip, int take)
        {
            try
            {
                var res = await Dm734V4.QueryHistory(_dm, query, skip, take);
                if (res == null)
                {
                    return null;
                }

                FilteredItemsCount = res.Filtered;
                AllItemsCount = res.All;

                return res;
            }
            catch (Exception exception)
            {
                _windowManager.ShowError(DmsRS.ProblemHistoryViewModel_QueryHistory_Error, exception.Message, exception);
                return null;
            }
        }
        
        /// <summary>
        /// The work runs on the UI thread. After each await, a run first checks that no newer run
        /// has started, so a slow reply cannot overwrite a newer page.
        /// </summary>
        public void UpdateHistory()
        {
            IsLoading = true;
            Execute.OnUIThread(async () =>
            {
                var version = ++_updateVersion;
                await UpdateItemsCount();
                if (version != _updateVersion)
                {
                    return;
                }
                // When the page's first row lies past the filtered total, jump to the last page.
                // With 120 records, 50 per page and PageIndex 5, 200 >= 120, so PageIndex becomes
                // 120 / 50 + 1 = 3. A total of 0 gives 0, which is raised to 1.
                if ((PageIndex - 1) * PageSize >= FilteredItemsCount)
                {
                    PageIndex = FilteredItemsCount % PageSize > 0 ? FilteredItemsCount / PageSize + 1 : FilteredItemsCount / PageSize;
                    PageIndex = PageIndex != 0 ? PageIndex : 1;
                }

                var items1 = await QueryHistory(GetHistoryQuery(), (PageIndex - 1) * PageSize, PageSize);
                if (items1 == null || version != _updateVersion)
                {
                    return;
                }

                UpdateProblemList(items1.Items);

                // Shows the one-based range of rows on this page and the filtered total; for 120
                // records on page 3 at 50 per page the range is 101 - 120.
                PageInformation = $"{(PageIndex - 1) * PageSize + 1} - {(PageIndex - 1) * PageSize + items1.Items.Count} из {FilteredItemsCount}";

                // Later pages exist only while the filtered total exceeds the rows up to this
                // page. For 120 records on page 3 at 50 per page, 120 > 150 is false, so CanNext
                // and CanLast are cleared.
                if (FilteredItemsCount > PageSize * PageIndex)
                {
                    CanNext = true;
                    CanLast = true;
                }
                else
                {
                    CanNext = false;
                    CanLast = false;
                }

                if (PageIndex > 1)
                {
                    CanPrev= true;
                    CanFirst = true;
                }
                else
                {
                    CanPrev= false;
                    CanFirst = false;
                }
            });
            IsLoading = false;
        }
        private int GetPageSize()
        {
            // Throws on text that is not an integer; PossiblePageSizes offers only numeric
            // entries.
            return int.Parse(SelectedPageSize);
        }
        /// <summary>
        /// Refills the existing collection instead of assigning a new one, so bindings to
        /// ProblemItems keep the same instance.
        /// </summary>
        private void UpdateProblemList(List<HistoryRecordEx> items)
        {
            ProblemItems.Clear();
            foreach (var item in items)
            {
                ProblemItems.Add(new HistoryItemViewModel(item.Group, item.Object, item.DateTime, item.Message));
            }
        }

        /// <summary>
        /// Queries with skip and take of 0 only to get the counts that QueryHistory stores. The
        /// changed flag is cleared only after a non-null reply, so a failed or null reply makes the
        /// next update ask again.
        /// </summary>
        private async Task UpdateItemsCount()
        {
            if (IsFiltersChanged)
            {
                var items = await QueryHistory(GetHistoryQuery(), 0, 0);
                if (items == null)
                {
                    return;
                }

                IsFiltersChanged = false;
            }
        }

        public bool IsFiltersChanged { get; set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value == _isLoading) return;
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }
        public string PageInformation
        {
            get { return _pageInformation; }
            set
            {
                if (value == _pageInformation) return;
                _pageInformation = value;
                NotifyOfPropertyChange(() => PageInformation);
            }
        }
        public bool CanLast
        {
            get { return _canLast; }
            set
            {
                if (value == _canLast) return;
                _canLast = value;
                NotifyOfPropertyChange(() => CanLast);
            }
        }
        public bool CanNext
        {
            get { return _canNext; }
            set
            {
                if (value == _canNext) return;
                _canNext = value;
                NotifyOfPropertyChange(() => CanNext);
            }
        }
        public bool CanFirst
        {
            get { return _canFirst; }
            set
            {
                if (value == _canFirst) return;
                _canFirst = value;
                NotifyOfPropertyChange(() => CanFirst);
            }
        }
        public bool CanPrev
        {
            get { return _canPrev; }
            set
            {
                if (value == _canPrev) return;
                _canPrev = value;
                NotifyOfPropertyChange(() => CanPrev);
            }
        }

        /// <summary>
        /// Turns a search into space-separated tokens. It trims spaces, splits on spaces,
        /// semicolons and commas, strips spaces and double quotes around each token, and drops
        /// blank tokens. For example ' "abc", def;;ghi ' becomes 'abc def ghi'. Null or blank input
        /// gives an empty string.
        /// </summary>
        private static string Normalize(string a)
        {
            if (string.IsNullOrWhiteSpace(a)) return string.Empty;

            var delims = new[] {' ', ';', ','};
            var oldItens = a.Trim(' ').Split(delims);
            var trimItems = oldItens.Select(e => e.Trim(' ', '"')).Where(o => !string.IsNullOrWhiteSpace(o));
            return string.Join(" ", trimItems);
        }
    }

}
