/*
 * Drives a window that writes one firmware image to a set of bootloader devices. SelectFile
 * unpacks a .tar.bz2, .zip or .bin archive into a fresh temp folder when needed. It then reads the
 * image header into ImageInfo and sets either FilePath or the error flags. AddDevice and
 * SelectNewDevice add child device view models, which the conductor keeps active together. CanBurn
 * is recomputed after a file is chosen, when the device list changes, and when a burn starts and
 * ends. Each device command builds a fresh BurnOptions from the current bound fields and runs on a
 * long-running task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using Net.Services;
using Net.Services.Drivers;
using Net.Services.Drivers.Boot;
using NLog;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using RS = ElbeBex.Boot.RS;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using ErrorEventArgs = System.IO.ErrorEventArgs;

namespace ElbeBex.Boot
{
    /// <summary>
    /// The part is non-shared, so each IoC.Get resolves a new instance with its own device list and
    /// settings.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BootWindowViewModel : Conductor<BootloaderDeviceViewModel>.Collection.AllActive, IDisposable
    {
        /// <summary>
        /// This is a search pattern passed to Directory.EnumerateFiles to find the extracted image,
        /// and it is also formatted into the extraction error message.
        /// </summary>
        private const string ImgFileExtention = "*.img";
        private readonly IUrbHost _host;
        private readonly IAuthService _auth;
        private string _filePath;
        private bool _canBurn;
        private bool _isBusy;
        private string _uploadPassword;
        private string _rebootPassword;
        private int _imageId;
        private bool _formatStorage;
        private string _fileFormatErrorMessage;
        private bool _isFileFormatError;
        private bool _isFormatAvalable;
        private bool _showInfo;
        private string _originalFilePath;
        private string _burnContentText;
        /// <summary>
        /// Cancelled in Dispose, which ends the user-change subscription made in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Label/value rows shown for the selected image and rebuilt by FillImageInfo. A failure
        /// before the header is read leaves the previous rows in place.
        /// </summary>
        public IObservableCollection<KeyValuePair<string, string>> ImageInfo { get;  } = 
            new BindableCollection<KeyValuePair<string, string>>();

        [ImportingConstructor]
        public BootWindowViewModel(IUrbHost host, IAuthService auth)
        {
            _host = host;
            _auth = auth;
            // UpdateAccess runs again on each user change until the token is cancelled in Dispose.
            auth.OnUserChangedEx.Subscribe(_ => UpdateAccess(), _cancel.Token);
            // Called once here so the format flag is set before any user change arrives.
            UpdateAccess();
            DisplayName = RS.BootWindowViewModel_BootWindowViewModel_DisplayName;
            // Any change to the device list refreshes CanBurn and the button caption. With no
            // devices the plain caption is shown; with 3 devices the many-devices format gets the
            // count 3.
            Items.CollectionChanged += (sender, args) =>
            {
                UpdateCanBurn();
                BurnContentText = Items.Count == 0 ? RS.Burn_Content_burn : string.Format(RS.BootWindowViewModel_Burn_Content_burn_many, Items.Count);
            };
        }

        /// <summary>
        /// Reads the format permission and pushes it into every device already listed. Devices
        /// added later copy the flag in AddDevice.
        /// </summary>
        private void UpdateAccess()
        {
            IsFormatAvalable = _auth.Accept("BootloaderFormatPermission");
            foreach (var item in Items)
            {
                item.IsFormatAvalable = IsFormatAvalable;
            }
        }

        public string BurnContentText
        {
            get { return _burnContentText; }
            set
            {
                if (value == _burnContentText) return;
                _burnContentText = value;
                NotifyOfPropertyChange(() => BurnContentText);
            }
        }

        /// <summary>
        /// Duplicates are found by comparing the new VirtualPath with each item's DevicePath; a
        /// second add of the same path only logs a warning. ActivateItem puts the device into
        /// Items, which also raises CollectionChanged.
        /// </summary>
        public void AddDevice(DeviceInfo info)
        {
            if (Items.FirstOrDefault(v => v.DevicePath == info.VirtualPath) != null)
            {
                _logger.Warn($"Try to add already exist deivce {info}");
                return;
            }
            _logger.Debug($"Add new deivce {info}");
            ActivateItem(new BootloaderDeviceViewModel(info.VirtualPath, _host, _auth) {IsFormatAvalable = IsFormatAvalable});
            UpdateCanBurn();
        }

        /// <summary>
        /// All four conditions must hold. For example, with a file chosen, two devices and no
        /// format error, CanBurn is still false while IsBusy is true.
        /// </summary>
        private void UpdateCanBurn()
        {
            CanBurn = FilePath != null
                    && Items.Count != 0
                    && !IsFileFormatError
                    && !IsBusy;
        }


        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (value == _filePath) return;
                _filePath = value;
                NotifyOfPropertyChange(() => FilePath);
            }
        }

        public bool ShowInfo
        {
            get { return _showInfo; }
            set
            {
                if (value == _showInfo) return;
                _showInfo = value;
                NotifyOfPropertyChange(() => ShowInfo);

            }
        }

        /// <summary>
        /// The device is closed and disposed first. Deactivating with close set to true then drops
        /// it from Items, which refreshes CanBurn through CollectionChanged.
        /// </summary>
        public void RemoveItem(BootloaderDeviceViewModel model)
        {
            model.TryClose(null);
            model.Dispose();
            DeactivateItem(model, true);
        }

        /// <summary>
        /// OriginalFilePath keeps the path picked in the dialog, while FilePath gets the image
        /// actually read, which may be an extracted copy. If the dialog is cancelled,
        /// OriginalFilePath becomes null and FilePath keeps its old value.
        /// </summary>
        public void SelectFile()
        {
            var file = IoC.Get<IWindowManager>().ShowOpenFileDialog(RS.BootWindowViewModel_SelectFile_,
                RS.BootWindowViewModel_SelectFile_Filter);
            OriginalFilePath = file;
            if (file == null) return;
            try
            {
                // Each extension check tests the path left by the branch before it, so an archive
                // is replaced by the extracted .img path.
                if (file.EndsWith(".tar.bz2", StringComparison.InvariantCultureIgnoreCase))
                {
                    file = ExtractTarBz(file);
                }
                if (file.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    file = ExtractZip(file);
                }
                // A .bin is tried first as tar.bz2 and then as zip. If both throw, the .bin file
                // itself is opened as an image below.
                if (file.EndsWith(".bin", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        file = ExtractTarBz(file);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            file = ExtractZip(file);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Reading the header here, like the extraction above, sends any failure to the
                // catch block.
                using (var stream = ImageFile.Open(file))
                {
                    FillImageInfo(Path.GetFileName(file), stream.Header);
                }
                IsFileFormatError = false;
            }
            catch (Exception ex)
            {
                IsFileFormatError = true;
                FileFormatErrorMessage = ex.Message;
                // Clearing the path makes FilePath null, so UpdateCanBurn turns CanBurn off.
                file = null;
            }
            finally
            {
                // The info panel is shown on success and on failure, so either the header rows or
                // the error message is visible.
                ShowInfo = true;
            }

            FilePath = file;
            UpdateCanBurn();

        }

        public string OriginalFilePath
        {
            get { return _originalFilePath; }
            set
            {
                if (value == _originalFilePath) return;
                _originalFilePath = value;
                NotifyOfPropertyChange(() => OriginalFilePath);
            }
        }

        /// <summary>
        /// Only entries whose names match the regex \.img$ are unpacked, into a new random temp
        /// folder. The first .img at the folder's top level is returned, and a FileFormatException
        /// is thrown when none exists.
        /// </summary>
        private static string ExtractZip(string file)
        {
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);
            var fileExtractor = new FastZip();
            fileExtractor.ExtractZip(file, tempPath, @"\.img$");
            var imgFile = Directory.EnumerateFiles(tempPath, ImgFileExtention).FirstOrDefault();
            if (imgFile == null)
                throw new FileFormatException(new Uri(file), string.Format(RS.BootWindowViewModel_ExtracError, ImgFileExtention));
            return imgFile;
        }

        /// <summary>
        /// Decompresses the bzip2 stream and unpacks the whole tar into a new random temp folder.
        /// The same top-level .img lookup and error then apply as in ExtractZip.
        /// </summary>
        private static string ExtractTarBz(string file)
        {
            var stream = new BZip2InputStream(File.OpenRead(file));
            var tarArchive = TarArchive.CreateInputTarArchive(stream);
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempPath);
            tarArchive.ExtractContents(tempPath);
            var imgFile = Directory.EnumerateFiles(tempPath, ImgFileExtention).FirstOrDefault();
            if (imgFile == null)
                throw new FileFormatException(new Uri(file), string.Format(RS.BootWindowViewModel_ExtracError, ImgFileExtention));
            return imgFile;
        }

        public bool IsFileFormatError
        {
            get { return _isFileFormatError; }
            set
            {
                if (value == _isFileFormatError) return;
                _isFileFormatError = value;
                NotifyOfPropertyChange(() => IsFileFormatError);
            }
        }

        public string FileFormatErrorMessage
        {
            get { return _fileFormatErrorMessage; }
            set
            {
                if (value == _fileFormatErrorMessage) return;
                _fileFormatErrorMessage = value;
                NotifyOfPropertyChange(() => FileFormatErrorMessage);
            }
        }

        /// <summary>
        /// Clears the rows and adds seven in a fixed order. Zero entries in the revision list are
        /// skipped and the rest are joined with ", ". The timestamp is a count of seconds after
        /// ImageFile.TimeOrigin, shown in the current culture's "g" format.
        /// </summary>
        private void FillImageInfo(string fileName, ImageHeaderEx img)
        {
            ImageInfo.Clear();
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_fileName,  fileName));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_SoftName, img.SoftName));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_SoftVersion,
                ImageHeaderEx.ToVersion(img.SoftVersion)));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_BoardSignature, img.BoardSignature));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_BoardRevisionList, string.Join(", ",
                img.BoardRevisionList.Where(v => v != 0).Select(ConvertToVersion))));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_DeflatedSize, ((long)img.DeflatedSize).BytesToString()));
            ImageInfo.Add(new KeyValuePair<string, string>(RS.BootWindowViewModel_FillImageInfo_Timestamp, ImageFile.TimeOrigin.AddSeconds(img.Timestamp).ToString("g")));
        }

        /// <summary>
        /// High byte is the major part and low byte the minor part: 0x0102 gives "1.2", and 0x0A0F
        /// gives "10.15".
        /// </summary>
        public static string ConvertToVersion(ushort v)
        {
            return (v >> 8) + "." + (v & 0xFF);
        }


        /// <summary>
        /// A null result means the dialog was cancelled. Each chosen device goes through AddDevice,
        /// so its duplicate check still applies.
        /// </summary>
        public void SelectNewDevice()
        {
            var devices = WindowManagerHelper.ShowOpenMultipleDeviceDialog(IoC.Get<IWindowManager>(), RS.BootWindowViewModel_SelectNewDevice_, DeviceFilter);
            if (devices == null) return;
            foreach (var device in devices)
            {
                AddDevice(device);
            }
        }

        /// <summary>
        /// Offers only compatible devices that are not already in the list.
        /// </summary>
        private bool DeviceFilter(DeviceInfo info)
        {
            return CheckDeviceCompatibility(info) && Items.All(v => v.DevicePath != info.VirtualPath);
        }

        /// <summary>
        /// True when the device lists the interface "BOOT" or "BOOTY", by exact, case-sensitive
        /// comparison. BootloaderDeviceLink uses the same test.
        /// </summary>
        public static bool CheckDeviceCompatibility(DeviceInfo info)
        {
            return info.ImplementIfc.Select(v => v).Any(v => v == "BOOT" || v == "BOOTY");
        }

        public bool CanBurn
        {
            get { return _canBurn; }
            set
            {
                if (value == _canBurn) return;
                _canBurn = value;
                NotifyOfPropertyChange(() => CanBurn);
            }
        }

        /// <summary>
        /// StartNew returns once BurnAsync reaches its first await, so progress is tracked through
        /// IsBusy, not through the returned task.
        /// </summary>
        public void Burn()
        {
            Task.Factory.StartNew(BurnAsync, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Builds a new snapshot on each call, replacing null passwords with empty strings, so
        /// every device operation gets its own options object.
        /// </summary>
        private BurnOptions GenerateOptions()
        {
            return new BurnOptions
            {
                FormatStroage = FormatStorage,
                ImageId = ImageId,
                ImageFile = FilePath,
                RebootPassword = RebootPassword ?? string.Empty,
                UploadPassword = UploadPassword ?? string.Empty
            };
        }

        /// <summary>
        /// Each device command runs on a long-running task so the device call does not block the
        /// caller's thread.
        /// </summary>
        public void RebootToNormalMode(BootloaderDeviceViewModel device)
        {
            Task.Factory.StartNew(() => device.RebootToNormalMode(), TaskCreationOptions.LongRunning);
        }
        public void RebootToBootloader(BootloaderDeviceViewModel device)
        {
            Task.Factory.StartNew(() => device.RebootToBootloader(GenerateOptions()), TaskCreationOptions.LongRunning);
        }

        public void FromatOrRemove(BootloaderDeviceViewModel device)
        {
            Task.Factory.StartNew(() => device.FromatOrRemove(GenerateOptions()), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Upload runs only while CanBurn holds, which means a valid file, at least one device and
        /// no burn in progress.
        /// </summary>
        public void UploadFile(BootloaderDeviceViewModel device)
        {
            if (!CanBurn) return;
            Task.Factory.StartNew(() => device.UploadFile(GenerateOptions()), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Test and OnlyBurn take only the image id from the options.
        /// </summary>
        public void Test(BootloaderDeviceViewModel device)
        {
            Task.Factory.StartNew(() => device.Test(GenerateOptions().ImageId), TaskCreationOptions.LongRunning);
        }

        public void OnlyBurn(BootloaderDeviceViewModel device)
        {
            Task.Factory.StartNew(() => device.OnlyBurn(GenerateOptions().ImageId), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// IsBusy turns CanBurn off while every device runs its reboot-upload-test-burn-reboot
        /// sequence at the same time. The state is restored only after all of them finish.
        /// </summary>
        private async void BurnAsync()
        {
            IsBusy = true;
            UpdateCanBurn();
            await Task.WhenAll(Items.Select(v => v.RebootUploadTestBurnReboot(GenerateOptions())));
            IsBusy = false;
            UpdateCanBurn();
        }

        public bool IsFormatAvalable
        {
            get { return _isFormatAvalable; }
            set
            {
                if (value == _isFormatAvalable) return;
                _isFormatAvalable = value;
                NotifyOfPropertyChange(() => IsFormatAvalable);
            }
        }

        public string RebootPassword
        {
            get { return _rebootPassword; }
            set
            {
                if (value == _rebootPassword) return;
                _rebootPassword = value;
                NotifyOfPropertyChange(() => RebootPassword);
            }
        }

        public string UploadPassword
        {
            get { return _uploadPassword; }
            set
            {
                if (value == _uploadPassword) return;
                _uploadPassword = value;
                NotifyOfPropertyChange(() => UploadPassword);
            }
        }

        public int ImageId
        {
            get { return _imageId; }
            set
            {
                if (value == _imageId) return;
                _imageId = value;
                NotifyOfPropertyChange(() => ImageId);
            }
        }

        public bool FormatStorage
        {
            get { return _formatStorage; }
            set
            {
                if (value == _formatStorage) return;
                _formatStorage = value;
                NotifyOfPropertyChange(() => FormatStorage);
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy) return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// The base conductor decides first, and its refusal is passed on. After that, closing is
        /// refused only when some device is still in process and the user answers no.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {

            base.CanClose(canClose =>
            {
                if (!canClose)
                {
                    callback(false);
                    return;
                }
                if (Items.Any(v => v.IsInProcess)
                    && !IoC.Get<IWindowManager>().AskUserYesNo(RS.BootWindowViewModel_TryClose_Caption, 
                                   RS.BootWindowViewModel_TryClose_Message))
                {
                    callback(false);
                }
                else
                {
                    callback(true);
                }
            });
        }

        /// <summary>
        /// Devices are disposed and the list cleared only on a real close; a plain deactivation
        /// keeps them.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                foreach (var bootloaderDeviceViewModel in Items)
                {
                    bootloaderDeviceViewModel.Dispose();
                }
                Items.Clear();
            }
        }

        public void Cancel()
        {
            
        }

        /// <summary>
        /// Cancelling the token ends the user-change subscription. Each device is then disposed,
        /// but Items is left as is.
        /// </summary>
        public void Dispose()
        {
            _cancel.Cancel(false);
            foreach (var bootloaderDeviceViewModel in Items)
            {
                bootloaderDeviceViewModel.Dispose();
            }
        }
    }
}
