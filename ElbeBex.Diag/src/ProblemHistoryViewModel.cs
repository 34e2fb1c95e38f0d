/*
 * Keeps a history of device state changes as a filterable table. Hanlde appends a
 * ProblemItemViewModel to a virtualizing collection for qualifying TileStateChangedEvent messages.
 * The collection's default view is filtered by free text and a date range. Changing Filter,
 * DateFrom or DateTo rebuilds the view's predicate through ApplyFilter on the UI thread.
 * AllItemsCount tracks the full collection and ViewItemsCount the filtered view. Export writes the
 * grid rows to CSV, and SelectTile and GoToCause bubble navigation events upward.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using CommonKit.DataVirtualization;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    public class ProblemHistoryViewModel : ConductorActiveWithEvents<ProblemItemViewModel>,
                                           ITileContent,
                                           IEventHanlde<TileStateChangedEvent>
    {
        private int _allItemsCount;
        private string _icon;
        private bool _isEnabled;
        private AsyncVirtualizingCollection<ProblemItemViewModel> _problemItems
            = new AsyncVirtualizingCollection<ProblemItemViewModel>(new ListProvider<ProblemItemViewModel>());
        private ProblemItemViewModel _selectedProblem;
        private int _viewItemsCount;
		private string _filter;
	    private DateTime _dateFrom;
	    private DateTime _dateTo;
        /// <summary>
        /// Holds distinct normalized filter texts in the order they were first used, capped at
        /// MaxHistorySize by dropping the oldest.
        /// </summary>
        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();

        public const int MaxHistorySize = 100;

        public ProblemHistoryViewModel()
        {
            DisplayName = DiagRS.ProblemHistoryViewModel_ProblemHistory;
            IconName = "calendar_clock";

            // AllItemsCount follows every addition to ProblemItems, including rows the filter
            // hides.
            ProblemItems.CollectionChanged += (sender, args) => AllItemsCount = ProblemItems.Count;
            
            IsEnabled = true;
	        // DateFrom is set first, so its ApplyFilter call still sees the default DateTo; the
	        // DateTo assignment then reapplies the filter with both bounds. DateFrom keeps the
	        // current time of day, so problems from earlier today fall outside the range until it
	        // is changed.
	        DateFrom = DateTime.Now;
	        // This passes midnight seven days ahead, and the setter extends it to the last
	        // millisecond of that day: created at 10:00 on day D, the range runs from D 10:00 to
	        // 23:59:59.999 of D+7.
	        DateTo = DateTime.Now - DateTime.Now.TimeOfDay + TimeSpan.FromDays(7);
        }

        public void GoToCause(CauseViewModel vm) 
        {
            // Looks the cause up by Id among the selected problem's tile details and bubbles that
            // instance rather than the argument. Nothing is sent when no Id matches, and
            // SelectedProblem must be set.
            var cause = SelectedProblem.Tile.Details.FirstOrDefault(a => a.Id.Equals(vm.Id));
            if (cause != null)
                Buble(new GoToCause(cause));
        }

       

        /// <summary> Вызывает переход к вкладке устройства. Src click-to-tile. </summary>
        /// <param name="tile"> tile. </param>
        public void SelectTile(TileViewModel tile) 
        {
            Buble(new SelectMeTileEvent(tile));
        }

        /// <summary>
        /// Экспорт данных проблем в файл.
        /// </summary>
        public void Export() 
        {
            // The suggested file name comes from a resource format filled with the current time; a
            // null result from the save dialog ends the export with nothing written.
            string fileName = string.Format(DiagRS.ProblemHistoryViewModel_Export_ProblemHistory__, DateTime.Now);
	        var dialog = IoC.Get<IWindowManager>().ShowSaveFileDialog(
		        DiagRS.DataGridTextColumn_Header_Diagnostics, "*.csv", 
				DiagRS.CauseListViewModel_Export_File___csv____csv, null, fileName);
            
			if(dialog == null)
                return;

	        try
	        {
		        // Rows come from the DataGrid items, not ProblemItems, so the file follows what
		        // the grid shows. Cells are separated by semicolons, and a semicolon inside a
		        // value becomes a comma. Any failure, including the view cast, is shown in an
		        // error dialog.
		        ExportHelper.SaveToCsv<ProblemItemViewModel>(
			        ((ProblemHistoryView)GetView()).DataGrid.Items.Cast<ProblemItemViewModel>(),
			        dialog, ";", ",",
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_Date, a => a.DateTimeString),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_State, a => a.StateString),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_FromState, a => a.PrevStateString),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_Address, a => a.Tile.NetPath),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_Diagnostics, a => a.DisplayName),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_Availability, a => a.DisabledText),
			        new CsvColumn<ProblemItemViewModel>(DiagRS.DataGridTextColumn_Header_Description, a => a.Description));
	        }
	        catch (Exception ex)
	        {
		        IoC.Get<IWindowManager>().ShowError(DiagRS.Diag_Error, DiagRS.Diag_Export_To_File_Error, ex);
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
				ApplyFilter(Filter, value, DateTo);
		    }
	    }

	    public DateTime DateTo
	    {
		    get { return _dateTo; } 
		    set
		    {
				// Stores the end of the given day, so a value at midnight becomes 23:59:59.999 and
				// the whole day passes the inclusive check. Equality is tested on the adjusted
				// value.
				DateTime newVal = value + TimeSpan.FromDays(1) - TimeSpan.FromMilliseconds(1);
			    if (newVal.Equals(_dateTo)) return;
			    _dateTo = newVal;
			    NotifyOfPropertyChange(() => DateTo);
			    ApplyFilter(Filter, DateFrom, newVal);
		    }
	    }

		public AsyncVirtualizingCollection<ProblemItemViewModel> ProblemItems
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
            Execute.OnUIThread(() =>
                               {
                                   // The filter is set on this default view, so its Count is the
                                   // number of visible rows; the handler recounts whenever the
                                   // view changes, including after a new predicate is applied.
                                   var collVeiw = CollectionViewSource.GetDefaultView(ProblemItems);
                                   ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                                   collVeiw.CollectionChanged
                                           += (sender, args) => ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                               });
        }

        #region ITileContent

        public string IconName
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                NotifyOfPropertyChange(() => IconName);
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

        #endregion

        public ProblemItemViewModel SelectedProblem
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
            // Runs on the UI thread because it replaces the predicate of the view bound to the
            // grid and updates a bound ObservableCollection.
            Execute.OnUIThread(() =>
                               {
                                   value = Normalize(value);
                                 
                                   var v = CollectionViewSource.GetDefaultView(ProblemItems);
                                   if (string.IsNullOrWhiteSpace(value))
                                   {
                                       // With no text only the date range limits rows, since
                                       // ShowDisbledFilter returns true for every item.
                                       v.Filter = o => 
                                            ShowDisbledFilter((ProblemItemViewModel) o) 
                                            && ApplyDateTimeFilter((ProblemItemViewModel)o, dateFrom, dateTo);
                                   }
                                   else
                                   {
                                       v.Filter = o => ((ProblemItemViewModel) o).Filter(value) 
										    && ApplyDateTimeFilter((ProblemItemViewModel)o, dateFrom, dateTo);
                                       // Only non-empty texts enter the history, each once; the
                                       // 101st distinct entry pushes out the oldest.
                                       if (FilterHistory.IndexOf(value) < 0)
                                       {
                                           FilterHistory.Add(value);
                                           if (FilterHistory.Count > MaxHistorySize)
                                               FilterHistory.RemoveAt(0);
                                       }
                                   }
                               });
        }

	    private bool ApplyDateTimeFilter(ProblemItemViewModel item, DateTime dateFrom, DateTime dateTo)
	    {
		    // Both bounds are inclusive.
		    return dateFrom <= item.DateTime && item.DateTime <= dateTo;
	    }

	    private bool ShowDisbledFilter(ProblemItemViewModel item)
        {
            return true;
        }


        public string Filter
        {
            get { return _filter; }
            set
            {
                // Setting the same text does nothing; otherwise the filter is reapplied with the
                // current dates.
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);

                ApplyFilter(value, DateFrom, DateTo);
            }
        }

        // убирает лишние пробелы 
        private static string Normalize(string a)
        {
            // Splits on spaces, semicolons and commas, trims quotes from each word and joins the
            // rest with single spaces, so ab, cd;"ef" becomes ab cd ef. Blank input gives an empty
            // string, which ApplyFilter treats as no text filter.
            if (string.IsNullOrWhiteSpace(a))
                return string.Empty;

            IEnumerable<string> list =
                a.Trim(' ')
                 .Split(' ', ';', ',')
                 .Select(o => o.Trim(' ', '"'))
                 .Where(s => !string.IsNullOrWhiteSpace(s));

            return string.Join(" ", list);
        }

        public void Hanlde(TileStateChangedEvent message)
        {
            // A change is recorded when the tile reports ProblemCause, or when it is back to Ok
            // while LastProblemCause still holds; all other changes are dropped.
            var toAdd = new ProblemItemViewModel(message.Tile, message.PrevState);

            if (message.Tile.State == StateEnum.Ok && message.Tile.LastProblemCause) // поставщик которого уже убили, оставил причину.
            {
                ProblemItems.Add(toAdd);
                return;
            }
            if (!message.Tile.ProblemCause) // причина - не контроллер и не кст
                return;

            ProblemItems.Add(toAdd);
        }
    }
}
