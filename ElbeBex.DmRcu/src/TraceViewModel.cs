/*
 * Shows trace records from the DM service in pages, filtered by the imported request customizers,
 * as child view models, and lets the user page through, resize pages and export the list to CSV.
 * Init stores the service and starts the first update. UpdateTrace chains each InternalUpdateTrace
 * onto the previous one on a background task. Each update clears the list, builds a query from the
 * filters, reads the counts, keeps the page index in range and loads one page. It then routes
 * later pushes through the shared subject into OnTraceUpdate and sets the Can* flags that enable
 * the paging buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Net.Services.DmV4;
using TELSAVEL.DM.DMS;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using ElbeBex.View;

// ReSharper disable once CheckNamespace
namespace ElbeBex.DmRcu
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class TraceViewModel : Conductor<TraceEventViewModel>.Collection.OneActive, IDisposable
	{
		private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
		private readonly IWindowManager _wm;
		/// <summary>
		/// Every record batch, whether returned directly or pushed later, reaches OnTraceUpdate
		/// through this subject.
		/// </summary>
		private readonly Subject<ITraceQueryResult> _traceQuerySubject = new Subject<ITraceQueryResult>();
		private readonly IDisposable _tarceSubscribe;
		/// <summary>
		/// Giving this a new subscription disposes the previous one, so only the latest query keeps
		/// pushing records.
		/// </summary>
		private readonly SerialDisposable _querySubscribe = new SerialDisposable();
		/// <summary>
		/// Starts as a completed task, so the first UpdateTrace continuation runs at once.
		/// </summary>
		private Task _updateTask = Task.FromResult(0);
		private Net.Services.DmV4.IDmV4 _dm;
		private int _allItemsCount;
		private int _filteredItemsCount;
		private int _viewItemsCount;
		private string _selectedPageSize;
		private int _pagesCount;
		private int _pageSize;
		private int _pageIndex;
		/// <summary>
		/// Assignable only in the constructor, where it keeps the initial page-size selection from
		/// starting an update before Init supplies the service.
		/// </summary>
		private readonly bool _internalChange;
		private string _pageInformation;
		private bool _isLoading;
		private bool _canLast;
		private bool _canNext;
		private bool _canFirst;
		private bool _canPrev;

		public async Task Init(Net.Services.DmV4.IDmV4 dm)
		{
			_dm = dm;
			UpdateTrace();
		}

		public IObservableCollection<IRequestCustomizer> Filters { get; } = new BindableCollection<IRequestCustomizer>();

		[ImportingConstructor]
		public TraceViewModel(
			[ImportMany] IEnumerable<IRequestCustomizer> filters,
			IWindowManager wm,
			IAuthService auth
			)
		{
			_wm = wm;
			DisplayName = "Действия пользователей";

			var requestCustomizers = filters as IList<IRequestCustomizer> ?? filters.ToList();
			Filters.AddRange(requestCustomizers);

			_tarceSubscribe = _traceQuerySubject.Subscribe(OnTraceUpdate);
			_internalChange = true;
			// Selects "50". The PageSize setter then computes ((0-1)*0+1)/50+1 = 1 while both
			// fields are still zero.
			SelectedPageSize = PossiblePageSizes.FirstOrDefault();
			_internalChange = false;
			_pageIndex = 1;
		}

		private void OnTraceUpdate(ITraceQueryResult traceQueryResult)
		{
			foreach (var traceRecord in traceQueryResult)
			{
				// Each record is added to Items as the active child in turn, and CollectionChanged
				// refreshes the counts and page text.
				ActivateItem(new TraceEventViewModel(traceRecord));
			}

			try
			{

				// The records are added first, so they stay visible; any exception raised here
				// becomes an error dialog rather than escaping into the subject or the update
				// task.
				traceQueryResult.Exception.defferedThrow();
			}
			catch (Exception e)
			{
				_wm.ShowError("Ошибка", e.Message);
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

		public void UpdateTrace()
		{
			// Runs on its own thread so the paging and count queries do not block the UI.
			// Updates run one after another.
			_updateTask = _updateTask.ContinueWith(t => InternalUpdateTrace(), CancellationToken.None, TaskContinuationOptions.LongRunning, TaskScheduler.Default).Unwrap();
			// Runs only when the chained update faults. A plain ContinueWith on the faulted
			// _updateTask still runs, so the next UpdateTrace works.
			_updateTask.ContinueWith(t =>
			{
				IsLoading = false;
				_wm.ShowError("Ошибка", t.Exception.GetBaseException().Message);
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			// Sorts the bound view newest first without reordering Items; Export reads the grid,
			// so the CSV follows this order.
			CollectionViewSource.GetDefaultView(Items).SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Descending));
			Items.CollectionChanged += (sender, args) => 
			{
				ViewItemsCount = Items.Count;
				// Page 3, size 50, 50 rows shown, 237 filtered gives "101 - 150 из 237".
				PageInformation = String.Format("{0} - {1} из {2}", (_pageIndex - 1) * PageSize + 1, (_pageIndex - 1) * PageSize + ViewItemsCount, FilteredItemsCount);
			};
		}

		public void Export()
		{
			// The file name format receives the current time.
			var ds = string.Format(DmsRS.TraceViewModel_Export_File_Name, DateTime.Now);
			var path = IoC.Get<IWindowManager>().ShowSaveFileDialog(DmsRS.Export_Caption, "*.csv", DmsRS.Export_File, null, ds);

			if (path == null)
				return;

			try
			{
				ExportHelper.SaveToCsv(
					((TraceView)GetView()).DataGrid.Items.Cast<TraceEventViewModel>(),
					path,
					";", ",",
					new CsvColumn<TraceEventViewModel>(
						DmsRS.Export_DateTime,
						a => a.Created.ToString(CultureInfo.InvariantCulture)),
					new CsvColumn<TraceEventViewModel>(
						DmsRS.TraceViewModel_Export_Object, a => a.Object),
						new CsvColumn<TraceEventViewModel>(
						DmsRS.TraceViewModel_Export_Subject, a => a.Subject),
						new CsvColumn<TraceEventViewModel>(
						DmsRS.TraceViewModel_Export_Action, a => a.Text));
			}
			catch (Exception e)
			{
				IoC.Get<IWindowManager>().ShowError(DmsRS.Export_Error, DmsRS.Export_Error, e);
			}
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
				// Keeps the first record of the current page on screen. Page 3 of size 50 starts
				// at record 101; with size 100 this gives 101/100+1 = 2, and page 2 covers records
				// 101–200.
				_pageIndex = ((_pageIndex - 1) * _pageSize + 1) / value + 1;
				_pageSize = value;
				NotifyOfPropertyChange(() => PageSize);
			}
		}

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


		public List<string> PossiblePageSizes
		{
			// A new list is built on each read.
			get { return new List<string> { "50", "100", "150", "200" }; }
		}

		public string SelectedPageSize
		{
			get { return _selectedPageSize; }
			set
			{
				if (value == _selectedPageSize) return;
				_selectedPageSize = value;
				// The page size is derived from the new string before any refresh, so the update
				// uses it.
				PageSize = GetPageSize();

				if (!_internalChange)
				{
					UpdateTrace();
				}

				NotifyOfPropertyChange(() => SelectedPageSize);
			}
		}

		private int GetPageSize()
		{
			// A null or non-numeric selection makes int.Parse throw.
			return int.Parse(SelectedPageSize);
		}

		public void FirstClick()
		{
			_pageIndex = 1;
			UpdateTrace();
		}

		public void NextClick()
		{
			// No upper bound here; InternalUpdateTrace pulls an index past the end back to the
			// last page.
			_pageIndex += 1;
			UpdateTrace();
		}

		public void PrevClick()
		{
			_pageIndex = _pageIndex > 1 ? _pageIndex - 1 : _pageIndex;
			UpdateTrace();
		}

		public void LastClick()
		{
			// 237 records at 50 per page: 237/50 = 4 with remainder 37, giving page 5; 200 records
			// give page 4.
			_pageIndex = FilteredItemsCount % PageSize > 0 ?  FilteredItemsCount / PageSize + 1 : FilteredItemsCount / PageSize;
			UpdateTrace();
		}

		private async Task InternalUpdateTrace()
		{
			// The previous query's pushes end before the list is cleared.
			_querySubscribe.Disposable = null;
			// Clearing raises CollectionChanged, so the shown count drops to zero while loading.
			Items.Clear();
			IsLoading = true;
			var query = new TraceQuery();

			// Null entries are skipped. Each customizer edits the same query in turn.
			foreach (var filter in Filters.Select(a => a).IgnoreNulls())
			{
				filter.Customize(query);
			}

			// Counts are read before the page, so the range check below uses the current filtered
			// total.
			await UpdateItemsCount(query);

			// A narrower filter can leave the current page past the end. The index moves to the
			// last page, or to 1 when nothing matches.
			if ((_pageIndex - 1)*PageSize >= FilteredItemsCount)
			{
				_pageIndex = FilteredItemsCount % PageSize > 0 ? FilteredItemsCount/PageSize + 1 : FilteredItemsCount/PageSize;
				_pageIndex = _pageIndex != 0 ? _pageIndex : 1;
			}

			var result = await _dm.QueryTrace(
				query, (_pageIndex - 1) * PageSize, PageSize).ConfigureAwait(false);

			// The subscription receives later pushes for this query until the next update, and the
			// direct call applies the records it already returned.
			_querySubscribe.Disposable = result.SubscribeWithAutoReply(_traceQuerySubject);
			OnTraceUpdate(result);

			// Page 4 of size 50 with 237 records: 237 > 200, so Next and Last stay enabled; on
			// page 5 they do not.
			if (FilteredItemsCount > PageSize*_pageIndex)
			{
				CanNext = true;
				CanLast = true;
			}
			else
			{
				CanNext = false;
				CanLast = false;
			}

			if (_pageIndex > 1)
			{
				CanPrev = true;
				CanFirst = true;
			}
			else
			{
				CanPrev = false;
				CanFirst = false;
			}

			IsLoading = false;

		}

		private async Task UpdateItemsCount(TraceQuery query)
		{
			// An offset of 0 with a page size of 0 is used here only to read the total and
			// filtered counts.
			var r = await _dm.QueryTrace(query, 0, 0);

			AllItemsCount = r.All;
			FilteredItemsCount = r.Filtered;
		}

		/// <summary>
		/// Closing the screen disposes it, which ends the live trace subscription.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
			if (close)
			{
				Dispose();
			}
		}

		public bool CanLast
		{
			get { return _canLast; }
			set
			{
				if (value.Equals(_canLast)) return;
				_canLast = value;
				NotifyOfPropertyChange(() => CanLast);
			}
		}

		public bool CanNext
		{
			get { return _canNext; }
			set
			{
				if (value.Equals(_canNext)) return;
				_canNext = value;
				NotifyOfPropertyChange(() => CanNext);
			}
		}

		public bool CanFirst
		{
			get { return _canFirst; }
			set
			{
				if (value.Equals(_canFirst)) return;
				_canFirst = value;
				NotifyOfPropertyChange(() => CanFirst);
			}
		}

		public bool CanPrev
		{
			get { return _canPrev; }
			set
			{
				if (value.Equals(_canPrev)) return;
				_canPrev = value;
				NotifyOfPropertyChange(() => CanPrev);
			}
		}

		/// <summary>
		/// Cancels the token source, then ends the current query subscription, the subject and the
		/// subject's own subscription.
		/// </summary>
		public void Dispose()
		{
			_cancel?.Cancel(false);
			_cancel?.Dispose();
			_querySubscribe?.Dispose();
			_traceQuerySubject?.Dispose();
			_tarceSubscribe?.Dispose();
		}
	}
}
