/*
 * Builds one history row from an optional group or device object, a timestamp and a message,
 * deriving display name, path, Id and address from whichever was given. Setters keep derived text
 * in sync: DateTime rewrites DateTimeString, and State rewrites StateString from its localized
 * name. Filter matches the row against a search string. ClickedMe asks the enclosing hierarchy to
 * navigate to the row's object or group.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Net.Services.DmV4;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class HistoryItemViewModel:ScreenWithEvents
    {
        private StateEnum _state;
        private DateTime _dateTime;
        private string _message;
        private string _disabledText;
        private string _dateTimeString;
        private string _stateString;
        private string _fullPath;
        private string _groupName;
        private string _objectName;

        public HistoryItemViewModel(IDm734Group group, IDm734Object @object, DateTime date, string message)
        {
            
            State = StateEnum.None;
            
            DateTime = date;
            
            // The group's display name wins; the object's is used only when the group or its
            // display name is null.
            DisplayName = (group?.DisplayName ?? @object?.DisplayName);

            GroupName = group?.Name;

            ObjectName = @object?.Name;

            if (group != null)
            {
                // For a group the path is its parent's display name plus "/", or just "/" when
                // there is no parent.
                FullPath = (group.Parent?.DisplayName) + "/";
                Id = group.Id.ToString();
            }
            // When both a group and an object are passed, the object's FullPath and Id overwrite
            // the group's.
            if (@object != null)
            {
                // Takes the parent and grandparent names, drops empty ones and duplicates, and
                // reverses them so the grandparent comes first. Example: parent "B" and
                // grandparent "A" give "A/B/"; if both are "B", the result is "B/".
                FullPath = String.Join("/",
                    (new string[] {@object.Parent?.DisplayName, @object.Parent?.Parent?.DisplayName}
                        .Where(a => !String.IsNullOrEmpty(a)).Distinct()).Reverse()) + "/";
                // The Id is the parent Id and the object Id concatenated as text, for example 3
                // and 12 give "312". With no parent it is the object Id alone.
                Id = @object.Parent?.Id + "" + @object.Id;

            }

            Message = message;

            
            if (group != null)
            {
                Address = (group.Id + 1).ToString();
            }
            else
            {
                // Both Ids are shifted by one and concatenated, so parent 2 and object 4 give
                // "35". With neither a group nor an object, both nulls concatenate to an empty
                // string.
                Address = (@object?.Parent?.Id + 1) + "" + (@object?.Id + 1);
            }
        }

        /// <summary>
        /// Works from the row passed in, not this instance. The object name takes priority over the
        /// group name, and with neither set nothing is bubbled.
        /// </summary>
        public void ClickedMe(HistoryItemViewModel obj)
        {
            if (!String.IsNullOrEmpty(obj.ObjectName))
            {
                this.Buble(new GoToObjectByName(obj.ObjectName));
            }
            else
            if (!String.IsNullOrEmpty(obj.GroupName))
            {
                this.Buble(new GoToGroupByName(obj.GroupName));
            }

        }

        public string ObjectName
        {
            get { return _objectName; }
            set
            {
                if (value == _objectName) return;
                _objectName = value;
                NotifyOfPropertyChange(()=>ObjectName);
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (value == _groupName) return;
                _groupName = value;
                NotifyOfPropertyChange(()=>GroupName);
            }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (value == _fullPath) return;
                _fullPath = value;
                NotifyOfPropertyChange(()=>FullPath);
            }
        }

        public string Address { get; set; }

        public string DisabledText
        {
            get { return _disabledText; }
            set
            {
                if (value == _disabledText) return;
                _disabledText = value;
                NotifyOfPropertyChange(()=>DisabledText);
            }
        }

        public DateTime DateTime
        {
            get { return _dateTime; }
            set
            {
                if (value.Equals(_dateTime)) return;
                _dateTime = value;
                // Short date and time follow the current culture's formats.
                DateTimeString = value.ToShortDateString() + " " + value.ToShortTimeString();
                NotifyOfPropertyChange(()=>DateTime);
                NotifyOfPropertyChange(()=>DateTimeString);
            }
        }

        public string DateTimeString
        {
            get { return _dateTimeString; }
            private set
            {
                if (value == _dateTimeString) return;
                _dateTimeString = value;
                NotifyOfPropertyChange(()=>DateTimeString);
            }
        }

        
        public IObservableCollection<CauseViewModel> Details { get; private set; }


        public string Message
        {
            get { return _message; }
            set
            {
                if (value == _message) return;
                _message = value;
                NotifyOfPropertyChange(()=>Message);
            }
        }

        public StateEnum State
        {
            get { return _state; }
            set
            {
                // The setter skips only when both the value and its localized text are unchanged,
                // so assigning a state the field already holds still fills StateString when it is
                // empty.
                if (value == _state && StateEnumLocalize.GetDisplayName(value) == StateString) return;
                _state = value;
                StateString = StateEnumLocalize.GetDisplayName(value);
                NotifyOfPropertyChange(()=>State);
                NotifyOfPropertyChange(()=>StateString);
            }
        }

        public string StateString
        {
            get { return _stateString; }
            private set
            {
                if (value == _stateString) return;
                _stateString = value;
                NotifyOfPropertyChange(()=>StateString);
            }
        }

        /// <summary>
        /// An empty or whitespace query matches every row. Otherwise every space-separated word
        /// must appear, case-insensitively, in DisplayName, DisabledText or StateString. For
        /// example, "pump off" needs both "pump" and "off" to be found. Message is not searched.
        /// </summary>
        public bool Filter(string value)
        {
            if (String.IsNullOrWhiteSpace(value))return true;

            foreach (var singlevalue in value.Split(' ').Where(a => !String.IsNullOrWhiteSpace(a)))
            {
                if(!((DisplayName?.IndexOf(singlevalue, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) >= 0 ||
                    (DisabledText?.IndexOf(singlevalue, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) >= 0 ||
                    (StateString?.IndexOf(singlevalue, 0, StringComparison.InvariantCultureIgnoreCase) ?? -1) >= 0))
                {
                    return false;
                }

            }
            return true;
        }

        public string Id { get; set; }
    }
    public class ClickedHistoryItemEvent
    {
    }
}
