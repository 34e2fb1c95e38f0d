/*
 * Holds the scheme screen: the tile shown as Current, the selected tile, a breadcrumb trail, a
 * problem list and the poll speed shown to the user. Messages go up through Buble, which runs this
 * object's own handler when it implements one for the message type and then hands the message to
 * an IEventHub parent. They go down through Tunnel, which handles locally and then passes the
 * message into the current tile's subtree and the problem list. Setting Current drives navigation:
 * it tunnels a CurrentTileChangedEvent and rebuilds the breadcrumbs. Current must be set, normally
 * through SetRoot, before a SelectThisTileEvent arrives, because that handler reads
 * Current.LayerName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.View;
using System.ComponentModel.Composition;
using ElbeBex.Core;

namespace ElbeBex.Diag
{
    public class TileMapViewModel : Screen
        , IEventHub
        , IEventHanlde<GoToTileEvent>
        , IEventHanlde<SelectThisTileEvent>
        , ITileContent
        , IEventHanlde<SelectMeTileEvent>
        , IEventHanlde<OnPoolTimerChangedEvent>
    {
        private TileViewModel _current;
        private TileViewModel _selectedTile;

        public ProblemListViewModel Problems { get; } = new ProblemListViewModel();

        private string _iconName;

        private bool _isEnabled = true;

        /// <summary>
        /// Value and display name come from the same position of the two parallel
        /// WellKnownPoolSpeed tables, so they match at start; afterwards they change only through
        /// OnPoolTimerChangedEvent.
        /// </summary>
        private float _currentSpeed = WellKnownPoolSpeed.AvalableItems[0];
        private string _currentSpeedDisplayName = WellKnownPoolSpeed.AvalableItemsNames[0];

        private GridLength _problemsWidth = GridLength.Auto;

        public IObservableCollection<BreadCrumbViewModel> BreadCrumb { get; } = new BindableCollection<BreadCrumbViewModel>();

        /// <summary>
        /// Problems gets this as its Parent here, so anything the problem list bubbles reaches this
        /// screen and then its parent.
        /// </summary>
        public TileMapViewModel()
        {
            IconName = "collage";
            DisplayName = DiagRS.TileMapViewModel_DisplayName_Scheme;
            SetThisAsParentForAllWidgets();
        }

        public void Export()
        {
            // Suggested file name is the breadcrumb names joined by underscores plus a local
            // timestamp, e.g. crumbs "Root" and "Hall" give "Root_Hall " followed by the time; the
            // format uses dashes because colons are not allowed in Windows file names.
            var name = $"{string.Join("_", BreadCrumb.Select(a=>a.DisplayName))} {DateTime.Now:yy-MM-dd HH-mm-ss}";
            var fileName = IoC.Get<IWindowManager>().ShowSaveFileDialog(DiagRS.DataGridTextColumn_Header_Diagnostics, "*.png", DiagRS.TileMapViewModel_Export_Picture___png____png, null, name);
            // A cancelled dialog returns null and nothing is exported.
            if (fileName == null)
                return;

            // Assumes the attached view is a TileMapView; its Viewbox element is rendered to the
            // chosen PNG file.
            var view = (TileMapView)GetView();
            ExportHelper.CreateBitmapFromVisual(view.Viewbox, fileName, 5);
        }

        public void GoToCause(CauseViewModel vm)
        {
            // This class has no handler for GoToCause, ManualRefreshEvent or SpeedUpPoolTimeEvent,
            // so Buble passes each of them straight on to the parent hub.
            Buble(new GoToCause(vm));
        }

        public void ManualRefresh()
        {
            Buble(new ManualRefreshEvent());
        }

        public string CurrentSpeedDisplayName
        {
            get { return _currentSpeedDisplayName; }
            set
            {
                if (value == _currentSpeedDisplayName) return;
                _currentSpeedDisplayName = value;
                NotifyOfPropertyChange(() => CurrentSpeedDisplayName);
            }
        }

        public float CurrentSpeed
        {
            get { return _currentSpeed; }
            set
            {
                if (value.Equals(_currentSpeed)) return;
                _currentSpeed = value;
                NotifyOfPropertyChange(() => CurrentSpeed);
            }
        }

        public void SpeedUp()
        {
            Buble(new SpeedUpPoolTimeEvent());
        }

        /// <summary>
        /// Arrives by tunnel after the parent changes the poll speed; keeps the displayed speed in
        /// step with it.
        /// </summary>
        public void Hanlde(OnPoolTimerChangedEvent message)
        {
            CurrentSpeed = message.NewPoolTime;
            CurrentSpeedDisplayName = message.NewPoolSpeedDisplayName;
        }

        private void SetThisAsParentForAllWidgets()
        {
            Problems.Parent = this;
        }

        public string IconName
        {
            get { return _iconName; }
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }


        /// <summary>
        /// Parent is set before Current so that the root's bubbled messages reach this screen, and
        /// so that GetParents stops at the root when the breadcrumbs are built.
        /// </summary>
        public void SetRoot(TileViewModel root)
        {
            root.Parent = this;
            Current = root;
        }

        /// <summary>
        /// Текущий элемент
        /// </summary>
        public TileViewModel Current
        {
            get { return _current; }
            set
            {
                // The equality check stops the same tile from causing a second tunnel and a
                // breadcrumb rebuild.
                if (Equals(value, _current)) return;
                var prevCurrent = _current;
                _current = value;

                // _current is assigned first, so the event reaches only the subtree under the new
                // Current and the problem list, and those tiles update IsExpanView before Current
                // is announced.
                Tunnel(new CurrentTileChangedEvent(prevCurrent, _current));
                UpdateBreadCrumbs(_current);
                NotifyOfPropertyChange(() => Current);
            }
        }

        public TileViewModel SelectedTile
        {
            get { return _selectedTile; }
            set
            {
                if (Equals(value, _selectedTile)) return;
                _selectedTile = value;
                NotifyOfPropertyChange(() => SelectedTile);
            }
        }

        private void UpdateBreadCrumbs(TileViewModel current)
        {
            // GetParents yields the tile itself first and then its ancestors. Only tiles with
            // CanGoToMe are kept, and the list is reversed so the root comes first. Example: root
            // R (can go) > A (cannot) > current B (can go) gives B, A, R, then B, R, then R, B.
            var parents = current.GetParents();
            BreadCrumb.Clear();
            BreadCrumb.AddRange(parents.Where(a=>a.CanGoToMe).Select(a => new BreadCrumbViewModel(a.GotToMyLayer){DisplayName = a.DisplayName}).Reverse());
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

        public GridLength ProblemsWidth
        {
            get { return _problemsWidth; }
            set
            {
                if (value.Equals(_problemsWidth)) return;
                _problemsWidth = value;
                NotifyOfPropertyChange(() => ProblemsWidth);
            }
        }

        /// <summary>
        /// Only a closing deactivation ties Problems to this screen's deactivation; switching away
        /// leaves it alone.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if(close)
                Problems.DeactivateWith(this);
        }

        /// <summary>
        /// The handler is looked up for the compile-time TMessage, so a message passed as a base
        /// type does not reach a handler written for its derived type.
        /// </summary>
        public void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// Order is this screen first, then the current tile tree, then the problem list.
        /// </summary>
        public void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            Current?.Tunnel(msg);
            Problems?.Tunnel(msg);

        }

        /// <summary>
        /// Raised when a tile's GoToMe bubbles its first child, which becomes the shown tile.
        /// </summary>
        public void Hanlde(GoToTileEvent message)
        {
            Current = message.Tile;
        }

        /// <summary>
        /// When the tile selected from elsewhere lies on another layer, the view moves to that
        /// layer through the tile's nearest ancestor that allows navigation.
        /// </summary>
        public void Hanlde(SelectThisTileEvent message)
        {
            if (Current.LayerName != message.Tile.LayerName)
                message.Tile.GotToMyLayer();
        }

        public void Hanlde(SelectMeTileEvent message)
        {
            SelectedTile = message.Tile;
        }
    }
}
