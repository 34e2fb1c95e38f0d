/*
 * Adds a tool entry, exported through MEF as an IToolLink, that opens the bootloader window
 * resolved from the IoC container. Whether the entry is available depends on the current user
 * holding BootloaderPermission. Availability is recomputed whenever the auth service reports a
 * user change.
 */
using System;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.Boot
{
  [Export(typeof(IToolLink))]
  public class BootloaderToolLink : BaseToolLinkViewModel
  {
    private readonly IWindowManager _windowManager;
    private readonly IAuthService _authService;

    [ImportingConstructor]
    public BootloaderToolLink(IWindowManager windowManager, IAuthService authService)
    {
      _windowManager = windowManager;
      _authService = authService;
      DisplayName = RS.BootloaderDeviceLink_BootloaderDeviceLink_DisplayName;
      CanExecute = true;
      Images.ImageResourceLoader.EnsureImageLoaded();
      Icon = System.Windows.Application.Current.Resources["micro-sd"];
      // The subscription keeps availability in step with later user changes, and the direct call
      // after it sets the initial state.
      _authService.OnUserChanged
        .Subscribe(_ => UpdateCanExecute());
      UpdateCanExecute();
    }

    void UpdateCanExecute()
    {
      IsAvalable = _authService.Accept(BootloaderPermission.ID);
    }

    public override void Execute()
    {
      var vm = IoC.Get<BootWindowViewModel>();
      _windowManager.ShowWindow(vm);
    }
  }
}
