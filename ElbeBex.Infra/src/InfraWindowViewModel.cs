/*
 * Backs the window that edits an infra device's network name. Init hands off to InitAsync on a
 * long-running task. InitAsync opens the driver for DeviceInfo.VirtualPath and fetches the device
 * map, then Update loads the identity name plus the map's title and description. Save reads the
 * identity again, replaces only Name, writes it back and refreshes the title and description from
 * the map. DeviceName is checked by Validate. CanSave follows the validation error state and is
 * also cleared while Update or Save runs.
 */
namespace ElbeBex.Infra
{
    using System;
    using System.Threading.Tasks;
    using System.Text.RegularExpressions;
    using System.Reactive.Linq;

    using Caliburn.Micro;

    using ElbeBex.UrbNet;
    using ElbeBex.View;

    using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;
    using Export = System.ComponentModel.Composition.ExportAttribute;
    using ImportingConstructor = System.ComponentModel.Composition.ImportingConstructorAttribute;
    using PartCreationPolicy = System.ComponentModel.Composition.PartCreationPolicyAttribute;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class InfraWindowViewModel : SceenWithValidation
    {
        #region Fields

        /// <summary>
        /// Names must be shorter than this, so a value of exactly 128 characters is already
        /// rejected.
        /// </summary>
        private const int MaxLength = 128;

        /// <summary>
        /// Most dot-separated segments a name may have.
        /// </summary>
        private const int MaxDepth = 8;

        private readonly IWindowManager _windowManager;

        /// <summary>
        /// Set by InitAsync and null until it succeeds; Update and Save both call through it.
        /// </summary>
        private IInfraDriver _infra;

        private IDeviceMapService _map;

        /// <summary>
        /// VirtualPath of the device, used to look it up in _map after each read or write.
        /// </summary>
        private string _path;

        private bool _canSave;

        private string _deviceTitle;

        private string _deviceDescription;

        private string _deviceName;

        private bool _isLoaded;

        /// <summary>
        /// The whole segment must match: a letter followed by at least one letter, digit or
        /// underscore, so "a" and "x-ab" fail.
        /// </summary>
        private readonly Regex _nameValidator =
            new Regex(@"^[а-яА-Яa-zA-Z][а-яА-Яa-zA-Z0-9_]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Starts true to match _isLoaded starting false.
        /// </summary>
        private bool _isNotLoaded = true;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public InfraWindowViewModel(IWindowManager windowManager)
        {
            this._windowManager = windowManager;
            CanSave = true;
            // Ties DeviceName to Validate through a callback validator. The next line keeps
            // CanSave equal to HasNoErrors whenever the error state changes.
            Validate(() => DeviceName, Validators.CallbackValidator(Validate));
            OnHasErrorsChanged.Subscribe(_ => CanSave = HasNoErrors);
            DisplayName = ElbeBex.View.Properties.Resources.InfraDeviceLink_InfraDeviceLink_Title;
        }

        #endregion

        #region Properties

        /// <summary>
        /// IsLoaded and IsNotLoaded set each other to the opposite value. The equality guard stops
        /// the return call, so one assignment raises exactly two change notifications.
        /// </summary>
        public bool IsLoaded
        {
            get { return this._isLoaded; }
            set
            {
                if (value == this._isLoaded)
                    return;
                this._isLoaded = value;
                NotifyOfPropertyChange(() => IsLoaded);
                IsNotLoaded = !value;
            }
        }

        public bool IsNotLoaded
        {
            get { return this._isNotLoaded; }
            set
            {
                if (value == this._isNotLoaded)
                    return;
                this._isNotLoaded = value;
                NotifyOfPropertyChange(() => IsNotLoaded);
                IsLoaded = !value;
            }
        }

        /// <summary>
        /// Returns null when the value is valid, else a formatted error. Checks run in order:
        /// length, then depth, then each segment against _nameValidator. Example: "hall.a" splits
        /// into "hall" and "a"; "a" fails, so the error names "a". An empty segment, as in
        /// "ab..cd", also fails. A null argument counts as valid.
        /// </summary>
        private string Validate(object arg)
        {
            if (arg == null)
                return null;

            var value = arg.ToString();
            if (value.Length >= MaxLength)
                return string.Format(RS.InfraWindowViewModel_Validate_LenghtStringErrorMessage, MaxLength);

            var paths = value.Split(new[] { '.' });
            if (paths.Length > MaxDepth)
                return string.Format(RS.InfraWindowViewModel_Validate_AttachmentsNmberErrorMessage, MaxDepth);

            foreach (var path in paths)
            {
                if (!this._nameValidator.IsMatch(path))
                    return string.Format(RS.InfraWindowViewModel_Validate_IncorrectCharactersErrorMessage, path);
            }

            return null;
        }

        public string DeviceTitle
        {
            get { return _deviceTitle; }
            set
            {
                if (value == _deviceTitle)
                    return;
                _deviceTitle = value;
                NotifyOfPropertyChange(() => DeviceTitle);
            }
        }

        public string DeviceDescription
        {
            get { return _deviceDescription; }
            set
            {
                if (value == _deviceDescription)
                    return;
                _deviceDescription = value;
                NotifyOfPropertyChange();
            }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                if (value == _deviceName)
                    return;
                this.Validate(this._deviceName);
                _deviceName = value;
                NotifyOfPropertyChange(() => DeviceName);
            }
        }

        public void Init(DeviceInfo info)
        {
            // Runs the device read off the UI thread; InitAsync is async void, so it shows its own
            // errors, as Update does.
            Task.Factory.StartNew(() => this.InitAsync(info), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// An error while opening the driver or the map is shown and ends the load, so Update never
        /// runs with a null _infra.
        /// </summary>
        private async void InitAsync(DeviceInfo info)
        {
            try
            {
                _path = info.VirtualPath;
                this._infra = await UrbNetService.Instance.CreateAndInitInfra(_path);
                _map = UrbNetService.Instance.GetMap();
            }
            catch (Exception e)
            {
                this._windowManager.ShowError(RS.InfraWindowViewModel_Update_Caption_UpdateError, RS.InfraWindowViewModel_Update_Message_UpdateError, e);
                return;
            }
            await Update();
        }

        /// <summary>
        /// Keeps IsLoaded and CanSave false during the reads and a further three-second delay. The
        /// finally sets both back to true even after an error, which is shown rather than thrown.
        /// </summary>
        private async Task Update()
        {
            try
            {
                IsLoaded = false;
                this.CanSave = false;
                var identity = await this._infra.ReadIdentity();
                DeviceName = identity.Name;

                var dev = await _map.GetDevice(_path);
                DeviceTitle = dev.DisplayName;
                DeviceDescription = dev.Description;
                await Task.Delay(3000);
            }
            catch (Exception e)
            {
                this._windowManager.ShowError(RS.InfraWindowViewModel_Update_Caption_UpdateError, RS.InfraWindowViewModel_Update_Message_UpdateError, e);
            }
            finally
            {
                IsLoaded = true;
                CanSave = true;
            }
        }

        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (value.Equals(_canSave))
                    return;
                _canSave = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        /// <summary>
        /// Reads the current identity first, so fields other than Name, such as UseStaticAPath, are
        /// written back unchanged. The map entry is read after the write to refresh the title and
        /// description.
        /// </summary>
        public async void Save()
        {
            try
            {
                CanSave = false;
                var identity = await this._infra.ReadIdentity();
                identity.Name = DeviceName;
                await this._infra.WriteIdentity(identity);
                var dev = await _map.GetDevice(_path);
                DeviceTitle = dev.DisplayName;
                DeviceDescription = dev.Description;
            }
            catch (Exception e)
            {
                this._windowManager.ShowError(RS.InfraWindowViewModel_Update_Caption_UpdateError, RS.InfraWindowViewModel_Update_Message_UpdateError, e);
            }
            finally
            {
                CanSave = true;
            }
        }

        #endregion
    }
}
