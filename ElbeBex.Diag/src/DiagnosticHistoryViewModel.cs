/*
 * Keeps a running log of diagnostic cause state changes and shows it through a shared WPF
 * collection view that can be filtered by text and by the disabled flag. Each
 * CauseStateChangedEvent passed to Hanlde becomes a new HistoryItemViewModel added to
 * DiagnosticItems. The constructor's handler keeps AllItemsCount in step with the raw list, and
 * OnViewLoaded keeps ViewItemsCount in step with the filtered view. Setting Filter or
 * ShowDisabledCause leads to ApplyFilter, which replaces the view's predicate on the UI thread and
 * records new search terms in FilterHistory. Export writes the grid's rows to a CSV file, and
 * Buble and Tunnel pass messages up to the parent and down to the log entries.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Caliburn.Micro;
using CommonKit.DataVirtualization;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;
using UserControl = System.Windows.Controls.UserControl;

namespace ElbeBex.Diag
{
    public class DiagnosticHistoryViewModel : Conductor<HistoryItemViewModel>.Collection.OneActive, ITileContent, IEventHub, IEventHanlde<CauseStateChangedEvent>
    {
        private string _icon;
        /// <summary>
        /// Upper bound on FilterHistory entries; once it is exceeded, ApplyFilter drops the oldest
        /// term.
        /// </summary>
        private const int MaxHistorySize = 100;
        private int _allItemsCount;
        private string _filter;
        private int _viewItemsCount;
        private HistoryItemViewModel _selectedHistoryItem;
        /// <summary>
        /// Starts as an empty list-backed collection; the CauseStateChangedEvent handler appends
        /// each new entry to it.
        /// </summary>
        private AsyncVirtualizingCollection<HistoryItemViewModel> _diagnosticItems = new AsyncVirtualizingCollection<HistoryItemViewModel>(new ListProvider<HistoryItemViewModel>());
        private bool _showDisabledCause;

        #region Filter

        /// <summary>
        /// Distinct normalized search terms, oldest first, capped at MaxHistorySize; ClearHistory
        /// empties it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> FilterHistory { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        #endregion

        public DiagnosticHistoryViewModel()
        {
            IconName = "calendar_clock";
            DisplayName = DiagRS.DiagnosticHistoryViewModel_Diagnostics_Log;
           
            // AllItemsCount counts every logged entry regardless of the filter, unlike
            // ViewItemsCount.
            DiagnosticItems.CollectionChanged += (sender, args) =>
            {
                AllItemsCount = DiagnosticItems.Count;
            };

            IsEnabled = true;
        }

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

        public bool IsEnabled { get; set; }
        public void Export()
        {
            // Formatted from the localized pattern with the current time and passed as the
            // dialog's last argument.
            var filterEmail = string.Format(DiagRS.DiagnosticHistoryViewModel_Export_Diagnostics_Log_, DateTime.Now);
            var saveFileDialog = IoC.Get<IWindowManager>().ShowSaveFileDialog(
                DiagRS.DataGridTextColumn_Header_Diagnostics,
                "*.csv",
                DiagRS.CauseListViewModel_Export_File___csv____csv,
                null,
                filterEmail);

            // A null result from the dialog ends the export before anything is written.
            if (saveFileDialog == null) return;

            try
            {
                // Reads the rows from the grid in the loaded view rather than from
                // DiagnosticItems, so a missing view or a view of another type throws inside the
                // try and is reported by the catch below.
                var source = ((DiagnosticHistoryView)GetView()).DataGrid.Items.Cast<HistoryItemViewModel>();
                // Columns are written in the order listed, and each lambda picks the text for its
                // column, including the derived StateString, PrevStateString and DisabledText.
                ExportHelper.SaveToCsv<HistoryItemViewModel>(
                    source,
                    saveFileDialog,
                    ";",
                    ",",
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Date, a => a.DateString),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_State, a => a.StateString),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_FromState, a => a.PrevStateString),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Address, a => a.Address),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Device, a => a.DeviceType),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Channel, a => a.Channel),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Diagnostics, a => a.DisplayName),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Reason, a => a.Reason),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_PrevReason, a => a.PrevReason),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Availability, a => a.DisabledText),
                    new CsvColumn<HistoryItemViewModel>(DiagRS.DataGridTextColumn_Header_Description, a => a.Description));
            }
            catch (System.Exception e)
            {
                // Any failure while reading the grid or writing the file is shown to the user
                // instead of propagating.
                IoC.Get<IWindowManager>().ShowError(DiagRS.Diag_Error, DiagRS.Diag_Export_To_File_Error , e);
            }
        }

        public AsyncVirtualizingCollection<HistoryItemViewModel> DiagnosticItems
        {
            get { return _diagnosticItems; }
            set
            {
                if (Equals(value, _diagnosticItems)) return;
                _diagnosticItems = value;
                NotifyOfPropertyChange(() => DiagnosticItems);
            }
        }

        public void SelectTile(TileViewModel tile)
        {
            // Buble gives the event to this object's own handler first and then to the parent hub.
            this.Buble(new SelectMeTileEvent(tile));
        }
  
        public void ClearHistory()
        {
            FilterHistory.Clear();
        }

        public bool ShowDisabledCause
        {
            get { return _showDisabledCause; }
            set
            {
                if (value == _showDisabledCause) return;
                _showDisabledCause = value;
                NotifyOfPropertyChange(() => ShowDisabledCause);
                // Re-runs the filter with the current text so the disabled check takes effect at
                // once.
                ApplyFilter(Filter);
            }
        }

        public string Filter
        {
            get { return _filter; }
            set
            {
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                // The stored Filter keeps the user's raw input, while ApplyFilter normalizes its
                // own copy for the view.
                ApplyFilter(value);
            }
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Reapplies the predicate now that a view exists, because Filter or ShowDisabledCause
            // may have been set before loading.
            ApplyFilter(Filter);
            Execute.OnUIThread(() =>
            {
                // GetDefaultView returns the same view for DiagnosticItems that ApplyFilter
                // filters, so Count is the number of rows passing the filter; a view that is not a
                // ListCollectionView gives 0.
                var collVeiw = CollectionViewSource.GetDefaultView(DiagnosticItems);
                ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                collVeiw.CollectionChanged += (sender, args) => { ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0; };
            });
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
        /// <summary>
        /// Runs on the UI thread because it replaces the predicate of the shared default view; the
        /// normalized text decides which of two predicates is installed.
        /// </summary>
        private void ApplyFilter(string value)
        {
            Execute.OnUIThread(() =>
            {
                value = Normalize(value);
                ICollectionView collVeiw = CollectionViewSource.GetDefaultView(DiagnosticItems);
                if (string.IsNullOrWhiteSpace(value))
                {
                    // With no text, only the disabled check applies: disabled entries are hidden
                    // unless ShowDisabledCause is true.
                    collVeiw.Filter = o => ShowDisbledFilter((HistoryItemViewModel)o);
                    return;
                }

                // With text, this predicate alone is used, so disabled entries pass whenever they
                // match the terms, whatever ShowDisabledCause is.
                collVeiw.Filter = (o) => ((HistoryItemViewModel)o).Filter(value);

                // Terms are compared after Normalize, so "a,b" and "a b" count as one entry; the
                // 101st distinct term pushes out the one at index 0.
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
        public void SwitchedShowDisabledCause()
        {
            ShowDisabledCause = !ShowDisabledCause;
        }
        private bool ShowDisbledFilter(HistoryItemViewModel causeViewModel)
        {
            // A disabled entry is kept only when ShowDisabledCause is true; an enabled entry is
            // always kept.
            return ShowDisabledCause || !causeViewModel.IsDisabled;
        }

        /// <summary>
        /// Turns free text into space-separated terms: it splits on spaces, semicolons and commas,
        /// strips surrounding spaces and double quotes, and drops empty pieces. For example, ' foo,
        /// "bar" ;baz ' becomes "foo bar baz", and null or blank input becomes an empty string.
        /// </summary>
        private static string Normalize(string a)
        {
            if (string.IsNullOrWhiteSpace(a)) return string.Empty;
            var enumerable = a.Trim().
                Split(' ', ';', ',').
                Select(o => o.Trim(' ', '"')).
                Where(s => !string.IsNullOrWhiteSpace(s));
            return string.Join(" ", enumerable);
        }

        /// <summary>
        /// Handles the message here if this class implements IEventHanlde for that message type,
        /// then forwards it to the parent when the parent is an IEventHub.
        /// </summary>
        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }
        /// <summary>
        /// Handles the message locally first, then sends it to every non-null history entry.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            foreach (var tileViewModel in DiagnosticItems.Where(a => a != null))
            {
                tileViewModel.Tunnel(msg);
            }
        }

        public void Hanlde(GoToCause message)
        {
            // Selects the first entry whose Id matches the cause; with no match the selection
            // becomes null, which clears it without scrolling.
            SelectedHistoryItem = DiagnosticItems.FirstOrDefault(a => a != null && a.Id == message.Cause.Id);
        }

        public HistoryItemViewModel SelectedHistoryItem
        {
            get { return _selectedHistoryItem; }
            set
            {
                if (Equals(value, _selectedHistoryItem)) return;
                _selectedHistoryItem = value;
                NotifyOfPropertyChange(() => SelectedHistoryItem);

                // Scrolling happens only when the loaded view is a DiagnosticHistoryView.
                if (value != null)
                    (GetView() as DiagnosticHistoryView)?.DataGrid.ScrollIntoView(_selectedHistoryItem);
            }
        }

        public void Hanlde(CauseStateChangedEvent message)
        {
            // Each state change is recorded as a new snapshot rather than as an update to an
            // earlier entry, so one cause can appear many times; setting State and PrevState also
            // fills their display strings.
            var state = new HistoryItemViewModel
            {
                DateString = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(),
                State = message.Cause.State,
                PrevState = message.PrevState,
                Address = message.Cause.Address,
                Channel = message.Cause.Channel,
                Description = message.Cause.Description,
                DisplayName = message.Cause.DisplayName,
                Id = message.Cause.Id,
                DeviceType = message.Cause.DeviceType,
                IsDisabled = message.Cause.IsDisabled,
                Reason = message.Cause.Reason,
                PrevReason = message.PrevReason,
            };
            // DependentTiles is get-only, so the cause's tiles are copied into the new entry's own
            // collection.
            state.DependentTiles.AddRange(message.Cause.DependentTiles);

            DiagnosticItems.Add(state);
        }
    }
}
