/*
 * Represents one key of an ICaps device as an editable, bindable row built from its KeyInfo.
 * Update reads the key's value from the device, and each user edit of Value is written back by
 * Save with the current Password, after which the value is read again. The _internalChanges flag
 * separates values loaded by Update from user edits, so loading never triggers a write. Editing is
 * gated by a lock that SwitchLocked opens through a password dialog. Failures are exposed through
 * INotifyDataErrorInfo as one Error string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using Tormeno.Net.Desc.Attribute;
using ElbeBex.Caps.Properties;
using Net.Services.Caps;

namespace ElbeBex.Caps
{
	public class CapsItemViewModel : PropertyChangedBase, INotifyDataErrorInfo
	{
	    /// <summary>
	    /// Geometry path markup for the fallback icon; _iconData starts with the same path.
	    /// </summary>
	    private const string DefaultIconData = "M5.5,7A1.5,1.5 0 0,0 7,5.5A1.5,1.5 0 0,0 5.5,4A1.5,1.5 0 0,0 4,5.5A1.5,1.5 0 0,0 5.5,7M21.41,11.58C21.77,11.94 22,12.44 22,13C22,13.55 21.78,14.05 21.41,14.41L14.41,21.41C14.05,21.77 13.55,22 13,22C12.45,22 11.95,21.77 11.58,21.41L2.59,12.41C2.22,12.05 2,11.55 2,11V4C2,2.89 2.89,2 4,2H11C11.55,2 12.05,2.22 12.41,2.58L21.41,11.58M13,20L20,13L11.5,4.5L4.5,11.5L13,20M10.09,8.91L11.5,7.5L17,13L15.59,14.41L10.09,8.91M7.59,11.41L9,10L13,14L11.59,15.41L7.59,11.41Z";
        /// <summary>
        /// Brush kept when the glyph gives no color or a color that fails to parse.
        /// </summary>
        private static readonly SolidColorBrush DefaultBrush = new SolidColorBrush(Colors.Black);

        private readonly ICaps _caps;
        private readonly string _name;
        private string _displayName;
        private string _value;
        private bool _isReadOnly;
        private bool _isSecure;
        private string _groupDisplayName;
        private string _password;
        /// <summary>
        /// True only while Update assigns Value, so the Value setter skips Save for values that
        /// came from the device.
        /// </summary>
        private bool _internalChanges;
        private string _error;
        private bool _hasErrors;
        private KeyInfo _keyInfo;
	    /// <summary>
	    /// Items start locked, so IsReadOnly reports true until SwitchLocked succeeds.
	    /// </summary>
	    private bool _isLocked = true;
	    private SolidColorBrush _iconColorBrush = DefaultBrush;
	    private string _iconData = "M5.5,7A1.5,1.5 0 0,0 7,5.5A1.5,1.5 0 0,0 5.5,4A1.5,1.5 0 0,0 4,5.5A1.5,1.5 0 0,0 5.5,7M21.41,11.58C21.77,11.94 22,12.44 22,13C22,13.55 21.78,14.05 21.41,14.41L14.41,21.41C14.05,21.77 13.55,22 13,22C12.45,22 11.95,21.77 11.58,21.41L2.59,12.41C2.22,12.05 2,11.55 2,11V4C2,2.89 2.89,2 4,2H11C11.55,2 12.05,2.22 12.41,2.58L21.41,11.58M13,20L20,13L11.5,4.5L4.5,11.5L13,20M10.09,8.91L11.5,7.5L17,13L15.59,14.41L10.09,8.91M7.59,11.41L9,10L13,14L11.59,15.41L7.59,11.41Z";
	    private bool _isAvalable = true;

        public string IconData
	    {
	        get { return _iconData; }
	        set
	        {
	            if (value == _iconData) return;
	            _iconData = value;
	            NotifyOfPropertyChange(() => IconData);
	        }
	    }

	    public SolidColorBrush IconColorBrush
	    {
	        get { return _iconColorBrush; }
	        set
	        {
	            if (Equals(value, _iconColorBrush)) return;
	            _iconColorBrush = value;
	            NotifyOfPropertyChange(() => IconColorBrush);
	        }
	    }

		/// <summary>
		/// Password starts as an empty string, not null. Only a glyph of type Xaml replaces the
		/// default icon. Its Color text is parsed by the WPF ColorConverter, for example "Red" or
		/// "#FF0000", and a FormatException keeps the black default brush.
		/// </summary>
		public CapsItemViewModel(KeyInfo keyInfo, ICaps caps)
		{
		    _keyInfo = keyInfo;
			_caps = caps;
            Password = string.Empty;
		    DisplayName = keyInfo.Title;
			IsReadOnly = keyInfo.IsReadOnly;
			IsSecure = keyInfo.IsSecure;
			_name = keyInfo.Name;
            GroupDisplayName = keyInfo.GroupDisplayName;
		    // The null-conditional check means a key without a Glyph keeps the default icon.
		    if (keyInfo.Glyph?.Type == Glyph.eType.Xaml)
		    {
		        IconData = keyInfo.Glyph.Code;
		        if (!string.IsNullOrWhiteSpace(keyInfo.Glyph.Color))
		        {
		            try
		            {
		                var conv = ColorConverter.ConvertFromString(keyInfo.Glyph.Color);
		                if (conv != null)
		                {
		                    IconColorBrush = new SolidColorBrush((Color)conv);
		                }
		            }
		            catch (FormatException)
		            {
		            }
		        }
		    }
		}

        public string Name => _name;

	    /// <summary>
	    /// When locked, shows the password dialog modally through the IoC window manager. Only a
	    /// true result stores the entered password and unlocks; Cancel or closing the dialog leaves
	    /// the item locked. When unlocked, relocks the item, restores the key's own read-only flag
	    /// and clears the password field directly.
	    /// </summary>
	    public void SwitchLocked()
	    {
	        if (IsLocked)
	        {
                var dlg = new PassDialogViewModel();
                var result = IoC.Get<IWindowManager>().ShowDialog(dlg);
                if (result == true)
                {
                    Password = dlg.Password;
                    IsLocked = false;
                    // Clears the stored flag, so even a key marked read-only in its KeyInfo
                    // becomes editable once unlocked.
                    IsReadOnly = false;
                }
	        }
	        else
	        {
	            IsLocked = true;
	            IsReadOnly = _keyInfo.IsReadOnly;
	            _password = null;
	        }
        }

	    public bool IsAvalable
        {
            get { return _isAvalable; }
            set
            {
                if (value == _isAvalable) return;
                _isAvalable = value;
                NotifyOfPropertyChange(() => IsAvalable);
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (value == _isLocked) return;
                _isLocked = value;
                NotifyOfPropertyChange(() => IsLocked);
                // Raised as well because the IsReadOnly getter depends on _isLocked.
                NotifyOfPropertyChange(() => IsReadOnly);
            }
        }

        public string GroupDisplayName
        {
            get { return _groupDisplayName; }
            set
            {
                if (value == _groupDisplayName) return;
                _groupDisplayName = value;
                NotifyOfPropertyChange(() => GroupDisplayName);
            }
        }

        public string DisplayName
	    {
	        get { return _displayName; }
	        set
	        {
	            if (value == _displayName) return;
	            _displayName = value;
	            NotifyOfPropertyChange(() => DisplayName);
	        }
	    }

	    /// <summary>
	    /// The effective value is the stored flag OR the lock, while the setter compares and writes
	    /// only the stored flag. Setting false while locked still reads back true.
	    /// </summary>
	    public bool IsReadOnly
		{
			get { return _isReadOnly || _isLocked; }
			set
			{
				if (value == _isReadOnly) return;
				_isReadOnly = value;
				NotifyOfPropertyChange(() => IsReadOnly);
			}
		}

	    public string Password
	    {
	        get { return _password; }
	        set
	        {
	            if (value == _password) return;
	            _password = value;
	            NotifyOfPropertyChange(() => Password);
	        }
	    }

	    public bool IsSecure
	    {
	        get { return _isSecure; }
	        set
	        {
	            if (value == _isSecure) return;
	            _isSecure = value;
	            NotifyOfPropertyChange(() => IsSecure);
	        }
	    }

	    /// <summary>
	    /// A changed value is announced first. Then, unless Update is the one assigning it, Save is
	    /// started, so every user edit causes a device write. An equal value does neither.
	    /// </summary>
	    public string Value
		{
			get { return _value; }
			set
			{
				if (value == _value) return;
				_value = value;
				NotifyOfPropertyChange(() => Value);
				if(_internalChanges) return;
				Save();
			}
		}

		public void KeyDown(ActionExecutionContext context)
		{
			var arg = context.EventArgs as KeyEventArgs;
			// Enter moves focus to the next control; the cast expects the event source to be a
			// TextBox.
			if (arg?.Key == Key.Return)
			{
				((TextBox) arg.Source).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		/// <summary>
		/// On success, clears the error and marks the item available. For a CapsReadException,
		/// AccessDenied hides the item through IsAvalable, which the window filter reads.
		/// DataNotAvailable shows the item read-only and non-secure with HasErrors false, while
		/// Error still holds the message. Other codes keep the error and leave availability
		/// unchanged. Every failure sets Value to null.
		/// </summary>
		public async Task Update()
		{
			try
			{
				_internalChanges = true;
				Value = await _caps.Get(_name);
				Error = null;
                HasErrors = false;
				IsAvalable = true;
			}

            catch (CapsReadException ex)
		    {
                Error = ex.Message;
                HasErrors = true;
                switch (ex.Rc)
		        {
		            case EResultCodeEnum.CAPS_AccessDenied:
		                IsAvalable = false;
		                break;

		            case EResultCodeEnum.CAPS_DataNotAvailable:
		                IsReadOnly = true;
		                IsSecure = false;
                        // With HasErrors false, GetErrors yields nothing, so no validation error
                        // is shown for missing data.
                        HasErrors = false;
		                IsAvalable = true;
                        break;
		        }
                Value = null;
            }
			catch (Exception exception)
			{
			    Error = exception.Message;
                HasErrors = true;
				Value = null;
			    IsAvalable = true;
			}
			finally
			{
				// Reset in finally so that later user edits save again even after a failure.
				_internalChanges = false;
			}
		}

		/// <summary>
		/// Runs as async void from the Value setter. It writes the key name, the value and the
		/// password, then calls Update to show what the device now holds. Update handles its own
		/// exceptions, so this handler catches failures of Set.
		/// </summary>
		private async void Save()
		{
			try
			{
				await _caps.Set(_name, Value, Password);
				await Update();
			    Error = null;
            }
			catch (Exception exception)
			{
			    HasErrors = true;
                Error = exception.Message;
			}
		}

	    public string Error
	    {
	        get { return _error; }
	        set
	        {
	            if (value == _error) return;
	            _error = value;
	            NotifyOfPropertyChange(() => Error);
                // Reported for "Value" so that the binding on Value queries GetErrors again.
                OnErrorsChanged(new DataErrorsChangedEventArgs("Value"));
            }
	    }

	    /// <summary>
	    /// Ignores propertyName. It yields Error once when HasErrors is true, otherwise an empty
	    /// sequence.
	    /// </summary>
	    public IEnumerable GetErrors(string propertyName)
	    {
	        if (HasErrors)
	        {
	            yield return Error;
	        }
	    }

	    public bool HasErrors
	    {
	        get { return _hasErrors; }
	        set
	        {
	            if (value == _hasErrors) return;
	            _hasErrors = value;
	            NotifyOfPropertyChange(() => HasErrors);
	        }
	    }


	    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }
    }
}
