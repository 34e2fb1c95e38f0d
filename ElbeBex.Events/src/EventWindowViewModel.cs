/*
 * Drives the message journal window. It subscribes to the event service's message stream, keeps a
 * filtered view of messages in Items, and keeps a list of every tag seen so far. New messages pass
 * through Filter before they are added. Changing a class visibility flag, clearing, pressing
 * Return in the search box or blanking the search text rebuilds Items from the service through
 * UpdateFilters. MessagesCount is refreshed from the service each time, and closing disposes the
 * message subscription.
 */
using Caliburn.Micro;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ElbeBex.Events.Properties;
using EventMessage = ElbeBex.UrbNet.EventMessage;

namespace ElbeBex.Events
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EventWindowViewModel : Conductor<EventMessage>.Collection.OneActive
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventService _eventService;
        private IDisposable _messageSubscribe;
        /// <summary>
        /// All five message classes are shown at start; each flag's setter rebuilds the list when
        /// its value changes.
        /// </summary>
        private bool _isDebugVisible = true;
        private bool _isTraceVisible = true;
        private bool _isInfoVisible = true;
        private bool _isWarningVisible = true;
        private bool _isErrorVisible = true;

        [ImportingConstructor]
        public EventWindowViewModel( IWindowManager windowManager )
        {
            _windowManager = windowManager;
            _eventService = UrbNetHelper.GetEvents( UrbNetService.Instance );
            _messageSubscribe = _eventService.OnMessages.Subscribe( AddNewMessage );
            UpdateFilters();
        }

        public void Clear()
        {
            // After the service's buffer is cleared, the list is rebuilt from it so the view
            // reflects what the service still holds.
            _eventService.ClearBuffer();
            UpdateFilters();
        }

        public void OpenSettings()
        {
            _windowManager.ShowSettingsDialog(EventSettingsViewModel.SettingId);
        }

        /// <summary>
        /// Lookup set of tags already seen, paired with _tagsList, which the view binds to and
        /// which keeps first-seen order.
        /// </summary>
        private readonly SortedSet<EventMessageTag> _tagsSet = new SortedSet<EventMessageTag>();
        private readonly BindableCollection<EventMessageTag> _tagsList = new BindableCollection<EventMessageTag>();

        private void AddNewMessage( EventMessage eventMessage )
        {
            if ( Filter( eventMessage ) )
            {
                Items.Add( eventMessage );
            }
            // Except also drops repeats within one message, so each new tag lands once in both
            // collections; tags are gathered even from messages the filter hides.
            foreach ( var messageTag in eventMessage.Tags.Except( _tagsSet ) )
            {
                _tagsSet.Add( messageTag );
                _tagsList.Add( messageTag );
            }
            // Taken from the service rather than from Items.Count, so it need not match the number
            // of rows shown.
            MessagesCount = _eventService.MessageCount();
        }

        private long _messagesCount;
        
        public long MessagesCount
        {
            get { return _messagesCount; }
            set
            {
                if ( value == _messagesCount )
                    return;
                _messagesCount = value;
                NotifyOfPropertyChange( () => MessagesCount );
            }
        }

        private void UpdateFilters()
        {
            Items.Clear();
            // Rebuilt from the service rather than by filtering Items, so messages hidden earlier
            // come back when a flag is turned on again; GetMessages receives Filter together with
            // the values 0 and 500.
            Items.AddRange( _eventService.GetMessages( Filter, 0, 500 ) );
            MessagesCount = _eventService.MessageCount();
        }

        /// <summary>
        /// Each message class is checked against its flag, then the search text is applied. A
        /// message whose class matches none of the five checks can be held back only by the search.
        /// For example, with IsWarningVisible false, a Warning returns false at once.
        /// </summary>
        private bool Filter( EventMessage mes )
        {
            if ( !IsErrorVisible && mes.MessageClass == MessageClassEnum.Error )
            {
                return false;
            }
            if ( !IsWarningVisible && mes.MessageClass == MessageClassEnum.Warning )
            {
                return false;
            }
            if ( !IsInfoVisible && mes.MessageClass == MessageClassEnum.Info )
            {
                return false;
            }
            if ( !IsTraceVisible && mes.MessageClass == MessageClassEnum.Trace )
            {
                return false;
            }
            if ( !IsDebugVisible && mes.MessageClass == MessageClassEnum.Debug )
            {
                return false;
            }
            // The search text is a regular expression, case-insensitive; messages with empty text
            // always pass the search, and an invalid pattern filters nothing out.
            if ( !StringExtensions.IsNullOrWhiteSpace( _searchText ) && !string.IsNullOrWhiteSpace(mes.Text) && !IsSearchMatch( mes.Text, _searchText ) )
            {
                return false;
            }
            return true;
        }

        private static bool IsSearchMatch( string text, string pattern )
        {
            try
            {
                // With IgnoreCase the pattern "err" matches "Error"; a malformed pattern such as
                // "(" throws ArgumentException.
                return Regex.IsMatch( text, pattern, RegexOptions.IgnoreCase );
            }
            catch ( ArgumentException )
            {
                return true;
            }
        }

        public override string DisplayName
        {
            // The getter always returns the resource text; a value that is set is only passed on
            // to the base.
            get { return Resources.EventWindowViewModel_DisplayName_Messages_Journal; }
            set { base.DisplayName = value; }
        }

        private string _searchText;

        public void OpenShell()
        {
            // Returns to the shell first, then asks this window to close.
            IoC.Get<IWindowManager>().BackToShell();
            TryClose();
        }

        public override void CanClose( Action<bool> callback )
        {
            base.CanClose( callback );
            // After the base has answered the close request, the message subscription is disposed,
            // so no further messages reach AddNewMessage.
            _messageSubscribe.Dispose();
        }

        public BindableCollection<EventMessageTag> Tags
        {
            get { return _tagsList; }
        }

        public void SearchKeyDown( KeyEventArgs args )
        {
            // Non-blank search text is applied only on Return; blank text is handled by the
            // SearchText setter itself.
            if ( args.Key == Key.Return )
            {
                UpdateFilters();
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if ( value == _searchText )
                    return;
                _searchText = value;
                NotifyOfPropertyChange( () => SearchText );
                // Blank text removes the search at once; a non-blank value waits for
                // SearchKeyDown.
                if ( string.IsNullOrWhiteSpace( _searchText ) )
                {
                    UpdateFilters();
                }
            }
        }
        public bool IsErrorVisible
        {
            get { return _isErrorVisible; }
            set
            {
                if ( value.Equals( _isErrorVisible ) )
                    return;
                _isErrorVisible = value;
                NotifyOfPropertyChange( () => IsErrorVisible );
                UpdateFilters();
            }
        }

        public bool IsWarningVisible
        {
            get { return _isWarningVisible; }
            set
            {
                if ( value.Equals( _isWarningVisible ) )
                    return;
                _isWarningVisible = value;
                NotifyOfPropertyChange( () => IsWarningVisible );
                UpdateFilters();
            }
        }

        public bool IsInfoVisible
        {
            get { return _isInfoVisible; }
            set
            {
                if ( value.Equals( _isInfoVisible ) )
                    return;
                _isInfoVisible = value;
                NotifyOfPropertyChange( () => IsInfoVisible );
                UpdateFilters();
            }
        }

        public bool IsTraceVisible
        {
            get { return _isTraceVisible; }
            set
            {
                if ( value.Equals( _isTraceVisible ) )
                    return;
                _isTraceVisible = value;
                NotifyOfPropertyChange( () => IsTraceVisible );
                UpdateFilters();
            }
        }

        public bool IsDebugVisible
        {
            get { return _isDebugVisible; }
            set
            {
                if ( value.Equals( _isDebugVisible ) )
                    return;
                _isDebugVisible = value;
                NotifyOfPropertyChange( () => IsDebugVisible );
                UpdateFilters();
            }
        }
    }
}
