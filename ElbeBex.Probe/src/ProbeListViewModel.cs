/*
 * Keeps the telemetry journal: each NewProbeEvent becomes a ProbeEventViewModel at the top of
 * Items. The list is capped, and two counters track the total received and the rows kept. It also
 * exports the rows to CSV, clears them, and copies the selected row to the clipboard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using TELSAVEL.Net.Services.Probe;
using Net.Services;
using ElbeBex.View;

namespace ElbeBex.Probe
{
    /// <summary>
    /// Carries one probe message to handlers that implement IEventHanlde&lt;NewProbeEvent&gt;.
    /// </summary>
    public class NewProbeEvent
    {
        public iMessage Msg { get; }

        public NewProbeEvent(iMessage msg)
        {
            Msg = msg;
        }
    }

    public class ProbeListViewModel : ConductorActiveWithEvents<ProbeEventViewModel>, IEventHanlde<NewProbeEvent>
    {
        private readonly object _sync = new object();
        private int _allItemsCount;
        private int _viewItemsCount;
        private ProbeEventViewModel _selectedCause;
        /// <summary>
        /// Row cap used by Hanlde. Because the check there is &gt;=, the list settles at 999 rows.
        /// </summary>
        private int MaxItemsCount = 1000;

        public ProbeListViewModel(CancellationToken cancel, IUrbHost host)
        {
            DisplayName = ProbeRS.ProbeListViewModel_ProbeListViewModel_Journal;
            // The resource lookup is moved to the UI thread, so this constructor can run on a
            // background thread, as it does when created from ProbeDeviceLink.ExecuteByPath.
            Execute.OnUIThread(() =>
            {
                Icon = Application.Current.FindResource("timetable");
            });
        }

        protected override System.Collections.Generic.IEnumerable<object> GetChilds()
        {
            yield break;
        }

        public object Icon { get; set; }

        public int ViewItemsCount
        {
            get => _viewItemsCount;
            set
            {
                if (value == _viewItemsCount) return;
                _viewItemsCount = value;
                NotifyOfPropertyChange(() => ViewItemsCount);
            }
        }

        public int AllItemsCount
        {
            get => _allItemsCount;
            set
            {
                if (value == _allItemsCount) return;
                _allItemsCount = value;
                NotifyOfPropertyChange(() => AllItemsCount);
            }
        }

        public ProbeEventViewModel SelectedCause
        {
            get => _selectedCause;
            set
            {
                if (Equals(value, _selectedCause)) return;
                _selectedCause = value;
                NotifyOfPropertyChange(() => SelectedCause);
            }
        }

        /// <summary>
        /// Newest events go first. Once the count reaches 1000 after the insert, the last (oldest)
        /// row is dropped. AllItemsCount keeps rising with every event, so after 1500 events it
        /// reads 1500 while ViewItemsCount reads 999.
        /// </summary>
        public void Hanlde(NewProbeEvent message)
        {
            lock (_sync)
            {
                Items.Insert(0, new ProbeEventViewModel(message.Msg));
                if (Items.Count >= MaxItemsCount)
                {
                    Items.RemoveAt(Items.Count - 1);
                }
                AllItemsCount++;
                ViewItemsCount = Items.Count;
            }
        }

        public void Export()
        {
            try
            {
                // The resource format receives the current time, which gives the suggested file
                // name.
                var timeStr = string.Format(ProbeRS.ProbeListViewModel_Export_TelemFile, DateTime.Now);
                var fileName = IoC.Get<IWindowManager>().ShowSaveFileDialog("", "*.csv", ProbeRS.ProbeListViewModel_Export_CsvDialogFilter, null, timeStr);
                // A null file name ends the export without writing anything.
                if (fileName == null) return;
                ExportHelper.SaveToCsv(Items, fileName, ";", ",",
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Date, e => e.DateTime),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Device, e => e.DeviceType),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Path, e => $"@{e.DevicePath}"),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Source, e => e.DataSourceName),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Message, e => e.DisplayText),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Data, e => e.Data),
                    new CsvColumn<ProbeEventViewModel>(ProbeRS.DataGridTextColumn_Header_Topics, e => string.Join("|", e.Topics.Select(__=> __.DisplayName))));
            }
            catch (Exception e)
            {
                // Errors are reported in a dialog rather than propagated, so a failed write leaves
                // the journal unchanged.
                IoC.Get<IWindowManager>().ShowError(ProbeRS.ProbeListViewModel_Export_ExportError, e.Message, e);
            }
        }

        public void ClearAll()
        {
            // Both counters are reset, so AllItemsCount starts again from zero after a clear.
            Items.Clear();
            AllItemsCount = 0;
            ViewItemsCount = 0;
        }

        public void CopyToClipboard()
        {
            SelectedCause?.CopyToClipboard();
        }
    }
}
