/*
 * A per-request shell screen that hosts the tab, settings and main-menu conductors and keeps the
 * selected tab in a profile. On initialization it finds or creates the default profile and
 * publishes a LoadProfileEvent on the UI thread. The shell is subscribed to its own events, so its
 * handler reads ShellViewModelConfig and reselects the saved tab. On close it publishes a
 * SaveProfileEvent, whose handler writes that config back. Only LoadProfile sets _viewModelConfig,
 * so SelectTab and SaveProfile need a load to have run first.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using CommonKit;
using ElbeBex.Core.Config;
using ElbeBex.Core.Profiles;

namespace ElbeBex.Scripts
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class ShellViewModel : Screen, IHandle<LoadProfileEvent>
		, IHandle<SaveProfileEvent>
	{
		private readonly IProfileStorage _profileStorage;
		private readonly IEventAggregator _eventAggregator;
		private bool _isSettingsOpened;
		private ShellViewModelConfig _viewModelConfig;

		public Conductor<ITabContent>.Collection.OneActive Tabs { get; } = new Conductor<ITabContent>.Collection.OneActive();
		public Conductor<ISettingsContent>.Collection.AllActive Settings { get; } = new Conductor<ISettingsContent>.Collection.AllActive();

		public Conductor<MenuItem>.Collection.AllActive MainMenu { get; } =
			new Conductor<MenuItem>.Collection.AllActive();

		[ImportingConstructor]
		public ShellViewModel(IProfileStorage profileStorage, IEventAggregator eventAggregator)
		{
			_profileStorage = profileStorage;
			_eventAggregator = eventAggregator;
			Tabs.Parent = this;
			Settings.Parent = this;

			// Subscribing here, before OnInitialize publishes anything, lets the shell receive its
			// own load and save events.
			eventAggregator.Subscribe(this);

			DisplayName = "Scripts";
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			LoadDefaultProfile();
		}

		public virtual string IconName { get { return "application"; } }

		protected virtual string LastProfileName
		{
			get { return "profile"; }
		}

		protected virtual string CurrentProfileVersion
		{
			get { return "v1"; }
		}

		public void SelectTab(ITabContent tab)
		{
			if (tab == null) return;

			Tabs.ActivateItem(tab);
			_viewModelConfig.SelectedTab = tab?.Id;
		}

		public void OpenSettings()
		{
			IsSettingsOpened = !IsSettingsOpened;
		}

		public bool IsSettingsOpened
		{
			get { return _isSettingsOpened; }
			set
			{
				if (value == _isSettingsOpened) return;
				_isSettingsOpened = value;
				NotifyOfPropertyChange(() => IsSettingsOpened);
			}
		}

		/// <summary>
		/// Plain deactivation keeps state; only a real close saves the profile.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
			if (close)
			{
				SaveDefaultProfile();
			}
		}

		public void Handle(LoadProfileEvent message)
		{
			LoadProfile(message.Profile);
		}

		private void LoadDefaultProfile()
		{
			var profile = GetDefaultProfile();

			_eventAggregator.PublishOnUIThread(new LoadProfileEvent(profile));
		}

		private IProfile GetDefaultProfile()
		{
			// A profile matches only on both title "profile" and type "v1"; if
			// CurrentProfileVersion is overridden to "v2", an old "v1" profile is skipped and a
			// new one is added.
			return _profileStorage.Profiles.FirstOrDefault(c => c.Info.Title == LastProfileName
				&& c.Info.Type == CurrentProfileVersion)
				?? _profileStorage.Add(LastProfileName, CurrentProfileVersion);
		}

		protected virtual void LoadProfile(IProfile profile)
		{
			_viewModelConfig = profile.Get<ShellViewModelConfig>();

			// A blank saved id leaves the current tab as it is.
			if (!_viewModelConfig.SelectedTab.IsNullOrWhiteSpace())
			{
				var tab = Tabs.Items.FirstOrDefault(c => c.Id == _viewModelConfig.SelectedTab);

				// A saved id with no matching tab, such as one for a tab no longer present, is
				// ignored.
				if (tab == null) return;

				SelectTab(tab);
			}
		}

		private void SaveDefaultProfile()
		{
			var profile = GetDefaultProfile();

			_eventAggregator.PublishOnUIThread(new SaveProfileEvent(profile));
		}

		protected virtual void SaveProfile(IProfile profile)
		{
			// Stores whatever LoadProfile read, updated by every SelectTab since then.
			profile.Set(_viewModelConfig);
		}

		public void Handle(SaveProfileEvent message)
		{
			SaveProfile(message.Profile);
		}
	}

	/// <summary>
	/// Settings persisted per profile for the shell; it holds only the Id of the last selected tab.
	/// </summary>
	public class ShellViewModelConfig
	{
		public string SelectedTab { get; set; }
	}

	public class LoadProfileEvent
	{
		public IProfile Profile { get; }

		public LoadProfileEvent(IProfile profile)
		{
			Profile = profile;
		}
	}

	public class SaveProfileEvent
	{
		public IProfile Profile { get; }

		public SaveProfileEvent(IProfile profile)
		{
			Profile = profile;
		}
	}
}
