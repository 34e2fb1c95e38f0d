/*
 * Base view model for one word group: it holds a send slot, two receive channel slots, a
 * description, a visibility and an expanded flag, and each setter raises a Caliburn.Micro change
 * notification only when the value differs. The Update overloads fan an ARINC send type, channel,
 * source id or ASCD configuration out to the children in Items that implement the matching
 * IUpdatable. Of the WriteChanges overloads, only the AscdConfiguration one forwards to children;
 * the others have empty bodies.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonKit;
using Caliburn.Micro;
using Net.Services.ASCD;
using Net.Services.Mds;


namespace ElbeBex.Mds.ManualMode
{
    public class WordBaseSetViewModel : ControlsGroupViewModel,
        IUpdatable<EArincTypeSendEnum>,
        IUpdatable<EArincChannelEnum>,
        IUpdatable<ESourceIDEnum>,
        IUpdatable<AscdConfiguration>
    {
        private ControlsGroupViewModel _sendWord;
        private ControlsGroupViewModel _receivWordCh1;
        private ControlsGroupViewModel _receivWordCh2;
        private bool _isExpanded;
        private Visibility _visibility;
        private string _description;

        /// <summary>
        /// Setting this slot does not activate it; subclasses wrap the assignment in ActivateItem
        /// so the stored and activated instances match.
        /// </summary>
        public ControlsGroupViewModel SendWord
        {
            get { return _sendWord; }
            set
            {
                // object.Equals handles null on either side and compares references unless the
                // type overrides Equals, so reassigning the same instance raises no notification.
                if (Equals(value, _sendWord)) return;
                _sendWord = value;
                NotifyOfPropertyChange(() => SendWord);
            }
        }

        public ControlsGroupViewModel ReceivWordCh1
        {
            get { return _receivWordCh1; }
            set
            {
                if (Equals(value, _receivWordCh1)) return;
                _receivWordCh1 = value;
                NotifyOfPropertyChange(() => ReceivWordCh1);
            }
        }

        public ControlsGroupViewModel ReceivWordCh2
        {
            get { return _receivWordCh2; }
            set
            {
                if (Equals(value, _receivWordCh2)) return;
                _receivWordCh2 = value;
                NotifyOfPropertyChange(() => ReceivWordCh2);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value == _description) return;
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        /// <summary>
        /// The backing field starts at the enum's zero value, Visibility.Visible, until something
        /// assigns it.
        /// </summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (value == _visibility) return;
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
            }
        }

        /// <summary>
        /// Разворачивает элемент
        /// </summary>
        public void Expand() => IsExpanded = !IsExpanded;

        /// <summary>
        /// Starts false; Expand flips it, so the first call sets it to true.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded) return;
                _isExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        /// <summary>
        /// The as cast turns children lacking this interface into null before IgnoreNulls; the same
        /// pattern repeats for the other three types.
        /// </summary>
        public void Update(EArincTypeSendEnum value)
        {
            foreach (var f in Items.Select(a => a as IUpdatable<EArincTypeSendEnum>).IgnoreNulls())
                f.Update(value);
        }

        public void WriteChanges(EArincTypeSendEnum value)
        {
        }

        public void Update(EArincChannelEnum value)
        {
            foreach (var f in Items.Select(a => a as IUpdatable<EArincChannelEnum>).IgnoreNulls())
                f.Update(value);
        }

        public void WriteChanges(EArincChannelEnum value)
        {
        }

        public void Update(ESourceIDEnum value)
        {
            foreach (var f in Items.Select(a => a as IUpdatable<ESourceIDEnum>).IgnoreNulls())
                f.Update(value);
        }

        public void WriteChanges(ESourceIDEnum value)
        {
        }

        public void Update(AscdConfiguration value)
        {
            foreach (var f in Items.Select(a => a as IUpdatable<AscdConfiguration>).IgnoreNulls())
                f.Update(value);
        }

        /// <summary>
        /// The only WriteChanges here that reaches children, which get the configuration through
        /// the same filtered sequence that Update uses.
        /// </summary>
        public void WriteChanges(AscdConfiguration value)
        {
            foreach (var f in Items.Select(a => a as IUpdatable<AscdConfiguration>).IgnoreNulls())
                f.WriteChanges(value);
        }

    }

}
