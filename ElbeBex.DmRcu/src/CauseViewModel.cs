/*
 * View model for one monitored cause. It holds an identifier, the current and previous state, a
 * localized state text and a visibility flag, and each setter raises a change notification only
 * when the value differs. SetState keeps State and StateString in step. Filter matches
 * space-separated search words against the display and state text, and GetPersistentCopy builds a
 * detached copy of the identifying fields.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using CommonKit;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class CauseViewModel : ScreenWithEvents
    {
        private StateEnum _state;
        private string _id;
        private StateEnum _prevState;
        private bool _isVisible;
        private string _stateString;

        public string Id
        {
            get { return _id; }
            set
            {
                if (value == _id) return;
                _id = value;
                NotifyOfPropertyChange(() => Id);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (value == _isVisible) return;
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                if (value == _state) return;
                _state = value;
                NotifyOfPropertyChange(() => State);
            }
        }

        public StateEnum PrevState
        {
            get { return _prevState; }
            set
            {
                if (value == _prevState) return;
                _prevState = value;
                NotifyOfPropertyChange(() => PrevState);
            }
        }

        public string StateString
        {
            get { return _stateString; }
            private set
            {
                if (value == _stateString) return;
                _stateString = value;
                NotifyOfPropertyChange(() => StateString);
            }
        }

        public string Message
        {
            // Message is computed on each read, and no notification is raised for it when
            // DisplayName or StateString changes.
            get { return DisplayName + ": " + StateString; }
        }

        public void SetState(string stateString, StateEnum state)
        {
            // State is assigned before StateString, so listeners to State's notification still see
            // the old text.
            State = state;
            StateString = stateString;
        }
        public void SetState(StateEnum state)
        {
            // The text shown is the localized display name of the state itself.
            SetState(StateEnumLocalize.GetDisplayName(state), state);
        }


        public bool Filter(String value)
        {
            // A null, empty or whitespace filter matches every cause.
            if (value.IsNullOrWhiteSpace())
                return true;

            // Splitting on single spaces and dropping blank pieces turns "pump  warn" into two
            // words, and every word must be found, case-insensitively, in DisplayName or
            // StateString.
            foreach (var s in value.Split(new char[] { ' ' }, StringSplitOptions.None).Where(a => !a.IsNullOrWhiteSpace()))
            {
                // A null DisplayName or StateString counts as "not found" through -1. Example:
                // with DisplayName "Pump 1", StateString "Warning" and filter "pump err", "pump"
                // matches but "err" is in neither field, so the result is false.
                if ((DisplayName?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0 &
                    (StateString?.IndexOf(s, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) < 0)
                    return false;
            }

            return true;
        }

        public CauseViewModel GetPersistentCopy()
        {
            // StateString, PrevState and DependentTile are not copied, so the copy's StateString
            // stays null until SetState is called on it.
            return new CauseViewModel { Id = Id, DisplayName = DisplayName,State = State, IsVisible = IsVisible};
        }

        public TileViewModel DependentTile { get; protected set; }
    }

}
