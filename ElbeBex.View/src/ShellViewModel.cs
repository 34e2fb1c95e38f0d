namespace ElbeBex.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using Caliburn.Micro;

    using ElbeBex.Core;

    /// <summary>
    /// The shell view model.
    /// </summary>
    [Export(typeof(IShellView))]
    public class ShellViewModel : Screen, IShellView
    {
        /// <summary>
        /// The _window manager.
        /// </summary>
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// The _user manager.
        /// </summary>
        private readonly IAuthService _userManager;

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShellViewModel" /> class.
        /// </summary>
        /// <param name="windowManager">
        ///     The window manager.
        /// </param>
        /// <param name="userManager">
        ///     The user manager.
        /// </param>
        /// <param name="shellViewModel">
        ///     The shell view model.
        /// </param>
        /// <param name="toolsLink">
        ///     The tools link.
        /// </param>
        [ImportingConstructor]
        public ShellViewModel(
            IWindowManager windowManager,
            IAuthService userManager,
            IShellViewModel shellViewModel,
            [ImportMany] IEnumerable<IToolLink> toolsLink)
        {
            // The content and the tool links are set before the user subscription so they are
            // ready when the first change arrives.
            this.Content = shellViewModel;
            this.ToolLinks = new BindableCollection<IToolLink>();
            // Tool links are listed by OrderNumber; links with the same number keep their import
            // order.
            this.ToolLinks.AddRange(toolsLink.OrderBy(a => a.OrderNumber));

            this._windowManager = windowManager;
            this._userManager = userManager;
            // The subscription is never disposed, so it lasts as long as the auth service holds
            // it.
            this._userManager.OnUserChanged.Subscribe(this.OnUserChanged);
            // Only the name is set here; CanOpenSettings and IsNotGuest stay false until the first
            // user change.
            this.UserLoginName = this._userManager.CurrentUser.DisplayName;
        }

	    /// <summary>
		/// The _can open settings.
		/// </summary>
		private bool _canOpenSettings;

		/// <summary>
		/// Gets or sets a value indicating whether can open settings.
		/// </summary>
		public bool CanOpenSettings
		{
			get
			{
				return this._canOpenSettings;
			}

			set
			{
				if (value.Equals(this._canOpenSettings))
				{
					return;
				}

				this._canOpenSettings = value;
				this.NotifyOfPropertyChange(() => this.CanOpenSettings);
			}
		}
	    #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the content.
        /// </summary>
        public IShellViewModel Content { get; private set; }

        /// <summary>
        ///     Gets the tool links.
        /// </summary>
        public BindableCollection<IToolLink> ToolLinks { get; private set; }

        /// <summary>
        ///     The open settings.
        /// </summary>
        public void OpenSettings()
        {
            // The permission is checked again on each call, so a button left enabled still cannot
            // open settings without the right.
            if (_userManager.Accept(OpenSettingsPermission.ID))
            {
                this._windowManager.ShowSettingsDialog();
            }
        }

        /// <summary>
        /// The open about.
        /// </summary>
        public void OpenAbout()
        {
            var result = this._windowManager.ShowAboutBox();

            // Any other result from the about box does nothing.
            switch (result)
            {
                case AboutBoxResult.OpenConsole:
                    WindowsManagerExtentions.OpenConsole(true);
                    break;
                case AboutBoxResult.OpenLog:
                    this.OpenLog();
                    break;
            }
        }

	    /// <summary>
	    /// The open log.
	    /// </summary>
	    private void OpenLog()
	    {
		    try
		    {
			    var executionPath = AppDomain.CurrentDomain.BaseDirectory;
			    // Falls back to the application folder when there is no logs folder beside it.
			    var logs = Path.Combine(executionPath, "logs");
			    if (!Directory.Exists(logs))
			    {
				    logs = executionPath;
			    }

			    Process.Start("explorer.exe", logs);
		    }
		    catch (Exception)
		    {
				// Any failure to start the explorer shows one generic error; the exception itself
				// is dropped.
				this._windowManager.ShowError(Properties.Resources.ShellViewModel_OpenLog_Caption, Properties.Resources.ShellViewModel_OpenLog_Error);
		    }
	    }

		/// <summary>
		/// The _is not guest.
		/// </summary>
		private bool _isNotGuest;

		/// <summary>
		/// Gets or sets a value indicating whether is not guest.
		/// </summary>
		public bool IsNotGuest
		{
			get
			{
				return this._isNotGuest;
			}

			set
			{
				if (value.Equals(this._isNotGuest))
				{
					return;
				}

				this._isNotGuest = value;
				this.NotifyOfPropertyChange(() => this.IsNotGuest);
			}
		}
	    /// <summary>
	    /// Выход пользователя
	    /// </summary>
	    public void Logout()
		{
            this._userManager.Logout();
        }

		/// <summary>
		/// The open login.
		/// </summary>
		public void OpenLogin()
		{
			this._windowManager.OpenLoginDialog();
		}

        #endregion

        #region Methods

	    /// <summary>
	    /// The on user changed.
	    /// </summary>
	    /// <param name="user">
	    /// The user.
	    /// </param>
	    private void OnUserChanged(UserInfo user)
        {
			// Recomputed on every user change so the settings command follows the current user's
			// rights.
			this.CanOpenSettings = this._userManager.Accept(OpenSettingsPermission.ID);
            this.UserLoginName = user.DisplayName;
			// Only the exact lower-case user name "guest" counts as a guest.
			this.IsNotGuest = user.UserName != "guest";
        }

        private string _userLoginName;

        /// <summary>
        /// Gets or sets the user login name.
        /// </summary>
        public string UserLoginName
        {
            get
            {
                return this._userLoginName;
            }

            set
            {
                if (value == this._userLoginName)
                {
                    return;
                }

                this._userLoginName = value;
                this.NotifyOfPropertyChange(() => UserLoginName);
            }
        }

	    /// <summary>
	    /// The execute link.
	    /// </summary>
	    /// <param name="toolLink">
	    /// The tool link.
	    /// </param>
	    public void ExecuteLink(IToolLink toolLink)
	    {
		    // The tools menu closes even when no link was given.
		    this.IsToolsOpened = false;
		    if (toolLink == null)
		    {
			    return;
		    }

		    toolLink.Execute();
	    }

        /// <summary>
		/// The open tools.
		/// </summary>
		public void OpenTools()
		{
			// Each call flips the menu, so one button both opens and closes it.
			this.IsToolsOpened = !this.IsToolsOpened;
		}

		/// <summary>
		/// The _is tools opened.
		/// </summary>
		private bool _isToolsOpened;

		/// <summary>
		/// Gets or sets a value indicating whether is tools opened.
		/// </summary>
		public bool IsToolsOpened
		{
			get
			{
				return this._isToolsOpened;
			}

			set
			{
				if (value.Equals(this._isToolsOpened))
				{
					return;
				}

				this._isToolsOpened = value;
				this.NotifyOfPropertyChange(() => this.IsToolsOpened);
			}
		}
	    #endregion
    }
}
