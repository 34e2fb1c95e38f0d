/*
 * Shows a table of ARINC packets and lets the user export the rows currently in the grid to a CSV
 * file. The constructor adds an export button whose clicks call Export until the screen is closed.
 * On close, OnDeactivate cancels the token that bounds that subscription. Export reads its rows
 * from the attached view's DataGrid, so it only works once a view of this type is attached.
 * CreateColumns defines the grid columns, and OnViewLoaded sets the default sort to newest packets
 * first.
 */
using Caliburn.Micro;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Data;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class ArincPacketTraceViewModel : TableViewModel<ArincPacketViewModel>
    {
        /// <summary>
        /// Cancelled only when the screen is closed, which ends the export-button subscription.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public ArincPacketTraceViewModel()
        {
            var ts = new TableButtonViewModel
            {
                DisplayName = "Экспорт данных",
                IconBrush = System.Drawing.Brushes.Black,
                IconName = "file_export"
            };
            Buttons.Add(ts);

            // The subscription is bound to _cancel.Token, so clicks stop calling Export after a
            // close.
            ts.OnClick.Subscribe(_ =>
            {
                Export();
            }, _cancel.Token);
        }

        public void Export()
        {
            var now = DateTime.Now;
            // The default file name is stamped with year, month, day, hours, minutes and seconds
            // separated by hyphens, because colons are not allowed in Windows file names.
            var fileName = $"ARINC log {now:yy-MM-dd HH-mm-ss}";

            var fl =
                IoC.Get<IWindowManager>()
                    .ShowSaveFileDialog("Лог команд ARINC", "*.csv", "Файл (.csv)|*.csv", null, fileName);
            // When the dialog returns null, nothing is exported.
            if (fl == null)
                return;

            try
            {
                // Rows are taken from the grid's Items, so the export follows the grid's current
                // sorting and filtering. A null view or a view of another type throws here, and
                // the catch below handles it.
                var lines = ((ArincPacketTraceView) GetView()).DataGrid.Items.Cast<ArincPacketViewModel>();
                // The CSV columns differ from the grid's: it writes StringDateTime instead of
                // DateTime and leaves out the channel and details columns.
                ExportHelper.SaveToCsv(lines, fl, ";", ",",
                    new CsvColumn<ArincPacketViewModel>("Дата", a => a.StringDateTime),
                    new CsvColumn<ArincPacketViewModel>("Дельта", a => a.DeltaDateTime),
                    new CsvColumn<ArincPacketViewModel>("Адрес", a => a.StringAddress),
                    new CsvColumn<ArincPacketViewModel>("Данные", a => a.Data));
            }
            catch (Exception ex)
            {
                // Any failure, whether in the cast, the row read or the file write, is shown in an
                // error dialog and not rethrown.
                IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка экспорта в файл", ex);
            }
        }

        /// <summary>
        /// Each binding uses nameof, so renaming a property of ArincPacketViewModel keeps the
        /// column bound.
        /// </summary>
        public override void CreateColumns(System.Windows.Controls.DataGrid grid)
        {
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.DateTime)),
                Header = "Время"
            });
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.DeltaDateTime)),
                Header = "Δ"
            });
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.StringAddress)),
                Header = "Адрес"
            });
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.StringChannel)),
                Header = "Канал"
            });
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.DataString)),
                Header = "Подробности"
            });
            grid.Columns.Add(new System.Windows.Controls.DataGridTextColumn
            {
                Binding = new Binding(nameof(ArincPacketViewModel.Data)),
                Header = "Данные"
            });
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            SortOrder = System.ComponentModel.ListSortDirection.Descending;
            // Sorts by the raw DateTime property, so with Descending the newest packets appear at
            // the top.
            SortedField = nameof(ArincPacketViewModel.DateTime);
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Only a real close cancels the token; a deactivation without a close leaves the
            // export button working.
            if (close)
                _cancel.Cancel(false);
        }
    }
}
