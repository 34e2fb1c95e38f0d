/*
 * Drives one device through a firmware update in bootloader mode and reports progress to the UI
 * through notifying properties. RebootUploadTestBurnReboot chains seven steps: reboot to
 * bootloader, compatibility check, format or image removal, upload, test, burn, and reboot to
 * normal mode. The chain stops at the first step that returns false. Each step returns false at
 * once while IsInProcess is set. All steps but CheckCompatibility also set IsInProcess for their
 * own run and clear it in finally, so steps run one after another. Most steps record their action
 * with the boot tracer. Every step writes StatusCaption and StatusMessage, which also feed the
 * history log that CopyLog copies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ElbeBex.UrbNet;
using Net.Services;
using Net.Services.Boot;
using Net.Services.Booty;
using Net.Services.Drivers.Boot;
using Net.Services.Trace;
using ElbeBex.Core;
using Caliburn.Micro;
using CommonKit;
using NLog;
using ElbeBex.View;
using DeviceInfo = Net.Services.DeviceInfo;

namespace ElbeBex.Boot
{
  public class BootloaderDeviceViewModel : Screen, IDisposable
  {
    /// <summary>
    /// Polling bound for the reboot waits. The loops start at 1 and stop before 60, so there are at
    /// most 59 one-second waits.
    /// </summary>
    public const int MaxPingDeviceAttempt = 60;

    /// <summary>
    /// Bound for the loop in UpdateDeviceInfo. Because the pre-increment is tested against 3, the
    /// map is read at most twice.
    /// </summary>
    public const int UpdateDeviceInfoAttempt = 3;

    private readonly IUrbHost _host;
    private readonly IAuthService _auth;
    private IBootyDriver _booty;
    private IBootDriver _boot;
    private string _description;
    private string _statusCaption;
    private int _progress;
    private readonly IMapService _map;
    private bool _isInProcess;
    private readonly BootTracer _tracer;
    private string _statusMessage;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Timestamped status lines collected since the last full run. The full run clears them first,
    /// and CopyLog puts them on the clipboard.
    /// </summary>
    private readonly StringBuilder _history = new StringBuilder();
    private bool _isFormatAvalable;

    public BootloaderDeviceViewModel(string devicePath, IUrbHost host, IAuthService auth)
    {
      DevicePath = devicePath;
      _map = host.GetMap();
      _tracer = TracerFactory.GetTracerBoot(host);
      _host = host;
      _auth = auth;

      Init();
    }

    /// <summary>
    /// Reads the device from the map, refreshing and retrying while it is missing. Count goes 1
    /// then 2, so there are at most two reads and two refreshes, and the second refresh is not
    /// followed by a read. If the device is still missing it returns null and leaves DisplayName
    /// and Description unchanged.
    /// </summary>
    public async Task<DeviceInfo> UpdateDeviceInfo()
    {
      DeviceInfo info = null;
      int count = 0;
      while (++count < UpdateDeviceInfoAttempt)
      {
        info = _map.GetDevice(DevicePath);
        if (info != null)
          break;

        await _map.RefreshDevice(DevicePath).ConfigureAwait(false);
      }

      if (info == null)
        return null;

      // DisplayName comes from the network service by virtual path, not from the map entry itself.
      DisplayName = await UrbNetService.Instance.GetDeviceFullName(info.VirtualPath);
      Description = $"Адрес: {info.VirtualPath} SN: {info.SerialNumber}";
      return info;
    }

    public string DevicePath { get; }

    /// <summary>
    /// async void: a failure here is logged and shown as the status, and _booty/_boot stay null
    /// until both awaits finish, so steps called earlier would fail on them.
    /// </summary>
    public async void Init()
    {
      try
      {
        await UpdateDeviceInfo().ConfigureAwait(false);
        _booty = await _host.GetBooty(DevicePath).ConfigureAwait(false);
        _boot = await _host.GetBoot(DevicePath).ConfigureAwait(false);
      }
      catch (Exception e)
      {
        _logger.Error($"{DevicePath}: init failed: {e}");
        StatusMessage = e.Message;
      }
    }

    /// <summary>
    /// WPF's Clipboard must be used from an STA thread such as the UI thread.
    /// </summary>
    public void CopyLog()
    {
      Clipboard.SetText(_history.ToString());
    }

    #region Properties

    public string Description
    {
      get { return _description; }
      set
      {
        if (value == _description)
          return;
        _description = value;
        NotifyOfPropertyChange(() => Description);
      }
    }

    public string StatusMessage
    {
      get { return _statusMessage; }
      set
      {
        if (value == _statusMessage)
          return;
        _statusMessage = value;
        NotifyOfPropertyChange(() => StatusMessage);
        // Each new non-null value becomes one timestamped history line, with newlines flattened to
        // spaces. The equality check above means a repeated value is logged only once, and setting
        // null lets the next message log again.
        if (value != null)
        {
          _history.Append(DateTime.Now.ToString("G")).Append(":")
            .AppendLine(value.Replace('\n', ' '));
        }
      }
    }

    public string StatusCaption
    {
      get { return _statusCaption; }
      set
      {
        if (value == _statusCaption)
          return;
        _statusCaption = value;
        NotifyOfPropertyChange(() => StatusCaption);
        // Captions use the same logging as StatusMessage, so both are interleaved in a single
        // history.
        if (value != null)
        {
          _history.Append(DateTime.Now.ToString("G")).Append(":")
            .AppendLine(value.Replace('\n', ' '));
        }
      }
    }

    /// <summary>
    /// Shared guard checked by every step so that only one device operation runs at a time.
    /// </summary>
    public bool IsInProcess
    {
      get { return _isInProcess; }
      set
      {
        if (value == _isInProcess)
          return;
        _isInProcess = value;
        NotifyOfPropertyChange(() => IsInProcess);
      }
    }

    public int Progress
    {
      get { return _progress; }
      set
      {
        if (value == _progress)
          return;
        _progress = value;
        NotifyOfPropertyChange(() => Progress);
      }
    }

    /// <summary>
    /// The &amp;&amp; chain short-circuits, so the first failing step ends the run and leaves its
    /// error caption and message showing. Only a complete run gets the completion caption. A call
    /// made while a step is running returns at once, without touching the history.
    /// </summary>
    public async Task RebootUploadTestBurnReboot(BurnOptions burnOptions)
    {
      if (IsInProcess)
        return;

      // Clearing the message here means the run's first message is not dropped by the setter's
      // equality check.
      _history.Clear();
      StatusMessage = null;
      var sw = new Stopwatch();
      sw.Start();
      if (await RebootToBootloader(burnOptions).ConfigureAwait(false)
          && await CheckCompatibility(burnOptions).ConfigureAwait(false)
          && await FromatOrRemove(burnOptions).ConfigureAwait(false)
          && await UploadFile(burnOptions).ConfigureAwait(false)
          && await Test(burnOptions.ImageId).ConfigureAwait(false)
          && await OnlyBurn(burnOptions.ImageId).ConfigureAwait(false)
          && await RebootToNormalMode().ConfigureAwait(false))
      {
        sw.Stop();
        // Minutes are passed as fractional TotalMinutes and seconds as the 0–59 component. For
        // example, 90 s gives 1.5 and 30.
        StatusCaption = RS.BootloaderDeviceViewModel_Burn_Complete.FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
      }
    }

    /// <summary>
    /// Opens the image file and asks the boot driver to check its header against the device. A
    /// BootException and any other exception both end in false with the message shown; only the
    /// caption differs.
    /// </summary>
    private async Task<bool> CheckCompatibility(BurnOptions burnOptions)
    {
      if (IsInProcess)
        return false;
      try
      {
        StatusCaption = RS.BootloaderDeviceViewModel_CheckCompatibility_Start;
        using (var file = ImageFile.Open(burnOptions.ImageFile))
          await _boot.CheckImageCompatibility(file.Header).ConfigureAwait(false);

        StatusCaption = RS.BootloaderDeviceViewModel_CheckCompatibility_Success;
        return true;
      }
      catch (BootException e)
      {
        StatusCaption = RS.BootloaderDeviceViewModel_CheckCompatibility_Error;
        StatusMessage = e.Message;
        return false;
      }
      catch (Exception e)
      {
        StatusCaption = "Ошибка проверки совместимости образа";
        StatusMessage = e.Message;
        return false;
      }
    }

    /// <summary>
    /// With FormatStroage set, the whole storage is formatted. Otherwise the image is removed only
    /// when GetImageInfo reports OK for that id; if it does not, nothing is done and the step still
    /// returns true. A missing device throws, and the catch turns that into false.
    /// </summary>
    public async Task<bool> FromatOrRemove(BurnOptions burnOptions)
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        var deviceInfo = await UpdateDeviceInfo();
        if (deviceInfo == null)
          throw new Exception(RS.BootloaderDeviceViewModel_UpdateDeviceInfoError);
        Progress = 0;
        if (burnOptions.FormatStroage)
        {
          _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: Begin format device");
          StatusCaption = RS.BootloaderDeviceViewModel_Burn_Format;
          // The trace is written before the driver call, so a format that then fails still leaves
          // a trace entry.
          await _tracer.Format(deviceInfo.VirtualPath, _auth.GetUserName()).ConfigureAwait(false);
          await _boot.Format(progress: v => Progress = v).ConfigureAwait(false);
          sw.Stop();
          StatusCaption = RS.BootloaderDeviceViewModel_FromatOrRemove_Format.FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
          StatusMessage = null;
        }
        else
        {
          var info = await _boot.GetImageInfo(burnOptions.ImageId).ConfigureAwait(false);
          if (info.Rc == EResultEnum.OK)
          {
            StatusCaption = RS.BootloaderDeviceViewModel_Burn_Remove;
            _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: Begin remove image {burnOptions.ImageId}");
            await _tracer.Remove(deviceInfo.VirtualPath, _auth.GetUserName(), burnOptions.ImageId).ConfigureAwait(false);
            await _boot.Remove(burnOptions.ImageId, burnOptions.UploadPassword, v => Progress = v).ConfigureAwait(false);
            sw.Stop();
            StatusCaption = RS.BootloaderDeviceViewModel_FromatOrRemove_Remove.FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
            StatusMessage = null;
          }
        }
        return true;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_FromatOrRemove_Error;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    /// <summary>
    /// Requests bootloader mode unless the device already reports the BOOT interface, then polls
    /// until BOOT appears. Returns true only when BOOT is present at the end, whether it was there
    /// from the start or appeared while polling.
    /// </summary>
    public async Task<bool> RebootToBootloader(BurnOptions burnOptions)
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        var deviceInfo = await UpdateDeviceInfo().ConfigureAwait(false);
        Progress = 0;
        _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: Start burning");
        if (!deviceInfo.ImplementIfc.Contains("BOOT"))
        {
          _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: Begin reload to bootloader mode");
          StatusCaption = RS.BootloaderDeviceViewModel_Burn_RebootToBootloaderMode;
          await _tracer.RebootToBootloaderMode(deviceInfo.VirtualPath, _auth.GetUserName()).ConfigureAwait(false);
          // Any exception from the reboot request is swallowed. Success is judged only by the BOOT
          // interface seen while polling.
          try
          {
            await _booty.RebootToBootloaderMode(burnOptions.RebootPassword).ConfigureAwait(false);
          }
          catch (Exception)
          {
            // ignored
          }
          // cnt runs from 1 to 59. Each try waits one second, refreshes the map, then re-reads the
          // device.
          for (int cnt = 1; !deviceInfo.ImplementIfc.Contains("BOOT") && (cnt < MaxPingDeviceAttempt); cnt++)
          {
            await Task.Delay(1000).ConfigureAwait(false);
            StatusCaption = string.Format(RS.BootloaderDeviceViewModel_Burn_WaitReload, cnt, MaxPingDeviceAttempt);
            await _map.RefreshDevice(DevicePath).ConfigureAwait(false);
              // The ?? keeps the last known info when the lookup returns null, so ImplementIfc
              // stays readable and polling goes on.
              deviceInfo = await UpdateDeviceInfo().ConfigureAwait(false) ?? deviceInfo;
          }
          _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: End");
        }
        sw.Stop();
        if (deviceInfo.ImplementIfc.Contains("BOOT"))
        {
          StatusCaption = RS.BootloaderDeviceViewModel_RebootToBootloader_Success.FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
          StatusMessage = null;
          return true;
        }
        StatusCaption = "Устройство не перезагрузилось в режим загрузчика ({0:F0} мин. {1} сек.)".FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
        return false;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_RebootToBootloader_Error;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    /// <summary>
    /// Sends the image to the device under ImageId with the upload password. It then traces the
    /// upload with the file header while the file is still open inside the using block.
    /// </summary>
    public async Task<bool> UploadFile(BurnOptions burnOptions)
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        Progress = 0;
        await UpdateDeviceInfo().ConfigureAwait(false);
        StatusCaption = RS.BootloaderDeviceViewModel_Burn_Upload;
        using (var file = ImageFile.Open(burnOptions.ImageFile))
        {
          await _boot.Upload(burnOptions.ImageId, burnOptions.UploadPassword, file, progress: v => Progress = v).ConfigureAwait(false);
          await _tracer.Upload(DevicePath, _auth.GetUserName(), burnOptions.ImageId, file.Header).ConfigureAwait(false);
        }

        sw.Stop();
        StatusCaption = RS.BootloaderDeviceViewModel_Test_Status.FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
        return true;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_UploadFile_Error;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    /// <summary>
    /// The drivers stay null when Init failed or has not finished, hence the null-conditional
    /// calls.
    /// </summary>
    public void Dispose()
    {
      _booty?.Dispose();
      _boot?.Dispose();
    }

    /// <summary>
    /// Runs the device-side test of the image. The progress callback sets the caption on every
    /// tick, but the setter's equality check logs it only once.
    /// </summary>
    public async Task<bool> Test(int imageId)
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        Progress = 0;
        await _boot.Test(imageId, progress: v =>
        {
          StatusCaption = RS.BootloaderDeviceViewModel_Burn_Test;
          Progress = v;
        }).ConfigureAwait(false);
        sw.Stop();
        StatusCaption = RS.BootloaderDeviceViewModel_Test_Status
          .FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
        return true;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_Test_Error;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    /// <summary>
    /// Traces the burn first, then burns the given image id. Caption handling is the same as in
    /// Test.
    /// </summary>
    public async Task<bool> OnlyBurn(int burnImageId)
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        Progress = 0;
        await _tracer.Burn(DevicePath, _auth.GetUserName(), burnImageId).ConfigureAwait(false);
        await _boot.Burn(burnImageId, progress: v =>
        {
          StatusCaption = RS.BootloaderDeviceViewModel_Burn_Burn;
          Progress = v;
        }).ConfigureAwait(false);
        sw.Stop();
        StatusCaption = RS.BootloaderDeviceViewModel_OnlyBurn_Status
          .FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
        return true;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_OnlyBurn_Error;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    /// <summary>
    /// Works only when the device reports BOOT: it asks for a reboot, then polls up to 59 times
    /// while BOOT is still reported. Unlike RebootToBootloader, it makes no refresh of its own. It
    /// returns true after the loop whether or not BOOT went away, and at once if BOOT was never
    /// reported.
    /// </summary>
    public async Task<bool> RebootToNormalMode()
    {
      if (IsInProcess)
        return false;

      try
      {
        var sw = new Stopwatch();
        sw.Start();
        IsInProcess = true;
        var deviceInfo = await UpdateDeviceInfo().ConfigureAwait(false);
        if (deviceInfo == null)
          throw new Exception(RS.BootloaderDeviceViewModel_UpdateDeviceInfoError);
        Progress = 0;

        if (deviceInfo.ImplementIfc.Contains("BOOT"))
        {
          _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: Begin reload to normal mode");
          StatusCaption = RS.BootloaderDeviceViewModel_Burn_Reboot;
          await _tracer.RebootToWorkMode(deviceInfo.VirtualPath, _auth.GetUserName()).ConfigureAwait(false);
          await _boot.Reboot(false).ConfigureAwait(false);
          int cnt = 1;
          while (deviceInfo.ImplementIfc.Contains("BOOT") && (cnt < MaxPingDeviceAttempt))
          {
            await Task.Delay(1000).ConfigureAwait(false);
            StatusCaption = string.Format(RS.BootloaderDeviceViewModel_Burn_WaitReload, cnt, MaxPingDeviceAttempt);
            deviceInfo = await UpdateDeviceInfo().ConfigureAwait(false) ?? deviceInfo;
            cnt++;
            // Progress uses integer division. After the first try cnt is 2, giving 3, and at cnt
            // 60 it reaches 100.
            Progress = cnt*100/MaxPingDeviceAttempt;
          }
        }
        _logger.Info($"{deviceInfo.DisplayName}[{deviceInfo.VirtualPath}]: End");

        sw.Stop();
        StatusCaption = RS.BootloaderDeviceViewModel_RebootToNormalMode_Complete
          .FormatWith(sw.Elapsed.TotalMinutes, sw.Elapsed.Seconds);
        StatusMessage = null;
        return true;
      }
      catch (Exception e)
      {
        StatusMessage = e.Message;
        StatusCaption = RS.BootloaderDeviceViewModel_Burn_ErrorCaption;
        return false;
      }
      finally
      {
        IsInProcess = false;
      }
    }

    public bool IsFormatAvalable
    {
      get { return _isFormatAvalable; }
      set
      {
        if (value == _isFormatAvalable)
          return;
        _isFormatAvalable = value;
        NotifyOfPropertyChange(() => IsFormatAvalable);
      }
    }

    #endregion
  }
}
