namespace ElbeBex.View
{
    using Caliburn.Micro;

    /// <summary>
    /// Базовый класс диалога выбора.
    /// </summary>
    public abstract class SelectItemDialogBase : Conductor<SelectItemViewModel>.Collection.AllActive
    {
        #region Fields

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        private string _message;

        /// <summary>
        /// Текст кнопки отмена.
        /// </summary>
        private string _cancelButtonText;

        /// <summary>
        /// Текст кнопки ОК.
        /// </summary>
        private string _okButtonText;

        #endregion

        #region Propeties

        /// <summary>
        /// Сообщение.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                // Unlike the button texts, Message raises change notification even when the same
                // value is set again.
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        /// <summary>
        /// Текст кнопки отмена.
        /// </summary>
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                // Setting the same text again is ignored and raises no notification.
                if (value == _cancelButtonText)
                {
                    return;
                }

                _cancelButtonText = value;
                NotifyOfPropertyChange(() => CancelButtonText);
            }
        }

        /// <summary>
        /// Текст кнопки ОК.
        /// </summary>
        public string OkButtonText
        {
            get { return _okButtonText; }
            set
            {
                if (value == _okButtonText)
                {
                    return;
                }

                _okButtonText = value;
                NotifyOfPropertyChange(() => OkButtonText);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Заканчивает с результатом Cancel.
        /// </summary>
        public abstract void SayCancel();

        /// <summary>
        /// Заканчивает с результатом Ok.
        /// </summary>
        public abstract void SayOk();

        #endregion
    }
}
