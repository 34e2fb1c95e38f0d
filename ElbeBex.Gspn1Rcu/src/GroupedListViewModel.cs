/*
 * Conducts a collection of grouped list items with one active item and drives their WPF default
 * collection view: a DisplayName sort once the view loads, grouping by GroupDisplayName when
 * groups are shown, and filtering by search text and optionally by favorites. Selection changes go
 * to an observable as well as to property notifications. Load applies a saved config only to items
 * already in Items, so items must be added first, and Save reads the flags and ids back out. A
 * closing deactivation disposes the list, its items and its cancellation source once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Threading;
using System.Reactive.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using ElbeBex.Core.Extentions;

namespace ElbeBex.Gspn1Rcu
{
    public class GroupedListViewModelConfig
    {
        public String SelectedItemId { get; set; }

        public List<string> Favorites { get; set; } = new List<string>();

        public List<string> Pinned { get; set; } = new List<string>();

        public bool IsShowGroups { get; set; }

        public bool IsFilterFavorite { get; set; }

        public String SearchText { get; set; }
    }

    public class GroupedListViewModel<T> : Conductor<T>.Collection.OneActive, IDisposable
        where T : class, IGroupedListItem
    {
        private readonly CancellationTokenSource _disposeCancel = new CancellationTokenSource();
        private readonly Subject<T> _selectedItemChanged = new Subject<T>();

        private int _isDisposed;
        private T _selectedItem;
        private String _searchText;
        private bool _isFilterFavorite;
        private bool _isShowGroups;

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // The null-conditional skips the sort when no default view is available.
            CollectionViewSource.GetDefaultView(Items)?.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
        }

        public void ChangeShowGroups()
        {
            IsShowGroups = !IsShowGroups;
        }

        public bool IsShowGroups
        {
            get { return _isShowGroups; }
            set
            {
                if (value == _isShowGroups)
                    return;
                _isShowGroups = value;
                NotifyOfPropertyChange(() => IsShowGroups);
                UpdateGroupsView();
            }
        }

        /// <summary>
        /// Grouping is switched on by adding a GroupDisplayName description and off by clearing all
        /// group descriptions; the setter calls this only on a real change, so two adds never
        /// happen in a row through it.
        /// </summary>
        private void UpdateGroupsView()
        {
            var view = CollectionViewSource.GetDefaultView(Items);

            if (IsShowGroups)
            {
                view?.GroupDescriptions.Add(new PropertyGroupDescription("GroupDisplayName"));
            }
            else
            {
                view?.GroupDescriptions.Clear();
            }
        }

        public void ChangeFavoriteFilter()
        {
            IsFilterFavorite = !IsFilterFavorite;
        }

        public bool IsFilterFavorite
        {
            get { return _isFilterFavorite; }
            set
            {
                if (value == _isFilterFavorite)
                    return;
                _isFilterFavorite = value;
                NotifyOfPropertyChange(() => IsFilterFavorite);

                UpdateFilter();
            }
        }

        public String SearchText
        {
            get { return _searchText; }
            set
            {
                if (value == _searchText)
                    return;
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);

                UpdateFilter();
            }
        }

        /// <summary>
        /// Assigning a new predicate makes the view re-evaluate every item. The predicate reads
        /// SearchText when it runs, and with IsFilterFavorite an item must also be a favorite; for
        /// example, search "Pump" with the favorite filter keeps only favorite items whose
        /// DisplayName contains "Pump".
        /// </summary>
        private void UpdateFilter()
        {
            var view = CollectionViewSource.GetDefaultView(Items);

            if (view != null && view.CanFilter)
            {
                if (IsFilterFavorite)
                {
                    view.Filter = d => ((IGroupedListItem)d).Filter(SearchText) && ((IGroupedListItem)d).IsFavorite;
                }
                else
                {
                    view.Filter = d => ((IGroupedListItem)d).Filter(SearchText);
                }
            }
        }

        /// <summary>
        /// Cancelled during Dispose, and the source is disposed right after, so read the token
        /// before disposal.
        /// </summary>
        protected CancellationToken DisposeCancel
        {
            get { return _disposeCancel.Token; }
        }

        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(value, _selectedItem)) return;
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
                // Pushes the new value, null included, to OnSelectedItemChanged subscribers after
                // the property notification.
                _selectedItemChanged.OnNext(value);
            }
        }

        public IObservable<T> OnSelectedItemChanged
        {
            get { return _selectedItemChanged; }
        }

        public void AddRemoveFavorite(T item)
        {
            item.IsFavorite = !item.IsFavorite;
        }

        public void Load(GroupedListViewModelConfig config)
        {
            // A null Favorites list is replaced so the Contains checks below cannot fail on it.
            if (config.Favorites == null)
            {
                config.Favorites = new List<string>();
            }

            // Only sets flags to true; items not listed keep whatever favorite or pinned state
            // they already have.
            foreach (var newFav in Items.Where(d => config.Favorites.Contains(d.Id)))
            {
                newFav.IsFavorite = true;
            }

            foreach (var newFav in Items.Where(d => config.Pinned.Contains(d.Id)))
            {
                newFav.IsPinned = true;
            }

            // Flags are applied after the favorite marks, so a favorite filter set here is
            // evaluated against items already marked; the setters refresh grouping and filter only
            // when the value changes.
            IsShowGroups = config.IsShowGroups;
            IsFilterFavorite = config.IsFilterFavorite;

            // An id with no matching item leaves the current selection unchanged.
            if (config.SelectedItemId != null)
            {
                var item = Items.FirstOrDefault(d => d.Id == config.SelectedItemId);
                if (item != null)
                {
                    SelectedItem = item;
                }
            }

            // A blank saved search is ignored, so it never clears an existing SearchText.
            if (!config.SearchText.IsNullOrWhiteSpace())
            {
                SearchText = config.SearchText;
            }
        }

        /// <summary>
        /// Ids of favorite and pinned items are collected in Items order.
        /// </summary>
        public GroupedListViewModelConfig Save()
        {
            var result = new GroupedListViewModelConfig
            {
                IsShowGroups = this.IsShowGroups,
                IsFilterFavorite = IsFilterFavorite,
                Favorites = this.Items.Where(d => d.IsFavorite).Select(d => d.Id).ToList(),
                Pinned = this.Items.Where(d => d.IsPinned).Select(d => d.Id).ToList(),
                SearchText = this.SearchText,
            };
            return result;
        }

        public void DoubleClick(IGroupedListItem item)
        {
            item.IsPinned = !item.IsPinned;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            // Only the first call gets past the Interlocked guard. The subclass hook runs while
            // items and the token are still live; then the token is cancelled and its source
            // disposed, the selection subject is disposed, and each item is disposed before Items
            // is cleared.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
            {
                return;
            }
            DisposeOnce();
            _disposeCancel.Cancel();
            _disposeCancel.Dispose();
            _selectedItemChanged.Dispose();
            foreach (var deviceInfoBase in Items)
            {
                deviceInfoBase.Dispose();
            }
            Items.Clear();
        }

        protected virtual void DisposeOnce()
        {

        }
    }
}
