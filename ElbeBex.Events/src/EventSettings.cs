/*
 * Provides the journal's settings section, which lists the devices whose events are listened to.
 * The view model subscribes to the event service's added and removed streams. On a pool thread it
 * then loads the devices already being listened to, and each path is resolved through the device
 * map into a ListenDeviceViewModel item. AddDevice and RemoveDevice only ask the service to change
 * its list, and the subscriptions then update Items. SaveSettings stores the service's current
 * list as EventSettingsData and then disposes both services and both subscriptions, so it has to
 * be the last call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;

namespace ElbeBex.Events
{
    /// <summary>
    /// Payload stored by SaveSettings: the device paths the service reported as listened to.
    /// </summary>
    public class EventSettingsData
    {
        public string[] ConnectedDevices { get; set; }
    }

    [Export( typeof( ISettingsSectionViewModel ) )]
    [PartCreationPolicy( CreationPolicy.NonShared )]
    public class EventSettingsViewModel : Conductor<ListenDeviceViewModel>.Collection.AllActive, ISettingsSectionViewModel
    {
        readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IWindowManager _windowManager;
        private readonly IEventService _eventService;
        private readonly IDeviceMapService _map;
        private IDisposable _addSubsribe;
        private IDisposable _removeSubscribe;
        public int OrderIndex  {get; private set; }
        /// <summary>
        /// EventWindowViewModel.OpenSettings passes this value to open this section directly.
        /// </summary>
        public const string SettingId = "events";

        public string Id { get
        {
            return SettingId;
        } }
       
        public bool IsAvalable { get; private set; }
      
        [ImportingConstructor]
        public EventSettingsViewModel( IWindowManager windowManager )
        {
            OrderIndex = 3;
            _windowManager = windowManager;
            DisplayName = Properties.Resources.EventSettingsViewModel_EventSettingsViewModel_Journal;
            _eventService = UrbNetHelper.GetEvents( UrbNetService.Instance );
            _addSubsribe = _eventService.ListenDeviceAdded.Subscribe( AddDeviceEvent );
            _removeSubscribe = _eventService.ListenDeviceRemoved.Subscribe( RemoveDeviceEvent );
            // Existing devices are loaded after both subscriptions are in place, on a pool thread,
            // so the constructor returns without waiting on the service.
            ThreadPool.QueueUserWorkItem( AddExist );
            _map = UrbNetHelper.GetMap( UrbNetService.Instance );
        }

        /// <summary>
        /// async void: exceptions from ListenDevices are caught and logged here.
        /// </summary>
        private async void AddExist( object state )
        {
            try
            {
                var devices = await _eventService.ListenDevices();
                foreach ( var device in devices )
                {
                    AddDeviceEvent( device );
                }
            }
            catch ( Exception e )
            {
                _logger.Error( e , "Error loading listened devices" );
            }
        }

        public void AddDevice()
        {
            try
            {
                var dev = _windowManager.ShowOpenDeviceDialog( Properties.Resources.EventSettingsViewModel_AddDevice_Device_for_adding );
                // A null result ends the method without contacting the service.
                if ( dev == null )
                    return;
                // Items is not changed here; a new entry appears only through AddDeviceEvent,
                // which the constructor subscribed to ListenDeviceAdded.
                _eventService.AddListenDevice( dev.VirtualPath );
            }
            catch ( Exception e )
            {
                _logger.Error( e , "Exception occure when add device for listen events" );
                _windowManager.ShowError( Properties.Resources.EventSettingsViewModel_AddDevice_Adding_Device_Error , Properties.Resources.EventSettingsViewModel_AddDevice_Can_not_add_device , e );
            }
        }

        public void RemoveDevice( ListenDeviceViewModel model )
        {
            try
            {
                // Likewise, the entry leaves Items only through RemoveDeviceEvent.
                _eventService.RemoveListenDevice( model.Info.VirtualPath );
            }
            catch ( Exception e )
            {
                _logger.Error( e , "Exception occure when remove device for listen events" );
                _windowManager.ShowError( Properties.Resources.EventSettingsViewModel_RemoveDevice_Removing_Device_Error , Properties.Resources.EventSettingsViewModel_RemoveDevice_Can_not_remove_device_from_list , e );
            }
        }

        /// <summary>
        /// Resolves a reported path through the device map. A null device adds nothing, and errors
        /// are logged here because no caller can await an async void method to catch them.
        /// </summary>
        private async void AddDeviceEvent( string path )
        {
            try
            {
                var device = await _map.GetDevice( path );
                if ( device == null )
                    return;
                Items.Add( new ListenDeviceViewModel( device ) );
            }
            catch ( Exception e )
            {
                _logger.Error( e , "Error device add event" );
            }
        }

        private void RemoveDeviceEvent( string path )
        {
            try
            {
                // First throws when no item has this path; the error is only logged and the list
                // stays as it was.
                Items.Remove( Items.First( t => t.Info.VirtualPath == path ) );
            }
            catch ( Exception e )
            {
                _logger.Error( e , "Error device remove event" );
            }
            IsAvalable = true;
        }


        public async Task SaveSettings()
        {
            try
            {
                // The service is queried before the disposal calls below, which run whether or not
                // saving succeeded.
                string[] devices = await UrbNetHelper.GetEvents( UrbNetService.Instance ).ListenDevices();
                IoC.Get<IUserSettingsProvider>().SetAllUserSetting( new EventSettingsData()
                {
                    ConnectedDevices = devices
                }, false );
            }
            catch ( Exception e )
            {
                IoC.Get<IWindowManager>().ShowError( Properties.Resources.EventSettingsViewModel_SaveSettings_Save_Settings_Error, Properties.Resources.EventSettingsViewModel_SaveSettings_Saving_the_settings_of_the_message_error , e );
            }
            await _eventService.DisposeAsync();
            await _map.DisposeAsync();
            _addSubsribe.Dispose();
            _removeSubscribe.Dispose();
        }
    }

    /// <summary>
    /// One row of the listened-device list, showing the DisplayName and Description copied from the
    /// DeviceInfo at construction.
    /// </summary>
    public class ListenDeviceViewModel : Screen
    {
        public DeviceInfo Info { get; private set; }
        /// <summary>
        /// Starts true; the private setter raises the change notice only when the value actually
        /// changes.
        /// </summary>
        private bool _isConnected = true;

        public ListenDeviceViewModel( DeviceInfo info )
        {
            Info = info;
            this.DisplayName = info.DisplayName;
            Description = info.Description;
        }

        public string Description { get; private set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                if ( value.Equals( _isConnected ) )
                    return;
                _isConnected = value;
                NotifyOfPropertyChange( () => IsConnected );
            }
        }
    }
}
