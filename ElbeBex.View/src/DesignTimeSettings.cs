namespace ElbeBex.View
{
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Caliburn.Micro;

	using ElbeBex.Core.Extentions;

	/// <summary>
	/// The design time settings.
	/// </summary>
	public static class DesignTimeSettings
	{
		/// <summary>
		/// The sections.
		/// </summary>
		public static List<ISettingsSectionViewModel> Sections;

		/// <summary>
		/// Initializes static members of the <see cref="DesignTimeSettings"/> class.
		/// </summary>
		static DesignTimeSettings()
		{
			// Three sample sections named with a digit suffix so the designer has something to
			// draw; the suffix is a char appended to the resource string.
			Sections = new List<ISettingsSectionViewModel>
			           {
				           new DesignTimeSettingsSectionViewModel { DisplayName = Properties.Resources.View_Settings + '0'},
				           new DesignTimeSettingsSectionViewModel { DisplayName = Properties.Resources.View_Settings + '1'},
				           new DesignTimeSettingsSectionViewModel { DisplayName = Properties.Resources.View_Settings + '2'}
			           };
		}

		/// <summary>
		/// The design time settings section view model.
		/// </summary>
		public class DesignTimeSettingsSectionViewModel : Screen, ISettingsSectionViewModel
		{
			#region Fields

			/// <summary>
			/// The _is avalable.
			/// </summary>
			private bool _isAvalable;

			/// <summary>
			/// Gets the order index.
			/// </summary>
			public int OrderIndex { get; private set; }

			/// <summary>
			/// Gets or sets the id.
			/// </summary>
			public string Id { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether is avalable.
			/// </summary>
			public bool IsAvalable
			{
				get
				{
					return this._isAvalable;
				}

				private set
				{
					// Setting the same value again raises no notification.
					if (value.Equals(this._isAvalable))
					{
						return;
					}

					this._isAvalable = value;
					this.NotifyOfPropertyChange(() => this.IsAvalable);
				}
			}

			#endregion

			#region Public Methods and Operators

			/// <summary>
			/// The save settings.
			/// </summary>
			public Task SaveSettings()
			{
				// Saving in design time does nothing, but still returns a task so the settings
				// window can await it like a real section.
				return Task.Factory.StartNew(() => {});
			}

			#endregion
		}
	}
}
