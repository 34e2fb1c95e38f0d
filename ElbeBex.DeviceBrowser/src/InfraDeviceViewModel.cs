/*
 * Node view models for the infrastructure device tree. Each node copies its data from an
 * InfraNodeModel: UpdateInfo turns the link state into the online and downgrade flags and a
 * description. Clicks bubble a SelectedNewItemBubleEvent up to the list, and the list's answer
 * returns as a SelectedNewItemTunnelEvent that each node compares against itself. Search text is
 * pushed down the tree, and each node sets its own Visibility from its match and its children's.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;
using Tormeno.Net.Gears;
using ElbeBex.DeviceBrowser.Properties;
using RS = ElbeBex.DeviceBrowser.Properties.Resources;

namespace ElbeBex.DeviceBrowser
{
    /// <summary>
    /// Carries the chosen device downward so each node can tell whether it is the selected one.
    /// </summary>
    public class SelectedNewItemTunnelEvent
    {
        public SelectedNewItemTunnelEvent(InfraDeviceViewModel device)
        {
            Device = device;
        }

        public InfraDeviceViewModel Device { get; }
    }

    /// <summary>
    /// Carries a clicked device upward to the list, which decides whether to select it.
    /// </summary>
    public class SelectedNewItemBubleEvent
    {
        public SelectedNewItemBubleEvent(InfraDeviceViewModel device)
        {
            Device = device;
        }

        public InfraDeviceViewModel Device { get; }
    }

    public class InfraDeviceViewModel : ConductorAllActiveWithEvents<InfraDeviceViewModel>, IDeviceViewModel, IEventHanlde<SelectedNewItemTunnelEvent>
    {
        private string _description;
        private bool _isOnline;
        private string _virtualPath;
        private bool _isExpanded;
        private bool _isSelected;
        private eLinkState _linkState;
        private bool _isDowngrade;
        private Visibility _visibility;
        private string _searchText;
        private int _virtualPathLength;

        /// <summary>
        /// UpdateInfo already sets VirtualPath, so the assignment after it writes the same value
        /// and raises no notification.
        /// </summary>
        public InfraDeviceViewModel(InfraNodeModel node)
        {
            Icon = new GlyphViewModel();
            Id = node.Id;
            UpdateInfo(node);
            this.VirtualPath = node.VirtualPath;

            // Any child added to Items gets this node as Parent, whoever adds it.
            Items.CollectionChanged += (sender, args) =>
            {
                if (args.NewItems != null && args.NewItems.Count > 0)
                {
                    foreach (var item in args.NewItems.Cast<IChild>())
                        item.Parent = this;
                }
            };
        }

        /// <summary>
        /// Safe to call again on an existing node, since each property setter raises a notification
        /// only on an actual change. An unknown link state throws ArgumentOutOfRangeException, and
        /// the list's add and update handlers catch and log it.
        /// </summary>
        public void UpdateInfo(InfraNodeModel info)
        {
            Info = info.DeviceInfo;
            LinkState = info.LinkState;
            Icon.Update(info.Icon);
            DisplayName = info.DisplayName;
            VirtualPath = info.VirtualPath;
            switch (info.LinkState)
            {
                case eLinkState.Offline:
                    IsOnline = false;
                    // With VirtualPath "A/B" this gives "A/B (" followed by the offline text and
                    // ")"; with an empty path, only the offline text.
                    Description = (VirtualPath == string.Empty) ? Resources.InfraDeviceViewModel_UpdateInfo_Offline : $"{VirtualPath} ({Resources.InfraDeviceViewModel_UpdateInfo_Offline})";
                    IsDowngrade = false;
                    break;
                case eLinkState.Degradation:
                    Description = (VirtualPath == string.Empty) ? RS.InfraDeviceViewModel_UpdateInfo_ConnectionDowngrade : $"{VirtualPath} ({RS.InfraDeviceViewModel_UpdateInfo_ConnectionDowngrade})";
                    IsOnline = true;
                    IsDowngrade = true;
                    break;
                case eLinkState.Online:
                    // A non-blank description from the device wins; otherwise the path is shown
                    // with the no-data text.
                    if (Info?.Description != null && !Info.Description.IsNullOrWhiteSpace())
                    {
                        Description = Info?.Description;
                    }
                    else
                    {
                        Description = (VirtualPath == string.Empty) ? RS.InfraDeviceViewModel_UpdateInfo_HasNoData : $"{VirtualPath} ({RS.InfraDeviceViewModel_UpdateInfo_HasNoData})";
                    }
                    IsOnline = true;
                    IsDowngrade = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsDowngrade
        {
            get { return _isDowngrade; }
            set
            {
                if (value == _isDowngrade) return;
                _isDowngrade = value;
                NotifyOfPropertyChange(() => IsDowngrade);
            }
        }
        public GlyphViewModel Icon { get; }

        public eLinkState LinkState
        {
            get { return _linkState; }
            set
            {
                if (value == _linkState) return;
                _linkState = value;
                NotifyOfPropertyChange(() => LinkState);
            }
        }

        public void Expand()
        {
            IsExpanded = !IsExpanded;
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded)
                    return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        public DeviceInfo Info { get; private set; }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description)
                    return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// Used as the first sort key of the layout tree.
        /// </summary>
        public int VirtualPathLength
        {
            get { return _virtualPathLength; }
            private set
            {
                if (value == _virtualPathLength)
                    return;
                _virtualPathLength = value;
                NotifyOfPropertyChange(() => VirtualPathLength);
            }
        }

        public string VirtualPath
        {
            get { return _virtualPath; }
            private set
            {
                if (value == _virtualPath)
                    return;
                _virtualPath = value;
                // A null path gives int.MaxValue, so such nodes sort after all others in ascending
                // order; "A/B" gives 3.
                VirtualPathLength = _virtualPath?.Length ?? int.MaxValue;
                NotifyOfPropertyChange(() => VirtualPath);
            }
        }

        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                if (value == _isOnline)
                    return;
                _isOnline = value;
                NotifyOfPropertyChange(() => IsOnline);
            }
        }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if(value == _visibility)
                    return;
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        /// <summary>
        /// The node does not select itself. It reports the click up to the list, which then tunnels
        /// the decision back down.
        /// </summary>
        public virtual void Click(MouseButtonEventArgs args)
        {
            Buble(new SelectedNewItemBubleEvent(this));
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public long Id { get; }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (value == _searchText) return;
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
                UpdateSearch(_searchText);
            }
        }

        /// <summary>
        /// Children are handled before this node decides on its own Visibility, so their Visibility
        /// is already current when it is checked.
        /// </summary>
        private void UpdateSearch(string searchText)
        {
            // An empty search shows this node and clears the children's text, which in turn shows
            // them.
            if (searchText.IsNullOrWhiteSpace())
            {
                Visibility = Visibility.Visible;
                foreach (var item in Items)
                {
                    item.SearchText = null;
                }
            }
            else
            {
                // When this node matches, every direct child is forced visible after it has run
                // its own filter. Deeper nodes that do not match can still stay collapsed.
                if (FilterByText(searchText))
                {
                    Visibility = Visibility.Visible;
                    foreach (var item in Items)
                    {
                        item.SearchText = searchText;
                        item.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (var item in Items)
                    {
                        item.SearchText = searchText;
                    }
                    // When this node does not match, it stays visible only if some child is
                    // visible. A leaf has no children, so a non-matching leaf is collapsed.
                    Visibility = Items.Any(a => a.Visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Matches the search as a case-insensitive substring of DisplayName, using the invariant
        /// culture.
        /// </summary>
        protected virtual bool FilterByText(string searchText)
        {
            return DisplayName.Contains(searchText, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Compares the tunnelled device with this node using ==, so only that node ends up
        /// selected.
        /// </summary>
        public virtual void Hanlde(SelectedNewItemTunnelEvent message)
        {
            IsSelected = message.Device == this;
        }
    }

    public class InfraSingleDeviceViewModel : InfraDeviceViewModel
    {
        public InfraSingleDeviceViewModel(InfraNodeModel info) : base(info)
        {
        }

        /// <summary>
        /// Also matches the virtual path and the decimal text of Vid. For example, Vid 1234 matches
        /// the search "23".
        /// </summary>
        protected override bool FilterByText(string searchText)
        {
            return base.FilterByText(searchText) || (VirtualPath?.Contains(searchText, StringComparison.InvariantCultureIgnoreCase) ?? false)
                || (Info?.Vid.ToString().Contains(searchText, StringComparison.InvariantCultureIgnoreCase) ?? false);
        }
    }
}
