using ElbeBex.UrbNet;

namespace ElbeBex.View
{
    using System;
    using System.Collections.Generic;

    using Caliburn.Micro;

    using NLog;

    // The drivers' own IAsyncDisposable, not System's: the alias wins over the System import above.
    using IAsyncDisposable = ElbeBex.UrbNet.IAsyncDisposable;

    /// <summary>
    ///     The base window view model.
    /// </summary>
    public class BaseWindowViewModel : Screen, IDisposable
    {
        #region Fields

        /// <summary>
        ///     The handlers.
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected readonly List<IDisposable> Handlers = new List<IDisposable>();

        /// <summary>
        ///     The async handlers.
        /// </summary>
        protected readonly List<IAsyncDisposable> AsyncHandlers = new List<IAsyncDisposable>(); 

        /// <summary>
        ///     The window manager.
        /// </summary>
        protected readonly IWindowManager WindowManager;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="BaseWindowViewModel" /> class.
        /// </summary>
        /// <param name="windowManager">
        ///     The window manager.
        /// </param>
        protected BaseWindowViewModel(IWindowManager windowManager)
            : base()
        {
            // IsProcessing starts true and is cleared when the view loads, so the busy state
            // covers the time until the window is shown.
            this.WindowManager = windowManager;
            this.IsProcessing = true;
        }

        #endregion

        #region Protected Properties

		/// <summary>
		/// The is processing.
		/// </summary>
		private bool _isProcessing;

		/// <summary>
		/// Состояние страницы
		/// </summary>
		public bool IsProcessing
		{
			get
			{
				return this._isProcessing;
			}

			set
			{
				if (value.Equals(this._isProcessing))
				{
					return;
				}

				this._isProcessing = value;
				this.NotifyOfPropertyChange(() => this.IsProcessing);
			}
		}

		/// <summary>
		/// The _is error state.
		/// </summary>
		private bool _isErrorState;

		/// <summary>
		/// Признак ошибки
		/// </summary>
		public bool IsErrorState
		{
			get
			{
				return this._isErrorState;
			}

			set
			{
				if (value.Equals(this._isErrorState))
				{
					return;
				}

				this._isErrorState = value;
				this.NotifyOfPropertyChange(() => this.IsErrorState);
			}
		}

		/// <summary>
		/// Запускает процесс
		/// </summary>
		/// <param name="message">
		/// Сообщение процесса
		/// </param>
		protected void StartProcess(string message)
		{
			// Starting a process clears any earlier error state.
			this.IsProcessing = true;
			this.StateMessage = message;
			this.IsErrorState = false;
		}

		/// <summary>
		/// The _state message.
		/// </summary>
		private string _stateMessage;

		/// <summary>
		/// Текст сообщения процесса
		/// </summary>
		public string StateMessage
		{
			get
			{
				return this._stateMessage;
			}

			set
			{
				if (value == this._stateMessage)
				{
					return;
				}

				this._stateMessage = value;
				this.NotifyOfPropertyChange(() => this.StateMessage);
			}
		}

		/// <summary>
		/// Прекращает процесс
		/// </summary>
		/// <param name="message">
		/// Сообщение процесса
		/// </param>
		/// <param name="isError">
		/// Завершено с ошибкой
		/// </param>
		protected void StopProcess(string message, bool isError)
		{
		    // The message argument is not shown; the state message is always cleared on stop.
		    this.IsProcessing = false;
			this.StateMessage = null;
			this.IsErrorState = isError;
			
		}
		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The open shell.
		/// </summary>
		public void OpenShell()
        {
            // Returns to the shell first, then closes this window.
            this.WindowManager.BackToShell();
            this.TryClose();
        }

        #endregion

        #region IDisposable members

        /// <summary>
        ///     The dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposes every registered handler; the lists are not cleared, so a second call
            // disposes them again.
            foreach (var handler in this.Handlers)
            {
                handler.Dispose();
            }

			foreach (var asyncHandler in this.AsyncHandlers)
			{
				// The returned value is not awaited, so Dispose returns before async handlers
				// finish.
				asyncHandler.DisposeAsync();
			}
        }

        #endregion

		#region Protected Methods

        /// <summary>The on deactivate.</summary>
        /// <param name="close">The close.</param>
        protected override void OnDeactivate(bool close)
        {
            // Handlers are released only on a real close, not when the window is merely
            // deactivated.
            if (close)
            {
                this.Dispose();
            }

            base.OnDeactivate(close);
        }

	    /// <summary>
	    /// The on view loaded.
	    /// </summary>
	    /// <param name="view">
	    /// The view.
	    /// </param>
	    protected override void OnViewLoaded(object view)
	    {
		    base.OnViewLoaded(view);
		    // Clears the busy state set in the constructor once the view is on screen.
		    this.IsProcessing = false;
	    }

	    #region Fields

	    /// <summary>
	    /// The logger.
	    /// </summary>
	    // ReSharper disable once InconsistentNaming
	    protected Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The _subject text.
		/// </summary>
		private string _subjectText;

		#endregion

		#region Public Properties

		/// <summary>
		/// The subject text.
		/// </summary>
		public string SubjectText
		{
			get
			{
				return this._subjectText;
			}

			set
			{
				if (value == this._subjectText)
				{
					return;
				}

				this._subjectText = value;
				this.NotifyOfPropertyChange(() => this.SubjectText);
			}
		}

		#endregion

	    #endregion
    }
}
