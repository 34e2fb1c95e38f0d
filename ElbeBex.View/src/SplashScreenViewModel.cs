namespace ElbeBex.View
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows.Media;

    using Caliburn.Micro;

    using ElbeBex.Core;

    /// <summary>
    ///     The splash screen view model.
    /// </summary>
    [Export(typeof (ISplashScreen))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SplashScreenViewModel : Screen, ISplashScreen
    {
        #region Fields

        /// <summary>
        /// The _app title.
        /// </summary>
        private string _appTitle;

        /// <summary>
        /// The _app sub title.
        /// </summary>
        private string _appSubTitle;

        /// <summary>
        /// The _message.
        /// </summary>
        private string _message;

        /// <summary>
        /// The _icon.
        /// </summary>
        private ImageSource _icon;

        #endregion

        #region Constructors and Destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SplashScreenViewModel"/> class.
		/// </summary>
        public SplashScreenViewModel()
        {
           
        }

        #endregion


		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		public ImageSource Icon
		{
			get
			{
				return this._icon;
			}

			set
			{
				// Setting the same image again raises no notification.
				if (Equals(value, this._icon))
				{
					return;
				}

				this._icon = value;
				this.NotifyOfPropertyChange(() => this.Icon);
			}
		}

        #region Public Properties

        /// <summary>
        ///     Gets the app title.
        /// </summary>
        public string AppTitle
        {
            get
            {
                return this._appTitle;
            }

            set
            {
                if (value == this._appTitle)
                {
                    return;
                }

                this._appTitle = value;
                this.NotifyOfPropertyChange(() => AppTitle);
            }
        }

        /// <summary>
        ///     Gets the app sub title.
        /// </summary>
        public string AppSubTitle
        {
            get
            {
                return this._appSubTitle;
            }

            set
            {
                if (value == this._appSubTitle)
                {
                    return;
                }

                this._appSubTitle = value;
                this.NotifyOfPropertyChange(() => this.AppSubTitle);
            }
        }

        /// <summary>
        /// The message.
        /// </summary>
        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                if (value == this._message)
                {
                    return;
                }

                this._message = value;
                // The caller member name supplies the property name for the notification.
                this.NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The _all right reserved.
        /// </summary>
        private string _allRightReserved;

        /// <summary>
        /// Gets the all right reserved.
        /// </summary>
        public string AllRightReserved
        {
            get
            {
                return this._allRightReserved;
            }

            set
            {
                if (value == this._allRightReserved)
                {
                    return;
                }

                this._allRightReserved = value;
                this.NotifyOfPropertyChange();
            }
        }

	    /// <summary>
		/// The _organization name.
		/// </summary>
		private string _organizationName;

		/// <summary>
		/// Gets the organization name.
		/// </summary>
		public string OrganizationName
		{
			get
			{
				return this._organizationName;
			}

			set
			{
				if (value == this._organizationName)
				{
					return;
				}

				this._organizationName = value;
				this.NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// The _version.
		/// </summary>
		private string _version;

		/// <summary>
		/// Gets the version.
		/// </summary>
		public string Version
		{
			get
			{
				return this._version;
			}

			set
			{
				if (value == this._version)
				{
					return;
				}

				this._version = value;
				this.NotifyOfPropertyChange();
			}
		}

	    /// <summary>
		/// The _is debug mode.
		/// </summary>
		private bool _isDebugMode;

		/// <summary>
		/// Gets or sets a value indicating whether is debug mode.
		/// </summary>
		public bool IsDebugMode
		{
			get
			{
				return this._isDebugMode;
			}

			set
			{
				if (value.Equals(this._isDebugMode))
				{
					return;
				}

				this._isDebugMode = value;
				this.NotifyOfPropertyChange(() => this.IsDebugMode);
			}
		}
	    #endregion
	}
}
