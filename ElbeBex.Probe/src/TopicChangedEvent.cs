/*
 * Carries the TopicViewModel whose IsChecked changed; TopicViewModel raises it from the IsChecked
 * setter.
 */
namespace ElbeBex.Probe
{
    public class TopicChangedEvent
    {
        public TopicViewModel TopicViewModel { get; }

        public TopicChangedEvent(TopicViewModel topicViewModel)
        {
            TopicViewModel = topicViewModel;
        }
    }
}
