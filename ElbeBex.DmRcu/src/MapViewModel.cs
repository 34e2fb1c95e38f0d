/*
 * Hosts the map widget: a root airport tile, the tile currently shown, a breadcrumb trail and a
 * problem list. Events travel in two directions. Buble handles a message here if this class
 * handles that type, then passes it to the parent hub. Tunnel handles it here, then passes it down
 * to the root tile and the problem list. A GoToTileEvent swaps the current tile, rebuilds the
 * breadcrumbs and tunnels a RootTileHasChangedEvent carrying the old and new tiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class MapViewModel:Screen,IEventHub,IWidget,IDisposable,ITileContent,
        IEventHanlde<GoToTileEvent>,
        IEventHanlde<ItemStateChangedEvent>
    {
        private ProblemListViewModel _problems;

        private readonly IObservableCollection<BreadCrumbViewModel> _breadCrumb = new BindableCollection<BreadCrumbViewModel>();

        private TileViewModel _current;

        private TileViewModel _root;
        private GridLength _problemsWidth = GridLength.Auto;

        public IObservableCollection<BreadCrumbViewModel> BreadCrumb
        {
            get { return _breadCrumb; }
        }

        public MapViewModel(IWindowManager windowManager,IAuthService authService,IDmV4 dm, CancellationToken cancel)
        {
            DisplayName = DmsRS.MapViewModel_MapViewModel_State;
            // Application resources are read on the UI thread, so the icon lookup is marshalled
            // there.
            Execute.OnUIThread(() =>
            {
                Icon = Application.Current.Resources["airport"];
            });

            var dmDisplayName = dm.DefaultCluster.DisplayName;

            _root = new AirportViewModel(windowManager,authService,dm,cancel){Parent = this};


            // Current must be set before UpdateBreadCrumbs, which builds the trail from it.
            Current = _root;

            Problems = new ProblemListViewModel(cancel) {Parent = this};

            
            UpdateBreadCrumbs(Current);

            IsEnabled = true;
            IsVisible = true;
        }

        public object Icon { get; set; }

        public bool IsEnabled { get; set; }

        public GridLength ProblemsWidth
        {
            get { return _problemsWidth; }
            set
            {
                if (value.Equals(_problemsWidth)) return;
                _problemsWidth = value;
                NotifyOfPropertyChange(()=>ProblemsWidth);
            }
        }

        public TileViewModel Current
        {
            get { return _current; }
            set
            {
                if (Equals(value, _current)) return;
                _current = value;
                NotifyOfPropertyChange(()=>Current);
            }
        }

        /// <summary>
        /// Rebuilds the trail from scratch: only ancestors that allow navigation get a crumb, each
        /// crumb calls that tile's GoToMe, and the list is reversed from the order GetParents
        /// returns.
        /// </summary>
        private void UpdateBreadCrumbs(TileViewModel current)
        {
            var parents = current.GetParents();
            _breadCrumb.Clear();

            BreadCrumb.AddRange(parents.Where(a => a.CanGoToMe).Select(a =>
                new BreadCrumbViewModel(() => a.GoToMe())
                {
                    DisplayName = a.DisplayName
                }).Reverse());
        }

        public ProblemListViewModel Problems
        {
            get { return _problems; }
            set
            {
                if (Equals(value, _problems)) return;
                _problems = value;
                NotifyOfPropertyChange(()=>Problems);
            }
        }

        public bool IsVisible { get; set; }
        /// <summary>
        /// Initializes the current tile only when it is a widget, then marks this widget
        /// initialized. It returns true whatever the tile's Init returned.
        /// </summary>
        public async Task<bool> Init(CancellationToken cancelToken)
        {
            var widget = Current as IWidget;
            if (widget!=null)
            {
                await widget.Init(cancelToken);    
            }

            IsInit = true;

            return await Task.FromResult(true);
        }

        public bool IsInit { get; set; }

        /// <summary>
        /// The change event is built before Current is replaced so that it captures the previous
        /// tile. Navigating to the tile already shown does nothing.
        /// </summary>
        public void Hanlde(GoToTileEvent message)
        {
            if (Current == message.Tile)return;


            var eLeft = new RootTileHasChangedEvent(Current, message.Tile);

            Current = message.Tile;
            UpdateBreadCrumbs(Current);

            this.Tunnel(eLeft);
            
        }
        /// <summary>
        /// Disposes the tile currently shown, when it is a widget.
        /// </summary>
        public void Dispose()
        {
            (Current as IWidget)?.Dispose();
        }

        /// <summary>
        /// Handles the message here when this class implements a handler for its type, then
        /// forwards it to the parent.
        /// </summary>
        public void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            this.BubleOnlyParent(msg);
        }

        public void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (_root as IEventHub)?.Tunnel(msg);
            (Problems as IEventHub)?.Tunnel(msg);
        }


        protected virtual void BubleOnlyParent<TMessage>(TMessage msg)
        {
            (Parent as IEventHub)?.Buble(msg);
            
        }


        protected void TunnelOnlyChilds<TMessage>(TMessage msg)
        {
            (_root as IEventHub)?.Tunnel(msg);
            (Problems as IEventHub)?.Tunnel(msg);
        }

        /// <summary>
        /// Uses TunnelOnlyChilds rather than Tunnel, because Tunnel would call this same handler
        /// again and recurse without end.
        /// </summary>
        public void Hanlde(ItemStateChangedEvent message)
        {
            TunnelOnlyChilds(message);
        }
    }
}
