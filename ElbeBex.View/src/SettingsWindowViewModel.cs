namespace ElbeBex.View
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Caliburn.Micro;

    using NLog;

    using ElbeBex.Core.Extentions;

    /// <summary>
    /// Окно настроек.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SettingsWindowViewModel : Conductor<ISettingsSectionViewModel>.Collection.OneActive
    {
        // ReSharper disable once AssignNullToNotNullAttribute
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Kept only to show save errors from CanClose.
        /// </summary>
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// The _selected item.
        /// </summary>
        private ISettingsSectionViewModel _selectedItem;

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsWindowViewModel" /> class.
        /// </summary>
        /// <param name="settings">
        ///     The settings.
        /// </param>
        /// <param name="windowManager">
        ///     The window manager.
        /// </param>
        [ImportingConstructor]
        public SettingsWindowViewModel([ImportMany] IEnumerable<ISettingsSectionViewModel> settings, IWindowManager windowManager)
        {
            this._windowManager = windowManager;
            // Sections are shown in OrderIndex order; equal indexes keep their import order
            // because OrderBy is stable.
            this.Items.AddRange(settings.OrderBy(a => a.OrderIndex));

            this.DisplayName = Properties.Resources.SettingsWindowViewModel_SettingsWindowViewModel_Application_Settings;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The say back.
        /// </summary>
        public void SayBack()
        {
            this.TryClose(true);
        }

        /// <summary>
        ///     The on view loaded.
        /// </summary>
        /// <param name="view">
        ///     The view.
        /// </param>
        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Only picks the first section when nothing was chosen before, so a selection made
            // before the view loaded is kept; with no sections it stays null.
            if (this.SelectedItem == null)
            {
                this.SelectedItem = this.Items.FirstOrDefault();
            }
        }

	    /// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		public ISettingsSectionViewModel SelectedItem
		{
			get
			{
				return this._selectedItem;
			}

			set
			{
				// Skips notifying when the same section is set again.
				if (Equals(value, this._selectedItem))
				{
					return;
				}

				this._selectedItem = value;
				this.NotifyOfPropertyChange(() => this.SelectedItem);
			}
		}

	    /// <summary>
	    /// The can close.
	    /// </summary>
	    /// <param name="callback">
	    /// The callback.
	    /// </param>
	    public override async void CanClose(Action<bool> callback)
	    {
			// Every section is saved on close, one after another; the copy keeps the loop from
			// breaking if Items changes during an await.
			foreach (var item in this.Items.ToArray())
			{
				try
				{
					await item.SaveSettings();
				}
				catch (Exception ex)
				{
					// A failing section is logged and shown, then the loop goes on with the next
					// one, so one error never stops the others from saving.
					this._logger.Error(ex, Properties.Resources.SettingsWindowViewModel_CanClose_Save_Section_Settings_Error__0_.FormatWith(item.DisplayName));
					this._windowManager.ShowError(
						Properties.Resources.SettingsWindowViewModel_SaveSettings_ErrorCaption,
						Properties.Resources.SettingsWindowViewModel_SaveSettings_ErrorMessage.FormatWith(item.DisplayName),
						ex);
				}
			}

		    // Called only after all saves finish, and the window is then allowed to close even if
		    // some saves failed.
		    base.CanClose(callback);
	    }
	    #endregion
    }
}
