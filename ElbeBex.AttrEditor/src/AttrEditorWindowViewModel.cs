/*
 * View model for one attribute editor window. Init fills BrowsedItems with a property or method
 * entry for each member of each interface the device implements, grouped by interface title,
 * sorted by short name and filtered through FilterText. It also marks favorites and reopens the
 * tabs left open last time, using per-user settings keyed by the device Vid. Selecting an entry
 * opens it as a tab in EditedItems, which replaces the last tab if that one is not pinned. Closing
 * the window stops every entry's refresh timer, disposes the entries and writes favorites and open
 * tabs back under the same Vid.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Windows.Data;
using static ElbeBex.AttrEditor.RS;


namespace ElbeBex.AttrEditor
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class AttrEditorWindowViewModel : BaseWindowViewModel, IEventable
	{
		/// <summary>
		/// Set only by the importing constructor. The parameterless constructor leaves it null.
		/// </summary>
		private readonly IUserSettingsProvider _settings;
		private bool _isNotBusy = true;
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private AttrElementBase _selectedItem;
		private string _subjectSubText;
		private string _filterText;
		/// <summary>
		/// Vid of the device loaded by Init. It is the key for reading and for saving this window's
		/// settings, and it stays 0 until Init runs.
		/// </summary>
		private int _devVid;
		private bool _hasFavorites;
		private bool _isBusy;
		private IInfraDeviceMapService _infra;

		private const int OverideTitleByNameNestingLevel = 2;

		/// <summary>
		/// Constructor for the designer. It sets up grouping and a sample entry, but leaves the
		/// settings, broker and device map service unset.
		/// </summary>
		public AttrEditorWindowViewModel() : base(IoC.Get<IWindowManager>())
		{
			BrowsedItems = new BindableCollection<AttrElementBase>();
			EditedItems = new BindableCollection<AttrElementBase>();
			Favorites = new BindableCollection<AttrElementBase>();

			var view = CollectionViewSource.GetDefaultView(BrowsedItems);
			view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
			// в дизайнере показываем заглушку
			if (Execute.InDesignMode)
			{
				BrowsedItems.Add(new AttrPropertyViewModel() { DisplayName = "AAA" });
			}
		}

		[ImportingConstructor]
		public AttrEditorWindowViewModel(IWindowManager windowManager, IUserSettingsProvider settings) : base(windowManager)
		{
			_settings = settings;
			BrowsedItems = new BindableCollection<AttrElementBase>();
			EditedItems = new BindableCollection<AttrElementBase>();
			// The parent getter returns null, so this view model is the root of the event tree,
			// and its children are the browsed entries.
			Broker = new DefaultEventBroker(() => null, () => BrowsedItems);
			Favorites = new BindableCollection<AttrElementBase>();
			_infra = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();

			// manage favorites

			Favorites.CollectionChanged += (s, a) => { HasFavorites = Favorites.Count != 0; };


			var view = CollectionViewSource.GetDefaultView(BrowsedItems);
			view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
			view.SortDescriptions.Add(new SortDescription("ShortDisplayName", ListSortDirection.Ascending));

			System.Reactive.Linq.Observable
				.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
					a => BrowsedItems.CollectionChanged += a,
					a => BrowsedItems.CollectionChanged -= a)
				.Subscribe();
			DisplayName = AttrEditorWindowViewModel_AttrEditorWindowViewModel_DisplayName;
		}

		public string FilterText
		{
			get { return _filterText; }
			set
			{
				if (value == _filterText) return;
				_filterText = value;
				// The lambda reads the field at call time, so each filter pass uses the latest
				// text. Assigning Filter makes the view re-run it over every entry, and each entry
				// decides visibility through its own Filter override.
				CollectionViewSource.GetDefaultView(BrowsedItems).Filter = (obj) => ((AttrElementBase)obj).Filter(_filterText);
				NotifyOfPropertyChange(() => FilterText);
			}
		}

		/// <summary>
		/// Checking first keeps each entry in Favorites at most once, even if Init and the user
		/// both add it.
		/// </summary>
		public void AddToFavorite(AttrElementBase item)
		{
			if (Favorites.Contains(item))
			{
				return;
			}

			Favorites.Add(item);
		}

		public void RemoveFromFavorite(AttrElementBase item)
		{
			Favorites.Remove(item);
		}


		public string SubjectSubText
		{
			get { return _subjectSubText; }
			set
			{
				if (value == _subjectSubText) return;
				_subjectSubText = value;
				NotifyOfPropertyChange(() => SubjectSubText);
			}
		}

		/// <summary>
		/// Work runs in a fixed order: clear both lists, resolve the device name, read the
		/// settings, build the entries for each interface, and then restore the tabs. The tabs must
		/// come last because they are looked up among the finished BrowsedItems.
		/// </summary>
		public async void Init(DeviceInfo info)
		{
			try
			{
				IsBusy = true;
				BrowsedItems.Clear();
				EditedItems.Clear();

				SubjectText = info.DisplayName;
				SubjectSubText = await UrbNetServiceHelper.GetDeviceFullName(UrbNetService.Instance, info.VirtualPath);
				SubjectText = AttrEditorWindowViewModel_AttrEditorWindowViewModel_DisplayName;
				DisplayName = $"{AttrEditorWindowViewModel_AttrEditorWindowViewModel_DisplayName}: {SubjectSubText} [{info.VirtualPath}]";

				// Load favorite properties
				var settings = _settings.GetAllUserSetting<AttrEditorSettings>();

				HashSet<string> favMethods = new HashSet<string>();
				HashSet<string> favProprs = new HashSet<string>();
				List<EditedMethods> edited = new List<EditedMethods>();
				_devVid = info.Vid;
				// When there is no stored entry for this Vid, the empty sets and list above are
				// used, so nothing is marked or reopened.
				if (settings != null && settings.ContainsKey(info.Vid))
				{
					favMethods = settings[info.Vid].FavMethods;
					favProprs = settings[info.Vid].FavProps;
					// A stored entry may lack EditedLastTime, so null becomes an empty list.
					edited = settings[info.Vid].EditedLastTime ?? new List<EditedMethods>();
				}

				foreach (var ifc in info.ImplementIfc)
				{
					var urb = UrbNetHelper.GetUrb(UrbNetService.Instance);
					// Each interface gets its own object, and it must be initialised before its
					// Properties and Methods are read.
					await urb.Init(info.VirtualPath, ifc);

					foreach (var prop in urb.Properties)
					{
						var p = new AttrPropertyViewModel(this, urb.Property(prop)) { GroupName = urb.Title };
						BrowsedItems.Add(p);

						if (favProprs.Contains(prop))
						{
							AddToFavorite(p);
						}
					}
					foreach (var method in urb.Methods)
					{
						var m = new AttrMethodViewModel(this, urb.Method(method), OverideTitleByNameNestingLevel)
						{ GroupName =  urb.Title};
						BrowsedItems.Add(m);

						if (favMethods.Contains(method))
						{
							AddToFavorite(m);
						}
					}
				}

				// Tabs are restored in their saved order. For example, entries with Order 2, 0 and
				// 1 are handled as 0, 1, 2. Each one goes through SelectedItem, which appends it
				// as an unpinned tab. Pinning it straight away stops the next restored entry from
				// closing it, so all saved tabs reopen.
				foreach (var editedElements in edited.OrderBy(a=>a.Order))
				{
					// Both name and type must match, so a property and a method with the same name
					// are kept apart. Saved names with no matching entry are skipped.
					var el = BrowsedItems.FirstOrDefault(a => a.Name == editedElements.Name && a.ElementType == editedElements.Type);
					if (el != null)
					{
						SelectedItem = el;
						el.IsPined = true; 
					}
				}
			}
			catch (Exception ex)
			{
				// The error is logged and shown to the user. IsBusy is cleared in finally on both
				// paths.
				_logger.Error(ex, $"Init RCUv2 driver error:{ex.Message}");
				IoC.Get<IWindowManager>().ShowError(AttrEditorWindowViewModel_Init_Error, AttrEditorWindowViewModel_Init_AttrEditor_Load_Error, ex);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Keeps IsNotBusy as its opposite, so views can bind to either flag. IsNotBusy starts true
		/// to match IsBusy starting false.
		/// </summary>
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				if (value == _isBusy) return;
				_isBusy = value;
				IsNotBusy = !value;
				NotifyOfPropertyChange(() => IsBusy);
			}
		}

		public bool IsNotBusy
		{
			get { return _isNotBusy; }
			set
			{
				if (value == _isNotBusy) return;
				_isNotBusy = value;
				NotifyOfPropertyChange(() => IsNotBusy);
			}
		}
		public BindableCollection<AttrElementBase> Favorites { get; set; }

		public BindableCollection<AttrElementBase> BrowsedItems { get; set; }

		/// <summary>
		/// Cleanup runs only on a real close, not on plain deactivation. Settings are saved after
		/// disposal, which still works because Favorites and EditedItems keep their contents.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			if (close)
			{
				foreach (var item in BrowsedItems)
				{
					item.DisableRefresh();
					item.Dispose();
				}
				SaveViewSettings();
			}
			base.OnDeactivate(close);
		}

		/// <summary>
		/// Kept equal to "Favorites is not empty" by the CollectionChanged handler attached in the
		/// importing constructor.
		/// </summary>
		public bool HasFavorites
		{
			get { return _hasFavorites; }
			set
			{
				if (value.Equals(_hasFavorites)) return;
				_hasFavorites = value;
				NotifyOfPropertyChange(() => HasFavorites);
			}
		}

		/// <summary>
		/// The whole settings dictionary is read, only this Vid's entry is rebuilt, and the
		/// dictionary is written back, so other devices' entries stay as they were. Favorites are
		/// split by runtime type into properties and methods. Each open tab's position becomes its
		/// Order: tabs [A, B] are stored as A=0, B=1. A failure is shown to the user and not
		/// thrown.
		/// </summary>
		private void SaveViewSettings()
		{
			try
			{
				// save changed props/methods to windows settings
				var settingsStore = _settings.GetAllUserSetting<AttrEditorSettings>() ?? new AttrEditorSettings();

				// Removing first lets the Add below replace an existing key, which Dictionary.Add
				// alone would reject.
				settingsStore.Remove(_devVid);

				AttrEditorElementSettings fav = new AttrEditorElementSettings
				{
					FavMethods = new HashSet<string>(),
					FavProps = new HashSet<string>()
				};

				settingsStore.Add(_devVid, fav);

				foreach (var prop in Favorites.Select(a => a as AttrPropertyViewModel).Where(a => a != null))
				{
					fav.FavProps.Add(prop.Name);
				}

				foreach (var method in Favorites.Select(a => a as AttrMethodViewModel).Where(a => a != null))
				{
					fav.FavMethods.Add(method.Name);
				}

				fav.EditedLastTime = new List<EditedMethods>();
				int order = 0;
				foreach (var e in EditedItems)
				{
					fav.EditedLastTime.Add(new EditedMethods { Name = e.Name, Order = order++, Type = e.ElementType });
				}

				_settings.SetAllUserSetting(settingsStore);
			}
			catch (Exception ex)
			{
				IoC.Get<IWindowManager>().ShowError(AttrEditorWindowViewModel_SaveViewSettings_Save_Error, AttrEditorWindowViewModel_SaveViewSettings_Window_Settings_not_saving, ex);
			}
		}


		/// <summary>
		/// Setting the same value does nothing, and null only clears the selection. An entry that
		/// is already a tab stays where it is. Otherwise, an unpinned last tab is closed first. For
		/// example, with tabs [A pinned, B unpinned], selecting C closes B and gives [A, C]; if B
		/// has changes and the user declines, B stays and C is added after it. A new tab starts
		/// unpinned. A property is read at once, and a method's previous result is cleared.
		/// </summary>
		public AttrElementBase SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (Equals(value, _selectedItem)) return;
				_selectedItem = value;
				NotifyOfPropertyChange(() => SelectedItem);
				if (_selectedItem != null)
				{
					// если выбранный драйвер уже на панели редактирования, то ничего не делаем
					if (EditedItems.Contains(_selectedItem))
					{
						return;
					}
					// если есть незакрепленные окна, то закрываем последне открытое
					if (EditedItems.Count > 0 && !EditedItems[EditedItems.Count - 1].IsPined)
					{
						CloseItem(EditedItems[EditedItems.Count - 1]);
					}

					EditedItems.Add(_selectedItem);
					_selectedItem.IsPined = false;
					// сразу обновляем запись
					if (_selectedItem is AttrPropertyViewModel)
					{
						_selectedItem.Update();
					}
					if (_selectedItem is AttrMethodViewModel)
					{
						((AttrMethodViewModel)_selectedItem).ClearResult();
					}
				}
			}
		}
 
		public BindableCollection<AttrElementBase> EditedItems { get; set; }

		/// <summary>
		/// брокер, в котором провалидированны все свойства во всех вкладках
		/// </summary>
		public IEventBroker Broker { get; private set; }

		/// <summary>
		/// An entry with unsaved changes closes only after the user confirms, and declining leaves
		/// everything unchanged. Closing also clears the selection if it pointed here and stops the
		/// entry's refresh timer.
		/// </summary>
		public void CloseItem(AttrElementBase prop)
		{
			if (prop.HasChanges)
			{
				if (!IoC.Get<IWindowManager>().AskUserYesNo(AttrEditorWindowViewModel_CloseItem_Caption, string.Format(AttrEditorWindowViewModel_CloseItem_Message, prop.DisplayName), MessageBoxIconType.Warning))
				{
					return;
				}
			}

			EditedItems.Remove(prop);
			if (SelectedItem == prop)
			{
				SelectedItem = null;
			}
			prop.DisableRefresh();
		}
	}
}
