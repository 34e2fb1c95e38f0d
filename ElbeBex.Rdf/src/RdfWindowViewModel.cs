/*
 * Runs one device window as a set of tab screens. Init binds the RDF and RCU drivers to the
 * device's virtual path, forwards their frames, target actions and state changes to the event
 * aggregator on the UI thread, and adds one screen per tab. Closing the window runs Dispose, which
 * disposes each screen, saves settings, ends the subscriptions and releases both drivers. Init
 * must run before anything uses the drivers, since their fields are null until then.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using DeviceInfo = ElbeBex.UrbNet.DeviceInfo;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Net.Services.Rdf.RadiationPattern;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.Rdf.RadiationPattern;
using ElbeBex.View;
using Net.Services;

namespace ElbeBex.Rdf
{
  /// <summary>
  /// MEF makes a new instance for each import, so every opened window gets its own drivers and
  /// subscriptions.
  /// </summary>
  [Export, PartCreationPolicy(CreationPolicy.NonShared)]
  public class RdfWindowViewModel : Conductor<IScreen>.Collection.OneActive
  {
    private readonly IEventAggregator _aggregator;
    private readonly IUrbHost _host;
    private readonly IAuthService _auth;
    private readonly IWindowManager _windowManager;
    private IRdfDriver _rdfDriver;
    private IDisposable _frameSubscribe;
    private IDisposable _stateSubscribe;
    private IDisposable _targetSubscribe;
    private IRcuDriver _rcuDriver;
    private IDisposable _rcuStatusSubscribe;
    private TormenoTracer _tormenoTracer;

    [ImportingConstructor]
    public RdfWindowViewModel(IEventAggregator aggregator, IUrbHost host, IAuthService auth, IWindowManager windowManager)
    {
      _windowManager = windowManager;
      _aggregator = aggregator;
      _host = host;
      _auth = auth;
      _tormenoTracer = TracerFactory.GetTracerTormeno(host);
      DisplayName = @"Центр управления пеленгатором";
    }

    public async Task Init(DeviceInfo device)
    {
      // The channel colours saved by the last window; the driver's ReadConfig reads them.
      RdfAppConfig.LoadSettings();
      _rdfDriver = RdfUrbNetHelper.GetRdf(UrbNetService.Instance);
      _rcuDriver = UrbNetHelper.GetRcu(UrbNetService.Instance);
      // Both drivers are bound to the same virtual path before any subscription or screen is built
      // on them.
      await _rdfDriver.Connect(device.VirtualPath);
      await _rcuDriver.Init(device.VirtualPath, TimeSpan.FromSeconds(3));


      var devicePath = device.VirtualPath;
      // Each event is tagged with the device path and with PelengatorNumber as it reads when the
      // event arrives, then published on the UI thread.
      _frameSubscribe = _rdfDriver.OnFrameAdd.Select(d => new RdfExportFrameEvent(devicePath, d, _rdfDriver.PelengatorNumber))
        .Subscribe(d => _aggregator.PublishOnUIThread(d));
      _targetSubscribe = _rdfDriver.OnTargetAction.Select(d => new RdfExportTargetAction(devicePath, d, _rdfDriver.PelengatorNumber))
        .Subscribe(d => _aggregator.PublishOnUIThread(d));
      // The Where drops state changes that arrive after Dispose has set _rdfDriver to null,
      // because the Select reads PelengatorNumber from it.
      _stateSubscribe = _rdfDriver.OnStateChanged.Where(_ => _rdfDriver!=null).Select(d => new RdfExportStateEvent(devicePath, d, _rdfDriver.PelengatorNumber))
        .Subscribe(d => _aggregator.PublishOnUIThread(d));

      var environment = new EnvironmentViewModel{DisplayName = @"Аппаратная"};
      _rcuStatusSubscribe = _rcuDriver.Status.Subscribe(environment);

      var mainPage = new MainPageViewModel(_rdfDriver, _rcuDriver, _windowManager, _auth, _host.GetMap(), TracerFactory.GetTracerRcu(_host)){DisplayName = "Основной"};
      // Under OneActive each ActivateItem makes that item the active one, so the main page is
      // activated again at the end to become the open tab.
      ActivateItem(mainPage);

      ActivateItem(new TelemetryViewModel(_rdfDriver) {DisplayName = @"Телеметрия"});

      ActivateItem(environment);
      ActivateItem(new RdfConfigViewModel(_rdfDriver, device, _host, _auth) { DisplayName = @"Настройки" });
      ActivateItem(new RdfExportViewModel(devicePath, _host, _auth) { DisplayName = @"Экспорт" });
      ActivateItem(new SelfControlWindowViewModel(_rdfDriver) { DisplayName = @"Самопроверка" });

      // The radiation-pattern tab is added only when the device reports support for it.
      var pattern = await RadiationPatternHelper.GetRdf734RadiationPattern(_host, devicePath);
      if(await pattern.IsSupportRadiationPattern())
      {
        ActivateItem(await new RadiationPatternViewModel(pattern).Init());
      }

      ActivateItem(mainPage);
    }

    /// <summary>
    /// Resources are released only on a real close, not when the window merely loses activation.
    /// </summary>
    protected override void OnDeactivate(bool close)
    {
      if (close)
      {
        Dispose();
      }
      base.OnDeactivate(close);
    }

    /// <summary>
    /// Async void, so callers cannot await it. Screens are disposed before the settings are saved,
    /// and the drivers are released last.
    /// </summary>
    public async void Dispose()
    {
      foreach (var item in Items)
        (item as IDisposable)?.Dispose();
      Items.Clear();
      // The channel colours and the export list (the one service of every window) are kept for the
      // next session.
      RdfAppConfig.SaveSettings();
      IoC.Get<IUserSettingsProvider>().SetAllUserSetting(UrbNetService.Instance.GetRdfExport().SaveSettings());

      _targetSubscribe?.Dispose();
      _frameSubscribe?.Dispose();
      _rcuStatusSubscribe?.Dispose();
      if (_rcuDriver != null)
        await _rcuDriver.DisposeAsync();

      if (_rdfDriver != null)
      {
        await _rdfDriver.DisposeAsync();
        // Clearing the field keeps a second Dispose from disposing the driver again.
        _rdfDriver = null;
      }
    }

    /// <summary>
    /// TryClose leads to OnDeactivate with close set, which runs Dispose.
    /// </summary>
    public void OpenShell()
    {
      WindowsManagerExtentions.BackToShell(IoC.Get<IWindowManager>());
      TryClose();
    }
  }
}
