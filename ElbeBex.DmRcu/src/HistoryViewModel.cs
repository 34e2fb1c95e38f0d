/*
 * Shows the device's history records one page at a time, with a date range, a text search and a
 * page-size choice. Filter, page-size and navigation changes call UpdateHistory, which runs on the
 * UI thread. It refreshes the totals when the filters changed, clamps the page index, fetches one
 * page through the device object given to Init, and rebuilds Items. A version counter discards
 * results from runs that a newer call has overtaken. Filter and date changes also set a filter on
 * the local collection view. Export writes the grid's current rows to CSV, and the clear-history
 * flag follows the current user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using NLog;
using Caliburn.Micro;
using CommonKit.DataVirtualization;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HistoryViewModel : ScreenWithEvents, IDisposable
    {
        private string _selectedPageSize;
        /// <summary>
        /// Set only around the constructor's first page-size choice, so that choice does not start
        /// a query before Init has supplied the device.
        /// </summary>
        private bool _internalChange;
        private int _pagesCount;
        private int _pageSize;
        private AsyncVirtualizingCollection<HistoryItemViewModel> _items;
        private int _allItemsCount;
        private int _filteredItemsCount;
        private int _viewItemsCount;
        private HistoryItemViewModel _selectedProblem;
        private string _filter;
        /// <summary>
        /// The default range covers the three months before construction. The DateTo setter is not
        /// used for this initial value, so it is not stretched to the end of the day.
        /// </summary>
        private DateTime _dateFrom = DateTime.Now.AddMonths(-3);
        private DateTime _dateTo = DateTime.Now;

        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();
        private bool _isLoading;
        private string _pageInformation;
        private bool _canLast;
        private bool _canNext;
        private bool _canFirst;
        private bool _canPrev;
        /// <summary>
        /// Maximum number of remembered search strings in FilterHistory. Adding one more drops the
        /// oldest.
        /// </summary>
        private const int MaxHistorySize = 100;
        /// <summary>
        /// One-based index of the page being shown. Skip and take for the device query are derived
        /// from it.
        /// </summary>
        private int _pageIndex;
        /// <summary>
        /// Incremented by every UpdateHistory run. After each await, a run compares its saved value
        /// with this field and stops if a newer run has started.
        /// </summary>
        private int _updateVersion;
        private IDmV4 _dm;
        private readonly IDisposable _userChangeSubscription;
        private bool _clearHistoryIsVisibility;

        [ImportingConstructor]
        public HistoryViewModel(IAuthService auth)
        {
            DisplayName = "Журнал проблем";

            // Subscribes first, then applies the current user directly, so the flag is correct
            // before any change arrives.
            _userChangeSubscription = auth.OnUserChanged.Subscribe(OnUserChanged);
            OnUserChanged(auth.CurrentUser);

            _internalChange = true;
            SelectedPageSize = PossiblePageSizes.FirstOrDefault();
            _internalChange = false;
            // Set after the page-size choice, because the PageSize setter recomputes _pageIndex
            // from the previous size.
            _pageIndex = 1;
        }

        private void OnUserChanged(UserInfo userInfo)
        {
            // Looks up a registered permission named DmRcuClearHistoryPermission. The
            // clear-history control is visible only when the user's permission list contains that
            // permission's name.
            var permission = IoC.GetAll<UserPermission>()
                               .FirstOrDefault(a => string.Equals(a.Name, "DmRcuClearHistoryPermission"));
            ClearHistoryIsVisibility = userInfo.Permissions.Any(a => string.Equals(a, permission?.Name));
        }

        public bool ClearHistoryIsVisibility
        {
            get { return _clearHistoryIsVisibility; }
            set
            {
                if (value == _clearHistoryIsVisibility) return;
                _clearHistoryIsVisibility = value;
                NotifyOfPropertyChange(() => ClearHistoryIsVisibility);
            }
        }

        public Task Init(IDmV4 dm)
        {
            _dm = dm;
            // Starts the first page load. The returned task is already complete and does not wait
            // for the load.
            UpdateHistory();

            return Task.CompletedTask;
        }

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
                // Keeps the first record of the current page in view. For example, page 3 at size
                // 50 starts at record 101, and switching to size 100 gives 101 / 100 + 1 = page 2.
                // With the initial size of 0 this always yields 1.
                _pageIndex = ((_pageIndex - 1) * _pageSize + 1) / value + 1;
                _pageSize = value;
                NotifyOfPropertyChange(() => PageSize);
            }
        }

        public void Export()
        {
            // The file name is formatted from a resource using the current time. The dialog
            // returns null when cancelled, which ends the export.
            var fileName = string.Format(DmsRS.ProblemHistoryViewModel_Export_Problems, DateTime.Now);
            var path = IoC.Get<IWindowManager>().ShowSaveFileDialog(DmsRS.Export_Caption, "*.csv", DmsRS.Export_File,
                null,
                fileName);

            if (path == null) return;

            try
            {
                // Exports the rows held by the view's DataGrid, so only the loaded page with the
                // local filter applied is written, not the full history. The cast requires the
                // attached view to be a HistoryView.
                ExportHelper.SaveToCsv(((HistoryView)GetView()).DataGrid.Items.Cast<HistoryItemViewModel>(), path, ";", ",",
                    new CsvColumn<HistoryItemViewModel>(DmsRS.Export_DateTime, a => a.DateTimeString),
                    new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryView_ObjectName, a => a.DisplayName),
                    new CsvColumn<HistoryItemViewModel>(DmsRS.ProblemHistoryViewModel_Export_Description,
                        a => a.Message));
            }
            catch (Exception e)
            {
                // Any failure while writing is shown to the user rather than rethrown.
                IoC.Get<IWindowManager>().ShowError(DmsRS.Export_Error, DmsRS.Export_Error, e);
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
                // Marks the totals as stale so that the next UpdateHistory run queries the counts
                // again before fetching a page.
                IsFiltersChanged = true;
                UpdateHistory();
                ApplyFilter(Filter, value, DateTo);
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                // Picking date D stores D plus one day minus 1 ms, so midnight of the 5th becomes
                // 23:59:59.999 on the 5th and the whole chosen day is covered. The equality check
                // compares this adjusted value.
                var d = value + TimeSpan.FromDays(1) - TimeSpan.FromMilliseconds(1);
                if (d.Equals(_dateTo)) return;
                _dateTo = d;
                NotifyOfPropertyChange(() => DateTo);
                IsFiltersChanged = true;
                UpdateHistory();
                ApplyFilter(Filter, DateFrom, d);
            }
        }

        public AsyncVirtualizingCollection<HistoryItemViewModel> Items
        {
            // Created on first read with an empty provider. UpdateProblemList clears and refills
            // this same instance, so the default collection view and its filter stay attached.
            get { return _items ?? (_items = new AsyncVirtualizingCollection<HistoryItemViewModel>(new ListProvider<HistoryItemViewModel>())); }
            set
            {
                if (Equals(value, _items)) return;
                _items = value;
                NotifyOfPropertyChange(() => Items);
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

            // ViewItemsCount counts the rows that pass the view filter. It is read from the
            // default view and refreshed on each change to that view. It stays 0 when the view is
            // not a ListCollectionView.
            Execute.OnUIThread(() =>
            {
                var collVeiw = CollectionViewSource.GetDefaultView(Items);
                ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                collVeiw.CollectionChanged += (sender, args) => ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
            });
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

        private void ApplyFilter(string value, DateTime dateFrom, DateTime dateTo)
        {
            Execute.OnUIThread(() =>
            {
                // The normalized text is what the rows are matched against and what FilterHistory
                // stores.
                value = Normalize(value);

                ICollectionView view = CollectionViewSource.GetDefaultView(Items);
                if (string.IsNullOrWhiteSpace(value))
                {
                    // With no search text, only the date range applies. Otherwise a row must match
                    // both the item's own text filter and the date range.
                    view.Filter = o => ApplyDateTimeFilter((HistoryItemViewModel)o, dateFrom, dateTo);
                }
                else
                {
                    view.Filter = o => ((HistoryItemViewModel)o).Filter(value) && ApplyDateTimeFilter((HistoryItemViewModel)o, dateFrom, dateTo);
                    // Each distinct normalized string is remembered once. Once the count passes
                    // MaxHistorySize the oldest is removed, so the 101st distinct string evicts
                    // the first.
                    if (FilterHistory.IndexOf(value) < 0)
                    {
                        FilterHistory.Add(value);
                        if (FilterHistory.Count > MaxHistorySize)
                            FilterHistory.RemoveAt(0);
                    }
                }
            });
        }

        private bool ApplyDateTimeFilter(HistoryItemViewModel item, DateTime dateFrom, DateTime dateTo)
        {
            // Both bounds are widened to whole days: dateFrom to the start of its day and dateTo
            // to 23:59:59 of its day. An item passes when its timestamp falls inside that
            // inclusive span.
            dateFrom = dateFrom.AddHours(-dateFrom.Hour).AddMinutes(-dateFrom.Minute).AddSeconds(-dateFrom.Second).AddMilliseconds(-dateFrom.Millisecond);
            dateTo = dateTo.AddHours(-dateTo.Hour).AddMinutes(-dateTo.Minute).AddSeconds(-dateTo.Second).AddMilliseconds(-dateTo.Millisecond).AddDays(1).AddSeconds(-1);

            return dateFrom <= item.DateTime && item.DateTime <= dateTo;
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                // Like the date setters, this one reapplies the local view filter with the new
                // text as well as querying the device.
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                IsFiltersChanged = true;
                UpdateHistory();
                ApplyFilter(value, DateFrom, DateTo);
            }
        }
        /// <summary>
        /// Returns a new list on each read. Every entry must parse as an integer, because
        /// SelectedPageSize passes the chosen entry to int.Parse.
        /// </summary>
        public List<string> PossiblePageSizes
        {
            get
            {
                return new List<string>
                {
                    @"50",
                    @"100",
                    @"150",
                    @"200"
                };
            }
        }

        public string SelectedPageSize
        {
            get { return _selectedPageSize; }
            set
            {
                if (value == _selectedPageSize) return;
                _selectedPageSize = value;
                // PageSize is updated before the reload, so the query already uses the new size.
                PageSize = GetPageSize();
                if (!_internalChange)
                    UpdateHistory();
                NotifyOfPropertyChange(() => SelectedPageSize);
            }
        }

        public void FirstClick()
        {
            _pageIndex = 1;
            UpdateHistory();
        }

        public void NextClick()
        {
            // No upper bound is applied here. UpdateHistory moves an index that lies past the data
            // back to the last page.
            _pageIndex++;
            UpdateHistory();
        }    
        
        public void PrevClick()
        {
            // Stays at 1 when already on the first page.
            _pageIndex = _pageIndex > 1 ? _pageIndex - 1 : _pageIndex;
            UpdateHistory();
        }

        public void LastClick()
        {
            // Last page from the filtered total: 120 records at 50 per page gives 2 with a
            // remainder of 20, so page 3. A total of exactly 100 gives page 2.
            _pageIndex = FilteredItemsCount % PageSize > 0 ? FilteredItemsCount / PageSize + 1 : FilteredItemsCount / PageSize;
            UpdateHistory();
        }

        private async Task<QueryResult<HistoryRecordEx>> QueryHistory(HistoryQueryVer1 query, int skip, int take)
        {
            try
            {
                // A null result or any exception leaves the counts unchanged and returns null.
                // Exceptions are shown to the user.
                var r = await _dm.QueryHistory(query, skip, take);
                if (r == null) return null;

                // Every successful query, including the zero-take count query, refreshes both
                // totals as a side effect.
                FilteredItemsCount = r.Filtered;
                AllItemsCount = r.All;
                return r;
            }
            catch (Exception exception)
            {
                IoC.Get<IWindowManager>().ShowError(DmsRS.ProblemHistoryViewModel_QueryHistory_Error, exception.Message, exception);
            }

            return null;
        }

        public void UpdateHistory()
        {
            IsLoading = true;
            Execute.OnUIThread(async () =>
            {
                // Captured before the first await. Both checks after the awaits drop this run if
                // UpdateHistory was called again in the meantime.
                var version = ++_updateVersion;
                await UpdateItemsCount();
                if (version != _updateVersion) return;

                // If the page would start past the filtered total, the index jumps to the last
                // page. For example, page 4 at 50 per page starts at offset 150, which is at least
                // 120, so it becomes page 3. A total of 0 yields page 0, which is then raised to
                // 1.
                if ((_pageIndex - 1) * PageSize >= FilteredItemsCount)
                {
                    _pageIndex = FilteredItemsCount % PageSize > 0 ? FilteredItemsCount / PageSize + 1 : FilteredItemsCount / PageSize;
                    _pageIndex = _pageIndex != 0 ? _pageIndex : 1;
                }

                // Skip is the zero-based offset of the page's first record, and take is the page
                // size.
                var r = await QueryHistory(GetHistoryQuery(), (_pageIndex - 1) * PageSize, PageSize);
                if (r == null || version != _updateVersion) return;

                UpdateProblemList(r.Items);

                // Shows the one-based first and last row numbers. For example, page 3 at 50 per
                // page with 20 returned rows and 120 filtered gives "101 - 120 из 120".
                PageInformation = string.Format("{0} - {1} из {2}", ((_pageIndex - 1) * PageSize) + 1, (_pageIndex - 1) * PageSize + r.Items.Count, FilteredItemsCount);

                // Next and Last are enabled only when records exist beyond this page. With 120
                // records at 50 per page, 120 > 100 holds on page 2 but 120 > 150 fails on page 3.
                if (FilteredItemsCount > PageSize * _pageIndex)
                {
                    CanNext = true;
                    CanLast = true;
                }
                else
                {
                    CanNext = false;
                    CanLast = false;
                }

                // Prev and First are enabled on any page after the first.
                if (_pageIndex > 1)
                {
                    CanPrev = true;
                    CanFirst = true;
                    return;
                }
                CanPrev = false;
                CanFirst = false;
            });
            IsLoading = false;
        }

        private int GetPageSize()
        {
            // int.Parse throws when SelectedPageSize is null or not a whole number.
            return int.Parse(SelectedPageSize);
        }

        private void UpdateProblemList(List<HistoryRecordEx> items)
        {
            Items.Clear();
            foreach (var item in items)
            {
                // Each row keeps a link back to this view model through Parent.
                var tmp = new HistoryItemViewModel(item.Group, item.Object, item.DateTime, item.Message) { Parent = this };
                Items.Add(tmp);
            }
        }

        private async Task UpdateItemsCount()
        {
            // The totals are queried only after a filter change. The query asks for zero records
            // and relies on QueryHistory to store the totals. A failed query leaves the flag set,
            // so the next run tries again.
            if (IsFiltersChanged)
            {
                var r = await QueryHistory(GetHistoryQuery(), 0, 0);
                if (r == null) return;
                IsFiltersChanged = false;
            }
        }

        /// <summary>
        /// Set by the filter and date setters, and cleared once UpdateItemsCount has received
        /// counts.
        /// </summary>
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

        private static string Normalize(string a)
        {
            if (string.IsNullOrWhiteSpace(a))
                return string.Empty;

            // Splits on spaces, semicolons and commas, strips quotes and drops empty parts. For
            // example, ` "foo", bar;;baz ` becomes "foo bar baz".
            IEnumerable<string> strings = a.Trim(' ')
                .Split(' ', ';', ',')
                .Select(e => e.Trim(' ', '"'));

            var ret = strings
                .Where(o => !string.IsNullOrWhiteSpace(o));

            return string.Join(" ", ret);

        }

        public void Dispose()
        {
            // Stops following user changes, so this instance no longer updates the clear-history
            // flag.
            _userChangeSubscription?.Dispose();
        }
    }
}
