/*
 * A MEF view model, created fresh for each import, runs one window that diagnoses one device
 * through four child screens: tile map, cause list, diagnostic history and problem history. Init
 * sets the title, builds a menu with one entry per symbol, opens the first symbol and restores the
 * saved filter histories. Open stops the previous diagnostic session, builds a tile tree from the
 * symbol's lens model, starts a new DiagnosticService, then links each cause of each device
 * channel to the tiles that list its Id. When the window closes, the filter histories are saved
 * and the session is stopped. Timer speed changes and manual refreshes are passed on to the
 * running service and its devices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Tormeno.Net.Desc.DSL;
using Symbol = Tormeno.Net.Desc.DSL.Symbol;
using Lens = Tormeno.Net.Desc.DSL.Lens;
using Tormeno.Net.Service.Diag;
using Net.Services;
using NLog;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Diag
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DiagWindowViewModel : TileWindowViewModel
    {
        private readonly IUrbHost _host;
        private readonly IUserSettingsProvider _settings;

        private string _devicePath;
        /// <summary>
        /// These hold the current diagnostic session. Each Open replaces them, and Close stops the
        /// DiagSymbol held here.
        /// </summary>
        private DiagTileViewModel _root;
        private DiagSymbol _diagSymbol;
        private DiagnosticService _diagService;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LoadContentList fills this menu. Picking an entry calls Open with that entry's symbol,
        /// which replaces the running session.
        /// </summary>
        public MenuItem SelectSymbolMenu { get; } = new MenuItem ();

        [ImportingConstructor]
        public DiagWindowViewModel (
            IUrbHost host,
            IUserSettingsProvider settings)
        {
            _host = host;
            _settings = settings;

            // Each child is assigned to its property inside the call, so every property is set
            // before SelectedScreen refers to TileMap.
            ActivateItem(TileMap = new TileMapViewModel());
            ActivateItem(CauseList = new CauseListViewModel());
            ActivateItem(DiagnosticHistory = new DiagnosticHistoryViewModel ());
            ActivateItem(ProblemHistory = new ProblemHistoryViewModel ());

            SelectedScreen = TileMap;
        }

        /// <summary>
        /// The constructor calls this method. Sealing it means no derived class can override it and
        /// run its own code before the derived object is constructed.
        /// </summary>
        public sealed override void ActivateItem(Screen item)
        {
            base.ActivateItem(item);
        }

        public ProblemHistoryViewModel ProblemHistory { get; set; }
        public DiagnosticHistoryViewModel DiagnosticHistory { get; set; }

        public CauseListViewModel CauseList { get; set; }
        public TileMapViewModel TileMap { get; set; }

        public void Init (
            List<KeyValuePair<Symbol.eWellKnownAliases, Symbol.iSymbol>> symbols,
            string path
        )
        {
            try
            {
                // The finally block clears IsBusy on success and on failure.
                IsBusy = true;
                _devicePath = path;
                
                _devicePath = path;

                var deviceMapService = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();
                
                // .Result blocks until the device-map service replies. A null reply falls back to
                // the host map's display name, which can itself be null.
                IReadOnlyList<string> name = deviceMapService.GetDeviceFullName(path).Result;
                
                // Name parts are joined with dots, so ["A","B"] gives "A.B".
                var deviceName = name == null ? _host.GetMap().GetDevice(path)?.DisplayName : string.Join(".", name);
                DisplayName = string.Format(DiagRS.DiagWindowViewModel_DisplayName__0_, deviceName);
                
                LoadContentList(symbols, path);
                // With an empty list, the menu stays empty and nothing is opened, but the saved
                // settings are still loaded.
                if(symbols.Any())
                    Open(symbols.First().Value, path);
                LoadSettings();

                // Menu index 0 is the tile map page, which matches SelectedScreen set in the
                // constructor.
                Execute.OnUIThread(()=>((DiagWindowView)GetView()).HamburgerMenu.SelectedIndex = 0);
            }
            catch (Exception ex)
            {
                // Any failure during Init is shown to the user in an error dialog and does not
                // propagate.
                Caliburn.Micro.IoC.Get<IWindowManager>().ShowError(DiagRS.Diag_Error, DiagRS.Diag_DiagLoadError, ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Settings are saved and the session is stopped only when the window really closes,
            // not when it is merely deactivated.
            if (close)
            {
                SaveSettings();
                Close();
            }
        }

        protected override void InternalPoolTimerChanged (float currentSpeed)
        {
            // Before Open has run _diagService is null and there is nothing to adjust.
            if (_diagService != null)
                _diagService.TimeMultiplier = currentSpeed;
        }

        private void SaveSettings()
        {
            try
            {
                // The filter histories are copied into new lists, so the saved object does not
                // share the live collections.
                var userSetting = new DiagWindowViewModelSettings
                {
                    CauseListFilterHistory = new List<string> (this.CauseList.FilterHistory),
                    HistoryListFilterHistory = new List<string>(this.DiagnosticHistory.FilterHistory)
                };
                
                _settings.SetCurentUserSetting (userSetting, false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error to save window settings");
            }
        }

        private void LoadSettings()
        {
            try
            {
                // A null result means nothing was saved before. Saved entries are appended to
                // whatever the histories already hold.
                var userSetting = _settings.GetCurentUserSetting<DiagWindowViewModelSettings> (false);
                if (userSetting == null)
                    return;
                if (userSetting.CauseListFilterHistory != null)
                {
                    foreach (var item in userSetting.CauseListFilterHistory)
                    {
                        CauseList.FilterHistory.Add(item);
                    }
                }

                if (userSetting.HistoryListFilterHistory != null)
                {
                    foreach (var item in userSetting.HistoryListFilterHistory)
                    {
                        DiagnosticHistory.FilterHistory.Add(item);
                    }
                }

                // With no saved width, the problems column sizes itself automatically.
                TileMap.ProblemsWidth = userSetting.ProblemWidth.HasValue
                    ? new GridLength(userSetting.ProblemWidth.Value)
                    : new GridLength(0, GridUnitType.Auto);
                    
                TileMap.ProblemsWidth = userSetting.ProblemWidth.HasValue
                    ? new GridLength(userSetting.ProblemWidth.Value)
                    : new GridLength(0, GridUnitType.Auto);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error to load window settings");
            }
        }

        public void Open (
            Symbol.iSymbol symbol,
            string devicePath
        )
        {
            // The previous session is stopped and its causes cleared first, so items from two
            // symbols never mix.
            Close ();
            CauseList.CauseItems.Clear();

            IUddbNetService host = _host.IoC.Resolve<IUddbNetService>();

            var model = Lens.Model.fromSymbol (
                symbol,
                null, 
                new LensStyleResolver ());

            model.ExceptionLog.defferedThrow ();

            _diagSymbol = new DiagSymbol (
                host.SymbolLibrary,
                host.DiagLibrary,
                symbol, devicePath);

            _diagService = new DiagnosticService (host.Net, host.DiagLibrary);

            // The service must be started before _diagSymbol.Root is used to build the tile tree
            // on the next line.
            _diagSymbol.start(_diagService);

            _root = new DiagTileViewModel(model.Root, _diagSymbol.Root) { Parent = this, CanGoToMe = true };
            TileMap.SetRoot (_root);

            var nodes = new List<TileViewModel> ();

            // This gathers the root and all of its descendants into nodes, which the cause linking
            // below searches.
            ObserveAll<TileViewModel>(_root, a => a.Items, a => nodes.Add(a) );

            foreach (var item in nodes)
            {
                // Every tile starts in the Unknown state before any device reports.
                Tunnel(new TileStateChangedEvent(item, StateEnum.Unknown)); 
            }

            // Each device is refreshed before its map is read. A device without a map adds no
            // causes.
            foreach (DiagDevice device in DiagSymbol.buildDevicesList (_diagSymbol))
            {
                device.refresh();

                var diagHost = device.Host;
                if (diagHost.Map != null)
                {
                    foreach (var channel in diagHost.Map.Channels)
                    {
                        foreach (var cause in channel.Causes)
                        {
                            var c = new DiagCauseViewModel(device, cause, false);
                            
                            // A cause links to every tile whose Details hold an entry with the
                            // same Id that is not marked as a duplicate. This can be several tiles
                            // or none.
                            var tiles = nodes.FindAll(e =>
                                       e.Details.Any(__ => __.Id == c.Id && !__.IsDublicate));

                            c.Parent = CauseList;
                            CauseList.CauseItems.Add(c);
                            c.IsGenerateHistory = true;
                            c.DependentTiles.AddRange(tiles);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first and pre-order: a root with children A (which has child B) and C visits root,
        /// A, B, C. The recursion depth equals the tree depth.
        /// </summary>
        public void ObserveAll<T>(T root, Func<T, IEnumerable<T>> childSelector, Action<T> action)
        {
            action(root);
            foreach (var child in childSelector(root))
                ObserveAll(child, childSelector, action);
        }

        /// <summary>
        /// Index 0 of the hamburger menu matches the tile map, and index 1 in the GoToCause handler
        /// matches the cause list.
        /// </summary>
        public override void Hanlde (SelectMeTileEvent message)
        {
            base.Hanlde (message);
            SelectedScreen = TileMap;
            Execute.OnUIThread(()=>((DiagWindowView)GetView()).HamburgerMenu.SelectedIndex = 0);
        }

        public override void Hanlde (GoToCause message)
        {
            base.Hanlde (message);
            SelectedScreen = CauseList;
            Execute.OnUIThread(()=>((DiagWindowView)GetView()).HamburgerMenu.SelectedIndex = 1);
        }

        protected override void InternalManualRefresh ()
        {
            foreach (DiagDevice device in DiagSymbol.buildDevicesList (_diagSymbol))
            {
                device.refresh ();
            }
        }

        private void Close ()
        {
            // Does nothing before the first Open, because _diagSymbol is still null.
            _diagSymbol?.stop ();
        }

        private void LoadContentList (
            List<KeyValuePair<Symbol.eWellKnownAliases, Symbol.iSymbol>> symbols,
            string path
        )
        {
            foreach (var item in symbols)
            {
                // Since C# 5 each foreach pass gets a new item variable, so every menu entry's
                // callback opens its own symbol.
                var menuItem = new CallbackMenuItem(item.Key.GetDisplayName( ), () => Open (item.Value, path), true);

                SelectSymbolMenu.Items.Add(menuItem);
            }
        }
    }

    /// <summary>
    /// The settings object is saved and loaded through IUserSettingsProvider by SaveSettings and
    /// LoadSettings.
    /// </summary>
    public class DiagWindowViewModelSettings
    {
        public List<string> CauseListFilterHistory { get; set; }
        public List<string> HistoryListFilterHistory { get; set; }
        public double? ProblemWidth { get; set; }
    }
}
