/*
 * Models one node in a tree of tiles, with position, size, polar values, state, layer and a list
 * of cause details; child tiles are the conductor's Items. Messages bubble up through Parent, and
 * each node that implements the matching handler reacts. Tunneled messages go first to this node,
 * then to every child, then to every cause in Details. Navigation works by layers: a
 * CurrentTileChangedEvent tells each tile it reaches the current layer name, and a tile expands
 * only when it is on that layer and not disabled. A change of State bubbles a
 * TileStateChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Caliburn.Micro;
using ElbeBex.View;
using ElbeBex.Core;

namespace ElbeBex.Diag
{
    public class TileViewModel : Conductor<TileViewModel>.Collection.OneActive
        , IEventHub
        , IEventHanlde<CurrentTileChangedEvent>
        , IEventHanlde<SelectThisTileEvent>
    {
        /// <summary>
        /// Causes added here get this tile as Parent through the CollectionChanged handler, so
        /// their bubbled messages reach this tile.
        /// </summary>
        public IObservableCollection<CauseViewModel> Details { get; } = new BindableCollection<CauseViewModel>();
        private bool _isExpanView;
        private string _layerName;
        private string _currentLayerName;
        private bool _canGoToMe;
        private double _x;
        private double _y;
        private double _w;
        private double _h;
        private double _gridW;
        private double _gridH;
        private bool _selected = true;
        private StateEnum _state;
        private TileStyleViewModel _tileStyle;
        private double _radial;
        private double _phy;
        private string _desc;
        private string _netPath;
        private bool _isDisabled;
        private bool _isSelected;
        private bool _problemCause;
        private bool _lastProblemCause;
        /// <summary>
        /// Protected so derived tiles can read it; starts as Unknown and is updated only in the
        /// State setter.
        /// </summary>
        protected StateEnum _prevState = StateEnum.Unknown;

        public string Id { get; set; }

        public TileViewModel()
        {
            Details.CollectionChanged += Details_CollectionChanged;
        }

        /// <summary>
        /// Add and Replace set Parent on the new items. Remove, Move and Reset leave the Parent of
        /// the old items as it was. Together the listed cases cover every
        /// NotifyCollectionChangedAction value.
        /// </summary>
        private void Details_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var causeViewModel in e.NewItems.Cast<CauseViewModel>())
                    {
                        causeViewModel.Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var causeViewModel in e.NewItems.Cast<CauseViewModel>())
                    {
                        causeViewModel.Parent = this;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Handles the message here when this type has a handler for TMessage, then forwards it to
        /// the parent if that parent is an IEventHub.
        /// </summary>
        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            (Parent as IEventHub)?.Buble(msg);
        }

        /// <summary>
        /// Depth-first, with this node before its descendants: each child runs its own full Tunnel
        /// before the next child, and the causes in Details come after all children.
        /// </summary>
        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            foreach (var tileViewModel in GetChildren())
            {
                tileViewModel.Tunnel(msg);
            }
            foreach (var causeViewModel in Details)
            {
                causeViewModel.Tunnel(msg);
            }
        }

        public TileStyleViewModel TileStyle
        {
            get { return _tileStyle; }
            set
            {
                if (Equals(value, _tileStyle)) return;
                _tileStyle = value;
                NotifyOfPropertyChange(() => TileStyle);
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (value == _selected) return;
                _selected = value;
                NotifyOfPropertyChange(() => Selected);
            }
        }


        /// <summary>
        /// Возвращает всех родителей вверх + себя
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TileViewModel> GetParents()
        {
            // Recursion stops at the first Parent that is not a tile, such as the map screen.
            // Example: C under B under A, with A's parent the map, yields C, B, A.
            yield return this;
            var parent = Parent as TileViewModel;
            if (parent == null)
                yield break;

            foreach (var item in parent.GetParents())
            {
                yield return item;
            }
        }

        public bool ProblemCause
        {
            get => _problemCause;
            set
            {
                if (value == _problemCause) return;
                _problemCause = value;
                NotifyOfPropertyChange(() => ProblemCause);
            }
        }

        public bool LastProblemCause
        {
            get { return _lastProblemCause; }
            set
            {
                if (value == _lastProblemCause) return;
                _lastProblemCause = value;
                NotifyOfPropertyChange(() => LastProblemCause);
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                // The event carries _prevState, which holds the value being replaced.
                if (value == _state) return;
                _prevState = _state;
                _state = value;
                NotifyOfPropertyChange(() => State);
                // Bubbled only after a real change and after the property notification, so
                // listeners already see the new State.
                Buble(new TileStateChangedEvent(this, _prevState));
            }
        }


        /// <summary>
        /// Computed on each read: true when no child is expanded, and also when there are no
        /// children. Nothing in this class raises a change notification for it.
        /// </summary>
        public bool IsVisualChildsEmpty
        {
            get { return Items.All(a => a.IsExpanView == false); }
        }

        public bool CanGoToMe
        {
            get { return _canGoToMe; }
            set
            {
                if (value == _canGoToMe) return;
                _canGoToMe = value;
                NotifyOfPropertyChange(() => CanGoToMe);
            }
        }

        /// <summary>
        /// Marking the mouse event handled stops the routed event from reaching enclosing tile
        /// views. A single click only selects; a second click within the double-click time
        /// navigates.
        /// </summary>
        public void MouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ClickCount == 1)
                Buble(new SelectMeTileEvent(this));
            else
                GoToMe();
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        /// <summary>
        /// Walks up from this tile to the nearest tile with CanGoToMe and navigates there; when
        /// there is none, nothing happens.
        /// </summary>
        public void GotToMyLayer()
        {
            GetParents().FirstOrDefault(a => a.CanGoToMe)?.GoToMe();
        }

        /// <summary>
        /// Selects this tile, then makes its first child the current tile, so the shown layer
        /// becomes that child's layer. A tile with no children is only selected.
        /// </summary>
        public virtual void GoToMe()
        {
            if (!CanGoToMe) return;

            Buble(new SelectMeTileEvent(this));
            if (Items.Any())
                Buble(new GoToTileEvent(Items[0]));
        }

        /// <summary>
        /// message.New must not be null. Example: LayerName "L2", new current layer "L2" and
        /// IsDisabled false give IsExpanView true; changing IsDisabled later does not recompute it
        /// until the next event.
        /// </summary>
        public void Hanlde(CurrentTileChangedEvent message)
        {
            CurrentLayerName = message.New.LayerName;
            IsExpanView = CurrentLayerName == LayerName && !IsDisabled;
        }

        public bool IsExpanView
        {
            get { return _isExpanView; }
            set
            {
                if (value == _isExpanView) return;
                _isExpanView = value;
                NotifyOfPropertyChange(() => IsExpanView);
            }
        }

        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (value == _isDisabled) return;
                _isDisabled = value;
                NotifyOfPropertyChange(() => IsDisabled);
            }
        }

        public string LayerName
        {
            get { return _layerName; }
            set
            {
                if (value == _layerName) return;
                _layerName = value;
                NotifyOfPropertyChange(() => LayerName);
            }
        }

        public string CurrentLayerName
        {
            get { return _currentLayerName; }
            set
            {
                if (value == _currentLayerName) return;
                _currentLayerName = value;
                NotifyOfPropertyChange(() => CurrentLayerName);
            }
        }

        public double X
        {
            get { return _x; }
            set
            {
                if (value.Equals(_x)) return;
                _x = value;
                NotifyOfPropertyChange(() => X);
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                if (value.Equals(_y)) return;
                _y = value;
                NotifyOfPropertyChange(() => Y);
            }
        }

        public double W
        {
            get { return _w; }
            set
            {
                if (value.Equals(_w)) return;
                _w = value;
                NotifyOfPropertyChange(() => W);
            }
        }

        public double H
        {
            get { return _h; }
            set
            {
                if (value.Equals(_h)) return;
                _h = value;
                NotifyOfPropertyChange(() => H);
            }
        }

        public double Phy
        {
            get { return _phy; }
            set
            {
                if (value.Equals(_phy)) return;
                _phy = value;
                NotifyOfPropertyChange(() => Phy);
            }
        }

        public double Radial
        {
            get { return _radial; }
            set
            {
                if (value.Equals(_radial)) return;
                _radial = value;
                NotifyOfPropertyChange(() => Radial);
            }
        }

        public double GridW
        {
            get { return _gridW; }
            set
            {
                if (value.Equals(_gridW)) return;
                _gridW = value;
                NotifyOfPropertyChange(() => GridW);
            }
        }

        public double GridH
        {
            get { return _gridH; }
            set
            {
                if (value.Equals(_gridH)) return;
                _gridH = value;
                NotifyOfPropertyChange(() => GridH);
            }
        }

        public string NetPath
        {
            get { return _netPath; }
            set
            {
                if (value == _netPath) return;
                _netPath = value;
                NotifyOfPropertyChange(() => NetPath);
            }
        }

        public string Desc
        {
            get { return _desc; }
            set
            {
                if (value == _desc) return;
                _desc = value;
                NotifyOfPropertyChange(() => Desc);
            }
        }

        /// <summary>
        /// Compared with ==, so only the tile carried by the event is marked and every other tile
        /// the tunnel reaches is cleared.
        /// </summary>
        public void Hanlde(SelectThisTileEvent message)
        {
            if (message.Tile == this)
                IsSelected = true;
            else
                IsSelected = false;
        }
    }
}
