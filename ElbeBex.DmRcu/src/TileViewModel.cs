/*
 * Represents one node of a tile tree: child tiles are kept as the conductor's Items, and the
 * parent is reached through Parent. Each tile holds a state, a layer name, descriptive text and a
 * list of causes linked back to it. It reacts to three messages: a root change sets the current
 * layer and expands the tile when its own layer matches, a selection message marks only the named
 * tile as selected, and a go-to-by-id message navigates when the Id matches. Navigation requests
 * and state changes are raised through Buble.
 */
namespace ElbeBex.DmRcu
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using Caliburn.Micro;
    using ElbeBex.View;
    using ElbeBex.Core;

    public class TileViewModel : ConductorActiveWithEvents<TileViewModel>, IEventHanlde<RootTileHasChangedEvent>,
                                 IEventHanlde<SelectThisTileEvent>, IEventHanlde<GoToTileByIdEvent>
    {
        private bool _isExpanView;
        private string _layerName;
        private string _currentLayerName;
        private bool _canGoToMe;

        private StateEnum _state;
        /// <summary>
        /// Holds the state before the last change; it is passed along with TileStateChangedEvent.
        /// </summary>
        private StateEnum PrevState;

        public IObservableCollection<CauseViewModel> Details { get; } = new BindableCollection<CauseViewModel>();
        private string _desc;
        private string _netPath;
        private bool _isDisabled;
        private bool _isSelected;
        private bool _selected = true;
        private bool _problemCause;
        private bool _lastProblemCause;

        public TileViewModel()
        {
            Details.CollectionChanged += Details_CollectionChanged;
            Id = null;
        }
        public string Id { get; set; }

        /// <summary>
        /// Added and replacing causes get this tile as their Parent. Removed, moved or reset causes
        /// are left untouched, and an unknown action throws.
        /// </summary>
        private void Details_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (CauseViewModel item in e.NewItems)
                    {
                        item.Parent = this;
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (CauseViewModel item in e.NewItems)
                    {
                        item.Parent = this;
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// No view is created for a tile, whatever the context.
        /// </summary>
        public override object GetView(object context = null)
        {
            return null;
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

        public void Click()
        {
            GoToMe();
        }

        /// <summary>
        /// Marks the mouse event as handled so it goes no further, and navigates only when the
        /// click count is not 1, such as on a double click.
        /// </summary>
        public void MouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (e.ClickCount != 1)
            {
                GoToMe();
            }
        }

        /// <summary>
        /// Yields this tile first, then each ancestor as long as the parent is a TileViewModel. For
        /// a leaf under a middle tile under a root, the order is leaf, middle, root. A parent of
        /// any other type ends the walk.
        /// </summary>
        public IEnumerable<TileViewModel> GetParents()
        {
            yield return this;
            var p = this.Parent as TileViewModel;
            if (p == null)
            {
                yield break;
            }

            foreach (var parent in p.GetParents())
            {
                yield return parent;
            }
        }

        public bool ProblemCause
        {
            get { return _problemCause; }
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

        public virtual StateEnum State
        {
            get { return _state; }
            set
            {
                if (value == _state) return;
                PrevState = _state;
                _state = value;
                NotifyOfPropertyChange(() => State);
                // Raised after the property notification and carries the replaced state.
                Buble(new TileStateChangedEvent(this, PrevState));
            }
        }

        /// <summary>
        /// True when no child is expanded, and also when there are no children.
        /// </summary>
        public bool IsVisualChildsEmpty => Items.All(a => !a.IsExpanView);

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

        public void GoToMyLayer()
        {
            // Navigates from the nearest tile that allows it, this tile included; if none does,
            // nothing happens.
            GetParents().FirstOrDefault(a => a.CanGoToMe)?.GoToMe();
        }

        /// <summary>
        /// Does nothing unless CanGoToMe is set; otherwise it raises the select message before the
        /// go-to message.
        /// </summary>
        public virtual void GoToMe()
        {
            if (!CanGoToMe) return;
            Buble(new SelectMeTileEvent(this));
            Buble(new GoToTileEvent(this));
        }

        /// <summary>
        /// Expands the tile only when its layer equals the new root's layer and it is not disabled;
        /// any other tile receiving the message is collapsed. Two null layer names count as equal.
        /// </summary>
        public virtual void Hanlde(RootTileHasChangedEvent message)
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

        public void Hanlde(SelectThisTileEvent message)
        {
            // Each tile receiving the message sets IsSelected to true only if it is the referenced
            // tile, and clears it otherwise.
            IsSelected = message.Tile == this;
        }

        public void Hanlde(GoToTileByIdEvent message)
        {
            // Uses an ordinal string comparison, so a tile with a null Id never matches.
            if (message.Id.Equals(Id))
            {
                GoToMe();
            }
        }
    }
}
