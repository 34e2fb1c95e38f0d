namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// ViewModel диалога выбора.
    /// </summary>
    public class SelectItemDialogViewModel : SelectItemDialogBase
    {
        #region Fields

        /// <summary>
        /// Выбранный элемент.
        /// </summary>
        private SelectItemViewModel _selectedItemsModel;

        #endregion

        #region Properties

        /// <summary>
        /// Выбранный элемент.
        /// </summary>
        public SelectItemViewModel SelectedItemModel
        {
            get { return _selectedItemsModel; }
            set
            {
                if (Equals(value, _selectedItemsModel))
                {
                    return;
                }

                _selectedItemsModel = value;
                NotifyOfPropertyChange(() => SelectedItemModel);
            }
        }

        /// <summary>
        /// Выбранная модель.
        /// </summary>
        public SelectItemModel Selected { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Заканчивает с результатом Cancel.
        /// </summary>
        public override void SayCancel()
        {
            // Cancel always resets Selected, so callers see null after a cancelled dialog.
            Selected = null;
            TryClose(false);
        }

        /// <summary>
        /// Заканчивает с результатом Ok.
        /// </summary>
        public override void SayOk()
        {
            // OK without a selection keeps the previous Selected, which is null unless set
            // earlier. The dialog still closes with true, so callers must check Selected.
            if (SelectedItemModel != null)
            {
                Selected = SelectedItemModel.Model;
            }

            // True is passed as the dialog result for OK. SayCancel passes false.
            TryClose(true);
        }

        #endregion
    }
}
