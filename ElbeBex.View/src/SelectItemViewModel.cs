namespace ElbeBex.View
{
    using System.Collections.Generic;
    using System.Linq;

    using Caliburn.Micro;

    /// <summary>The select item view model.</summary>
    public class SelectItemViewModel : Screen
    {
        #region Fields

        /// <summary>
        ///     The _model.
        /// </summary>
        private readonly SelectItemModel _model;

        /// <summary>
        ///     The _is checked.
        /// </summary>
        private bool _isChecked;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="SelectItemViewModel" /> class.
        /// </summary>
        /// <param name="model">
        ///     The model.
        /// </param>
        public SelectItemViewModel(SelectItemModel model)
        {
            // The model is kept for the life of the row and backs DisplayName, Description and
            // Model; a null model makes those getters throw.
            this._model = model;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the display name.
        /// </summary>
        public override string DisplayName
        {
            // Reads always come from the model title, so a value assigned through the setter is
            // stored in the base but never read back here.
            get
            {
                return this._model.Title;
            }

            set
            {
                base.DisplayName = value;
            }
        }

        /// <summary>
        ///     Gets the model.
        /// </summary>
        public SelectItemModel Model
        {
            get
            {
                return this._model;
            }
        }

        /// <summary>
        ///     Gets the description.
        /// </summary>
        public string Description
        {
            get
            {
                return this._model.Description;
            }
        }

        /// <summary>
        ///     Gets the group name.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether is checked.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }

            set
            {
                // No equality check, so every assignment raises a change notification even when
                // the value is the same.
                this._isChecked = value;
                this.NotifyOfPropertyChange(() => this.IsChecked);
            }
        }

        #endregion
    }


    /// <summary>
    /// The select many items dialog view model.
    /// </summary>
    public class SelectManyItemsDialogViewModel : SelectItemDialogBase
    {
        #region Public Properties

        /// <summary>
        ///     Gets the selected items.
        /// </summary>
        public IEnumerable<SelectItemModel> SelectedItems { get; private set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     The say cancel.
        /// </summary>
        public override void SayCancel()
        {
            // A cancelled dialog leaves SelectedItems null rather than empty, so callers can tell
            // cancel from an empty selection.
            this.SelectedItems = null;
            this.TryClose(false);
        }

        /// <summary>
        ///     The say ok.
        /// </summary>
        public override void SayOk()
        {
            // ToArray takes a snapshot, so checking boxes after OK does not change the result;
            // with nothing checked this is an empty array, not null.
            this.SelectedItems = this.Items.Where(a => a.IsChecked).Select(a => a.Model).ToArray();
            this.TryClose(true);
        }

        #endregion
    }
}
