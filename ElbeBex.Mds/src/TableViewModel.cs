/*
 * Backs a data grid whose rows all stay active, capped at MaxSize by closing the oldest. Filtering
 * and sorting act on the default collection view of Items on the UI thread, so they never reorder
 * or shrink Items itself. Filter text is normalized before it reaches each row's Filter and is
 * remembered in a short history. Buttons are parented to the table as they are added. Subclasses
 * build the grid columns when the view loads, and two counters report the total rows and the rows
 * still visible after filtering.
 */
using System;
using JetBrains.Annotations;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.View;
using Execute = Caliburn.Micro.Execute;
using IChild = Caliburn.Micro.IChild;

namespace ElbeBex.Mds
{
    public abstract class TableViewModel<T> : ConductorAllActiveWithEvents<T> where T : TableItemViewModel
    {
        #region Constructors and destructors

        public TableViewModel()
        {
            Buttons.CollectionChanged += Buttons_CollectionChanged;
            Items.CollectionChanged +=
                (s, a) =>
                {
                    // The total count tracks Items directly, so it ignores the filter.
                    AllItemsCount = Items.Count;
                };

        }

        #endregion

        #region max сountable

        public int MaxSize { get; set; } = 500;


        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        public override void ActivateItem(T item)
        {
           
            base.ActivateItem(item);
            // Closing the first item removes the oldest row; with MaxSize 500, the 501st
            // activation closes one row. The loop ends only when closing takes items out of Items.
            while (Items.Count > MaxSize)
            {
                DeactivateItem(Items.First(), true);
            }
        }


        #endregion

        #region Buttons

        public ObservableCollection<TableButtonViewModel> Buttons { get; } = new ObservableCollection<TableButtonViewModel>();

        private void Buttons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Buttons are cast to IChild, so each must implement it. Reset, Move and
                    // Replace leave Parent values untouched.
                    e.NewItems.Cast<IChild>().ForEach(a => a.Parent = this);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    e.OldItems.Cast<IChild>().ForEach(a => a.Parent = null);
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        #region Filter & filter history

        private string _filter;
        public ObservableCollection<string> FilterHistory { get; } = new ObservableCollection<string>();

        [UsedImplicitly]
        public string Filter
        {
            get { return _filter; }
            set
            {
                if (value == _filter) return;
                _filter = value;
                NotifyOfPropertyChange(() => Filter);
                ApplyFilter(value);
            }
        }

        private void ApplyFilter(string value)
        {
            Execute.OnUIThread(() =>
                {
                    // Normalization happens inside the UI call, so the view filter and the history
                    // both see the cleaned text rather than the raw input.
                    value = Normalize(value);
                    var viewCollection = CollectionViewSource.GetDefaultView(Items);
                    // Empty text removes the filter entirely and leaves the history unchanged.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        viewCollection.Filter = null;
                    }
                    else
                    {
                        viewCollection.Filter = o => ((TableItemViewModel) (T) o).Filter(value);
                        // Text already in the history is not added twice. This return only ends
                        // the lambda, after the filter has been set.
                        if (!FilterHistory.IndexOf(value).Equals(-1)) return;

                        FilterHistory.Add(value);
                        // The history is capped by dropping the oldest entry; with the default
                        // size of 10, the eleventh distinct filter removes the first.
                        if (FilterHistory.Count > MaxHistorySize)
                        {
                            FilterHistory.RemoveAt(0);
                        }
                    }
                });
        }

        public virtual int MaxHistorySize { get; } = 10;

        #endregion
        
        #region Selection

        private T _selectedItem;

        [UsedImplicitly]
        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }


        #endregion

        #region Sorting

        private string _sortedField;
        private ListSortDirection _sortOrder;

        public ListSortDirection SortOrder
        {
            get { return _sortOrder; }
            set
            {
                if (value.Equals(_sortOrder)) return;
                _sortOrder = value;
                NotifyOfPropertyChange(() => SortOrder);
                // Changing the order reapplies sorting with the current field, and nothing happens
                // until a field is set.
                ApplySorting(SortedField, value);
            }
        }

        public string SortedField
        {
            get { return _sortedField; }
            set
            {
                if (value == _sortedField) return;
                _sortedField = value;
                NotifyOfPropertyChange(() => SortedField);
                ApplySorting(value, SortOrder);
            }
        }


        private void ApplySorting(string value, ListSortDirection sortDir)
        {
            // An empty field name leaves the existing sorting in place.
            if (value.IsNullOrWhiteSpace()) return;
            Execute.OnUIThread(() =>
            {
                var sortDescriptions = CollectionViewSource.GetDefaultView(Items).SortDescriptions;
                // Only one sort key is kept: the previous description is replaced by one keyed on
                // the property name.
                sortDescriptions.Clear();
                sortDescriptions.Add(new SortDescription(value, sortDir));
            });
        }


        #endregion

        #region Dynamic update rows

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            Execute.OnUIThread(() =>
            {
                // CreateColumns receives null when the view is not a TableView.
                CreateColumns((view as TableView)?.DataGrid);

                var collVeiw = CollectionViewSource.GetDefaultView(Items);
                // The visible count is read from the collection view, so it reflects the filter; a
                // view that is not a ListCollectionView reports 0.
                ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                collVeiw.CollectionChanged +=
                    (sender, args) =>
                    {
                        ViewItemsCount = (collVeiw as ListCollectionView)?.Count ?? 0;
                    };
            });
        }
        #region IScreen

        public abstract void CreateColumns(DataGrid grid);

        #endregion
        #endregion

        #region Count

        private int _allItemsCount;
        private int _viewItemsCount;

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

        #endregion
        #region Normalize

        private static string Normalize(string a)
        {
            if (string.IsNullOrWhiteSpace(a))
            {
                return string.Empty;
            }
            // Splits on spaces, semicolons and commas and strips quotes, so ' "a", b;;c ' becomes
            // 'a b c'.
            var split = a.Trim(' ').Split(' ', ';', ',');
            var whereSelectI = split.Select(e => e.Trim(' ', '"')).Where(f => !string.IsNullOrWhiteSpace(f));
            return string.Join(" ", whereSelectI);
        }

        #endregion
    }
}
