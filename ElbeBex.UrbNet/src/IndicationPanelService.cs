/*
 * Keeps a list of indication panels and does nearly all list access through
 * Dispatcher.InvokeAsync, so the list is used on the dispatcher of the thread that built the
 * service. Adding and removing panels publish the panel's State through Rx subjects that callers
 * reach as observables. Other operations locate a panel by its State.Id and then await the panel's
 * own method. LoadSettings replays saved entries through AddNew and the setters, and SaveSettings
 * turns the current states back into settings, so the two form a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Сервис по работе с панелями индикации
  /// </summary>
  public class IndicationPanelService : DispatcherObject, IIndicationPanelService {

    /// <summary>
    /// Every method except DisposeAsync reads or changes this list only inside a dispatcher
    /// callback.
    /// </summary>
    private readonly List<IndicationPanel> _items = new List<IndicationPanel>();

    /// <summary>
    /// These three subjects back OnItemAdd, OnItemUpdate and OnItemRemove, and each one emits a
    /// panel's State.
    /// </summary>
    private readonly Subject<IndicationPanelStateInfo> _itemAddSubject = new Subject<IndicationPanelStateInfo>();
    private readonly Subject<IndicationPanelStateInfo> _itemUpdateSubject = new Subject<IndicationPanelStateInfo>();
    private readonly Subject<IndicationPanelStateInfo> _itemRemoveSubject = new Subject<IndicationPanelStateInfo>();

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Builds a new array on the dispatcher, so list changes made later do not alter the returned
    /// array.
    /// </summary>
    public Task<IndicationPanelStateInfo[]> GetItems() {
      return Dispatcher.InvokeAsync(() => _items.Select(a => a.State).ToArray()).Task;
    }

    /// <summary>
    /// Finds the panel on the dispatcher and disposes it between two dispatcher calls, then removes
    /// it. Subscribers are told only after the panel has left the list.
    /// </summary>
    public async Task Remove(string id) {
      var item = await Dispatcher.InvokeAsync(() => _items.Find(a => a.State.Id == id));
      item.Dispose();

      await Dispatcher.InvokeAsync(() => _items.Remove(item));

      // A subscriber that throws is logged and not rethrown, so Remove still completes once the
      // panel is gone.
      try { _itemRemoveSubject.OnNext(item.State); } catch (Exception exc) { _logger.Error(exc, "Ошибка при публикации сообщения об удалении панели индикации"); }

    }

    public IObservable<IndicationPanelStateInfo> OnItemAdd { get { return _itemAddSubject; } }
    public IObservable<IndicationPanelStateInfo> OnItemUpdate { get { return _itemUpdateSubject; } }
    public IObservable<IndicationPanelStateInfo> OnItemRemove { get { return _itemRemoveSubject; } }

    /// <summary>
    /// Creating and adding the panel happen in one dispatcher callback, and the add notification is
    /// raised after that callback has finished.
    /// </summary>
    public async Task<IndicationPanelStateInfo> AddNew() {
      var item = await Dispatcher.InvokeAsync(() => {
        var a = new IndicationPanel();
        _items.Add(a);
        return a;
      });

      try { _itemAddSubject.OnNext(item.State); } catch (Exception exc) { _logger.Error(exc, "Ошибка при публикации сообщения о добавлении новой панели индикации"); }

      return item.State;
    }

    /// <summary>
    /// RunTest, SetSerialPort, SetDirection1Device and SetDirection2Device share one pattern: find
    /// the panel by id on the dispatcher, then await that panel's own call.
    /// </summary>
    public async Task RunTest(string id) {
      var item = await Dispatcher.InvokeAsync(() => _items.Find(a => id == a.State.Id));
      await item.RunTest();
    }

    public async Task SetSerialPort(string id, string serialPortName) {
      var item = await Dispatcher.InvokeAsync(() => _items.Find(a => id == a.State.Id));
      await item.SetSerialPort(serialPortName);
    }

    public async Task SetDirection1Device(string id, string devicePath) {
      var item = await Dispatcher.InvokeAsync(() => _items.Find(a => id == a.State.Id));
      await item.SetDirection1(devicePath);
    }

    public async Task SetDirection2Device(string id, string devicePath) {
      var item = await Dispatcher.InvokeAsync(() => _items.Find(a => id == a.State.Id));
      await item.SetDirection2(devicePath);
    }

    /// <summary>
    /// Lists the serial port names present on this machine now; it does not depend on the panels
    /// and does not use the dispatcher.
    /// </summary>
    public string[] GetAvalablePorts() { return SerialPort.GetPortNames(); }

    /// <summary>
    /// Each saved entry creates a new panel, then sets its port and both device paths, each step
    /// awaited in turn. Existing panels are kept, so loading the same settings twice doubles the
    /// panels.
    /// </summary>
    public async Task LoadSettings(IndicationPanelServiceSettings settings) {
      _logger.Trace("Loadig indication panel service settings");

      // A null Items list loads nothing, and an empty list adds no panels.
      if (settings.Items == null) return;

      foreach (var item in settings.Items) {
        var sett = await AddNew();
        await SetSerialPort(sett.Id, item.SerialPortName);
        await SetDirection1Device(sett.Id, item.DevicePathDirection1);
        await SetDirection2Device(sett.Id, item.DevicePathDirection2);
      }
    }

    /// <summary>
    /// Copies each state's port name and two device paths into a new settings object. Items must be
    /// non-null after construction, since Add is called on it directly.
    /// </summary>
    public async Task<IndicationPanelServiceSettings> SaveSettings() {
      _logger.Trace("Save indication panel service settings");

      var result = new IndicationPanelServiceSettings();
      var items = await GetItems();
      foreach (var item in items) {
        result.Items.Add(new IndicationPanelSetting
        {
          SerialPortName = item.SerialPortName,
          DevicePathDirection1 = item.Direction1Path,
          DevicePathDirection2 = item.Direction2Path
        });
      }

      return result;
    }

    #region DISPOSABLE

    /// <summary>
    ///   Безопасные высвобождение ресурсов
    /// </summary>
    public Task DisposeAsync() {
      // This runs on a pool thread, outside the dispatcher, and disposes the panels before the
      // list is cleared.
      return Task.Factory.StartNew(() => {
        // After the subjects are disposed, an OnNext call in AddNew or Remove throws
        // ObjectDisposedException, which their catch blocks log.
        _itemAddSubject.Dispose();
        _itemRemoveSubject.Dispose();
        _itemUpdateSubject.Dispose();
        foreach (var item in _items) item.Dispose();
        _items.Clear();

        // IsDisposed becomes true only after every panel has been disposed and the list cleared.
        IsDisposed = true;
      });
    }

    public bool IsDisposed { get; private set; }

    #endregion

  }

}
