namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// The base tool link view model.
    /// </summary>
    public abstract class BaseToolLinkViewModel : PropertyChangedBase, IToolLink
    {
        #region Public Methods and Operators

        /// <summary>
        /// The execute.
        /// </summary>
        public abstract void Execute();

        private string _displayName;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }

            set
            {
                // Assigning an equal value raises no change notification; the same rule holds for
                // the other properties here.
                if (value == this._displayName)
                {
                    return;
                }

                this._displayName = value;
                this.NotifyOfPropertyChange(() => this.DisplayName);
            }
        }

        private object _icon;

        /// <summary>
        /// Gets the icon.
        /// </summary>
        public object Icon
        {
            get
            {
                return this._icon;
            }
            
                set
                {
                    if (Equals(value, this._icon))
                    {
                        return;
                    }

                    this._icon = value;
                    this.NotifyOfPropertyChange(() => this.Icon);
                }
        }

        private string _description;

        /// <summary>
        /// Gets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                if (value == this._description)
                {
                    return;
                }

                this._description = value;
                // The caller member name supplies the property name for the notification.
                this.NotifyOfPropertyChange();
            }
        }

        private int _orderNumber;

        /// <summary>
        /// Gets the order number.
        /// </summary>
        public int OrderNumber
        {
            get
            {
                return this._orderNumber;
            }

            set
            {
                if (value == this._orderNumber)
                {
                    return;
                }

                this._orderNumber = value;
                this.NotifyOfPropertyChange();
            }
        }

	    /// <summary>
	    /// The _is avalable.
	    /// </summary>
	    private bool _isAvalable;

	    /// <summary>
		/// Gets or sets a value indicating whether is avalable.
		/// </summary>
		public bool IsAvalable
		{
			get
			{
				return this._isAvalable;
			}

			set
			{
				if (value.Equals(this._isAvalable))
				{
					return;
				}

				this._isAvalable = value;
				this.NotifyOfPropertyChange(() => this.IsAvalable);
			}
		}

		/// <summary>
		/// The _can execute.
		/// </summary>
		private bool _canExecute;

		/// <summary>
		/// Gets or sets a value indicating whether can execute.
		/// </summary>
		public bool CanExecute
		{
			get
			{
				return this._canExecute;
			}

			set
			{
				if (value.Equals(this._canExecute))
				{
					return;
				}

				this._canExecute = value;
				this.NotifyOfPropertyChange(() => this.CanExecute);
			}
		}

		#endregion
	}
}
