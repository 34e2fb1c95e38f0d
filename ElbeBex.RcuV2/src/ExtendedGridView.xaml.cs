/*
 * Code-behind for a view wrapping a DataGrid whose columns come from a bound collection rather
 * than from XAML. The Columns dependency property is bound to the DataContext's Columns, and each
 * new value resets the grid. Later add, remove, move and reset notifications from that collection
 * are mirrored into DataGrid.Columns on the UI thread. Selection changes in the grid are forwarded
 * to rows implementing ISupportSelection, which mark the matching cell as selected.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Interaction logic for ExtendedGridView.xaml
    /// </summary>
    public partial class ExtendedGridView
    {
        public ExtendedGridView()
        {
            InitializeComponent();

            // A Binding without a Source reads from the DataContext, so the view model must expose
            // a property named Columns.
            SetBinding(ColumnsProperty, new Binding { Path = new PropertyPath(nameof(Columns)) });
        }

        /// <summary>
        /// Every new value calls PropertyChangedCallback, which rebuilds the grid columns through
        /// Update.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(IEnumerable), typeof(ExtendedGridView), new PropertyMetadata(default(IEnumerable), PropertyChangedCallback));
        public IEnumerable Columns
        {
            get { return (IEnumerable)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var self = (ExtendedGridView)dependencyObject;

            self.Update();
        }

        /// <summary>
        /// Kept together with the handler so the next Update can unsubscribe exactly the delegate
        /// it added.
        /// </summary>
        private INotifyCollectionChanged _subscribedCollection;
        private NotifyCollectionChangedEventHandler _collectionChangedHandler;

        /// <summary>
        /// Runs on every change of Columns; each call drops the previous columns and handler, then
        /// subscribes to the new collection and adds its columns.
        /// </summary>
        private void Update()
        {
            if (_subscribedCollection != null)
                _subscribedCollection.CollectionChanged -= _collectionChangedHandler;
            _subscribedCollection = null;
            DataGrid.Columns.Clear();

            // A plain IEnumerable that does not raise collection changes leaves the grid with no
            // columns.
            var collection = Columns as INotifyCollectionChanged;
            if (collection == null)
                return;

            // Each notification is marshalled to the UI thread because DataGrid.Columns may only
            // be changed on the dispatcher thread.
            _collectionChangedHandler = (sender, args) => Execute.OnUIThread(() => Collection_CollectionChanged(sender, args));
            collection.CollectionChanged += _collectionChangedHandler;
            _subscribedCollection = collection;
            Execute.OnUIThread(() =>
            {
                foreach (DataGridColumn item in Columns)
                    DataGrid.Columns.Add(item);
            });
        }

        /// <summary>
        /// Mirrors a source change into DataGrid.Columns. Replace is ignored, Move assumes the
        /// grid's column order still matches the source indices, and Reset clears all columns
        /// without re-adding any that the collection still holds.
        /// </summary>
        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DataGridColumn columnWithCell in e.NewItems)
                        DataGrid.Columns.Add(columnWithCell);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DataGridColumn columnWithCell in e.OldItems)
                        DataGrid.Columns.Remove(columnWithCell);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    DataGrid.Columns.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    DataGrid.Columns.Clear();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Cells whose row is not ISupportSelection or whose column is not
        /// ExtendedGridColumnWithCell are ignored. For the rest, selecting a grid cell sets
        /// IsSelected on the row's cell at ColumnIndex, and deselecting it clears that flag.
        /// </summary>
        private void DataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            foreach (var item in e.AddedCells)
            {
                var selectableRow = item.Item as ISupportSelection;
                var selectableColumn = item.Column as ExtendedGridColumnWithCell;
                if (selectableRow != null && selectableColumn != null)
                    selectableRow.Select(selectableColumn);
            }

            foreach (var item in e.RemovedCells)
            {
                var selectableRow = item.Item as ISupportSelection;
                var selectableColumn = item.Column as ExtendedGridColumnWithCell;
                if (selectableRow != null && selectableColumn != null)
                    selectableRow.Deselect(selectableColumn);
            }
        }

        private void CopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }
    }
}
