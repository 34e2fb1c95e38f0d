/*
 * Adds a MEF-exported tool link that opens the calibration table editor. The constructor sets the
 * display name, loads the image resources, looks up the "table-edit" icon and subscribes to user
 * changes. Execute resolves a CalTableWindowViewModel from the IoC container and shows it through
 * the window manager as a non-modal window.
 */
namespace ElbeBex.Rdf
{
  using System;
  using System.ComponentModel.Composition;
  using Caliburn.Micro;
  using ElbeBex.Core;
  using ElbeBex.Rdf.View.AngleCalibrationTable;
  using ElbeBex.View;

  [Export(typeof(ElbeBex.View.IToolLink))]
  public class TestToolLink : BaseToolLinkViewModel
  {
    private readonly IWindowManager _windowManager;
    private readonly IAuthService _authService;

    [ImportingConstructor]
    public TestToolLink(
      IWindowManager windowManager, IAuthService authService)
    {
      this._windowManager = windowManager;
      this._authService = authService;
      this.DisplayName = CalibrationRS.TestToolLink_TestToolLink_CalibrationTableEditor;
      this.CanExecute = true;
      // The images must be loaded before FindResource runs, because WPF's FindResource throws when
      // the key cannot be found.
      ImageResourceLoader.EnsureImageLoaded();
      this.Icon = System.Windows.Application.Current.FindResource((object) "table-edit");
      // Each user change re-runs UpdateCanExecute, and the call below sets the initial state.
      this._authService.OnUserChanged.Subscribe<UserInfo>((System.Action<UserInfo>) (_ => this.UpdateCanExecute()));
      this.UpdateCanExecute();
    }

    private void UpdateCanExecute()
    {
      // Availability is set to true whatever user is logged in.
      this.IsAvalable = true;
    }

    public override void Execute()
    {
      CalTableWindowViewModel instance = IoC.Get<CalTableWindowViewModel>((string) null);
      // ShowWindow opens the window without blocking, and the null context and settings leave the
      // defaults in place.
      this._windowManager.ShowWindow((object) instance, (object) null, (System.Collections.Generic.IDictionary<string, object>) null);
    }
  }
}
