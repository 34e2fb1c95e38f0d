/*
 * Shows one probe topic as a checkable item, copying its ID, title and name. The Switch, SwitchOn
 * and SwitchOff methods all go through IsChecked. Each real change sends a TopicChangedEvent via
 * BubleOnlyParent.
 */
using Caliburn.Micro;
using TELSAVEL.Net.Services.Probe.Model;
using ElbeBex.DeviceBrowser;
using ElbeBex.View;

namespace ElbeBex.Probe
{
    public class TopicViewModel : ScreenWithEvents
    {
        /// <summary>
        /// Starts true, so a new topic is included in the profile's TopicsIDS unless it is
        /// unchecked.
        /// </summary>
        private bool _isChecked = true;

        public TopicViewModel(Topic topic)
        {
            Id = topic.ID;
            DisplayName = topic.Title;
            Name = topic.Name;
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value == _isChecked) return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);

                BubleOnlyParent(new TopicChangedEvent(this));
            }
        }

        public void Switch()
        {
            IsChecked = !IsChecked;
        }

        public void SwitchOn()
        {
            IsChecked = true;
        }

        public void SwitchOff()
        {
            IsChecked = false;
        }

        public string Name { get; set; }
        public int Id { get; set; }
    }
}
