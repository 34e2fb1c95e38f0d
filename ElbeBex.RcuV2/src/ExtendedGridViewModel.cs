/*
 * Abstract Caliburn.Micro conductor for a grid whose rows all stay active at once, exposing
 * columns, a menu of visibility toggles, busy-state properties and profile persistence. Init
 * builds the menu from the current Columns and Items and then runs the subclass's InternalInit.
 * The menu keeps following both collections through subscriptions that stay alive until
 * CloseWindowCancel is cancelled. A sampler created in the constructor calls UpdateRtt, which
 * refreshes every row while the grid is visible. Load and Save read and write the layout under the
 * key given to the constructor, and Dispose cancels the subscriptions and disposes the sampler and
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using ElbeBex.Core.Profiles;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public abstract class ExtendedGridViewModel<TRtt, TCfg> : Conductor<ExtendedGridRow<TRtt, TCfg>>.Collection.AllActive, IWidget
    {
        /// <summary>
        /// Key under which Load reads and Save writes this grid's ExtendedGridProfile.
        /// </summary>
        private readonly string _profileKey;

        private readonly BindableCollection<ExtendedGridColumn> _columns = new BindableCollection<ExtendedGridColumn>();
        /// <summary>
        /// Token source whose token ends every menu subscription made in UpdateMenu; it is
        /// cancelled and disposed in Dispose.
        /// </summary>
        protected readonly CancellationTokenSource CloseWindowCancel = new CancellationTokenSource();
        private readonly BindableCollection<MenuItem> _menu = new BindableCollection<MenuItem>();
        private readonly BindableCollection<MenuItem> _contextMenu = new BindableCollection<MenuItem>();

        /// <summary>
        /// When false, UpdateRtt returns at once even while the grid is visible.
        /// </summary>
        public bool IsUpdateDataEnabled { get; set; } = true;

        private readonly CallbackSampler<Unit> _rttSampler;

        protected abstract Task InternalInit();

        private bool _isVisible;

        public ExtendedGridViewModel(string profileKey)
        {
            _profileKey = profileKey;
            // The sampler is given two intervals and UpdateRtt as its callback.
            _rttSampler = new CallbackSampler<Unit>(TimeSpan.FromMilliseconds(50), TimeSpan.FromSeconds(1), UpdateRtt);
        }

        /// <summary>
        /// Этот метод может нужен для отключения сетевых операций на время щелчка меню
        /// потому что Popup.IsOpen вызывает ожидание завершения записи сетевых операций
        /// а блокировка не позволяет писать 
        /// </summary>
        public void DisabeWidget()
        {
            IsVisible = false;
        }

        public IObservableCollection<MenuItem> Menu => _menu;

        public virtual void ContextMenuOpening()
        {
        }

        /// <summary>
        /// Rebuilds Menu with a column submenu and a row submenu and keeps each in step with its
        /// source collection. Add events append a new item per added element, Remove events remove
        /// an item built for each removed element, and Reset clears the submenu and rebuilds it
        /// from the current collection.
        /// </summary>
        protected virtual void UpdateMenu()
        {
            var columnsMenu = new MenuItem()
            {
                DisplayName = RS.TransmitChannelsGridViewModel_CreateMenu_Params,
            };
            Menu.Clear();
            Menu.Add(columnsMenu);

            columnsMenu.Items.AddRange(Columns.Select(c => new ColumnVisibleMenuItem(c)));

            // Adapts the CollectionChanged event to an observable of its event args. Add, Remove
            // and Reset are filtered from this one source.
            var columns = Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => (o, args) => { h(args); },
                h => Columns.CollectionChanged += h,
                h => Columns.CollectionChanged -= h);
            columns.Where(c => c.Action == NotifyCollectionChangedAction.Add)
                .SelectMany(c => c.NewItems.Cast<ExtendedGridColumn>()).Select(c => new ColumnVisibleMenuItem(c))
                .Subscribe(c => { columnsMenu.Items.Add(c); }, CloseWindowCancel.Token);
            columns.Where(c => c.Action == NotifyCollectionChangedAction.Remove)
                .SelectMany(c => c.OldItems.Cast<ExtendedGridColumn>()).Select(c => new ColumnVisibleMenuItem(c))
                .Subscribe(c => { columnsMenu.Items.Remove(c); }, CloseWindowCancel.Token);
            columns.Where(c => c.Action == NotifyCollectionChangedAction.Reset)
                .Subscribe(_ =>
                {
                    columnsMenu.Items.Clear();
                    columnsMenu.Items.AddRange(Columns.Select(c => new ColumnVisibleMenuItem(c)));
                }, CloseWindowCancel.Token);


            var itemsMenu = new MenuItem()
            {
                DisplayName = RS.TransmitChannelsGridViewModel_CreateMenu_Channels,
            };
            // Each row item reads and writes the row's IsVisible through the two lambdas, so the
            // checkbox reflects the row's current value.
            itemsMenu.Items.AddRange(Items.Select(_ => new CheckableMenuItem(_.DisplayName,
                () => _.IsVisible, v => _.IsVisible = v)));
            Menu.Add(itemsMenu);

            var box = Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => (o, args) => { h(args); },
                h => Items.CollectionChanged += h,
                h => Items.CollectionChanged -= h);
            box.Where(c => c.Action == NotifyCollectionChangedAction.Add)
                .SelectMany(c => c.NewItems.Cast<ExtendedGridRow<TRtt, TCfg>>())
                .Select(_ => new CheckableMenuItem(_.DisplayName, () => _.IsVisible, v => _.IsVisible = v)).Subscribe(
                    c => { itemsMenu.Items.Add(c); }, CloseWindowCancel.Token);
            box.Where(c => c.Action == NotifyCollectionChangedAction.Remove)
                .SelectMany(c => c.OldItems.Cast<ExtendedGridRow<TRtt, TCfg>>())
                .Select(_ => new CheckableMenuItem(_.DisplayName, () => _.IsVisible, v => _.IsVisible = v)).Subscribe(
                    c => { itemsMenu.Items.Remove(c); }, CloseWindowCancel.Token);
            box.Where(c => c.Action == NotifyCollectionChangedAction.Reset)
                .Subscribe(__ =>
                {
                    itemsMenu.Items.Clear();
                    itemsMenu.Items.AddRange(Items.Select(_ => new CheckableMenuItem(_.DisplayName,
                        () => _.IsVisible, v => _.IsVisible = v)));
                }, CloseWindowCancel.Token);
        }

        public IObservableCollection<MenuItem> ContextMenu => _contextMenu;


        /// <summary>
        /// Этот метод может нужен для отключения сетевых операций на время щелчка меню
        /// поскольку Popup.IsOpen вызывает ожидание завершения записи сетевых операций
        /// а блокировка не позволяет писать 
        /// </summary>
        public void HideWidget()
        {
            IsVisible = false;
        }


        public IObservableCollection<ExtendedGridColumn> Columns => _columns;


        /// <summary>
        /// Рассчитан на вызов 1 раз на вкладке или окне, то есть руками ставим 
        /// и сбрасываем статус на вкладке
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="message"></param>
        protected void SetBusy(string caption, string message)
        {
            BusyCaption = caption;
            BusyMessage = message;
            IsBusy = true;
        }

        protected void SetNotBusy()
        {
            // The flag is cleared before the texts are reset to null.
            IsBusy = false;
            BusyCaption = null;
            BusyMessage = null;
        }

        private string _busyMessage;

        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                if (value == _busyMessage) return;
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        private string _busyCaption;

        public string BusyCaption
        {
            get { return _busyCaption; }
            set
            {
                if (value == _busyCaption) return;
                _busyCaption = value;
                NotifyOfPropertyChange(() => BusyCaption);
            }
        }

        private bool _isNotBusy = true;


        /// <summary>
        /// IsNotBusy and IsBusy set each other. The equality guard at the top of each setter stops
        /// the recursion. For example, setting IsBusy to true stores true, sets IsNotBusy to false,
        /// and that setter's call back into IsBusy returns early. Both notifications are raised,
        /// IsNotBusy first.
        /// </summary>
        public bool IsNotBusy
        {
            get { return _isNotBusy; }
            set
            {
                if (value == _isNotBusy) return;
                _isNotBusy = value;
                IsBusy = !_isNotBusy;
                NotifyOfPropertyChange(() => IsNotBusy);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                IsNotBusy = !_isBusy;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }


        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Any exception thrown by UpdateMenu or InternalInit is shown to the user through the
        /// window manager and turned into a false result. IsInit records the outcome either way.
        /// </summary>
        public async Task<bool> Init(CancellationToken cancelToken)
        {
            try
            {
                UpdateMenu();
                // With ConfigureAwait(false), the code after this await, including setting IsInit,
                // may run on a thread-pool thread.
                await InternalInit().ConfigureAwait(false);
                return IsInit = true;

            }
            catch (Exception e)
            {
                IoC.Get<IWindowManager>().ShowError(DisplayName, string.Format(RS.ExtendedGridViewModel_InitException, DisplayName), e);
                return IsInit = false;
            }


        }

        private bool _isHightLighted;

        public bool IsInit { get; private set; }

        public bool IsHighlighted
        {
            get { return _isHightLighted; }
            set
            {
                if (value == _isHightLighted) return;
                _isHightLighted = value;
                NotifyOfPropertyChange(() => IsHighlighted);
            }
        }

        public void GetHighlight()
        {
            IsHighlighted = true;
        }

        public void LostHighlight()
        {
            IsHighlighted = false;
        }

        /// <summary>
        /// Counts completed refresh passes. Passes that return early because the grid is hidden or
        /// updates are disabled do not increase it.
        /// </summary>
        private int _rttReadIncrement;
        private int ConfigUpdateEveryXUpdateRtt = 5;

        /// <summary>
        /// Refreshes rows one at a time, in Items order. On every fifth pass the row's
        /// configuration is refreshed too. With ConfigUpdateEveryXUpdateRtt = 5, passes 0, 5 and 10
        /// run UpdateRtt and UpdateCfg together, and passes 1 to 4 run UpdateRtt only.
        /// </summary>
        private async Task<Unit> UpdateRtt()
        {
            if (!IsVisible || !IsUpdateDataEnabled)
                return Unit.Default;

            foreach (var config in Items)
            {
                // On a configuration pass, both updates for one row run concurrently, and the loop
                // moves to the next row only after both finish.
                if (_rttReadIncrement%ConfigUpdateEveryXUpdateRtt == 0)
                    await Task.WhenAll(config.UpdateRtt(), config.UpdateCfg()).ConfigureAwait(false);
                else
                    await config.UpdateRtt().ConfigureAwait(false);
            }

            Interlocked.Increment(ref _rttReadIncrement);
            return Unit.Default;
        }


        /// <summary>
        /// Returns without changes when the profile has no entry under the key. Only columns and
        /// rows whose Id appears in the stored dictionaries are loaded. Others keep their current
        /// state, and stored entries with no matching Id are ignored.
        /// </summary>
        public virtual void Load(IProfile profile)
        {
            var cfg = profile.Get<ExtendedGridProfile>(_profileKey, null);
            if (cfg == null)
                return;
            // The common section currently restores only IsVisible.
            if (cfg.Common != null)
                Load(cfg.Common);
            if (cfg.Columns != null)
            {
                foreach (var column in Columns)
                {
                    ExtendedGridColumnProfile p;
                    if (cfg.Columns.TryGetValue(column.Id, out p))
                        column.Load(p);
                }
            }
            if (cfg.Rows != null)
            {
                foreach (var row in Items)
                {
                    ExtendedGridRowProfile p;
                    if (cfg.Rows.TryGetValue(row.Id, out p))
                        row.Load(p);
                }
            }
        }

        /// <summary>
        /// Restores the grid-level settings. Column and row settings are applied separately by the
        /// public Load.
        /// </summary>
        protected void Load(ExtendedGridCommonProfile configCommon)
        {
            IsVisible = configCommon.IsVisible;
        }

        /// <summary>
        /// Builds the grid-level part of the profile, which holds only IsVisible.
        /// </summary>
        protected ExtendedGridCommonProfile Save()
        {
            return new ExtendedGridCommonProfile()
            {
                IsVisible = IsVisible,
            };
        }

        public virtual void Save(IProfile profile)
        {

            // Column and row layout is saved together with the visibility, whether or not the
            // grid is visible.
            var result = new ExtendedGridProfile()
                {
                    Common = Save(),
                    Columns = Columns.ToDictionary(c => c.Id, c=>c.Save()),
                    Rows = Items.ToDictionary(c => c.Id, c => c.Save()),
                };

            profile.Set(_profileKey, result);
        }

        public virtual void Dispose()
        {
            // The sampler is disposed first, ahead of the rows its callback reads.
            _rttSampler?.Dispose();
            // Cancelling ends the menu subscriptions tied to the token before the source is disposed.
            CloseWindowCancel.Cancel();
            CloseWindowCancel.Dispose();
            // Rows are disposed last, after the menu subscriptions have been cancelled.
            foreach (var row in Items)
                row.Dispose();
        }
    }
}
