/*
 * Exposes the messages journal as a tool link exported to MEF. Availability follows whether the
 * current user holds OpenEventPermission, checked at construction and again on each user change.
 * Execute fetches a window view model from IoC and shows it.
 */
using Caliburn.Micro;
using ElbeBex.Core;
using ElbeBex.UrbNet;
using ElbeBex.View;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using ElbeBex.Events.Properties;

namespace ElbeBex.Events
{
    [Export( typeof( IToolLink ) )]
    public class EventToolLink : BaseToolLinkViewModel
    {
        private readonly IWindowManager _windowManager;
        private readonly IAuthService _authService;

        [ImportingConstructor]
        public EventToolLink( IWindowManager windowManager , IAuthService authService)
        {
            _windowManager = windowManager;
            _authService = authService;
            DisplayName = Resources.EventToolLink_EventToolLink_Messages_Journal;
            CanExecute = true;
            _authService.OnUserChanged.Subscribe( info =>
            {
                UpdateCanExecute();  
            } );
            // The icon is in the merged Icons.xaml dictionary, so it has to be loaded before
            // FindResource.
            ResourceLoader.EnsureResourcesLoaded();
            Icon = Application.Current.FindResource( "calendar-text" );
            UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            IsAvalable = _authService.Accept( OpenEventPermission.ID );
        }

        public override void Execute()
        {
            // EventWindowViewModel is marked NonShared, so under MEF each call yields a separate
            // window.
            var vm = IoC.Get<EventWindowViewModel>();
            _windowManager.ShowWindow(vm);
        }
    }
}
